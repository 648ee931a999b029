namespace Obbenor.Game.AI
{
	using Obbenor.Game.World;
	using System.Collections.Generic;
	using Obbenor.Game.Core;

	/// <summary>
	/// Picks the nearest attackable enemy structure and a spot around it to attack from, caching
	/// the spot until the target changes.
	/// </summary>
	public class AttackNearestBuildingBehaviour : PawnBehaviour
	{
		private List<WorldObject> objectsNearby = new List<WorldObject>();
		private Structure lastBuildingAttacked;
		private Vec2 standingOffsetFromTarget;
		private bool movingInside;
		
		private const float NearBuildingDist = 12.0f;

		public AttackNearestBuildingBehaviour(WorldEngine worldEngine) : base (worldEngine)
		{ }

		protected override bool DoAction(Pawn actingPawn)
		{
			Structure target = GetNearestStructureToAttack(actingPawn);
			return target != null && DoActionWithTargetBuilding(actingPawn, target, isRunning);
		}

		public bool DoActionWithTargetBuilding(Pawn actingPawn, Structure targetBuilding, bool isRunning)
		{
			Weapon w = actingPawn.GetWeaponToHitTarget(targetBuilding, false); // a weapon to damage the building, if one is available.
			
			// "Inside the site" means more than one unit past the building min point on both axes.
			bool pawnIsInsideSite = actingPawn.Position.x >  worldEngine.GetBuildingMinPoint().x + 1 && actingPawn.Position.y >  worldEngine.GetBuildingMinPoint().y + 1;
			
			// Recalculate the stand spot only on a new target, when not already running, or when a
			// pawn heading inside has reached the site.
			if (targetBuilding != lastBuildingAttacked || !isRunning || ((movingInside) && pawnIsInsideSite)) // We don't want to recalc target positions every frame, but we do on decision about new target
			{
				movingInside = false;
				
				// Pawns that never attack quarantine stations approach from outside by aiming at
				// the far side: mirroring the pawn through the station centre gives the point
				// opposite it.
				if (actingPawn.PawnController.NeverAttackQuarantineStations && targetBuilding.HasTag(StructureTag.QuarantineStation))
				{
					if (actingPawn.Position.x < worldEngine.GetBuildingMinPoint().x + 1 || actingPawn.Position.y < worldEngine.GetBuildingMinPoint().y + 1)
					{
						// The pawn is outside the site, so it heads for the far side of the quarantine station.
						Vec2 q = targetBuilding.GetClosestPointOnObject(targetBuilding.Position + (targetBuilding.Position - actingPawn.Position));
						standingOffsetFromTarget = q - targetBuilding.Position;
						movingInside = true;
					}
				}

				if (!movingInside)
				{
					// We first study the pawn's weapons, and get the angle arc it needs to be in to attack the building.
					float arcAngle;
					if (w != null)
					{
						arcAngle = w.AttackAngleArcSize;
					}
					else
					{
						// w may be null, so fall back to the pawn's last weapon.
						arcAngle = actingPawn.Weapons[actingPawn.Weapons.Count - 1].AttackAngleArcSize;
					}
					
					float attackMaxRangeLimit = 0.9f; // attacks occur from less than this portion of weapon's range
					float attackOuterRange = actingPawn.GetMaxWeaponRange(); // the pawn's longest weapon range
					
					// Keeps the stand gap below range at 0.3 or more; with range 2, 0.1*2 = 0.2 <
					// 0.3, so the limit becomes (2-0.3)/2 = 0.85.
					if ((1.0f - attackMaxRangeLimit) * attackOuterRange < 0.30f)
						attackMaxRangeLimit = (attackOuterRange - 0.30f) / attackOuterRange; // always get closer to the target until you get pretty close or can hit
					
					// We take a random direction within the weapon's arc, centered on the line from the building to the pawn.
				
					Vec2 offsetFromTargetDirection = (actingPawn.Position - targetBuilding.Position).normalized;
					// Offset is uniform in half an arc either side of the line to the pawn.
					float offsetAngle = (((float)rand.NextDouble() - 0.5f) * arcAngle);
					Vec2 actualOffsetDirection = offsetFromTargetDirection.Rotated(offsetAngle); 

					standingOffsetFromTarget = actingPawn.GetMaxWeaponRange() * attackMaxRangeLimit * actualOffsetDirection;

					// Then we move the point out by the distance from the building's center to its edge in that direction.
					float r = (new Vec2(targetBuilding.GridSizeX, targetBuilding.GridSizeY)).magnitude * (1) / 2.0f;
					Vec2 target = targetBuilding.GetClosestPointOnObject(targetBuilding.Position + (r* actualOffsetDirection));
					standingOffsetFromTarget = standingOffsetFromTarget + (target - targetBuilding.Position);
					
					Vec2 proposedStandSpot = targetBuilding.Position + standingOffsetFromTarget;
					
					// If the chosen spot is outside the site, or another structure blocks the line to it,
					// stand at the point of the building closest to the pawn instead.
					if ((proposedStandSpot.x < worldEngine.GetBuildingMinPoint().x + 1) || (proposedStandSpot.y < worldEngine.GetBuildingMinPoint().y + 1) || 
						worldEngine.World.NavGrid.GetBlockingStructureOnLine(target, targetBuilding.Position + standingOffsetFromTarget, false, new List<Structure> { targetBuilding }, false) != null)
					{
						standingOffsetFromTarget = targetBuilding.GetClosestPointOnObject(actingPawn.Position) - targetBuilding.Position;
					}
				}
				
				lastBuildingAttacked = targetBuilding;
			}

			// Quarantine-avoiding pawns outside the site keep moving instead of attacking.
			bool shouldStand = !actingPawn.PawnController.NeverAttackQuarantineStations || pawnIsInsideSite;

			if (shouldStand)
				actingPawn.Controller.StartAttack(targetBuilding, w);
			
			// Without a usable weapon the pawn keeps walking toward the spot even when it should
			// stand.
			if (w != null && shouldStand) // if the pawn has a weapon for the building, stop moving
			{
				actingPawn.PawnController.NavManager.Stop();
			}
			else	// otherwise, keep moving toward the standing position
			{
				Vec2 sitLotNodePosOutside = targetBuilding.Position + standingOffsetFromTarget; 

				// Outside the site with every wall intact there is no way in, so the action fails.
				if (IsPawnOutsideSite(actingPawn) && worldEngine.World.AllWallsInTact)
				{
					return false;
				}
				else
				{
					// First, try to think about the path if this location becomes our target 
					List<NavNode> path = AStarSolver.FindPath (worldEngine.World.NavGrid, actingPawn.Position, sitLotNodePosOutside, MeshRegion.ExpensiveWallsTraversalCostMultiplier, true);

					// only go there if the path is not blocked and can be seen whole
					if (path.Find (delegate (NavNode node){ return node.Blocked;}) == null && actingPawn.CanSeeWholePath (path))
					{
						actingPawn.PawnController.NavManager.MoveToTarget (sitLotNodePosOutside, false, path, true);
						return true;
					}
					else
					{
						return false;
					}
				}
			}
			return true;
		}


		/// <summary>
		/// Order: preferred targets, then structures within the 24-unit query box around the pawn,
		/// then every structure; returns null for a pawn with no weapons.
		/// </summary>
		public Structure GetNearestStructureToAttack(Pawn actingPawn)
		{
			if (actingPawn.Weapons.Count == 0)
				return null;
		
			// Check if we have already decided what we will be attacking first.
			bool usesPreferred = actingPawn.PawnController.PreferredTarget == PawnBehaviour.PreferredTargetType.EnemyBuilding ||
				actingPawn.PawnController.PreferredTarget == PawnBehaviour.PreferredTargetType.EnemyDefensiveBuilding ||
				actingPawn.PawnController.PreferredTarget == PawnBehaviour.PreferredTargetType.Wall || 
				actingPawn.PawnController.PreferredTarget == PawnBehaviour.PreferredTargetType.ResourceBuilding;
			if (usesPreferred)
			{
				List<Structure> preferred;
				// Preferred lists are cached per pawn name on the world engine, so pawns sharing a
				// name share one list, built once.
				if (worldEngine.AttackerPreferredBuildings.ContainsKey(actingPawn.Name))
				{
					preferred = worldEngine.AttackerPreferredBuildings[actingPawn.Name];
				}
				else
				{
					preferred = new List<Structure>();
					IEnumerator<Structure> allStructures = worldEngine.World.GetStructures();
					while (allStructures.MoveNext())
					{
						if (IsPreferredTarget(actingPawn, allStructures.Current))
						{
							preferred.Add(allStructures.Current);
						}
					}
					worldEngine.AttackerPreferredBuildings.Add(actingPawn.Name, preferred);
				}
				Structure target = FindNearestStructureInCollection(actingPawn, preferred.GetEnumerator());
				if (target != null)
				{
					return target;
				}
			}
			
			// Then look for structures near the pawn, using the defender quad-tree.
			Bounds2 defensiveStructureSearchBounds = new Bounds2(actingPawn.Position, 24f * Vec2.one);
			objectsNearby.Clear();
			worldEngine.World.DefenderQuadTree.Query(defensiveStructureSearchBounds, objectsNearby);
			Structure defensiveTarget = FindNearestStructureInCollection(actingPawn, GetStructuresInNearbyObjects());
			if (defensiveTarget != null)
			{
				return defensiveTarget;
			}

			// We then search all the structures if we couldn't find a nearby one
			IEnumerator<Structure> worldStructures = worldEngine.World.GetStructures();
			return FindNearestStructureInCollection(actingPawn, worldStructures);
		}
		
		/// <summary>
		/// Nearest by squared distance; walls are always skipped, and quarantine stations are
		/// skipped for pawns outside the site unless a wall gap is visible.
		/// </summary>
		private Structure FindNearestStructureInCollection(Pawn actingPawn, IEnumerator<Structure> worldStructures)
		{
			int wallMinX = worldEngine.SiteUserData.WestWallEnd.GridPosX;
			int wallMinY = worldEngine.SiteUserData.SouthWallEnd.GridPosY;
			Structure closestStructure = null;
			float closestStructureDistanceSq = float.MaxValue;
			while (worldStructures.MoveNext())
			{
				if (worldStructures.Current.Destructable && worldStructures.Current.IsAttackable() && actingPawn.IsEnemyToward(worldStructures.Current))
				{
					if (worldStructures.Current.IsWall())
					{
						continue;
					}
					if (actingPawn.PawnController.NeverAttackQuarantineStations && worldStructures.Current.HasTag(StructureTag.QuarantineStation))
					{
						Vec2 sitNorthSouthPos = worldEngine.GetBuildingMinPoint() + new Vec2(1,1);

						if (actingPawn.Position.x < sitNorthSouthPos.x || actingPawn.Position.y < sitNorthSouthPos.y)
						{
							bool isWallVisiblyBroken = IsWallVisiblyBroken(worldStructures.Current, wallMinX, wallMinY, actingPawn);
							if (!isWallVisiblyBroken)
							{
								continue;	// Ignore this building unless the pawn can see a gap in the wall.
							}
						}
					}
					float currentStructureDistanceSq = (worldStructures.Current.Position - actingPawn.Position).sqrMagnitude;
					if (currentStructureDistanceSq < closestStructureDistanceSq)
					{
						closestStructureDistanceSq = currentStructureDistanceSq;
						closestStructure = worldStructures.Current;
					}
				}
			}
			return closestStructure;
		}
		
		/// <summary>
		/// Walks one grid row or column from the wall min corner and succeeds on the first
		/// unoccupied square within the pawn's structure view range.
		/// </summary>
		private bool IsWallVisiblyBroken(Structure quarantineStation, int wallMinX, int wallMinY, Pawn actingPawn)
		{
			Vec2 sitNorthSouthPos = quarantineStation.Position - worldEngine.GetBuildingMinPoint();
			// The axis walked depends on which offset of the station from the site min point is
			// larger.
			bool northEast = sitNorthSouthPos.x < sitNorthSouthPos.y;
			WorldGrid nav = worldEngine.World.NavGrid;
			
			int xPos = wallMinX;
			int yPos = wallMinY;
			// Stops at the grid edge, returning false when no gap is seen.
			while (xPos < nav.Squares.Length && yPos < nav.Squares[0].Length)
			{
				if (nav.Squares[xPos][yPos].OccupyingStructure == null)
				{
					if ((nav.GetGridSquarePostion (xPos, yPos) - actingPawn.Position).sqrMagnitude < actingPawn.ViewRangeStructure*actingPawn.ViewRangeStructure)
						return true;
				}
				
				if (northEast)
				{
					yPos++;
				}
				else
				{
					xPos++;
				}
			}
			return false;
		}

		/// <summary>
		/// Lazily filters the shared objectsNearby list, so it must be consumed before the list is
		/// refilled.
		/// </summary>
		private IEnumerator<Structure> GetStructuresInNearbyObjects()
		{
			for (int i = 0; i < objectsNearby.Count; i++)
			{
				if(objectsNearby[i].IsStructure())
					yield return (Structure)objectsNearby[i];
			}
		}
	}
}
