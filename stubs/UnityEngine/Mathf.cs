// Stand-in for UnityEngine's Mathf: written from the game's calls, computing for real.
using System;

namespace UnityEngine {
    public static class Mathf {
        public const float PI = (float)Math.PI;
        public const float Infinity = float.PositiveInfinity;
        public const float Deg2Rad = (float)(Math.PI / 180.0);
        // The smallest positive float, the floor of Approximately's tolerance.
        public static readonly float Epsilon = float.Epsilon;

        public static float Abs(float f) {
            return Math.Abs(f);
        }

        public static int Abs(int value) {
            return Math.Abs(value);
        }

        public static float Min(float a, float b) {
            return a < b ? a : b;
        }

        public static int Min(int a, int b) {
            return a < b ? a : b;
        }

        public static float Max(float a, float b) {
            return a > b ? a : b;
        }

        public static int Max(int a, int b) {
            return a > b ? a : b;
        }

        public static float Clamp(float value, float min, float max) {
            if (value < min) {
                return min;
            }
            if (value > max) {
                return max;
            }
            return value;
        }

        public static int Clamp(int value, int min, int max) {
            return value < min ? min : value > max ? max : value;
        }

        public static float Clamp01(float value) {
            return Clamp(value, 0f, 1f);
        }

        // t is clamped to 0..1, so the result stays between a and b.
        public static float Lerp(float a, float b, float t) {
            return a + (b - a) * Clamp01(t);
        }

        public static float Sqrt(float f) {
            return (float)Math.Sqrt(f);
        }

        public static float Pow(float f, float p) {
            return (float)Math.Pow(f, p);
        }

        public static float Sin(float f) {
            return (float)Math.Sin(f);
        }

        public static float Cos(float f) {
            return (float)Math.Cos(f);
        }

        public static float Floor(float f) {
            return (float)Math.Floor(f);
        }

        public static int FloorToInt(float f) {
            return (int)Math.Floor(f);
        }

        public static int CeilToInt(float f) {
            return (int)Math.Ceiling(f);
        }

        // Equal within a millionth of the larger magnitude, or within a few of the smallest
        // floats when both are near zero.
        public static bool Approximately(float a, float b) {
            return Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), Epsilon * 8f);
        }
    }
}
