/*
 * Fades a CanvasGroup's alpha linearly from StartAlphaValue to zero over FadeOutTime seconds, then
 * deactivates this object. StartFadeOut activates the object and restarts the timer. With
 * ActiveWhenEnabled set, enabling the object starts the fade automatically.
 */
using Obbenor.Game.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class FadeOutImage : MonoBehaviour
    {
        public CanvasGroup ResourceGroup;
        public float StartAlphaValue = 1f;
        public float FadeOutTime = 1f;
        public bool ActiveWhenEnabled;

        private bool startFadeOut;

        private float updateTime;

        private void Update()
        {
            if (startFadeOut)
            {
                // Example: start alpha 1, fade time 1 s and 0.25 s elapsed give alpha 0.75; the
                // alpha uses the time from before this frame's update.
                float currAlphaVALUE = StartAlphaValue * ((FadeOutTime - updateTime) / FadeOutTime);
                ResourceGroup.alpha = currAlphaVALUE;

                // updateTime is passed by reference; once this reports completion, the object is
                // hidden and the fade stops.
                if(UpdateTime.UpdateTimeInaccurately(FadeOutTime,ref updateTime))
                {
                    FinishFadeOut();
                }
            }
        }

        public void StartFadeOut()
        {
            this.gameObject.SetActive(true);
            startFadeOut = true;

            updateTime = 0f;
            ResourceGroup.alpha = StartAlphaValue;
        }

        public void FinishFadeOut()
        {
            this.gameObject.SetActive(false);
            startFadeOut = false;
        }

        void OnEnable()
        {
            // StartFadeOut calls SetActive(true) on an already-enabling object, which has no
            // further effect here.
            if (ActiveWhenEnabled)
            {
                StartFadeOut();
            }
        }
    }
}
