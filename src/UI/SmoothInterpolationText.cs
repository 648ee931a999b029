/*
 * Animates a number in a Text label from a start value to an end value. StartAnimation arms the
 * interpolator, and each frame advances it by Time.deltaTime and rewrites the label while it is
 * running.
 */
using Obbenor.Game.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class SmoothInterpolationText : MonoBehaviour
    {
        public Text TextUI;

        public string TextFormat = "{0}";
        public SmoothValueInterpolation smoothValueInterpolation = new SmoothValueInterpolation();
        
        public void StartAnimation(float startValue, float endValue, float timeToChange)
        {
            smoothValueInterpolation.Initialize(startValue, endValue, timeToChange, SmoothValueInterpolation.InterpolationType.Linear);
        }

        private void Update()
        {
            // Frames after the interpolator stops leave the last written text in place.
            if (!smoothValueInterpolation.IsRunning)
            {
                return;
            }

            smoothValueInterpolation.Update(Time.deltaTime);
            
            // With a TextFormat of "{0:0}", a CurrentValue of 1234.6 shows as 1235.
            TextUI.text = string.Format(TextFormat, smoothValueInterpolation.CurrentValue);
        }
    }
}
