using System;
using System.Collections.Generic;
using UnityEngine;
using Obbenor.Game.World;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Util;

namespace Obbenor.Game.AI
{
	/// <summary>
	/// This is the main behaviour that is used to run pawns on areas. Most everything goes through here.
	/// </summary>
	public class HomeSiteBehaviour : PawnBehaviour
	{
		public HomeSiteBehaviour(WorldEngine worldEngine) : base(worldEngine)
		{
		}

		private const float UnassignedErrandIntervalSecs = 8;
		private const float AssignedErrandIntervalSecs = 180;
		private const float AssignedErrandWaitSecs = 6;
		private const float UnassignedErrandWaitSecs = 3;
		private const float MinTimeFromEntranceToErrandSecs = 5;

		private const int AssignedWaypointCount = 3;
		private const int UnassignedMinWaypointCount = 5;
		private const int UnassignedMaxWaypointCount = 10;

		private const float OutOfDoorDistance = 0.35f;
		private const float MaxRefugeeErrandPercent = 20;
		private const int MinumumRefugeeLimit = 3;

		private const float RelaxedMovementMultiplier = 0.7f;

		private Structure currentStation;

		private bool onErrand;
		private int waypointsVisited;
		private bool waitingDuringErrand;
		private Vec2 unassignedWaypoint;
		private bool visitedCurrentStation;
		private int unassignedChosenWaypointCount;
		private bool moveFast;
		private DateTime enteredStationTime;

		private int animWaypointChoice;
		private bool animWaitedYet;

		private bool movingAroundQS;

		private Structure quarantineStation;

		private UserRefugeeManager userRefugeeManager
		{
			get { return context.GetInstance<UserRefugeeManager>(); }
		}

		private IWorldEventHandler worldEventHandler
		{
			get { return context.GetInstance<IWorldEventHandler>(); }
		}

		private BuffEffectManager buffEffectManager
		{
			get { return context.GetInstance<BuffEffectManager>(); }
		}

		private TimerManager timerManager
		{
			get { return context.GetInstance<TimerManager>(); }
		}

		private CurrencyManager currencyManager
		{
			get { return context.GetInstance<CurrencyManager>(); }
		}

		/// <summary>
		/// This is used by PawnRenderer to determine whether a pawn is going on an errand right now.
		/// </summary>
		/// <returns>Whether or not the pawn is going on an errand.</returns>
		public bool PawnIsOnErrand()
		{
			return isRunning && onErrand;
		}

		/// <summary>
		/// This is used by QuarantineZoneStats to work out whether they visited a building yet.
		/// </summary>
		/// <returns>Whether a pawn has been to the building they're working in.</returns>
		public bool PawnWasOnErrand()
		{
			return visitedCurrentStation;
		}

