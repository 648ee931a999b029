/*
 * Shows a loading indicator that stays visible while any Show call is unmatched by a Hide. A timed
 * Show also makes Update run the optional callback and then call Hide once the timeout elapses.
 */
using System;
using UnityEngine;

namespace Obbenor.Game.UI
{
    public class LoadingIndicatorUI : MonoBehaviour
    {
        Action notifyCallback = null;

        float timeOutValue = -1.0f;
        float currentTime = 0.0f;
      
        /// <summary>
        /// Number of outstanding Show calls. For example, two Shows and one Hide leave it at 1 with
        /// the object still active.
        /// </summary>
        int visibleStack = 0;

        void Update()
        {
            if(timeOutValue > 0.0f  && Util.UpdateTime.UpdateTimeInaccurately(timeOutValue, ref currentTime))
            {
                if(notifyCallback != null)
                    notifyCallback();

                Hide();
            }
        }

        public void Show()
        {
            // A plain Show clears any timeout and callback left by an earlier timed Show.
            InitializeValue();
            ++visibleStack;
            gameObject.SetActive(true);
        }

        public void Show(float timeOutValue, Action notifyCallback = null)
        {
            this.timeOutValue = timeOutValue;
            this.notifyCallback = notifyCallback;
            this.currentTime = 0.0f;

            ++visibleStack;

            gameObject.SetActive(true);
        }

        public void Hide()
        {
            --visibleStack;
            visibleStack = Mathf.Max(0, visibleStack);
            if(visibleStack == 0)
                gameObject.SetActive(false);
        }

        private void InitializeValue()
        {
            timeOutValue = -1.0f;
            currentTime = 0.0f;
            notifyCallback = null;
        }
    }
}
