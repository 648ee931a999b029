/*
 * Drives a ramming pawn through a small state machine: it drives at the walls assigned to it,
 * breaks them all at once on arrival, then drives on through the gap before stopping. The first
 * DoAction call reads the wall list, decides whether any wall is still alive, and either targets a
 * point just short of the middle wall, with OnReachedWall hooked to the arrival event, or drives
 * past walls that are already broken. The follow-through stage builds a list of waypoints, cut
 * short in front of blocking structures, and slows the pawn as it covers the follow-through
 * distance. Ramming data and the follow-through distance come from static data, and penalties from
 * the wall's health shorten that distance.
 */
using System.Collections.Generic;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Util;
using Obbenor.Game.World;

//------------------------------------------------------------------------------------------------
namespace Obbenor.Game.AI {
//------------------------------------------------------------------------------------------------

public class RamWallBehaviour : PawnBehaviour {

	/// <summary>
	/// NotStarted changes on the first DoAction call; Ramming ends through the arrival callback,
	/// MovingToDestroyedWalls through the per-tick proximity test, and FollowingThrough once the
	/// waypoint list is empty.
	/// </summary>
	private enum State {
		NotStarted,
		Ramming,
		MovingToDestroyedWalls,
		FollowingThrough,
		Done,
	}

	private ICombatEventHandler combatEventHandler { get { return context.GetInstance<ICombatEventHandler>(); } }
	private CombatModel combatModel { get { return context.GetInstance<CombatModel>(); } }

	public RamWallBehaviour(WorldEngine worldEngine) : base(worldEngine) {
		// Set before the first DoAction and cleared by the base RunAction only when DoAction
		// returns false, that is, once the state is Done.
		FastUpdatesEnabled = true;
		RammingData data = DataUtil.GetRammingInformation();
		maxSpeedRamming = data.MaxSpeed;
		distanceDrivenBeforeSpeedUp = data.MetersBeforeSpeedUp;
		rammingInitialSpeedMultiplier = data.SpeedMultiplierBefore;
		rammingSpeedMultiplier = data.SpeedMultiplierAfter;
		isConstantSpeed = !data.Acceleration;
		// If the named constant is not found, the distance keeps the default of 4.
		DataUtil.TryGetFloatConstantWithName(staticData, CargoTruckFollowThroughDistConstName, out cargoTruckFollowThroughDistance, defaultValue: CargoTruckDefaultFollowThroughDistance);
		followThroughWayPoints = new List<Vec2>();
	}

	protected override bool DoAction(Pawn actingPawn) {
		// Runs on every tick, including the tick that returns false once the state is Done.
		actingPawn.Visible = true;
		if (state == State.NotStarted) {
			SetInitialState(actingPawn);
		}

		// if done
		if (state == State.Done) {
			return false;
		}

		// if ramming
		switch (state) {
			// In this state arrival is handled by the OnReachedWall callback, so only the speed is
			// updated here.
			case State.Ramming:
				UpdateSpeedFirstStage(actingPawn);
				break;
			case State.MovingToDestroyedWalls:
				UpdateSpeedFirstStage(actingPawn);
				// The move order is sent again on every tick, and the target is the point beyond
				// the broken walls that SetInitialState chose.
				rammingPawn.PawnController.NavManager.MoveToTarget(firstStageTargetPosition, true);
				if (IsCloseEnoughToTheWall()) {
					rammingPawn.PawnController.NavManager.Stop();
					state = State.FollowingThrough;
					InitFollowThroughStage();
				}
				break;
			case State.FollowingThrough:
				float metersDriven = (rammingPawn.Position - followThroughStartPosition).magnitude;
				float metersLeft = cargoTruckFollowThroughDistance - metersDriven;
				// Example: with a follow-through distance of 4 and 1 unit already driven, the
				// multiplier is 0.75; when no wall had to be broken the square root makes it about
				// 0.87. The result never falls below 0.1, even after the pawn passes the distance
				// and the ratio turns negative.
				float speedMultiplier = metersLeft / cargoTruckFollowThroughDistance;

				if (!hasToBreakWall)
					speedMultiplier = (float) System.Math.Pow(System.Math.Max(0f, speedMultiplier), 0.5);
				speedMultiplier = System.Math.Max(0.1f, speedMultiplier);
				rammingPawn.PawnController.BehaviourSpeedMultiplier = followThroughInitialSpeedMultiplier * speedMultiplier;

				// The pawn moves on to the next waypoint only after it has arrived at the current
				// one.
				if (actingPawn.PawnController.NavManager.Arrived()) {
					ContinueFollowThroughPath();
				}
				break;
		}

		return true;
	}

