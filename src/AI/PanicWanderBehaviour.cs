/*
 * Runs its own WanderBehaviour instance and, only when that wander acts, raises the pawn's speed.
 */
using Obbenor.Game.World;

namespace Obbenor.Game.AI
{
	/// <summary>
	/// Wanders like WanderBehaviour, but at a faster pace.
	/// </summary>
	public class PanicWanderBehaviour : PawnBehaviour
	{
		private WanderBehaviour wanderBehaviour;

		public PanicWanderBehaviour(WorldEngine worldEngine) : base(worldEngine)
		{
			wanderBehaviour = new WanderBehaviour(worldEngine);
		}

		protected override bool DoAction(Pawn actingPawn)
		{
			bool runningAway = wanderBehaviour.RunAction(actingPawn);
			if (runningAway)
			{
				// Sets speed halfway between normal and running speed, so a RunSpeedMultiplier of
				// 2 gives 1.5.
				actingPawn.PawnController.BehaviourSpeedMultiplier = 1 + (actingPawn.RunSpeedMultiplier - 1)/2.0f;
			}

			return runningAway;
		}
	}
}
