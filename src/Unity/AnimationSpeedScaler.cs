using UnityEngine;

/*
This conroller is just the data structure to control the ccurrent animation graph
*/

namespace Obbenor.Game.Unity
{
	/// <summary>
	/// Scales animator speed by movement state and world speed.
	/// </summary>
	public class AnimationSpeedScaler : MonoBehaviour
	{
		public float WalkAnimationSpeedMultiplier = 1f;
        public float RunAnimationSpeedMultiplier = 1f;
	    // Might be not required but at any given time needed to be used
	    public float WalkValueLimit = 2.9f;
        public float worldSpeedModifier = 1f;
		private Animator currentAnimator;
		private float moveSpeed;

		void Start()
		{
			currentAnimator = GetComponent<Animator>();
		}

		void Update()
		{
			// Recomputes only when MoveSpeed changes or SetWorldSpeedMultiplier is called.
			if (currentAnimator.GetFloat("MoveSpeed") != moveSpeed)
			{
				moveSpeed = currentAnimator.GetFloat("MoveSpeed");
			    if (moveSpeed == 0)
			    {
			        //for Idle state
			        currentAnimator.speed = worldSpeedModifier;
			    }
			    else
			    {
			        // Below WalkValueLimit the walk multiplier is used, e.g. 2.0 with walk 1.2 and
			        // world 2 gives speed 2.4.
			        currentAnimator.speed = (moveSpeed < WalkValueLimit ? WalkAnimationSpeedMultiplier : RunAnimationSpeedMultiplier) * worldSpeedModifier;
			    }
			}
		}

		public void SetWorldSpeedMultiplier(float worldSpeedMultiplier)
		{
            worldSpeedModifier = worldSpeedMultiplier;
            moveSpeed = float.NaN;
		}
	}
}
