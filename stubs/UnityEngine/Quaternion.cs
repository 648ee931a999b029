// Stand-in for UnityEngine's Quaternion: written from the game's calls, computing for real.
using System;
using System.Globalization;

namespace UnityEngine {
    // A unit quaternion (x, y, z) = axis * sin(angle / 2), w = cos(angle / 2). Angles are in
    // degrees; a positive angle about an axis turns the way the left-handed, Y-up frame does
    // (90 degrees about up takes forward to right).
    [Serializable]
    public struct Quaternion {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w) {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        // The angles that Euler turns back into this rotation: x in -90..90 (shown as 0..90 and
        // 270..360), each in 0..360.
        public Vector3 eulerAngles {
            get {
                // The rotation matrix entries that Ry * Rx * Rz leaves simple.
                float m02 = 2f * (x * z + w * y);
                float m22 = 1f - 2f * (x * x + y * y);
                float m10 = 2f * (x * y + w * z);
                float m11 = 1f - 2f * (x * x + z * z);
                float m12 = 2f * (y * z - w * x);
                double pitch;
                double yaw;
                double roll;
                if (Math.Abs(m12) < 0.999999f) {
                    pitch = Math.Asin(-m12);
                    yaw = Math.Atan2(m02, m22);
                    roll = Math.Atan2(m10, m11);
                } else {
                    // Looking straight up or down: yaw and roll turn about the same axis, so roll
                    // is taken as zero and the whole turn goes to yaw.
                    float m00 = 1f - 2f * (y * y + z * z);
                    float m20 = 2f * (x * z - w * y);
                    pitch = m12 < 0f ? Math.PI / 2 : -Math.PI / 2;
                    yaw = Math.Atan2(-m20, m00);
                    roll = 0;
                }
                return new Vector3(WrapDegrees(pitch), WrapDegrees(yaw), WrapDegrees(roll));
            }
        }

        // Turns z degrees about forward, then x about right, then y about up.
        public static Quaternion Euler(float x, float y, float z) {
            return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
        }

        public static Quaternion Euler(Vector3 euler) {
            return Euler(euler.x, euler.y, euler.z);
        }

        // A zero axis gives identity.
        public static Quaternion AngleAxis(float angle, Vector3 axis) {
            Vector3 unitAxis = axis.normalized;
            if (unitAxis == Vector3.zero) {
                return identity;
            }
            double half = angle * Mathf.Deg2Rad * 0.5;
            float s = (float)Math.Sin(half);
            return new Quaternion(unitAxis.x * s, unitAxis.y * s, unitAxis.z * s, (float)Math.Cos(half));
        }

        public static Quaternion LookRotation(Vector3 forward) {
            return LookRotation(forward, Vector3.up);
        }

        // The rotation that takes forward to the given direction and keeps up as near to upwards
        // as it can. A zero direction gives identity; a direction along upwards turns the shortest
        // way from forward.
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) {
            Vector3 zAxis = forward.normalized;
            if (zAxis == Vector3.zero) {
                return identity;
            }
            Vector3 xAxis = Vector3.Cross(upwards, zAxis);
            if (xAxis.sqrMagnitude < 1e-12f) {
                return FromToRotation(Vector3.forward, zAxis);
            }
            xAxis = xAxis.normalized;
            Vector3 yAxis = Vector3.Cross(zAxis, xAxis);
            return FromBasis(xAxis, yAxis, zAxis);
        }

        public void SetLookRotation(Vector3 view, Vector3 up) {
            this = LookRotation(view, up);
        }

        // The shortest rotation that turns fromDirection onto toDirection. A zero vector gives
        // identity; opposite vectors turn half a circle about an axis square to fromDirection.
        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection) {
            Vector3 from = fromDirection.normalized;
            Vector3 to = toDirection.normalized;
            if (from == Vector3.zero || to == Vector3.zero) {
                return identity;
            }
            float dot = Vector3.Dot(from, to);
            if (dot < -0.999999f) {
                Vector3 axis = Vector3.Cross(Vector3.right, from);
                if (axis.sqrMagnitude < 1e-6f) {
                    axis = Vector3.Cross(Vector3.up, from);
                }
                axis = axis.normalized;
                return new Quaternion(axis.x, axis.y, axis.z, 0f);
            }
            // Half the angle: the sum of identity and the double-angle quaternion (cross, dot).
            Vector3 cross = Vector3.Cross(from, to);
            return Normalize(new Quaternion(cross.x, cross.y, cross.z, 1f + dot));
        }

        public static Quaternion Inverse(Quaternion rotation) {
            float norm = rotation.x * rotation.x + rotation.y * rotation.y + rotation.z * rotation.z + rotation.w * rotation.w;
            if (norm <= 0f) {
                return identity;
            }
            return new Quaternion(-rotation.x / norm, -rotation.y / norm, -rotation.z / norm, rotation.w / norm);
        }

        // Blends straight between a and b (on the shorter arc) and normalizes; t is clamped to 0..1.
        public static Quaternion Lerp(Quaternion a, Quaternion b, float t) {
            t = Mathf.Clamp01(t);
            float sign = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0f ? -1f : 1f;
            float u = 1f - t;
            float v = t * sign;
            return Normalize(new Quaternion(a.x * u + b.x * v, a.y * u + b.y * v, a.z * u + b.z * v, a.w * u + b.w * v));
        }

        // lhs * rhs turns by rhs first, then by lhs.
        public static Quaternion operator *(Quaternion lhs, Quaternion rhs) {
            return new Quaternion(
                lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
                lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
                lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
        }

        // The all-zero quaternion (a new Quaternion()) leaves the point as it is.
        public static Vector3 operator *(Quaternion rotation, Vector3 point) {
            // v + w t + u x t, with u the vector part and t = 2 (u x v).
            Vector3 u = new Vector3(rotation.x, rotation.y, rotation.z);
            Vector3 t = 2f * Vector3.Cross(u, point);
            return point + rotation.w * t + Vector3.Cross(u, t);
        }

        public override string ToString() {
            return string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
        }

        private static Quaternion Normalize(Quaternion q) {
            float length = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            if (length < 1e-9f) {
                return identity;
            }
            return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
        }

        // The rotation whose matrix has the given unit axes as columns.
        private static Quaternion FromBasis(Vector3 xAxis, Vector3 yAxis, Vector3 zAxis) {
            float m00 = xAxis.x, m01 = yAxis.x, m02 = zAxis.x;
            float m10 = xAxis.y, m11 = yAxis.y, m12 = zAxis.y;
            float m20 = xAxis.z, m21 = yAxis.z, m22 = zAxis.z;
            float trace = m00 + m11 + m22;
            Quaternion q;
            // Divides by the largest of w, x, y, z to keep the result accurate.
            if (trace > 0f) {
                float s = (float)Math.Sqrt(trace + 1f) * 2f;
                q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
            } else if (m00 > m11 && m00 > m22) {
                float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
                q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            } else if (m11 > m22) {
                float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
                q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
            } else {
                float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
                q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
            }
            return Normalize(q);
        }

        private static float WrapDegrees(double radians) {
            float degrees = (float)(radians * (180.0 / Math.PI)) % 360f;
            // Zero, -0 and a tiny negative angle that rounds up to 360 all come out as 0.
            if (degrees <= 0f) {
                degrees += 360f;
            }
            return degrees >= 360f ? 0f : degrees;
        }
    }
}
