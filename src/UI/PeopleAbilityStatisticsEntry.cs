/*
 * Shows a value and a sub-value passed in as ready-made strings.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class PeopleAbilityStatisticsEntry : MonoBehaviour
    {
        public Text ValueText;
        public Text SubValueText;

        public void DisplayUI(string valueText, string subValueText)
        {
            ValueText.text = valueText;
            SubValueText.text = subValueText;
        }
    }
}
