using System;

namespace Obbenor.Game.World
{
    /// <summary>
    /// A position or direction on the ground plane of the simulation: x is east, y is north (the
    /// engine's x and z). Only the two fields are serialized.
    /// </summary>
    [Serializable]
    public struct Vec2
    {
        private const float PracticallyEqualTolerance = 0.001f;

        public float x;
        public float y;

        public Vec2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vec2 zero { get { return new Vec2(0f, 0f); } }
        public static Vec2 one { get { return new Vec2(1f, 1f); } }
        public static Vec2 north { get { return new Vec2(0f, 1f); } }
        public static Vec2 east { get { return new Vec2(1f, 0f); } }

        public float sqrMagnitude { get { return x * x + y * y; } }

        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }

        /// <summary>
        /// A zero vector stays zero rather than dividing by zero.
        /// </summary>
        public Vec2 normalized
        {
            get
            {
                float length = magnitude;
                return length > 0f ? new Vec2(x / length, y / length) : zero;
            }
        }

        /// <summary>
        /// Scales this vector to length 1 in place; a zero vector stays zero.
        /// </summary>
        public void Normalize()
        {
            this = normalized;
        }

        /// <summary>
        /// This vector turned 90 degrees counter-clockwise, with the same length.
        /// </summary>
        public Vec2 GetPerpendicular()
        {
            return new Vec2(-y, x);
        }

        /// <summary>
        /// This vector turned counter-clockwise by the given angle in degrees.
        /// </summary>
        public Vec2 Rotated(float degrees)
        {
            double radians = degrees * Math.PI / 180.0;
            float cos = (float)Math.Cos(radians);
            float sin = (float)Math.Sin(radians);
            return new Vec2(x * cos - y * sin, x * sin + y * cos);
        }

        /// <summary>
        /// Equal within PracticallyEqualTolerance on each axis, so positions that went through
        /// float arithmetic or saving still match.
        /// </summary>
        public bool IsPracticallyEqual(Vec2 other)
        {
            return Math.Abs(x - other.x) <= PracticallyEqualTolerance && Math.Abs(y - other.y) <= PracticallyEqualTolerance;
        }

        public static float Dot(Vec2 a, Vec2 b)
        {
            return a.x * b.x + a.y * b.y;
        }

        public static float Distance(Vec2 a, Vec2 b)
        {
            return (a - b).magnitude;
        }

        /// <summary>
        /// Unsigned angle between the two directions in degrees, 0 to 180; 0 when either is zero.
        /// </summary>
        public static float Angle(Vec2 from, Vec2 to)
        {
            float lengths = from.magnitude * to.magnitude;
            if (lengths <= 0f)
            {
                return 0f;
            }
            float cos = Math.Max(-1f, Math.Min(1f, Dot(from, to) / lengths));
            return (float)(Math.Acos(cos) * 180.0 / Math.PI);
        }

        /// <summary>
        /// True when b points to the left of a, turning counter-clockwise seen from above (the
        /// cross product is positive); false for right turns and parallel directions.
        /// </summary>
        public static bool IsLeft(Vec2 a, Vec2 b)
        {
            return a.x * b.y - a.y * b.x > 0f;
        }

        /// <summary>
        /// Heading of a direction in degrees, clockwise from north, in [0, 360): north is 0 and
        /// east is 90.
        /// </summary>
        public static float GetClockwiseRotationFromNorth(Vec2 direction)
        {
            float degrees = (float)(Math.Atan2(direction.x, direction.y) * 180.0 / Math.PI);
            if (degrees < 0f)
            {
                degrees += 360f;
            }
            return degrees >= 360f ? 0f : degrees;
        }

        public static Vec2 Min(Vec2 a, Vec2 b)
        {
            return new Vec2(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
        }

        public static Vec2 Max(Vec2 a, Vec2 b)
        {
            return new Vec2(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
        }

        public static Vec2 operator +(Vec2 a, Vec2 b)
        {
            return new Vec2(a.x + b.x, a.y + b.y);
        }

        public static Vec2 operator -(Vec2 a, Vec2 b)
        {
            return new Vec2(a.x - b.x, a.y - b.y);
        }

        public static Vec2 operator -(Vec2 a)
        {
            return new Vec2(-a.x, -a.y);
        }

        public static Vec2 operator *(Vec2 a, float d)
        {
            return new Vec2(a.x * d, a.y * d);
        }

        public static Vec2 operator *(float d, Vec2 a)
        {
            return new Vec2(a.x * d, a.y * d);
        }

        public static Vec2 operator /(Vec2 a, float d)
        {
            return new Vec2(a.x / d, a.y / d);
        }

        public static bool operator ==(Vec2 a, Vec2 b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(Vec2 a, Vec2 b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Vec2 && this == (Vec2)other;
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ (y.GetHashCode() << 2);
        }

        public override string ToString()
        {
            return string.Format("({0:F1}, {1:F1})", x, y);
        }
    }
}
