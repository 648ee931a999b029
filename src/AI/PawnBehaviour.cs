/*
 * Defines the shared base for pawn AI behaviours and a factory that maps a Priority value to a new
 * behaviour instance. A caller drives a behaviour by calling RunAction once per update; it
 * forwards to the subclass's DoAction and records whether the behaviour is still running.
 * Subclasses read services such as random numbers, static data and logging through properties that
 * query the world engine's Context. The base also offers shared helpers for attacking or
 * approaching a target, filtering targets by the pawn's preferred target type, choosing a spot
 * around a building and finding the nearest removed wall.
 */
using System.Collections.Generic;
using Obbenor.Game.Core;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using Obbenor.Game.World;

//------------------------------------------------------------------------------------------------
namespace Obbenor.Game.AI {
	
//------------------------------------------------------------------------------------------------
public abstract class PawnBehaviour {
	public PawnBehaviour(WorldEngine worldEngine) {
		this.worldEngine = worldEngine;
	}

	/// <summary>
	/// Each of these properties asks the Context again on every access; nothing is cached in the
	/// behaviour.
	/// </summary>
	protected Context context { get { return worldEngine.Context; } }
	protected ApoRandom rand { get { return context.GetInstance<ApoRandom>(); } }
	protected Data.IStaticDataModel staticData { get { return context.GetInstance<Data.IStaticDataModel>(); } }
	protected ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(); } }
	protected Core.AssignmentManager assignmentManager
	{
		get { return context.GetInstance<Core.AssignmentManager>(); }
	}

	/// <summary>
	/// Subclasses may set this to true; RunAction clears it once DoAction reports that the
	/// behaviour has finished.
	/// </summary>
	public bool FastUpdatesEnabled { get; protected set; } 

	/// <summary>
	/// Returns a fresh behaviour on every call, so no state carries over between pawns. None, every
	/// DEPRECATED entry and any value not listed give null, and callers must handle that.
	/// </summary>
	public static PawnBehaviour GetAiAction(WorldEngine worldEngine, Priority priority) {
		switch (priority) {
			case Priority.WanderRandomly:			return new WanderBehaviour(worldEngine);
			case Priority.AttackNearestEnemy:		return new AttackNearestEnemyBehaviour(worldEngine);
			case Priority.AttackPotentialAttackers:	return new AttackPotentialAttackerBehaviour(worldEngine);
			case Priority.DEPRECATED1:				return null;
			case Priority.HelpFriendsInDanger:		return new HelpFriendsInDangerBehaviour(worldEngine);
			case Priority.DefendSelf:				return new DefendSelfBehaviour(worldEngine);
			case Priority.FleeFromAttackers:		return new FleeFromAttackersBehaviour(worldEngine);
			case Priority.DEPRECATED7:				return null;
			case Priority.AttackNearestBuilding:	return new AttackNearestBuildingBehaviour(worldEngine);
			case Priority.AttackNearestEnemyOrBuilding: return new AttackNearestEnemyOrBuildingBehaviour(worldEngine);
			case Priority.GoToNearestPreferredTarget:	return new GoToNearestPreferredTargetBehaviour(worldEngine);
			case Priority.ReleasePassengers:		return new ReleasePassengersBehaviour(worldEngine);
			case Priority.HealAllies:				return new HealAlliesBehaviour(worldEngine);
			case Priority.OccupyHQ:					return new OccupyHqBehaviour(worldEngine);
			case Priority.GoToAttackingWarTruck:	return new GoToAttackingWarTruckBehaviour(worldEngine);
			case Priority.MoveAcrossTown:			return new MoveToNorthOrEastBehaviour(worldEngine);
			case Priority.None: 					return null;
			case Priority.DEPRECATED5:				return null;
			case Priority.BeAttractedToFlare:		return new BeAttractedToFlareBehaviour(worldEngine);
			case Priority.DEPRECATED2:				return null;
			case Priority.RamWall:					return new RamWallBehaviour(worldEngine);
			case Priority.DEPRECATED3:				return null;
			case Priority.DEPRECATED4:				return null;
			case Priority.HomeSiteBehaviour:		return new HomeSiteBehaviour(worldEngine);
			case Priority.BuilderBehaviour:			return new BuilderBehaviour(worldEngine);
			case Priority.BeAttractedByTrap:		return new BeAttractedByTrapBehaviour(worldEngine);
			case Priority.ReasignBuilding:			return new ReasignBuildingBehaviour(worldEngine);
			case Priority.DefendHQ:					return new DefendHqBehaviour(worldEngine);
			case Priority.BuffAllyBehaviour:		return new BuffAllyBehaviour(worldEngine);
			case Priority.CargoShoot:				return new CargoShootBehaviour(worldEngine);
			case Priority.FlyToPosition:			return new FlyToPositionBehaviour(worldEngine);
			case Priority.PanicWander:				return new PanicWanderBehaviour(worldEngine);
			case Priority.EatZombie:				return new EatZombieBehaviour(worldEngine);
			case Priority.DEPRECATED8:				return null;
			case Priority.GetIntoSite:				return new GetIntoSiteBehaviour(worldEngine);
			default:								return null;
		}
	}

	/// <summary>
	/// Each member has an explicit number, so a name keeps its value no matter where it is
	/// declared; AttackNearestEnemyOrBuilding is 27 even though it is listed after DefendHQ.
	/// </summary>
	public enum Priority {
		WanderRandomly = 0,
		AttackNearestEnemy = 1,
		AttackPotentialAttackers = 2,
		DEPRECATED1 = 3,
		HelpFriendsInDanger = 4,
		DefendSelf = 5,
		FleeFromAttackers = 6,
		DEPRECATED7 = 7,
		AttackNearestBuilding = 8,
		GoToNearestPreferredTarget = 9,
		ReleasePassengers = 10,
		HealAllies = 11,
		OccupyHQ = 12,
		GoToAttackingWarTruck = 13,
		MoveAcrossTown = 14,
		None = 15,
		DEPRECATED5 = 16,
		BeAttractedToFlare = 17,
		DEPRECATED2 = 18,
		RamWall = 19,
		DEPRECATED3 = 20,
		DEPRECATED4 = 21,
		HomeSiteBehaviour = 22,
		BuilderBehaviour = 23,
		BeAttractedByTrap = 24,
		ReasignBuilding = 25,
		DefendHQ = 26,
		AttackNearestEnemyOrBuilding = 27,
		BuffAllyBehaviour = 28,
		CargoShoot = 29,
		FlyToPosition = 30,
		PanicWander = 31,
		EatZombie = 32,
		DEPRECATED8 = 33,
		GetIntoSite = 34,
	}

	public enum PreferredTargetType {
		AnyEnemyObject,
		Wall,
		EnemyBuilding,
		EnemyDefensiveBuilding,
		Resource,
		Trap,
		EnemyPawn,
		EnemyPawnDuplicated,
		FriendlyUnit,
		ResourceBuilding,
	}

	/// <summary>
	/// A false result from DoAction marks the behaviour as finished and also turns fast updates
	/// off.
	/// </summary>
	public bool RunAction(Pawn actingPawn) {
		isRunning = DoAction(actingPawn);
		if (!isRunning) {
			FastUpdatesEnabled = false;
		}
		return isRunning;
	}

	public virtual void Reset() {
		isRunning = false;
		FastUpdatesEnabled = false;
	}


	protected abstract bool DoAction(Pawn actingPawn);

	/// <summary>
	/// Returns false when the pawn can neither hit the target nor is allowed to move towards it, or
	/// when canBreakWalls is false and the path to the target crosses a blocked node; otherwise
	/// returns true. StartAttack is still called even when no weapon can reach the target.
	/// </summary>
	protected bool TryToAttackTarget(Pawn actingPawn, WorldObject targetObject, bool moveToAttack, bool stopMovingWhenAttacking = true, bool canBreakWalls = true) {

		// The second argument is true only when this target is the same one a weapon last reached.
		Weapon weaponToHitTarget = actingPawn.GetWeaponToHitTarget(targetObject, targettedObject == targetObject);

		// Cant hit target, stop attacking and (maybe) move towards target
		if (weaponToHitTarget == null && !moveToAttack) {
			actingPawn.Controller.StopAttack();
			return false;
		}
		actingPawn.Controller.StartAttack(targetObject, weaponToHitTarget);
		if (weaponToHitTarget != null) {
			targettedObject = targetObject;
			if (stopMovingWhenAttacking)
				actingPawn.PawnController.NavManager.Stop();
		} else {
			// No weapon reaches the target yet, so the pawn walks to the point on the target
			// closest to itself.
			Vec2 targetPos = targetObject.GetClosestPointOnObject(actingPawn.Position);
			if (!canBreakWalls) {
				// This path search runs only when wall breaking is disallowed; a blocked node on
				// the path causes a false return, but StartAttack has already been issued.
				var path = AStarSolver.FindPath(worldEngine.World.NavGrid, actingPawn.Position, targetPos, MeshRegion.ExpensiveWallsTraversalCostMultiplier);
				if (path.Find((node) => { return node.Blocked; }) != null) {
					return false;
				}
			}
			actingPawn.PawnController.NavManager.MoveToTarget(targetPos);
			// Clearing the stored target means the next call passes false as the second argument
			// to GetWeaponToHitTarget.
			targettedObject = null;
		}
		return true;
	}

	/// <summary>
	/// Wall, Resource and ResourceBuilding accept matching structures of any team. Each cast to
	/// Structure comes after an IsStructure check in the same &amp;&amp; chain, so short-circuiting
	/// protects it.
	/// </summary>
	protected bool IsPreferredTarget(Pawn actingPawn, WorldObject worldObj) {
		// AnyEnemyObject accepts any enemy object; EnemyPawn and EnemyPawnDuplicated accept enemy
		// pawns only. FriendlyUnit compares teams rather than enemy status.
		switch (actingPawn.PawnController.PreferredTarget) {
			case PreferredTargetType.AnyEnemyObject:
				return actingPawn.IsEnemyToward(worldObj);
			case PreferredTargetType.Wall:
				return worldObj.IsStructure() && ((Structure) worldObj).IsWall();
			case PreferredTargetType.EnemyBuilding:
				return actingPawn.IsEnemyToward(worldObj) &&
					worldObj.IsStructure() && ((Structure) worldObj).IsBuilding(true);
			case PreferredTargetType.EnemyDefensiveBuilding:
				return actingPawn.IsEnemyToward(worldObj) &&
					worldObj.IsStructure() && ((Structure) worldObj).HasTag(Core.StructureTag.Defence);
			case PreferredTargetType.Resource:
				return worldObj.IsStructure() && ((Structure) worldObj).HasAnyTag(
						new[] {Core.StructureTag.ResourceGeneration, Core.StructureTag.ResourceStorage});
			case PreferredTargetType.Trap:
				return actingPawn.IsEnemyToward(worldObj) &&
					worldObj.IsStructure() && ((Structure) worldObj).HasTag(Core.StructureTag.Trap);
			case PreferredTargetType.EnemyPawn:
				return worldObj.IsPawn() && actingPawn.IsEnemyToward(worldObj);
			case PreferredTargetType.EnemyPawnDuplicated:
				return worldObj.IsPawn() && actingPawn.IsEnemyToward(worldObj);
			case PreferredTargetType.FriendlyUnit:
				return worldObj.IsPawn() && 
				       worldObj.Team == actingPawn.Team;
			case PreferredTargetType.ResourceBuilding:
				return worldObj.IsStructure() && ((Structure)worldObj).HasResource();
			default:
				return false;
		}
	}

	/// <summary>
	/// Returns a point just outside the building in a random direction: it projects a point 10
	/// units out onto the building and moves nearDist further out. The loop repeats while that
	/// point is below or left of the building min point plus offsetMinPoint. After 101 attempts in
	/// total it gives up and returns the last sample even if that sample still falls on the wrong
	/// side.
	/// </summary>
	protected Vec2 GetMovePositionAroundBuilding(Pawn actingPawn, Structure building, float nearDist = 0.1f, Vec2 offsetMinPoint = new Vec2()) {
		Vec2 pos = new Vec2();
		int loopLimiter = 100;
		Vec2 minPoint = worldEngine.GetBuildingMinPoint();
		minPoint = minPoint + offsetMinPoint;
		do {

			// Pick a random direction
			var dir = new Vec2(rand.NextFloat() * 2f - 1f, rand.NextFloat() * 2f - 1f);

			dir.Normalize();
			pos = building.GetClosestPointOnObject(building.Position + dir * 10f);
			pos = pos + nearDist * dir;
			// Check if its outside site (with some offset)
		} while (loopLimiter-- > 0 && (pos.x < minPoint.x || pos.y < minPoint.y));

		return pos;
	}

	/// <summary>
	/// A pawn counts as outside if either coordinate is below the building min point, so x below
	/// min.x is enough by itself.
	/// </summary>
	protected bool IsPawnOutsideSite(Pawn actingPawn) {
		// Assuming site is in upper right corner (and entrance is in lower left corner)
		Vec2 minPoint = worldEngine.GetBuildingMinPoint();
		return actingPawn.Position.x < minPoint.x || actingPawn.Position.y < minPoint.y;
	}

	/// <summary>
	/// Only removed structures that carry the Wall tag are considered, and the nearest one is
	/// chosen by squared distance. Returns null when there are none.
	/// </summary>
	protected Structure GetNearestBrokenWall(Pawn actingPawn) {
		IEnumerator<Structure> structures = worldEngine.World.GetRemovedStructures();
		Structure wallStructure = null;
		float minSqrMag = float.MaxValue;
		while (structures.MoveNext()) {
			if (structures.Current.HasTag(Core.StructureTag.Wall)) {
				if ((actingPawn.Position - structures.Current.Position).sqrMagnitude < minSqrMag) {
					minSqrMag = (actingPawn.Position - structures.Current.Position).sqrMagnitude;
					wallStructure = structures.Current;
				}
			}
		}
		return wallStructure;
	}

	protected WorldEngine worldEngine;

	protected bool isRunning;
	/// <summary>
	/// Records the last target a weapon could reach, which TryToAttackTarget uses to tell
	/// GetWeaponToHitTarget whether the target has changed.
	/// </summary>
	private WorldObject targettedObject;
}

}
