/*
 * Small tooltip: UpdateTooltip fills the description and assigned-capacity texts, DisplayUI shows
 * the description and starts the fade, and clicking the description or calling CloseTooltip hides
 * it again. The texts can be updated while the tooltip is hidden.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class PeopleCapacityTooltip : MonoBehaviour
    {
        public GameObject DescriptionGameObject;
        public GeneralTooptipUI DescriptionText;
        public Text AssignedCapacityText;
        public FadeOutImage FadeEffect;

        public void UpdateTooltip(string description, string assignedCapacity)
        {
            DescriptionText.SetText(description, true);
            AssignedCapacityText.text = assignedCapacity;
        }

        public void DisplayUI()
        {
            DescriptionGameObject.SetActive(true);
            FadeEffect.StartFadeOut();
        }

        public void OnDescriptionClick()
        {
            CloseTooltip();
        }

        public void CloseTooltip()
        {
            DescriptionGameObject.SetActive(false);
        }
    }
}
