/*
 * Creates the Android popup on Awake and routes confirm requests to it. When the popup is missing
 * or its CreateConfirmPopup returns false, the component falls back to the game's own alert popup,
 * passing the same text and callback.
 */
using System;
using UnityEngine;

namespace Obbenor.Game.UI {
    public class SystemPopupComponent : MonoBehaviour {
        private const string ObjectName = "SystemPopup";

        public SystemPopup Popup { get; private set; }

        private Action onFirstButton;
        private Action onSecondButton;

        public SystemPopupComponent() : base() {
        }

        private void Awake() {
            name = ObjectName;

            Popup = new SystemAndroidPopup();
        }

        public bool CreateConfirmPopup(string title, string description, string buttonText, bool destroyPopup, Action onConfirm) {
            // On success the callback goes to both this component and the native popup, and the
            // popup's button listener is what invokes it. Returns true on either path.
            if (Popup != null && Popup.CreateConfirmPopup(title, description, buttonText, destroyPopup) == true) {
                onFirstButton = onConfirm;

                Popup.onFirstButton = onConfirm;
            } else {
                Core.GlobalManager.Instance.CreateAlertPopup().InitializeConfirm(onConfirm, buttonText, description, null, destroyPopup);
            }

            return true;
        }

        public void Dismiss() {
            Destroy(gameObject);
        }

        private void OnFirstButtonClick() {
            if (onFirstButton != null) {
                onFirstButton();
            }
        }

        private void OnSecondButtonClick() {
            if (onSecondButton != null) {
                onSecondButton();
            }
        }
    }
}
