/*
 * Switches a store tap element between an active and an inactive look. It toggles two objects,
 * moves the tap label and an optional badge under the matching container at set anchored
 * positions, and picks the label's font size. The label's starting text is treated as a
 * localization key and translated once, on Start or on the first click, whichever comes first.
 */
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;

namespace Obbenor.Game.UI
{
    // UIを制御するスクリプト
    public class StoreTapAnimation : MonoBehaviour
    {
        public RectTransform TapTextTransform;
        public Text TapText;
        public RectTransform BadgeUITransform;

        [Header("Active")]
        public GameObject ActiveObject;
        public RectTransform ActiveTransform;
        public Vector3 ActiveTextPosition;
        public int ActiveFontSize;
        public Vector3 ActiveBadgePosition;

        [Header("Inactive")]
        public GameObject InactiveObject;
        public RectTransform InactiveTransform;
        public Vector3 InactiveTextPosition;
        public int InactiveFontSize;
        public Vector3 InactiveBadgePosition;

        /// <summary>
        /// Guards the one-time lookup: after translation TapText.text holds the result, so a second
        /// lookup would pass translated text as a key.
        /// </summary>
        private bool textLocalized = false;

        private static Context context => UnityContext.Instance;
        private LocalizationManager localizationManager => context.GetInstance<LocalizationManager>(true);

        private void Start()
        {
            LocalizeTapText();
        }

        /// <summary>
        /// True shows the active look, false shows the inactive look.
        /// </summary>
        public void OnClicked(bool toggle)
        {
            InactiveObject.SetActive(!toggle);
            ActiveObject.SetActive(toggle);
            ChangeTextPosition(toggle);
        }

        private void ChangeTextPosition(bool toggle)
        {
            LocalizeTapText();

            if (toggle)
            {
                SetPosition(TapTextTransform, ActiveTransform, ActiveTextPosition);
                TapText.fontSize = ActiveFontSize;
                // If the label is too wide at the active size, it falls back to the inactive size.
                // With sizes 32 and 24, a preferred width of 250 against a 200 box gives 24, and
                // the width is not checked again.
                if (TapText.preferredWidth > TapTextTransform.sizeDelta.x)
                {
                    TapText.fontSize = InactiveFontSize;
                }
                if (BadgeUITransform != null)
                {
                    SetPosition(BadgeUITransform, ActiveTransform, ActiveBadgePosition);
                }
            }
            else
            {
                SetPosition(TapTextTransform, InactiveTransform, InactiveTextPosition);
                TapText.fontSize = InactiveFontSize;
                if (BadgeUITransform != null)
                {
                    SetPosition(BadgeUITransform, InactiveTransform, InactiveBadgePosition);
                }
            }
        }

        private void SetPosition(RectTransform target, RectTransform parent, Vector3 position)
        {
            // Passing false keeps the local values rather than the world position, so the anchored
            // position below is measured in the new parent.
            target.SetParent(parent, false);
            target.anchoredPosition = position;
        }

        private void LocalizeTapText()
        {
            if (!textLocalized)
            {
                TapText.text = localizationManager.GetString(TapText.text);
                textLocalized = true;
            }
        }
    }
}
