/*
 * Base popup that shows nothing and returns false; a subclass shows a dialog and runs
 * onFirstButton on confirm.
 */
using System;
using UnityEngine;

namespace Obbenor.Game.UI {
    public class SystemPopup {
        public Action onFirstButton;

        public SystemPopup() {
        }

        public virtual bool CreateConfirmPopup(string title, string description, string buttonText, bool destroyPopup) {
            return false;
        }
    }
}