		protected override bool DoAction(Pawn actingPawn)
		{
			// Looked up before the mode check so the mid-walk random wait below knows whether the
			// pawn is unassigned.
			bool personWasAssigned = (assignmentManager.GetPersonsCurrentAssignment(worldEngine.SiteUserData, actingPawn.Id) != null);

			if (worldEngine.Mode != WorldEngine.SimMode.Home && worldEngine.Mode != WorldEngine.SimMode.Visit)
			{
				return false;
			}

			// Check if station is same as the one in vicinity
			UpdateStation(actingPawn);
			// A station change resets visitedCurrentStation to false; while the behaviour is not
			// running it is forced back to true, so PawnWasOnErrand reports a visit.
			if (!isRunning)
			{
				visitedCurrentStation = true;
			}

			// While still walking, only the speed and the one-off random pause are handled.
			// Arrival logic waits until NavManager reports arrival.
			if (!actingPawn.PawnController.NavManager.Arrived())
			{
				SetMovementSpeed(actingPawn, moveFast);

				// If the person is not assigned, do 5% chance to wait in place.
				if (onErrand && !animWaitedYet && !personWasAssigned)
				{
					// Runs every tick while walking, so the 5% is per tick, not per errand.
					// animWaitedYet caps it at one pause per errand.
					float rnd = rand.NextFloat();
					if (rnd < 0.05f)
					{
						actingPawn.PawnController.NavManager.Stop();
						waitingDuringErrand = true;
						actingPawn.PawnController.ActionTimer = UnassignedErrandWaitSecs;
						animWaitedYet = true;
						worldEventHandler.OnStartWaiting(actingPawn);
					}
				}
				return true;
			}

			if (actingPawn.OccupyingObject != null)
			{
				bool weAreInTheCorrectBuilding = CheckIfInCorrectBuilding(actingPawn);
				if (weAreInTheCorrectBuilding)
				{
					// This may set onErrand and move the pawn out of the door, in which case we
					// fall through to the errand handling below.
					ConsiderGoingOnErrand(actingPawn);
					if (!onErrand)
					{
						return true; // Nothing more to be done; we're in the correct station.
					}
				}
			}

			// And then, if we're near QS

			if (actingPawn.ObsessAboutQS && currentStation != null)
			{
				if (quarantineStation == null)
				{
					// No break, so if there are several quarantine stations the last one
					// enumerated wins. The result is cached for later ticks.
					IEnumerator<Structure> structures = worldEngine.World.GetStructures();
					while (structures.MoveNext())
					{
						if (structures.Current.HasTag(StructureTag.QuarantineStation))
						{
							quarantineStation = structures.Current;
						}
					}
				}

				if (!movingAroundQS && actingPawn.PawnController.ActionTimer <= 0)
				{
					// rand.NextFloat() is in [0,1), so timeLimit is in [1.5, 3). For example 0.4
					// gives 2.1.
					float timeLimit = rand.NextFloat() * 1.5f + 1.5f; // ~Random.Range(1.5f, 3f)
					Vec2 waypoint = GetMovePositionAroundBuilding(actingPawn, quarantineStation, timeLimit, new Vec2(0.5f, 0.5f));
					actingPawn.PawnController.NavManager.MoveToTarget(waypoint, false, null);
					// Handlers are added with +=; UpdatePlan clears the whole OnArrived list on
					// arrival, so extra handlers do not pile up.
					actingPawn.PawnController.NavManager.OnArrived += delegate ()
					{
						UpdatePlan(actingPawn);
					};

					movingAroundQS = true;
				} else if (movingAroundQS && actingPawn.PawnController.NavManager.Arrived())
				{
					actingPawn.PawnController.ActionTimer = UnassignedErrandWaitSecs;
					worldEventHandler.OnStartWaiting(actingPawn);
					movingAroundQS = false;
				}

				return true;
			}

			// Otherwise, do errand behaviour or head for the right building
			if (onErrand)
			{
				if (actingPawn.PawnController.NavManager.Arrived())
				{
					UpdateErrandBehaviour(actingPawn);
					moveFast = false;
					SetMovementSpeed(actingPawn, moveFast);
				}
				return true;
			}
			else if (RefugeeUtil.IsRefugeeInQuarantineStation(actingPawn) && !actingPawn.GoingForOccupying)
			{
				moveFast = false;
				HandleBehaviourInQuarantineStation(actingPawn);
			}
			else if (IsPawnInSite(actingPawn))
			{
				// Assigned pawns run to a station they have not yet reached; once visited, or when
				// unassigned, they walk at the relaxed pace.
				moveFast = (assignmentManager.GetPersonsCurrentAssignment(worldEngine.SiteUserData, actingPawn.Id) != null) && !visitedCurrentStation;
				HandleBehaviourInSite(actingPawn);
			}
			else
			{
				moveFast = true;
				HandleBehaviourOutsideSite(actingPawn);
			}

			SetMovementSpeed(actingPawn, moveFast);

			return true;
		}

