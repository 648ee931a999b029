/*
 * Provides static numeric helpers: clamping, linear interpolation nested into quadratic and cubic
 * Bezier evaluation by repeated Lerp, and truncation toward zero, optionally to a number of
 * decimal places.
 */
using System;
using UnityEngine;

namespace Obbenor.Game.Util {
    public class MathUtil {

        public const float Deg2Rad = 0.017453292f;

        public MathUtil() {
        }

        /// <summary>
        /// Clamp the specified value with min and max limits.
        /// </summary>
        /// <param name="value">Value to be clamped.</param>
        /// <param name="min">Lower Limits.</param>
        /// <param name="max">Upper Limits.</param>
        public static float Clamp(float value, float min, float max) {
            // When min exceeds max, min wins: Clamp(5, 10, 0) gives Min(5, 0) = 0, then Max(10, 0)
            // = 10.
            return Math.Max(min, Math.Min(value, max));
        }

        public static int Clamp(int value, int min, int max) {
            return Math.Max(min, Math.Min(value, max));
        }

        public static float Lerp(float s, float e, float t) {
            // t is not clamped, so values outside 0..1 extrapolate: Lerp(0, 10, 2) is 20.
            return (1.0f-t)*s + t*e;
        }

        // quad bezier lerp
        public static float QuadLerp(float start, float curve, float end, float time) {
            float a = Lerp(start, curve, time);
            float b = Lerp(curve, end, time);

            // Blending the two blends gives the curve point, e.g. QuadLerp(0, 10, 0, 0.5) is 5.
            return Lerp(a, b, time);
        }

        // cub bezier lerp
        public static float CubLerp(float start, float curve1, float curve2, float end, float time) {
            float a = QuadLerp(start, curve1, curve2, time);
            float b = QuadLerp(curve1, curve2, end, time);

            return Lerp(a, b, time);
        }

        public static float Truncate(float value) {
            return (float)Math.Truncate(value);
        }

        public static float Truncate(float value, int units) {
            return (float)Truncate((double)value, units);
        }

        public static double Truncate(double value, int units) {
            // Zero or negative units return the value untouched.
            if (units < 1) {
                return value;
            }
            double tens = Math.Pow(10, units);
            double truncated = value*tens;
            // For 3.14159 with units 2: 314.159 truncates to 314, divided back to 3.14; negatives
            // truncate toward zero.
            truncated = Math.Truncate(truncated) / tens;
            return truncated;
        }

    }
}