	private void SetInitialState(Pawn actingPawn) {
		spawnPosition = actingPawn.Position;
		rammingWalls = actingPawn.PawnController.WallsToDestroy;
		// The middle wall is at index Count / 2, for example index 1 of 3 or index 2 of 4. The
		// list must not be empty, because indexing an empty List throws.
		directionToWall = (rammingWalls[rammingWalls.Count / 2].Position - actingPawn.Position).normalized;
		rammingPawn = actingPawn;

		hasToBreakWall = false;
		for (int i = 0; i < rammingWalls.Count; ++i) {
			if (rammingWalls[i].IsAlive()) {
				hasToBreakWall = true;
				break;
			}
		}

		combatEventHandler.OnStartRush(actingPawn.Id);

		// Any living wall means the walls must be broken; if all are already dead, the pawn drives
		// straight through.
		if (hasToBreakWall) {
			firstStageTargetPosition = rammingWalls[rammingWalls.Count / 2].GetClosestPointOnObject(rammingPawn.Position);
			Vec2 dir = (rammingPawn.Position - firstStageTargetPosition).normalized;
			// The target is pulled 0.5 units back from the wall, towards the pawn.
			firstStageTargetPosition += dir * StopDistanceFromWall;

			actingPawn.PawnController.NavManager.OnArrived += OnReachedWall;

			state = State.Ramming;
			rammingPawn.PawnController.NavManager.MoveToTarget(firstStageTargetPosition);
		} else {
			List<CargoVersusWallData> cargoVsWallData = DataUtil.GetCargoVersusWallList();
			if (cargoVsWallData != null && cargoVsWallData.Count > 0)
				cargoTruckFollowThroughDistance -= cargoVsWallData[0].FarDistanceFromSpawnPoint;

			// The target is placed past the middle wall, along the pawn's heading, at a distance
			// equal to the maxSpeedRamming value (2 unless ramming data changes it).
			firstStageTargetPosition = rammingWalls[rammingWalls.Count / 2].Position + maxSpeedRamming * directionToWall;
			state = State.MovingToDestroyedWalls;
			rammingPawn.PawnController.NavManager.MoveToTarget(firstStageTargetPosition, true);
		}

		// This distance is measured from the spawn point and sets how the speed rises in
		// UpdateSpeedFirstStage.
		firstTargetDistance = Vec2.Distance(rammingPawn.PawnController.SpawnPoint, firstStageTargetPosition);
	}
	/// <summary>
	/// Until the pawn has driven distanceDrivenBeforeSpeedUp from its spawn point it uses the
	/// initial multiplier. After that it uses a fixed multiplier, or one that grows as the
	/// remaining distance shrinks. Example: firstTargetDistance 10, multiplier 1 and 5 units left
	/// give 2. With 0 units left, float division gives infinity, and the result is capped at
	/// maxSpeedRamming.
	/// </summary>
	private void UpdateSpeedFirstStage(Pawn actingPawn) {
		metersDriven = Vec2.Distance(rammingPawn.Position, rammingPawn.PawnController.SpawnPoint);
		metersLeft = Vec2.Distance(rammingPawn.Position, rammingPawn.PawnController.NavManager.MoveTarget);

		float currentSpeedMultiplier = 1f;
		if(metersDriven > distanceDrivenBeforeSpeedUp) {
			if (isConstantSpeed) {
				currentSpeedMultiplier = rammingSpeedMultiplier;
			} else {
				currentSpeedMultiplier = firstTargetDistance * rammingSpeedMultiplier / metersLeft;
			}
		} else {
			currentSpeedMultiplier = rammingInitialSpeedMultiplier;
		}

		currentSpeedMultiplier = currentSpeedMultiplier > maxSpeedRamming ? maxSpeedRamming : currentSpeedMultiplier;
		actingPawn.PawnController.BehaviourSpeedMultiplier = currentSpeedMultiplier;
	}
	/// <summary>
	/// Looks up cargo-versus-wall data for the health left over after the predicted damage and
	/// shortens the follow-through distance by that entry's FarDistanceFromSpawnPoint; nothing
	/// changes when the lookup returns null.
	/// </summary>
	private void ApplyPenalties(float healthMinusDamage) {
		CargoVersusWallData cargoVsWall = DataUtil.GetCargoVsWallDataForValue(healthMinusDamage);
		if (cargoVsWall != null) {
			cargoTruckFollowThroughDistance -= cargoVsWall.FarDistanceFromSpawnPoint;
		}
	}

