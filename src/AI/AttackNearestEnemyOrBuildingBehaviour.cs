/*
 * Chooses between attacking the nearest enemy pawn and the nearest enemy structure, reusing one
 * instance of each single-target behaviour for both the search and the action. DoAction holds back
 * pawns outside the site, asks both helpers for a candidate, and picks one by preference and then
 * by distance. The choice goes through AttackPawn or AttackBuilding, which record it in
 * previousTarget, so the targeting effect is shown only when a successful attack switches to a new
 * target.
 */
namespace Obbenor.Game.AI
{
	using Obbenor.Game.World;

	public class AttackNearestEnemyOrBuildingBehaviour : PawnBehaviour
	{
		private AttackNearestEnemyBehaviour attackEnemyBehaviour;
		private AttackNearestBuildingBehaviour attackBuildingBehaviour;
		
		private WorldObject previousTarget = null;

		public AttackNearestEnemyOrBuildingBehaviour(WorldEngine worldEngine) : base (worldEngine)
		{
			attackEnemyBehaviour = new AttackNearestEnemyBehaviour(worldEngine);
			attackBuildingBehaviour = new AttackNearestBuildingBehaviour(worldEngine);
		}

		protected override bool DoAction(Pawn actingPawn)
		{
			// Outside the site, do nothing while all walls are intact,
			// or while the nearest broken wall is far away.
			if (IsPawnOutsideSite(actingPawn))
			{
				if (worldEngine.World.AllWallsInTact)
				{
					return false;
				}
				else
				{
					Structure nearestWallComponent = GetNearestBrokenWall(actingPawn);
					// The sight range is halved and then squared so it can be compared with a
					// squared distance. For example, a range of 20 gives a limit of 100, so a
					// broken wall 11 units away (121) makes the pawn wait.
					if ((nearestWallComponent.Position - actingPawn.Position).sqrMagnitude > System.Math.Pow(actingPawn.GetSightRangeStructure() / 2, 2))
					{
						return false;
					}
				}
			}

			Pawn targetPawn = attackEnemyBehaviour.GetEnemyToAttack(actingPawn);
			Structure targetStructure = attackBuildingBehaviour.GetNearestStructureToAttack(actingPawn);
			float distanceToPawn = targetPawn != null ? (targetPawn.Position - actingPawn.Position).sqrMagnitude : float.MaxValue;
			float distanceToStruct = targetStructure != null ? (targetStructure.Position - actingPawn.Position).sqrMagnitude : float.MaxValue;
			bool preferredPawn = actingPawn.PawnController.PreferredTarget == PawnBehaviour.PreferredTargetType.EnemyPawn || actingPawn.PawnController.PreferredTarget == PawnBehaviour.PreferredTargetType.EnemyPawnDuplicated; 
			bool preferredBuilding = actingPawn.PawnController.PreferredTarget == PawnBehaviour.PreferredTargetType.EnemyBuilding;
			
			if (targetPawn != null && targetStructure != null)
			{
				// A pawn preference wins outright. Otherwise, unless buildings are preferred, the
				// closer candidate wins, and a tie in distance goes to the building.
				if (preferredPawn || (!preferredBuilding && distanceToPawn < distanceToStruct))
				{
					return AttackPawn(actingPawn, targetPawn);
				}
				
				return AttackBuilding(actingPawn, targetStructure);
			}
			
			if (targetPawn != null)
			{
				return AttackPawn(actingPawn, targetPawn);
			}

			if (targetStructure != null)
			{
				return AttackBuilding(actingPawn, targetStructure);
			}

			return false;
		}
		
		protected bool AttackBuilding(Pawn actingPawn, Structure building)
		{
			// Passing this behaviour's isRunning lets the building helper keep its previously
			// computed standing spot while this behaviour stays running.
			bool success = attackBuildingBehaviour.DoActionWithTargetBuilding(actingPawn, building, isRunning);
			if (success && (previousTarget != building))
			{
				SetNewTarget(building, actingPawn.PawnController.HasBeenInWarTruck);
			}
			return success;
		}
		
		protected bool AttackPawn(Pawn actingPawn, Pawn targetPawn)
		{
			bool success = attackEnemyBehaviour.DoActionWithTarget(actingPawn, targetPawn);
			if (success && (previousTarget != targetPawn))
			{
				SetNewTarget(targetPawn, actingPawn.PawnController.HasBeenInWarTruck);
			}
			return success;
		}
		
		protected void SetNewTarget(WorldObject target, bool showTargetingEffect)
		{
			previousTarget = target;
			if (showTargetingEffect)
			{
				context.GetInstance<ICombatEventHandler>(true).ShowTargetingEffect (target);
			}
		}
	}
}