		private void SetInitialState()
		{
			onErrand = false;
			waypointsVisited = 0;
			waitingDuringErrand = false;
			visitedCurrentStation = false;
		}

		private void SetMovementSpeed(Pawn actingPawn, bool moveFast)
		{
			// Relaxed pace is a fixed 0.7 multiplier no matter what the pawn's run multiplier is.
			actingPawn.PawnController.BehaviourSpeedMultiplier = moveFast ? actingPawn.RunSpeedMultiplier
																: RelaxedMovementMultiplier;
		}

		private void UpdateStation(Pawn actingPawn)
		{
			Structure newStation = GetStation(actingPawn);
			// Any station change, including to or from null, cancels the current walk and all
			// errand state, so the pawn starts again toward the new station.
			if (currentStation != newStation)
			{
				actingPawn.PawnController.NavManager.Stop();
				actingPawn.GoingForOccupying = false;
				currentStation = newStation;
				SetInitialState();
			}
		}

		private bool CheckIfInCorrectBuilding(Pawn actingPawn)
		{
			if (actingPawn.OccupyingObject == null)
			{
				return false;
			}
			bool personWasAssigned = (assignmentManager.GetPersonsCurrentAssignment(worldEngine.SiteUserData, actingPawn.Id) != null);

			if (actingPawn.OccupyingObject == currentStation)
			{
				// The pawn is here but registered with the wrong resident/assigned status.
				// Re-occupying with the current assignment fixes the registration.
				if (currentStation.HasResident(actingPawn) == personWasAssigned)
				{
					// Probably because Occupy checks to make sure the pawn being added to a station isn't already there.
					if (!currentStation.HasTag(StructureTag.QuarantineStation)) // Refugees in QS are set to the position of their building
						actingPawn.Position = currentStation.GetEntrancePosition();
					// Abandon must come before Occupy: the occupy call may refuse a pawn that is
					// already listed there.
					currentStation.Abandon(actingPawn, false);
					currentStation.Occupy(actingPawn, personWasAssigned);
					enteredStationTime = DateTime.Now;
				}

				return true; // We're in the correct building.
			}

			// The pawn is inside some other building. It is put at that building's door and
			// removed, so it can head for its real station.
			Structure curStation = (Structure)actingPawn.OccupyingObject;
			if (!curStation.HasTag(StructureTag.QuarantineStation)) // Refugees in QS are set to the position of their building
				actingPawn.Position = curStation.GetEntrancePosition();
			curStation.Abandon(actingPawn, false);

			visitedCurrentStation = false;
			return false;
		}