	private void OnReachedWall() {
		// The handler unsubscribes before doing anything else, so each arrival event runs it only
		// once; it subscribes again below if it still has to wait.
		rammingPawn.PawnController.NavManager.OnArrived -= OnReachedWall;

		// We are stepping back a little bit from the wall, now we make sure we cover the entire wall
		rammingPawn.PawnController.NavManager.MoveToTarget(firstStageTargetPosition);
		if (!rammingPawn.PawnController.NavManager.Arrived()) {
			rammingPawn.PawnController.NavManager.OnArrived += OnReachedWall;
			return; // if we are not there yet, repeat the procedure: wait to be there and them affect the wall
		}

		// Despite the variable names, this loop keeps the wall with the greatest Health, and with
		// one wall it selects that wall.
		float minHitpoints = float.MinValue;
		Structure wallWithMinHitpoints = null;
		for (int i = 0; i < rammingWalls.Count; ++i) {
			if (rammingWalls[i].Health > minHitpoints) {
				wallWithMinHitpoints = rammingWalls[i];
				minHitpoints = rammingWalls[i].Health;
			}
		}
		ApplyPenalties(minHitpoints - rammingPawn.Weapons[0].CalculateDamage(wallWithMinHitpoints, 0f));

		// Every listed wall is attacked with the first weapon and then forced to zero health,
		// whatever damage the attack actually did.
		for (int i = 0; i < rammingWalls.Count; ++i) {
			rammingPawn.Weapons[0].Attack(rammingPawn, rammingWalls[i]);
			rammingWalls[i].Health = 0f;
		}

		combatEventHandler.OnEndRush(rammingPawn.Id);

		state = State.FollowingThrough;
		InitFollowThroughStage();
	}
	/// <summary>
	/// Projects a point one unit ahead of the pawn (directionToWall is normalized) onto the
	/// spawn-to-target vector, measuring both from spawnPosition. Returns true once that projection
	/// is greater than the projection of the spawn-to-middle-wall vector, meaning the point ahead
	/// has passed the middle wall along the route.
	/// </summary>
	private bool IsCloseEnoughToTheWall() {
		Vec2 directionToFirstStageTarget = firstStageTargetPosition - spawnPosition;
		Vec2 directionToWall = rammingWalls[rammingWalls.Count / 2].Position - spawnPosition;
		Vec2 futurePosition = rammingPawn.Position + this.directionToWall - spawnPosition;
		float dotDirectionTarget = Vec2.Dot(futurePosition, directionToFirstStageTarget);
		float dotDirectionWall = Vec2.Dot(directionToWall, directionToFirstStageTarget);

		return dotDirectionTarget > dotDirectionWall;
	}
	private void InitFollowThroughStage() {
		if (cargoTruckObstacleStoppingDistance < 0f) {
			// A stopping distance of -1 means it has not been loaded yet, so it is read from the
			// pawn's CargoTruckData only the first time.
			cargoTruckObstacleStoppingDistance = staticData.GetFirstDataComponent<CargoTruckData>(rammingPawn.Name, false).ObstacleStoppingDistance;
		}

		Vec2 closePoint = rammingPawn.Position + directionToWall.normalized;
		GridSquare occupied = worldEngine.World.NavGrid.GetGridSquareContainingPosition(closePoint);
		// If a living structure without the Nature tag sits one unit ahead, there is no room to
		// follow through, and the behaviour ends on the spot.
		if (occupied.OccupyingStructure != null && occupied.OccupyingStructure.IsAlive() && !occupied.OccupyingStructure.HasTag(StructureTag.Nature)) {
			RegisterSiteRecoveryData();
			state = State.Done;
			return;
		}
		
		Vec2 endPoint = rammingPawn.Position + directionToWall * cargoTruckFollowThroughDistance;

		// Special case: cargo is parallel to either the x or y axis (left or down in the screen)
		// "PathCollisions" fail when sampling further than 7f from the cargo initial point, adjust the end point so it works
		bool isNotParallelToAxis = System.Math.Abs(rammingPawn.Position.x - rammingPawn.PawnController.InitialActionPosition.x) > 1.5f && System.Math.Abs(rammingPawn.Position.y - rammingPawn.PawnController.InitialActionPosition.y) > 1.5f;
		// A single straight waypoint is used when the pawn is within 1.5 units of its initial
		// action position on either axis, or when the follow-through distance is under 7.
		// Otherwise the pawn drives 7 units, turns, and heads back towards its initial action
		// position on one axis.
		if (!isNotParallelToAxis || cargoTruckFollowThroughDistance < TurningPointDistance) {
			float newFollowThroughDistance = isNotParallelToAxis ? System.Math.Min(cargoTruckFollowThroughDistance, TurningPointDistance) : cargoTruckFollowThroughDistance;
			endPoint = rammingPawn.Position + directionToWall * newFollowThroughDistance;
			Vec2 endRouteFollowThroughPoint = FindEndOfRoute(closePoint, endPoint);
			followThroughWayPoints.Add(endRouteFollowThroughPoint);
		} else {
			endPoint = rammingPawn.Position + TurningPointDistance * directionToWall;
			Vec2 endFirstStage = FindEndOfRoute(closePoint, endPoint);
			// Exact equality works as a test for a clear route, because FindEndOfRoute returns
			// endPoint unchanged when it finds no obstacle.
			if (endFirstStage == endPoint) {
				Vec2 turningPoint = endPoint;
				followThroughWayPoints.Add(turningPoint);
				// A heading with x smaller than y makes the second leg run to the initial action
				// position's x at the turning point's y; otherwise it runs to that position's y at
				// the turning point's x.
				bool turnsLeft = directionToWall.x < directionToWall.y;
				Vec2 endSecondStage;
				if (turnsLeft) {
					endSecondStage = new Vec2(rammingPawn.PawnController.InitialActionPosition.x, turningPoint.y);
				} else {
					endSecondStage = new Vec2(turningPoint.x, rammingPawn.PawnController.InitialActionPosition.y);
				}
				Vec2 endOfRouteSecondStage = FindEndOfRoute(turningPoint, endSecondStage);
				if (endOfRouteSecondStage == endSecondStage) {
					followThroughWayPoints.Add(endSecondStage);
					Vec2 endFinalStage = FindEndOfRoute(endSecondStage, rammingPawn.PawnController.InitialActionPosition);
					followThroughWayPoints.Add(endFinalStage);
				} else {
					followThroughWayPoints.Add(endOfRouteSecondStage);
				}
			} else {
				Vec2 endOfFirstStage = FindEndOfRoute(closePoint, endPoint);
				followThroughWayPoints.Add(endOfFirstStage);
			}
		}

		// The current speed multiplier and position are captured so that FollowingThrough can
		// scale the speed down from them.
		followThroughInitialSpeedMultiplier = rammingPawn.PawnController.BehaviourSpeedMultiplier;
		followThroughStartPosition = rammingPawn.Position;
	}

