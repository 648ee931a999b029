/*
 * Interpolates a float from a start value to an end value over a set time, driven by Update calls
 * with the elapsed time. Initialize resets the state and runs one zero-length step, after which
 * CurrentValue follows either a linear or a square-root curve. When the end is reached, overshot
 * or the time is up, the value snaps to the end, IsRunning turns false and
 * OnValueInterpolationFinished fires.
 */
using System;

namespace Obbenor.Game.Util
{
    public class SmoothValueInterpolation
    {
        public enum InterpolationType
        {
            Linear,
            SquareRoot,
        }

        private const float DefaultInterpolationTime = 0.5f;

        private InterpolationType type;

        private float startValue;
        private float endValue;

        private float timeToChange;
        private float currentTime;

        private bool isRunning;

        public float CurrentValue { get; private set; }

        public bool IsRunning { get; private set; }

        public float RealValue
        {
            get { return endValue; }
        }

        public delegate void ValueInterpolationFinished();

        // valueInterpolationFinished is called when value interpolation is finished
        public event ValueInterpolationFinished OnValueInterpolationFinished;

        /// <summary>
        /// A zero timeToChange, or equal start and end values, finishes inside this call, so the
        /// finish event can fire before Initialize returns.
        /// </summary>
        public void Initialize(float startValue, float endValue, float timeToChange = DefaultInterpolationTime,
            InterpolationType interpolationType = InterpolationType.Linear)
        {
            this.startValue = startValue;
            this.endValue = endValue;
            this.timeToChange = timeToChange;

            this.type = interpolationType;

            this.currentTime = 0.0f;
            this.IsRunning = true;

            this.Update(0.0f);
        }

        public void Update(float dt)
        {
            if (!IsRunning) { return; }

            currentTime += dt;

            var uniformRatio = 0f;

            switch (type)
            {
                case InterpolationType.Linear:
                    uniformRatio = currentTime / timeToChange;
                    break;
                case InterpolationType.SquareRoot:
                    // Square root front-loads the change: at half the time the ratio is about
                    // 0.707, so about 71% of the distance is already covered.
                    uniformRatio = (float)Math.Sqrt(currentTime / timeToChange);
                    break;
                default:
                    break;
            }

            CurrentValue = startValue + ((endValue - startValue) * uniformRatio);

            // Finishes on overshoot in either direction, on reaching the end value, or once
            // elapsed time reaches timeToChange, so a large dt never leaves the value past the
            // end.
            if ((endValue > startValue && CurrentValue > endValue) ||
                (endValue < startValue && CurrentValue < endValue) ||
                Math.Abs(CurrentValue - endValue) < float.Epsilon || currentTime >= timeToChange
            )
            {
                CurrentValue = endValue;

                IsRunning = false;

                if (OnValueInterpolationFinished != null) { OnValueInterpolationFinished(); }
            }
        }
    }
}
