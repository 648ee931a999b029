/*
 * Drives a ghost animation by writing a random variant number from 1 to 3 into the animator's
 * RandomCount integer. This happens on enable and each time OnAnimationFinished is called, and the
 * number avoids repeating the previous one.
 */
using UnityEngine;

namespace Obbenor.Game.Unity
{
    public class HalloweenGhost : MonoBehaviour
    {
        ///////////////////////////////////////////////////////////////////////
        // Editor Prop
        ///////////////////////////////////////////////////////////////////////
        #region Editor Prop
        public Animator GhostAnimator;
        private const string RandomCountId = "RandomCount";
        #endregion Editor Prop

        ///////////////////////////////////////////////////////////////////////
        // Prop
        ///////////////////////////////////////////////////////////////////////
        #region Prop
        private const string Flying1 = "flying_ghost_001";
        private const string Flying2 = "flying_ghost_002";
        private const string Flying3 = "flying_ghost_003";
        private const int MinCountNumber = 1;
        private const int MaxCountNumber = 3;
        private int lastRandomNumber = MinCountNumber;
        #endregion Prop

        ///////////////////////////////////////////////////////////////////////
        // Core Functionality
        ///////////////////////////////////////////////////////////////////////
        #region Core Functionality
        void OnEnable()
        {
            OnAnimationFinished();
        }

        public void OnAnimationFinished()
        {
            int randomCount = MinCountNumber;
            int retryCount = 50;

            // avoid duplicate random number
            randomCount = UnityEngine.Random.Range(MinCountNumber, MaxCountNumber + 1);
            // Range with integer arguments excludes the maximum, hence the + 1. This rerolls while
            // the number matches the last one, up to 50 times. For example, when the last number
            // is 2, it rerolls until it gets 1 or 3.
            for (int i = 0; i < retryCount && randomCount == lastRandomNumber; randomCount = UnityEngine.Random.Range(MinCountNumber, MaxCountNumber + 1),i++)
            {
            }

            GhostAnimator.SetInteger(RandomCountId, randomCount);
            // Stored so that the next call avoids this number. It starts at MinCountNumber, so the
            // first pick on enable avoids 1.
            lastRandomNumber = randomCount;
        }
        #endregion Core Functionality
    }
}
