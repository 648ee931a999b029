/*
 * Drives a defense pawn assigned to the construction workshop, and only in home or visit mode.
 * When its manual target is reported by the timer manager as being worked on, the pawn walks
 * there. It then alternates five-second build stints with moves to new random spots around the
 * target, or to a wander point on the nearest off-mesh path for a cargo truck. Along the way it
 * raises tool, animation and hammer sound events. Without such work it returns to its workshop and
 * hands control to a HomeSiteBehaviour, which also runs while the pawn is on an errand.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using Obbenor.Game.World;
using UnityEngine;

namespace Obbenor.Game.AI
{
    public class BuilderBehaviour : PawnBehaviour
    {
        /// <summary>
        /// Seconds the ActionTimer is set to for each stint at one spot.
        /// </summary>
        private const float BuildTime = 5f;

        private HomeSiteBehaviour homeSiteBehaviour;
        /// <summary>
        /// Structure taken from the pawn's current assignment, looked up while still null.
        /// </summary>
        private Structure homeWorkshop;
        /// <summary>
        /// Object recorded when the approach began; if its position changes, the pawn switches back
        /// to running speed.
        /// </summary>
        private WorldObject upgradingObject;
        private Vec2 oldPosition;
        /// <summary>
        /// False while approaching the target, true once the pawn has arrived and is in the work
        /// loop.
        /// </summary>
        private bool building;
        /// <summary>
        /// Set on any world change and consumed in the work loop by zeroing the timer, which ends
        /// the current stint early.
        /// </summary>
        private bool reassess;
        /// <summary>
        /// Chooses speed multiplier 1 when true, or the pawn's run multiplier when false, while it
        /// has a manual target.
        /// </summary>
        private bool walk;
        /// <summary>
        /// Assignment of the first site building tagged AllowsConstruction; if none exists it stays
        /// null and no pawn passes the assignment check.
        /// </summary>
        private AssignmentUserData workshopAssignments;
        /// <summary>
        /// Tracks which hammer sound is active so that the switch event fires only on a change.
        /// </summary>
        private bool switchedToCargoTruck;
        public enum ToolType
        {
            Hammer,
            Axe,
            None
        }

        public BuilderBehaviour(WorldEngine worldEngine)
            : base(worldEngine)
        {
            this.homeSiteBehaviour = new HomeSiteBehaviour(worldEngine);
            // Every world change marks the work loop for reassessment.
            worldEngine.World.OnWorldChanged += SetReassess;

            for (int i = 0; i < worldEngine.SiteUserData.Buildings.Count; i++)
            {
                if (worldEngine.SiteUserData.Buildings[i].HasTag(StructureTag.AllowsConstruction))
                {
                    this.workshopAssignments = assignmentManager.GetAssignmentForObjectId(worldEngine.SiteUserData, worldEngine.SiteUserData.Buildings[i].Id);
                    break;
                }
            }
        }

        private TimerManager timerManager
        {
            get { return context.GetInstance<TimerManager>(); }
        }

        private UserDataModel userDataModel
        {
            get { return context.GetInstance<UserDataManager>().GetLocalUserData(); }
        }
        
        private IWorldEventHandler worldEventHandler
        {
            get { return context.GetInstance<IWorldEventHandler>(); }
        }

        private ICombatEventHandler eventHandler
        {
            get { return context.GetInstance<ICombatEventHandler>(); }
        }

        private void SetReassess ()
        {
            this.reassess = true;
        }

        protected override bool DoAction(Pawn actingPawn)
        {
            if (worldEngine.Mode != WorldEngine.SimMode.Home && worldEngine.Mode != WorldEngine.SimMode.Visit)
            {
                return false;
            }

            bool isAssignedToBuildingWorkshop =
                actingPawn.Team == WorldObject.GameTeam.Defense &&
                this.workshopAssignments != null &&
                this.workshopAssignments.AssignedPeople.Contains(actingPawn.Id);

            if (!isAssignedToBuildingWorkshop)
            {
                // A running behaviour whose pawn lost its assignment clears the pawn's tool before
                // yielding.
                if (isRunning)
                {
                    this.worldEventHandler.SetBuilderTool(actingPawn, ToolType.None);
                }
                return false;
            }

            if (this.homeSiteBehaviour.PawnIsOnErrand())
            {
                return this.homeSiteBehaviour.RunAction(actingPawn);
            }

            if (this.homeWorkshop == null)
            {
                this.homeWorkshop = GetWorkShop(actingPawn);
            }

            if (actingPawn.PawnController.ManualTarget != null)
            {
                // Re-fetches the manual target by Id so that a replaced object instance is
                // followed.
                WorldObject workObject = this.worldEngine.GetWorldObjectFromId(actingPawn.PawnController.ManualTarget.Id);
                if (workObject != actingPawn.PawnController.ManualTarget && workObject != null)
                {
                    actingPawn.PawnController.ManualTarget = workObject;
                }

                if (workObject == null && actingPawn.PawnController.ManualTarget == null)
                {
                    logger.LogWarning("Builder is targeting something wrong");
                }

                var structureTarget = actingPawn.PawnController.ManualTarget as Structure;
                bool isWall = structureTarget != null && structureTarget.HasTag(StructureTag.Wall);
                bool isTruck = structureTarget != null && structureTarget.HasTag(StructureTag.CargoTruck);
                bool isTree = structureTarget != null && structureTarget.HasTag(StructureTag.Nature);
                bool isTargetBeingWorked = false;
                
                if (isWall)
                {
                    Vec2 directionFromCenter = actingPawn.PawnController.ManualTarget.Position - this.worldEngine.GetBuildingMinPoint();
                    // The offset from the site's min corner picks which wall end timer to read: x
                    // below y means the west wall, otherwise the south wall; for example (1, 8)
                    // reads the west wall.
                    bool isVerticalWestWall = directionFromCenter.x < directionFromCenter.y;
                    isTargetBeingWorked = isVerticalWestWall ?
                        this.timerManager.IsBuildingUpgrading(this.userDataModel, this.userDataModel.WestWallEnd.Id) :
                        this.timerManager.IsBuildingUpgrading(this.userDataModel, this.userDataModel.SouthWallEnd.Id);
                }
                else if (isTruck)
                {
                    isTargetBeingWorked = this.timerManager.IsCargoTruckUpgrading(this.userDataModel, actingPawn.PawnController.ManualTarget.Id);
                }
                else if (isTree)
                {
                    isTargetBeingWorked = this.timerManager.IsTreeBeingCut(this.userDataModel, actingPawn.PawnController.ManualTarget.Id);
                    worldEventHandler.SetBuilderTool(actingPawn, ToolType.Axe);
                }
                else
                {
                    isTargetBeingWorked = this.timerManager.IsBuildingUpgrading(this.userDataModel, actingPawn.PawnController.ManualTarget.Id);
                }
                
                if (this.walk)
                {
                    actingPawn.PawnController.BehaviourSpeedMultiplier = 1f;
                }
                else
                {
                    actingPawn.PawnController.BehaviourSpeedMultiplier =
                        actingPawn.RunSpeedMultiplier;
                }

                if (isTargetBeingWorked)
                {
                    worldEventHandler.SetBuilderTool(actingPawn, (isTree ? ToolType.Axe : ToolType.Hammer));

                    if (!this.building)
                    {
                        // A pawn still occupying a structure releases the workshop and resets its
                        // hammer sound before heading out.
                        if (actingPawn.OccupyingObject != null)
                        {
                            this.homeWorkshop.Abandon(actingPawn, true);
                            this.ResetSoundHammer(actingPawn);
                        }
                        this.upgradingObject = actingPawn.PawnController.ManualTarget;
                        this.oldPosition = upgradingObject.Position;
                        this.walk = false;
                        // The move is reissued each call until Arrived reports true, which starts
                        // the first stint.
                        actingPawn.PawnController.NavManager.MoveToTarget(
                            this.upgradingObject.GetClosestPointOnObject(actingPawn.Position), false);
                        if (actingPawn.PawnController.NavManager.Arrived())
                        {
                            this.building = true;
                            this.walk = true;
                            actingPawn.PawnController.ActionTimer = BuildTime;
                        }

                    }
                    else
                    {
                        // A pending world change ends the stint now so that a new spot is chosen.
                        if (this.reassess)
                        {
                            actingPawn.PawnController.ActionTimer = 0f;
                            this.reassess = false;
                        }

                        if (actingPawn.PawnController.ActionTimer > 0f)
                        {
                            this.SwitchSound(actingPawn, isTruck);

                            if (actingPawn.PawnController.NavManager.Arrived())
                            {
                                this.walk = true;
                                Vec2 direction = actingPawn.PawnController.ManualTarget.Position - actingPawn.Position;
                                // Skips facing when the pawn stands on the target's position,
                                // avoiding a zero-length direction.
                                if (direction.sqrMagnitude > Single.Epsilon)
                                {
                                    actingPawn.LastMovedDirection = direction.normalized;
                                }

                                this.eventHandler.ShowBuilderAnimation(actingPawn, isTree);
                            }
                        }
                        else
                        {
                            // The next wall segment is picked at random among walls sharing the
                            // target's x or y coordinate.
                            if (isWall)
                            {
                                var structures = worldEngine.World.GetStructures();
                                var walls = new List<Structure>();
                                while (structures.MoveNext())
                                {
                                    if (structures.Current.HasTag(StructureTag.Wall) &&
                                        (Math.Abs(structures.Current.Position.x - actingPawn.PawnController.ManualTarget.Position.x) < float.Epsilon ||
                                         Math.Abs(structures.Current.Position.y - actingPawn.PawnController.ManualTarget.Position.y) < float.Epsilon))
                                    {
                                        walls.Add(structures.Current);
                                    }
                                }
                                
                                actingPawn.PawnController.ManualTarget = walls[rand.Next(walls.Count)];
                            }

                            if (!isTruck)
                            {
                                // First we will search for a random point around the building to move towards
                                Vec2 buildingMinPoint = this.worldEngine.GetBuildingMinPoint();
                                Vec2 tryPosition;
                                // Random directions are retried about a hundred times, rejecting
                                // points left of or below the site's min corner or on a square
                                // holding a structure.
                                int k = 100;
                                do
                                {
                                    Vec2 randomOffset = new Vec2(
                                        rand.NextFloat() * 2 - 1,
                                        rand.NextFloat() * 2 - 1);
                                    randomOffset.Normalize();
                                    Vec2 closestPoint =
                                        actingPawn.PawnController.ManualTarget.GetClosestPointOnObject(
                                            actingPawn.PawnController.ManualTarget.Position + randomOffset * 10f);
                                    // Takes the target's closest point to a spot 10 units out
                                    // along the direction, then steps 0.3 units further out.
                                    tryPosition = closestPoint + (0.3f * randomOffset);
                                }
                                while (k-- > 0 &&
                                       (tryPosition.x < buildingMinPoint.x ||
                                        tryPosition.y < buildingMinPoint.y ||
                                        this.worldEngine.World.NavGrid.GetGridSquareContainingPosition(tryPosition).OccupyingStructure != null));

                                if(k !=0) 
                                {
                                    actingPawn.PawnController.NavManager.MoveToTarget(tryPosition, actingPawn.Position.x < buildingMinPoint.x || actingPawn.Position.y < buildingMinPoint.y || this.worldEngine.World.NavGrid.GetGridSquareContainingPosition(actingPawn.Position).OccupyingStructure != null);
                                }
                                else
                                {
                                    logger.LogWarning("Could not find builder position around building");
                                }
                            }
                            else
                            {
                                // If it's a truck, the builder will find the off-mesh path ending closest to it and move towards one of its wander points
                                List<OffMeshPath> paths = this.worldEngine.World.NavGrid.NavMesh.OffMeshPaths;
                                // The off-mesh path whose end point is nearest the truck, by
                                // squared distance, is chosen.
                                float closestDistance = paths[0].SqrMagnitudeWithEndPoint(actingPawn.PawnController.ManualTarget.Position);
                                OffMeshPath closestWalkablePath = paths[0];

                                for (int i = 1; i < paths.Count; i++)
                                {
                                    float candidateDistance = paths[i].SqrMagnitudeWithEndPoint(actingPawn.PawnController.ManualTarget.Position);
                                    if (closestDistance > candidateDistance)
                                    {
                                        closestDistance = candidateDistance;
                                        closestWalkablePath = paths[i];
                                    }
                                }

                                // Unity's integer Range excludes its maximum, so any wander point
                                // index from zero to Count minus one can be drawn.
                                int walkPointIndex = UnityEngine.Random.Range(0, closestWalkablePath.Wanderpoints.Count);
                                var walkPoint = closestWalkablePath.Wanderpoints[walkPointIndex];

                                Vec2 finalPoint = walkPoint.transform.position.Vec2();

                                List<Vec2> path = closestWalkablePath.FindPath(actingPawn.Position, finalPoint);

                                // Path points are wrapped as nav nodes; when no path was found,
                                // null is passed.
                                actingPawn.PawnController.NavManager.MoveToTarget(finalPoint, false, path != null ? path.ConvertAll(item => new NavNode(item)) : null);
                            }

                            // If the upgraded object moved since the approach began, the baseline
                            // position is updated and the pawn runs again.
                            if (this.upgradingObject != null && oldPosition != this.upgradingObject.Position)
                            {
                                this.oldPosition = this.upgradingObject.Position;
                                this.walk = false;
                            }

                            actingPawn.PawnController.ActionTimer = BuildTime;
                        }
                    }

                    return true;
                }
                else
                {
                    // The work is over, so the manual target is dropped, the sound is reset, and
                    // the workshop handling below takes over.
                    actingPawn.PawnController.ManualTarget = null;
                    this.ResetSoundHammer(actingPawn);
                }
            }

            this.worldEventHandler.SetBuilderTool(actingPawn, ToolType.Hammer);

            bool isInsideSite = this.IsPawnInSite(actingPawn);
            
            // Inside the site, with no manual target and not yet in the workshop: the pawn leaves
            // any other structure unless it lives there or is quarantined, then walks to the
            // workshop.
            if (actingPawn.PawnController.ManualTarget == null && actingPawn.OccupyingObject != this.homeWorkshop && isInsideSite)
            {
                Structure occupyingStructure = (Structure)actingPawn.OccupyingObject;
                bool pawnIsInChamber = occupyingStructure != null && occupyingStructure.HasResident(actingPawn);
                if (occupyingStructure != null && !pawnIsInChamber)
                {
                    occupyingStructure.Abandon(actingPawn, true);
                    this.ResetSoundHammer(actingPawn);
                }
                else if (pawnIsInChamber || RefugeeUtil.IsRefugeeInQuarantineStation(actingPawn))
                {
                    return false;
                }

                this.building = false;
                actingPawn.PawnController.NavManager.MoveToTarget(this.homeWorkshop.GetClosestPointOnObject(actingPawn.Position), false);
                this.walk = true;
                
                // The workshop is occupied only on the call where navigation reports arrival.
                if (actingPawn.PawnController.NavManager.Arrived())
                {
                    this.homeWorkshop.Occupy(actingPawn, true);
                }
            }
            else if (actingPawn.PawnController.ManualTarget == null && actingPawn.OccupyingObject == this.homeWorkshop)
            {
                // Once the pawn is in the workshop, idle activity is delegated to the home site
                // behaviour.
                return this.homeSiteBehaviour.RunAction(actingPawn);
            }
            else if (!isInsideSite)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the building flag is cleared, so the next manual target starts with an approach.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.building = false;
        }

        private void SwitchSound(Pawn actingPawn, bool buildingCargo)
        {
            if (buildingCargo == this.switchedToCargoTruck)
                return;

            this.eventHandler.SwitchHammerSound(actingPawn, buildingCargo);
            this.switchedToCargoTruck = buildingCargo;
        }

        private void ResetSoundHammer(Pawn actingPawn)
        {
            this.eventHandler.ResetHammerSound(actingPawn);
        }

        private Structure GetWorkShop(Pawn actingPawn)
        {
            // Only pawns listed as refugees get a workshop, looked up by the Id of their current
            // assignment.
            UserDataModel data = this.worldEngine.SiteUserData;
            if (data.Refugees.Contains(actingPawn.Id))
            {
                AssignmentUserData assignment = this.assignmentManager.GetPersonsCurrentAssignment(data, actingPawn.Id);
                if (assignment != null)
                {
                    return (Structure) this.worldEngine.GetWorldObjectFromId(assignment.Id);
                }
            }

            return null;
        }

        private bool IsPawnInSite(Pawn actingPawn)
        {
            Vec2 position = this.worldEngine.GetBuildingMinPoint();
            // Comparisons are strict, so a pawn exactly on the min corner's x or y counts as
            // outside.
            return actingPawn.Position.x > position.x && actingPawn.Position.y > position.y;
        }
    }
}