	/// <summary>
	/// Scans lines parallel to the route across a band 2.9 wide, centred on it, spaced 0.2 apart. A
	/// line that leaves the nav mesh is walked in 0.2 steps, and the first grid square holding a
	/// structure without the Wall, Nature or Trap tag marks an obstacle. The nearest obstacle found
	/// on any line cuts the route short by half the stopping distance; if there is no obstacle,
	/// endPoint itself is returned.
	/// </summary>
	private Vec2 FindEndOfRoute(Vec2 startPoint, Vec2 endPoint) {
		bool obstacleFound = false;
		float minObstacleDistance = float.MaxValue;
		Vec2 direction = endPoint - startPoint;
		float dirMagnitude = direction.magnitude;
		Vec2 dirNormalized = direction.normalized;
		// Vectors are normal to each other
		Vec2 separationNormalized = new Vec2(-dirNormalized.y, dirNormalized.x);

		bool nextIterationIsLast = false;
		for (float separation = 0f; separation < CargoTruckPathCollisionRequiredWidth && !nextIterationIsLast; separation += CargoTruckPathCollisionSampleDistance) {
			if (separation >= CargoTruckPathCollisionRequiredWidth) {
				separation = CargoTruckPathCollisionRequiredWidth; // probably kinda redundant, just to be consistent with edge cases
				nextIterationIsLast = true;
			}

			// The offset runs from -1.45 at separation 0 up towards +1.45, so the band is centred
			// on the route.
			Vec2 supposedSidePoint = startPoint + separationNormalized * (separation - 0.5f * CargoTruckPathCollisionRequiredWidth);
			if (!worldEngine.World.NavGrid.NavMesh.IsLineOnMesh(supposedSidePoint, supposedSidePoint + direction, true)) {
				for (float currentAdvancement = 0f; currentAdvancement < dirMagnitude; currentAdvancement += CargoTruckPathCollisionSampleDistance) {
					Vec2 supposedPointInDir = supposedSidePoint + dirNormalized * currentAdvancement;
					GridSquare occupied = worldEngine.World.NavGrid.GetGridSquareContainingPosition(supposedPointInDir);
					if (occupied.OccupyingStructure != null && !occupied.OccupyingStructure.HasAnyTag(new[] {StructureTag.Wall, StructureTag.Nature, StructureTag.Trap})) {
						minObstacleDistance = System.Math.Min(currentAdvancement, minObstacleDistance);
						obstacleFound = true;
						break; // trial separation isn't free
					}
				}
			}
		}

		if (obstacleFound) {
			// If the obstacle is closer than half the stopping distance, the returned point lies
			// behind startPoint.
			return startPoint + dirNormalized * (minObstacleDistance - cargoTruckObstacleStoppingDistance / 2f);
		} else {
			return endPoint;
		}
	}