		private void ConsiderGoingOnErrand(Pawn actingPawn)
		{
			bool personWasAssigned = (assignmentManager.GetPersonsCurrentAssignment(worldEngine.SiteUserData, actingPawn.Id) != null);


			// A station that is upgrading, carrying a cargo truck, or otherwise active (see
			// IsStructureActiveOrUpgading) keeps its pawns inside.
			if ((RefugeeUtil.IsRefugeeInQuarantineStation(actingPawn) && !personWasAssigned) || (currentStation != null && IsStructureActiveOrUpgading(currentStation)))
			{
				// Don't take errands or go to a structure that is currently upgrading, or empty quarantine stations.
				return;
			}

			Structure ourStation = (Structure)actingPawn.OccupyingObject;

			// If pawn is in this station with enough time since they had the last errand,
			// Choose a pawn to make an errand:
			// 1. If it's one of the assigned people, it has to be the pawn this function was called on.
			// 2. If it's one of the refugee people, the next errand choice is %'ed with the number of residents.
			bool isErrand = false;
			// Gives at least 5 seconds inside after entering before any errand, so pawns do not
			// bounce straight back out.
			bool pawnEnteredStationRecently = (DateTime.Now < enteredStationTime.AddSeconds(MinTimeFromEntranceToErrandSecs));
			if (pawnEnteredStationRecently)
			{
				return;
			}

			if (personWasAssigned)
			{
				int residentNum = ourStation.AssignedOccupants.IndexOf(actingPawn);
				// Only one resident at a time is eligible: the one whose index equals the
				// station's rotating choice modulo the occupant count. For example, choice 7 with
				// 3 occupants picks index 1. A pawn not in the list gets index -1 and never
				// matches.
				int minimumErrandNumber = ourStation.NextAssignedRefugeeErrandChoice % ourStation.AssignedOccupants.Count;

				TimeSpan elapsedSinceLastErrand = DateTime.Now - ourStation.LastAssignedRefugeeErrandTime;
				// Assigned residents go out at most once every 180 seconds per station; unassigned
				// ones every 8 seconds.
				if (minimumErrandNumber != residentNum || elapsedSinceLastErrand < TimeSpan.FromSeconds(AssignedErrandIntervalSecs))
				{
					return;
				}

				if (IsStructureActiveOrUpgading(ourStation))
				{
					return;
				}

				animWaypointChoice = rand.Next(AssignedWaypointCount);
				animWaitedYet = false;
				isErrand = true;
			} else
			{
				int residentNum = ourStation.Residents.IndexOf(actingPawn);
				int minimumErrandNumber = ourStation.NextUnassignedRefugeeErrandChoice % ourStation.Residents.Count;

				TimeSpan elapsedSinceLastErrand = DateTime.Now - ourStation.LastUnassignedRefugeeErrandTime;
				if (minimumErrandNumber != residentNum || elapsedSinceLastErrand < TimeSpan.FromSeconds(UnassignedErrandIntervalSecs))
				{
					return;
				}

				int pawnsWithNoBuilding = 0;
				int totalPawns = 0;
				for (int i = 0; i < worldEngine.SiteUserData.Refugees.Count; ++i)
				{
					Pawn pawn = (Pawn)worldEngine.GetWorldObjectFromId(worldEngine.SiteUserData.Refugees[i]);
					if (pawn == null)
					{
						continue;
					}
					if (pawn != null && pawn.OccupyingObject == null)
					{
						++pawnsWithNoBuilding;
					}
					++totalPawns;
				}
				// Errands are blocked only when more than 3 refugees are outside buildings and
				// they are over 20% of all refugees. For example, 5 of 20 (25%) blocks, but 3 of 5
				// does not.
				if (pawnsWithNoBuilding > MinumumRefugeeLimit && pawnsWithNoBuilding / ((float)totalPawns) > (MaxRefugeeErrandPercent / 100f))
				{
					// More than the limit are already on errands.
					return;
				}

				isErrand = true;
				animWaitedYet = false;
				// rand.Next(n) is in [0, n), so the count is 5 to 9 waypoints, and the pause
				// waypoint is below that count.
				unassignedChosenWaypointCount = UnassignedMinWaypointCount + rand.Next(UnassignedMaxWaypointCount - UnassignedMinWaypointCount);
				animWaypointChoice = rand.Next(unassignedChosenWaypointCount);
			}

			if (isErrand)
			{
				// Advances the station's rotation and timestamp so that the next eligible resident
				// and the interval start now.
				ourStation.ResetErrandRefugee(personWasAssigned);
				onErrand = true;
				// Starts at -1 so the first arrival, at the door, increments to 0 before any real
				// waypoint.
				waypointsVisited = -1; // Initializing this differently makes it so that we do OnStartWaiting for the station at the door.
				waitingDuringErrand = false;
				actingPawn.PawnController.ActionTimer = 0;

				if (!ourStation.HasTag(StructureTag.QuarantineStation)) // Refugees in QS are set to the position of their building
					actingPawn.Position = ourStation.GetEntrancePosition();
				ourStation.Abandon(actingPawn, false);
				// Step 0.35 units straight outward from the building centre through the door, so
				// the first arrival happens just outside.
				actingPawn.PawnController.NavManager.MoveToTarget(
					actingPawn.Position + (actingPawn.Position - ourStation.Position)
						.normalized * OutOfDoorDistance, true, null);
			}
		}

