using System;
using Obbenor.Game.World;
using UnityEngine;
using Obbenor.Game.Core;
using Obbenor.Game.Data;

namespace Obbenor.Game.AI
{
	/// <summary>
	/// This is the first part of getting to the new town: pawns look for a gap in the western or southern wall, and then
	/// head north or east, towards the new site.
	/// </summary>
	public class MoveToNorthOrEastBehaviour : PawnBehaviour
	{
		public MoveToNorthOrEastBehaviour(WorldEngine worldEngine) : base(worldEngine)
		{
		}

		private const float LegDistance = 10;
		private const float LegLateralVariation = 20;

		private const float DistanceFromTownMinForConversion = 2;

		private const float WallErrorMargin = 0.25f;

		private Vec2 destination;
		private bool destinationSet;

		private bool shouldCrossMap;

		private bool movingNorth;
		private bool sideChosen;

		private bool hasReachedFarSide;

		protected override bool DoAction(Pawn actingPawn)
		{
			// Home mode only; returning false lets another behaviour run.
			if (worldEngine.Mode != WorldEngine.SimMode.Home)
			{
				return false;
			}

			// Once the far edge is reached the behaviour stays inactive permanently, since the
			// flag is never cleared.
			if (hasReachedFarSide)
			{
				return false;
			}

			// Refugees only head northeast once they've been in the war truck
			shouldCrossMap = actingPawn.PawnController.HasBeenInWarTruck;

			Vec2 buildingMinPoint = worldEngine.GetBuildingMinPoint();

			if (!shouldCrossMap)
			{
				// Or if they are already close to or inside the town bounds
				if (actingPawn.Position.x > buildingMinPoint.x - DistanceFromTownMinForConversion &&
					actingPawn.Position.y > buildingMinPoint.y - DistanceFromTownMinForConversion
					)
				{
					shouldCrossMap = true;
				}
			}

			if (!shouldCrossMap)
			{
				return false;
			}

			// Near or outside the town's south or west edge, the pawn must go through a broken
			// wall it can see; otherwise it gives up.
			if (actingPawn.Position.x < buildingMinPoint.x + WallErrorMargin
				|| actingPawn.Position.y < buildingMinPoint.y + WallErrorMargin)
			{
				Structure nearestBrokenWall = GetNearestBrokenWall(actingPawn);
				if (nearestBrokenWall == null || (actingPawn.Position - nearestBrokenWall.Position).sqrMagnitude > actingPawn.GetSightRangeStructure() * actingPawn.GetSightRangeStructure())
				{
					return false;
				}
				actingPawn.PawnController.NavManager.MoveToTarget(nearestBrokenWall.Position, false, null);
			}
			else
			{
				// Note: this decision is made once.
				if (!sideChosen)
				{
					// Picks north when the pawn is farther east of the corner than north of it. It
					// is fixed for the life of the behaviour.
					movingNorth = (actingPawn.Position.x - worldEngine.GetBuildingMinPoint().x)
								  >
								  (actingPawn.Position.y - worldEngine.GetBuildingMinPoint().y);
					sideChosen = true;
				}

				bool plannedThisCall = !destinationSet;
				if (!destinationSet)
				{
					destination = actingPawn.Position;
					if (movingNorth)
					{
						destination.y += LegDistance;
						// Each leg moves 10 units forward with lateral drift in [-10, 10).
						destination.x += (rand.NextFloat() - 0.5f)*LegLateralVariation;
					}
					else
					{
						destination.x += LegDistance;
						destination.y += (rand.NextFloat() - 0.5f)*LegLateralVariation;
					}

					destination = worldEngine.World.ClampVectorToWorld(destination);
					// Keeps leg targets inside the town corner so that pawns never drift back
					// through the walls.
					destination.x = Math.Max(destination.x, worldEngine.GetBuildingMinPoint().x);
					destination.y = Math.Max(destination.y, worldEngine.GetBuildingMinPoint().y);

					Structure growingSite =
						worldEngine.World.NavGrid.GetGridSquareContainingPosition(destination).OccupyingStructure;

					if (growingSite != null)
					{
						// A target inside a building becomes that building's nearest edge point to
						// the pawn.
						destination = growingSite.GetClosestPointOnObject(actingPawn.Position);
					}
					destinationSet = true;
				}
				actingPawn.PawnController.NavManager.MoveToTarget(destination, false, null);
				if (actingPawn.PawnController.NavManager.Arrived())
				{
					// Within 1 unit of the north or east map edge counts as the far side. The
					// pawn's spawn point is then moved there.
					if (actingPawn.Position.x > worldEngine.World.SizeX/2f - 1f ||
						actingPawn.Position.y > worldEngine.World.SizeY/2f - 1f)
					{
						hasReachedFarSide = true;

						actingPawn.PawnController.SpawnPoint = actingPawn.Position;
					}
					else
					{
						destinationSet = false;
						// Recursion plans the next leg in the same tick. A leg that is reached as
						// soon as it is planned waits for the next tick instead.
						if (plannedThisCall)
						{
							return true;
						}
						return DoAction(actingPawn);
					}
				}
			}

			return true;
		}
	}
}
