using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.Util;

namespace Obbenor.Game.UI {
    /// <summary>
    /// Counts down to a target time. The remaining time is read from the clock each frame.
    /// </summary>
    public class TextTimer : Text {
        private TimeSpan deltaTime;
        private DateTime targetTime;
        private StringBuilder stringBuilder;
        
        private string prefix;
        private string suffix;

        public void Initialize(DateTime dateTime) {
            targetTime = dateTime;
            deltaTime = dateTime - DateTime.Now;

            // This overload keeps any old prefix and suffix, and they return on the next Update.
            text = UiUtil.GetTimeStringWithStringBuilder(deltaTime, false, false);
        }

        public void Initialize(DateTime dateTime, string prefix, string suffix) {
            this.prefix = prefix;
            this.suffix = suffix;

            // Sets no text now, so the label shows its old text until the first Update.
            targetTime = dateTime;
            deltaTime = dateTime - DateTime.Now;
        }

        private void Update() {
            // The countdown goes on past zero, into negative values. It follows the clock, so
            // timeScale and pausing do not affect it.
            deltaTime = targetTime - DateTime.Now;

            stringBuilder = new StringBuilder();
            stringBuilder.Append(prefix);
            stringBuilder.Append(UiUtil.GetTimeStringWithStringBuilder(deltaTime, false, false));
            stringBuilder.Append(suffix);

            text = stringBuilder.ToString();
        }
    }
}