		private void UpdatePlan(Pawn actingPawn)
		{
			// Assigning null drops every handler, including ones added with += elsewhere.
			actingPawn.PawnController.NavManager.OnArrived = null;
			actingPawn.PawnController.ScheduleThoughtUpdate();
		}

		private void UpdateErrandBehaviour(Pawn actingPawn)
		{
			bool personWasAssigned = (assignmentManager.GetPersonsCurrentAssignment(worldEngine.SiteUserData, actingPawn.Id) != null);

			if (IsStructureActiveOrUpgading(currentStation))
			{
				// Cut short an errand enroute if we got a building to build or upgrade
				onErrand = false;
				actingPawn.PawnController.NavManager.MoveToTarget(currentStation.GetEntrancePosition(), false, null);
				return;
			}

			// A ManualTarget on a construction-capable station ends the errand by resetting state,
			// leaving the pawn free to take the new target.
			if (currentStation.HasTag(StructureTag.AllowsConstruction) && actingPawn.PawnController.ManualTarget != null)
			{
				// Cut short an errand enroute to a destroyed wall if we got a building to build or upgrade
				SetInitialState();
				return;
			}

			if (personWasAssigned)
			{
				if (IsStructureActiveOrUpgading(currentStation))
				{
					return;
				}

				if (!waitingDuringErrand)
				{
					waypointsVisited++;
					waitingDuringErrand = true;
					actingPawn.PawnController.ActionTimer = AssignedErrandWaitSecs;
					// Faces away from the building while waiting. If the pawn is at the centre,
					// the normalized vector is zero and Vec2.one is used instead.
					actingPawn.LastMovedDirection = -(currentStation.Position - actingPawn.Position).normalized;
					if (actingPawn.LastMovedDirection.sqrMagnitude < 0.5f)
					{
						actingPawn.LastMovedDirection = Vec2.one; // Fix bug with first animation after waiting being from standing up/down to wrong direction.
					}
					// waypointsVisited is 1 at the first waypoint, so animWaypointChoice 0 plays
					// the wait animation there.
					if (waypointsVisited - 1 == animWaypointChoice)
					{
						worldEventHandler.OnStartWaiting(actingPawn);
					}
				}
				else if (actingPawn.PawnController.ActionTimer <= 0)
				{
					waitingDuringErrand = false;
					if (waypointsVisited < AssignedWaypointCount)
					{
						Vec2 waypoint = GetMovePositionAroundBuilding(actingPawn, currentStation, 0.1f);
						actingPawn.PawnController.NavManager.MoveToTarget(waypoint, false, null);
					}
					else
					{
						// Not normalized: the offset is 0.35 times the full entrance-to-centre
						// vector, unlike the unit step used when leaving.
						actingPawn.PawnController.NavManager.MoveToTarget(currentStation.GetEntrancePosition() +
																		  (currentStation.GetEntrancePosition() -
																		   currentStation.Position) *
																		  OutOfDoorDistance, false, null);
						// The errand stays active until the pawn is back at the door. Arriving
						// there then re-enters through CheckIfInCorrectBuilding.
						onErrand = !actingPawn.PawnController.NavManager.Arrived();
					}
				}
			}
			else
			{
				if (!waitingDuringErrand)
				{
					waypointsVisited++;
					if (waypointsVisited < unassignedChosenWaypointCount)
					{
						IEnumerator<Structure> otherStructures = worldEngine.World.GetStructures();
						List<Structure> allStructures = new List<Structure>();

						while (otherStructures.MoveNext())
						{
							if (!otherStructures.Current.HasAnyTag(StructureTag.Wall, StructureTag.QuarantineStation)) // Don't end errands at QS (or walls)
							{
								allStructures.Add(otherStructures.Current);
							}
						}
						// Throws if every structure is a wall or quarantine station, because
						// rand.Next(0) returns 0 on an empty list.
						Structure structureWithin = allStructures[rand.Next(allStructures.Count)];
						unassignedWaypoint = GetMovePositionAroundBuilding(actingPawn, structureWithin, 0.1f);
						actingPawn.PawnController.NavManager.MoveToTarget(unassignedWaypoint, false, null);
						actingPawn.PawnController.NavManager.OnArrived += delegate ()
						{
							UpdatePlan(actingPawn);
						};
					}
					else
					{
						onErrand = false;
						actingPawn.PawnController.NavManager.MoveToTarget(currentStation.GetEntrancePosition() +
																		  (currentStation.GetEntrancePosition() -
																		   currentStation.Position) *
																		  OutOfDoorDistance, false, null);
					}
				}
				else if (actingPawn.PawnController.ActionTimer <= 0)
				{
					actingPawn.PawnController.NavManager.MoveToTarget(unassignedWaypoint, false, null);
					actingPawn.PawnController.NavManager.OnArrived += delegate ()
					{
						UpdatePlan(actingPawn);
					};
					waitingDuringErrand = false;
				}
			}
		}

