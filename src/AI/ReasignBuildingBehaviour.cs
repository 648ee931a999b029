/*
 * Sends a pawn that has an assignment to the nearest living structure of its own Category that has
 * at least one free slot, and prefers finished structures over ones under construction. The pawn
 * moves at run speed to the structure's entrance, or to the closest point on it, and when it
 * arrives it occupies the structure and the structure receives its ability bonuses.
 */
using Obbenor.Game.IOC;
using Obbenor.Game.World;

//------------------------------------------------------------------------------------------------
namespace Obbenor.Game.AI {
//------------------------------------------------------------------------------------------------

public class ReasignBuildingBehaviour : PawnBehaviour {

	public ReasignBuildingBehaviour(WorldEngine worldEngine) : base(worldEngine) {
	}

	protected override bool DoAction(Pawn actingPawn) {
		Data.AssignmentUserData assignment = assignmentManager.GetPersonsCurrentAssignment(worldEngine.SiteUserData, actingPawn.Id);
		if (assignment == null) {
			// A pawn without an assignment ends the behaviour right away.
			return false;
		}

		Structure closestBuildingWithSlots = null;
		Structure closestBuildingUnderConstructionWithSlots = null;

		var structures = worldEngine.World.GetStructures();
		float minSqrMagNoBuild = float.MaxValue;
		float minSqrMagBuild = float.MaxValue;
		while (structures.MoveNext()) {

			var structure = structures.Current;
			if (structure == null) {
				continue;
			}

			// Get structures that are not dead (it is not used in RemovedStructures)
			if (!structure.IsAlive() || structure.Health <= 0) {
				continue;
			}

			Structure structureWithSlots = structure;

			// If they have free slots, they are candidates to be the nearest
			if (structureWithSlots.GetFreeSlots() >= 1 && structureWithSlots.Category == actingPawn.Category) {
				float sqrMag = (actingPawn.Position - structureWithSlots.Position).sqrMagnitude;
				// Finished and under-construction candidates are tracked separately, each keeping
				// its own nearest distance.
				if (sqrMag < minSqrMagNoBuild && !structureWithSlots.IsUnderConstruction) {
					minSqrMagNoBuild = sqrMag;
					closestBuildingWithSlots = structureWithSlots;
				}

				if (sqrMag < minSqrMagBuild && structureWithSlots.IsUnderConstruction) {
					minSqrMagBuild = sqrMag;
					closestBuildingUnderConstructionWithSlots = structureWithSlots;
				}

			}

		}


		// If there is no structures with slots, return false
		if (closestBuildingWithSlots == null && closestBuildingUnderConstructionWithSlots == null)
			return false;

		// Force take what exists first
		if (closestBuildingWithSlots == null) {
			closestBuildingWithSlots = closestBuildingUnderConstructionWithSlots;
		}

		Vec2 targetBuildingPos = closestBuildingWithSlots.HasEntrancePosition ? closestBuildingWithSlots.GetEntrancePosition() : closestBuildingWithSlots.GetClosestPointOnObject(actingPawn.Position);
		actingPawn.PawnController.NavManager.MoveToTarget(targetBuildingPos);
		// Move order and run speed are sent again on every tick while the pawn walks.
		actingPawn.PawnController.BehaviourSpeedMultiplier = actingPawn.RunSpeedMultiplier;

		if (actingPawn.PawnController.NavManager.Arrived()) {
			closestBuildingWithSlots.Occupy(actingPawn, true);
			closestBuildingWithSlots.SetBonusInCombat(actingPawn.RefugeeAbilityDataList, actingPawn.RefugeeLegendaryAbilityDataList);
		}

		// The result stays true even after occupying, so the behaviour ends only when a later tick
		// finds no assignment or no structure with a free slot.
		return true;
	}

}

}
