// Stand-in for UnityEngine's Vector2: written from the game's calls, computing for real.
using System;
using System.Globalization;

namespace UnityEngine {
    [Serializable]
    public struct Vector2 : IEquatable<Vector2> {
        public float x;
        public float y;

        public Vector2(float x, float y) {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero { get { return new Vector2(0f, 0f); } }
        public static Vector2 one { get { return new Vector2(1f, 1f); } }

        public float sqrMagnitude { get { return x * x + y * y; } }

        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }

        // A vector shorter than 1e-5 has no usable direction and normalizes to zero.
        public Vector2 normalized {
            get {
                float length = magnitude;
                return length > 1e-5f ? this / length : zero;
            }
        }

        public static float Dot(Vector2 a, Vector2 b) {
            return a.x * b.x + a.y * b.y;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) {
            return new Vector2(a.x + b.x, a.y + b.y);
        }

        public static Vector2 operator -(Vector2 a, Vector2 b) {
            return new Vector2(a.x - b.x, a.y - b.y);
        }

        public static Vector2 operator -(Vector2 a) {
            return new Vector2(-a.x, -a.y);
        }

        public static Vector2 operator *(Vector2 a, float d) {
            return new Vector2(a.x * d, a.y * d);
        }

        public static Vector2 operator *(float d, Vector2 a) {
            return new Vector2(a.x * d, a.y * d);
        }

        public static Vector2 operator /(Vector2 a, float d) {
            return new Vector2(a.x / d, a.y / d);
        }

        // Equal when less than 1e-5 apart, to absorb rounding.
        public static bool operator ==(Vector2 a, Vector2 b) {
            return (a - b).sqrMagnitude < 1e-5f * 1e-5f;
        }

        public static bool operator !=(Vector2 a, Vector2 b) {
            return !(a == b);
        }

        // Exact, unlike ==, so that equal values hash alike.
        public bool Equals(Vector2 other) {
            return x.Equals(other.x) && y.Equals(other.y);
        }

        public override bool Equals(object other) {
            return other is Vector2 && Equals((Vector2)other);
        }

        public override int GetHashCode() {
            // HashCode.Combine is seeded per process, so the same vector hashes differently from
            // run to run, while Unity's hash comes from the components' own hashes alone.
            return HashCode.Combine(x, y);
        }

        public override string ToString() {
            return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y);
        }
    }
}