		private bool IsStructureActiveOrUpgading(Structure station)
		{
			// A cargo truck whose Id matches the station's Id counts as the station being busy.
			if (worldEngine.SiteUserData.CargoTrucks.Find((CargoTruckUserData truck) => truck.Id == station.Id) != null)
			{
				return true;
			}

			if (timerManager.IsBuildingUpgrading(worldEngine.SiteUserData, station.Id))
			{
				return true;
			}

			if (station.HasTag(StructureTag.ResourceGeneration))
			{
				ResourceGenerationData resourceGenData =
					staticData.GetFirstDataComponent<ResourceGenerationData>(station.Name);
				int resourceHoldsMax = resourceGenData.HoldsMax;
				// A resource building is busy until its collectable stock reaches HoldsMax; a full
				// store lets residents out.
				return currencyManager.GetCollectableCurrency(worldEngine.SiteUserData, station.Id).Amount <
					   resourceHoldsMax;
			}

			if (station.HasTag(StructureTag.QuarantineStation))
			{
				// The quarantine station is busy while another refugee could still be housed and
				// the refugee count is under the maximum.
				return userRefugeeManager.CanRefugeesFitInAnyStations(worldEngine.SiteUserData, 1) &&
					   worldEngine.SiteUserData.Refugees.Count < userRefugeeManager.GetRefugeeMax(worldEngine.SiteUserData);
			}

			if (station.HasTag(StructureTag.Bunker) && buffEffectManager.HasProtectionBuff(worldEngine.SiteUserData))
			{
				return true;
			}

			if (station.HasTag(StructureTag.Armory) && timerManager.GetAbilityUpgradeTimer(worldEngine.SiteUserData) != null)
			{
				return true;
			}

			if (station.HasTag(StructureTag.Zlab) && timerManager.GetZombieUpgradeTimer(worldEngine.SiteUserData) != null)
			{
				return true;
			}

			return false;
		}

		private void HandleBehaviourInQuarantineStation(Pawn actingPawn)
		{
			if (currentStation == null)
			{
				// Refugees must also stand near the QS no matter where they're fleeing from
				actingPawn.PawnController.NavManager.MoveToTarget(GetNearestQuarantineStationEntrance(actingPawn, false), true, null);
			}
			else if (!currentStation.HasTag(StructureTag.QuarantineStation))
			{
				// Leave this building and turn around
				actingPawn.PawnController.NavManager.MoveToTarget(GetNearestQuarantineStationEntrance(actingPawn, true), true, null);
			}
			else if (actingPawn.OccupyingObject == null)
			{
				currentStation.OccupyForQS(actingPawn, false);
			}
		}

