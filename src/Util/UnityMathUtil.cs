using UnityEngine;

namespace Obbenor.Game.Util {
    public class UnityMathUtil {
        /// <summary>
        /// Nested lerps evaluate the curve. Vector3.Lerp clamps t to 0..1. At t = 0.5 the point is
        /// 0.25 start + 0.5 curve + 0.25 end.
        /// </summary>
        public static Vector3 QuadBazierCurve(Vector3 start, Vector3 curve, Vector3 end, float t) {
            Vector3 firstLine = Vector3.Lerp(start, curve, t);
            Vector3 secondLine = Vector3.Lerp(curve, end, t);
            return Vector3.Lerp(firstLine, secondLine, t);
        }

        public static Vector3 CubeBazierCurve(Vector3 start, Vector3 curve1, Vector3 curve2, Vector3 end, float t) {
            Vector3 firstQuad = QuadBazierCurve(start, curve1, curve2, t);
            Vector3 secondQuad = QuadBazierCurve(curve1, curve2, end, t);
            return Vector3.Lerp(firstQuad, secondQuad, t);
        }
        
        /// <summary>
        /// Get float value floored to specific units like value " 1232.123 " with units " 2 " will be return "1232.12"
        /// </summary>
        /// <param name="value"> Original float value </param>
        /// <param name="units"> Number of units, values less than 1 return the original value </param>
        public static float Floor(float value, int units) {
            if (units < 1) {
                return value;
            }
            // Flooring is toward negative infinity: -1.234 with 2 units gives -1.24.
            float tempPow = Mathf.Pow(10, units);
            float result = value * tempPow;
            result = Mathf.Floor(result) / tempPow;
            return result;
        }
    }
}
