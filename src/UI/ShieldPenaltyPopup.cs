/*
 * Shows a description and wires a caller-supplied action to the accept button; OnClosePopup
 * destroys the popup's GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Obbenor.Game.UI
{
    public class ShieldPenaltyPopup : MonoBehaviour
    {
        public Text DescriptionText;
        public Button AcceptButton;

        public void Intialize(string descriptionText, UnityAction onClick)
        {
            DescriptionText.text = descriptionText;
            AcceptButton.onClick.AddListener(onClick);
        }

        public void OnClosePopup()
        {
            Destroy(gameObject);
        }
    }
}
