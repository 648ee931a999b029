/*
 * Keeps the real time of the last touch that began and reports whether more than 10 seconds have
 * passed since then.
 */
using UnityEngine;

namespace Obbenor.Game
{
    namespace Unity
    {
        public static class LastClickTime
        {
            static float time = 0;

            const float inactivityThresholdSec = 10;

            public static void UpdateClickTime()
            {
                time = Time.realtimeSinceStartup;
            }

            public static bool InactivityExceededThreshold()
            {
                // Before any touch the time is still zero, so no inactivity is reported.
                if (Mathf.Approximately(time, 0))
                    return false;

                // A last touch at 100 s and a current time of 111 s give true.
                return (Time.realtimeSinceStartup - time) > inactivityThresholdSec;
            }
        }
    }
}