		private void HandleBehaviourInSite(Pawn actingPawn)
		{
			// We don't know what building we're in, so go to a quarantine station
			if (currentStation == null)
			{
				// A pawn inside the site with no station is flagged banished and sent out through
				// the nearest quarantine station.
				actingPawn.Banished = true;

				// This'll run a second time to get into the closest QS once they arrive
				actingPawn.PawnController.NavManager.MoveToTarget(GetNearestQuarantineStationEntrance(actingPawn, true), false, null);
				if(actingPawn.PawnController.NavManager.Arrived())
				{
					actingPawn.PawnController.NavManager.MoveToTarget(GetNearestQuarantineStationEntrance(actingPawn, false), true, null);
				}

				return;
			}

			Vec2 closestPoint = currentStation.HasEntrancePosition ? currentStation.GetEntrancePosition() : currentStation.GetClosestPointOnObject(actingPawn.Position);

			actingPawn.PawnController.NavManager.MoveToTarget(closestPoint, false, null);
			actingPawn.GoingForOccupying = true;
			bool arrived = actingPawn.PawnController.NavManager.Arrived();

			if (arrived)
			{
				actingPawn.GoingForOccupying = false;
				// 0.040000003 is about 0.2 squared, so the pawn must be within about 0.2 units of
				// the door to occupy.
				if ((actingPawn.Position - closestPoint).sqrMagnitude > 0.040000003f)
				{
					// For some reason we sometimes don't go all the way to the door -- pull us inside here
					// for now.
					actingPawn.PawnController.NavManager.MoveToTarget(closestPoint, true, null);
				}
				else
				{
					bool personWasAssigned = (assignmentManager.GetPersonsCurrentAssignment(worldEngine.SiteUserData, actingPawn.Id) != null);

					currentStation.Occupy(actingPawn, personWasAssigned);
					enteredStationTime = DateTime.Now;
					if (personWasAssigned && !visitedCurrentStation)
					{
						visitedCurrentStation = true;
					}
				}
			}
		}

		private void HandleBehaviourOutsideSite(Pawn actingPawn)
		{
			if (currentStation == null)
			{
				Vec2 onSiteEdge = GetSiteEdge(actingPawn);
				// adjust to make pawns go outside map
				if (onSiteEdge.x < onSiteEdge.y)
				{
					onSiteEdge.x -= 40f;
				}
				else
				{
					onSiteEdge.y -= 40f;
				}

				actingPawn.PawnController.NavManager.MoveToTarget(onSiteEdge, true, null);
				// Plain assignment replaces any earlier handlers, so arrival only despawns.
				actingPawn.PawnController.NavManager.OnArrived = delegate ()
				{
					DespawnAtSiteEdge(actingPawn);
				};
				return;
			}

			actingPawn.PawnController.NavManager.MoveToTarget(GetNearestQuarantineStationEntrance(actingPawn, false), false, null);
			if (actingPawn.PawnController.NavManager.Arrived())
			{
				if (currentStation.HasTag(StructureTag.QuarantineStation))
				{
					worldEventHandler.OnRefugeeEnterQuarantineStation();
					actingPawn.PawnController.NavManager.MoveToTarget(currentStation.Position, true, null);
				}
				else
				{
					actingPawn.PawnController.NavManager.MoveToTarget(GetNearestQuarantineStationEntrance(actingPawn, true), true, null);
				}
			}
		}

		private void DespawnAtSiteEdge(Pawn actingPawn)
		{
			worldEngine.SpawnManager.DespawnPawn(actingPawn);
		}

