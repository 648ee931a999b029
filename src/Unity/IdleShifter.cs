/*
 * Starts the entered animation state at a random offset on layer 0, once per behaviour instance. A
 * static seed increases with every shift, so each instance draws from a different random sequence.
 */
using UnityEngine;

namespace Obbenor.Game.Unity
{
    public class IdleShifter : StateMachineBehaviour
    {

        static int nextSeed = 1;
        bool shifted = false;
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {

            if (!shifted)
            {
                shifted = true;

                System.Random rand = new System.Random(nextSeed++);
                float randomOffset = (float)rand.NextDouble() * stateInfo.length;
                animator.Play(stateInfo.shortNameHash, 0, randomOffset);
            }
        }

    }
}
