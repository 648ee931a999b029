/*
 * Passes an animation-finished call, together with the animation name, to a serializable
 * UnityEvent whose listeners can be set in the inspector.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Obbenor.Game.Unity
{				
	public class AnimatorCallback : MonoBehaviour
	{
		[Serializable]
		public class FinishCallback : UnityEvent<string>
		{
		}

		public FinishCallback AnimationFinishCallback;

		public void OnAnimationFinish(string animationName)
		{
			if (AnimationFinishCallback != null)
			{
				AnimationFinishCallback.Invoke(animationName);
			}
		}
	}
}
