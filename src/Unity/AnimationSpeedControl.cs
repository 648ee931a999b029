/*
 * Advances a pawn's Animator by a small fixed step. It logs an error and does nothing when the
 * Animator is missing or the object is not a Pawn.
 */
namespace Obbenor.Game.Unity
{
	using UnityEngine;
	using Obbenor.Game.IOC;
	using Obbenor.Game.Util;
	using Obbenor.Game.World;

	public class AnimationSpeedControl : MonoBehaviour
	{
		private static Context context
		{
			get { return MainContext.Instance; }
		}
		
		private ILoggerHandler logger
		{
			get { return context.GetInstance<ILoggerHandler>(true); }
		}
		
		public void SetAnimationSpeed(WorldObject worldObject)
		{
			var animator = GetComponent<Animator>();
			if (animator == null)
			{
				logger.LogError("AnimationSpeedControl component cannot find Animator component");
				return;
			}
			var pawn = worldObject as Pawn;
			if (pawn == null)
			{
				logger.LogError("AnimationSpeedControl component cannot be used on a non-pawn");
				return;
			}
			// Steps the Animator forward by 0.01 seconds immediately, rather than waiting for the
			// next frame.
			animator.Update(0.01f);
		}
	}
}