		private Vec2 GetNearestQuarantineStationEntrance(Pawn actingPawn, bool inner)
		{
			float nearestDistance = float.MaxValue;
			Structure nearestQsm = null;

			IEnumerator<Structure> entries = worldEngine.World.GetStructures();

			while (entries.MoveNext())
			{
				if (entries.Current.HasTag(StructureTag.QuarantineStation))
				{
					float distance = (actingPawn.Position - entries.Current.Position).sqrMagnitude;
					if (nearestQsm == null || distance < nearestDistance)
					{
						nearestQsm = entries.Current;
						nearestDistance = distance;
					}
				}
			}

			if (nearestQsm == null)
			{
				logger.LogWarning("Person is trying to enter or leave site with no quarantine stations");
				// With no quarantine station, the pawn's own position is returned so the move
				// completes on the spot.
				return actingPawn.Position;
			}

			// Inner points sit east of the station and low; outer points sit west and slightly
			// high. For example, GridSizeX 4 puts the point 3.5 units from the centre.
			int xSign = inner ? 1 : -1;

			Vec2 qsmPosition = nearestQsm.Position;
			qsmPosition.x += ((nearestQsm.GridSizeX * 1f / 2f) + 1.5f) * xSign;
			if (inner)
			{
				qsmPosition.y += (-nearestQsm.GridSizeY / 2f) * 0.5f;
			}
			else
			{
				qsmPosition.y += ((nearestQsm.GridSizeY * 1f / 3f) * 0.5f);
			}
			return qsmPosition;
		}

		/// <summary>
		/// Returns whether a pawn is inside of the outer buildings.
		/// </summary>
		/// <param name="actingPawn"></param>
		/// <returns></returns>
		private bool IsPawnInSite(Pawn actingPawn)
		{
			Vec2 corner = worldEngine.GetBuildingMinPoint();
			// Only the minimum corner is tested: the site is treated as extending without limit to
			// the north and east.
			return actingPawn.Position.x > corner.x && actingPawn.Position.y > corner.y;
		}

		private Structure GetStation(Pawn actingPawn)
		{
			UserDataModel siteUserData = worldEngine.SiteUserData;

			if (siteUserData.Refugees.Contains(actingPawn.Id))
			{
				// We don't know whether the person is an accommodation refugee or an errand-running
				// refugee. So search both.
				AssignmentUserData assignment = assignmentManager.GetPersonsCurrentAssignment(siteUserData, actingPawn.Id);
				if (assignment != null)
				{
					return (Structure)worldEngine.GetWorldObjectFromId(assignment.Id);
				}

				// Assumes an unassigned refugee is always in some accommodation; a null result
				// would throw here.
				string structureId = userRefugeeManager.GetAccommodationContainingRefugee(siteUserData, actingPawn.Id).StructureId;
				return (Structure)worldEngine.GetWorldObjectFromId(structureId);
			}

			for (int i = 0; i < siteUserData.RefugeeArrivals.Count; ++i)
			{
				// Dead inhabitants still map to their arrival station.
				if (siteUserData.RefugeeArrivals[i].CurrentInhabitants.Contains(actingPawn.Id) ||
					siteUserData.RefugeeArrivals[i].DeadInhabitants.Contains(actingPawn.Id))
				{
					return (Structure)worldEngine.GetWorldObjectFromId(siteUserData.RefugeeArrivals[i].StationId);
				}
			}

			return null;
		}

		private Vec2 GetSiteEdge(Pawn actingPawn)
		{
			Vec2 southSide = new Vec2(-worldEngine.World.SizeX / 2f, actingPawn.Position.y);
			Vec2 westSide = new Vec2(actingPawn.Position.x, -worldEngine.World.SizeY / 2f);

			if (worldEngine.SiteUserData.WestWallEnd != null && worldEngine.SiteUserData.SouthWallEnd != null)
			{
				// With both wall ends present, pawns leave through the side their coordinates lean
				// toward.
				if (actingPawn.Position.x > actingPawn.Position.y)
				{
					return westSide;
				}
				else
				{
					return southSide;
				}
			}
			else if (worldEngine.SiteUserData.WestWallEnd != null)
			{
				return westSide;
			}
			else
			{
				return southSide;
			}
		}
	}
}