	/// <summary>
	/// Called only after the pawn has arrived at the current waypoint. A waypoint is removed only
	/// when the pawn has already arrived at it, and an empty list ends the behaviour.
	/// </summary>
	private void ContinueFollowThroughPath() {
		rammingPawn.PawnController.NavManager.MoveToTarget(followThroughWayPoints[0], true);
		if (rammingPawn.PawnController.NavManager.Arrived()) {
			followThroughWayPoints.RemoveAt(0);
		}

		if (followThroughWayPoints.Count == 0) {
			RegisterSiteRecoveryData();
			state = State.Done;
		}
	}
	private void RegisterSiteRecoveryData() {
		// Recovery data is recorded only in PvP combat that is not a replay.
		if (!combatModel.IsPvp() || combatModel.IsReplay)
			return;

		SiteRecoveryTransporter data = new SiteRecoveryTransporter(spawnPosition, rammingPawn.Position);
		worldEngine.EnemySiteRecoveryData.TransporterData.Add(data);
	}

	private State state = State.NotStarted;

	private Pawn rammingPawn;
	private List<Structure> rammingWalls;
	private Vec2 directionToWall;
	private float distanceDrivenBeforeSpeedUp;
	private float rammingInitialSpeedMultiplier;
	private float rammingSpeedMultiplier;
	private bool isConstantSpeed;
	private bool hasToBreakWall = true;
	private float maxSpeedRamming = 2.0f;

	private Vec2 spawnPosition;

	private Vec2 firstStageTargetPosition;
	private float firstTargetDistance;
	private float metersLeft;
	private float metersDriven;

	private float followThroughInitialSpeedMultiplier;
	private Vec2 followThroughStartPosition;
	private List<Vec2> followThroughWayPoints;

	private const string CargoTruckFollowThroughDistConstName = "CargoTruckFollowThroughDistance";
	private const float CargoTruckDefaultFollowThroughDistance = 4f;
	private float cargoTruckFollowThroughDistance = CargoTruckDefaultFollowThroughDistance;
	public static float CargoTruckPathCollisionRequiredWidth => 2.9f;
	private const float CargoTruckPathCollisionSampleDistance = .2f; // should be decently smaller than inner radius
	private const float CargoTruckSideClearance = 0.05f;
	/// <summary>
	/// A negative value means the distance has not been loaded yet; InitFollowThroughStage loads it
	/// from CargoTruckData.
	/// </summary>
	private float cargoTruckObstacleStoppingDistance = -1f;
	private const float TurningPointDistance = 7f;

	private const float StopDistanceFromWall = .5f;
}

}
