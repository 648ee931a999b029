using System.Collections;
using UnityEngine;

namespace Obbenor.Game.Unity
{
    /// <summary>
    /// Cuts an attack animation whose reach is drawn in the clip (a spray, a blast) to the weapon's
    /// range: the clip's start event sets the animator's transition trigger once the early-out
    /// time has passed. Without an early-out time the clip runs to its end.
    /// </summary>
    public class AnimationEventTransitioner : MonoBehaviour
    {
        public string TransitionTrigger;
        /// <summary>
        /// Seconds of the clip for each metre of reach.
        /// </summary>
        public float SecondsPerMeter;

        private float earlyOutTime = -1f;

        public void SetEarlyOutTimeByRange(float range)
        {
            earlyOutTime = range * SecondsPerMeter;
        }

        /// <summary>
        /// Animation event at the start of the attack clip.
        /// </summary>
        public void OnAttackStart()
        {
            if (earlyOutTime >= 0f)
            {
                StartCoroutine(TransitionAfter(earlyOutTime));
            }
        }

        private IEnumerator TransitionAfter(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            GetComponent<Animator>().SetTrigger(TransitionTrigger);
        }
    }
}
