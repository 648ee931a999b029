using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.Util;

namespace Obbenor.Game.UI {
    /// <summary>
    /// Counts down to a target time. Frame time is subtracted each frame rather than reading the
    /// clock again.
    /// </summary>
    public class TextTimer : Text {
        private TimeSpan deltaTime;
        private StringBuilder stringBuilder;
        
        private string prefix;
        private string suffix;

        public void Initialize(DateTime dateTime) {
            deltaTime = dateTime - DateTime.Now;

            // This overload keeps any old prefix and suffix, and they return on the next Update.
            text = UiUtil.GetTimeStringWithStringBuilder(deltaTime, false, false);
        }

        public void Initialize(DateTime dateTime, string prefix, string suffix) {
            this.prefix = prefix;
            this.suffix = suffix;

            // Sets no text now, so the label shows its old text until the first Update.
            deltaTime = dateTime - DateTime.Now;
        }

        private void Update() {
            // The countdown goes on past zero, into negative values. Time.deltaTime follows
            // timeScale, so pausing stops it.
            deltaTime = deltaTime - TimeSpan.FromSeconds(Time.deltaTime);

            stringBuilder = new StringBuilder();
            stringBuilder.Append(prefix);
            stringBuilder.Append(UiUtil.GetTimeStringWithStringBuilder(deltaTime, false, false));
            stringBuilder.Append(suffix);

            text = stringBuilder.ToString();
        }
    }
}
