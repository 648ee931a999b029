/*
 * Frame-driven interval checks: each call adds Time.deltaTime to a caller-owned accumulator and
 * reports whether the interval has elapsed. The two versions differ only in how they treat the
 * overshoot.
 */
using UnityEngine;

namespace Obbenor.Game.Util {
    public class UpdateTime {
        /// <summary>
        /// 會保留超過referenceTime的餘數
        /// </summary>
        public static bool UpdateTimeAccurately(float referenceTime, ref float currentTime) {
            currentTime += Time.deltaTime;
            if (currentTime >= referenceTime) {
                // For example, interval 1, accumulator 0.95 and delta 0.1 reach 1.05, so the call
                // returns true and leaves 0.05.
                currentTime -= referenceTime;
                return true;
            }
            return false;
        }
        /// <summary>
        /// 不會保留餘數，直接歸零
        /// </summary>
        public static bool UpdateTimeInaccurately(float referenceTime, ref float currentTime) {
            currentTime += Time.deltaTime;
            if (currentTime >= referenceTime) {
                currentTime = 0;
                return true;
            }
            return false;
        }
    }
}
