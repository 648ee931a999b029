/*
 * Handles dragging of the selected home-site structure across the navigation grid, checks where it
 * may be placed, and commits the move when the drag ends. HandleDrag starts a drag and then adds
 * each pointer delta to a virtual position. The visible object snaps only when that position
 * enters a new grid cell, and each snap re-checks validity for the indicator. OnEndDrag either
 * shifts an ordinary structure in the grid or, for a quarantine station, removes and respawns it
 * and then rebuilds the walls. The obstacle replace indicator and the drag timing flags are state
 * shared with callers through public accessors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Obbenor.Game.UI;
using Obbenor.Game.Data;
using Obbenor.Game.Core;
using Obbenor.Game.Util;

namespace Obbenor.Game.Unity
{
    public class HomeSiteDragHandler
    {
        /// <summary>
        /// Name of the static-data float constant that sets the search radius of
        /// GetNearbyValidLocation, in world units.
        /// </summary>
        private const string BuildingLocationSearchDistanceConstName = "BuildingLocationSearchDistance";
        /// <summary>
        /// Radius used when the constant is absent; with a square size of 1 it gives search rings 0
        /// through 9.
        /// </summary>
        private const float BuildingLocationSearchDistanceDefault = 10f;
        /// <summary>
        /// World size of one grid square; it converts footprint sizes to the half-extent offsets
        /// between a structure's center and its bottom-left square.
        /// </summary>
        private const float GridSquareSize = 1f;
        /// <summary>
        /// Flag bits ORed into the mask passed to RebuildWalls, picked by which side the old and
        /// new quarantine positions are on.
        /// </summary>
        private const int WallRebuildWest = 8;
        private const int WallRebuildSouth = 4;
        /// <summary>
        /// Threshold in seconds that OnEndDrag compares against the time since the drag started.
        /// </summary>
        private const float FixedIntervalTime = 0.033f;

        /// <summary>
        /// Owner of the selection, the indicator and the camera; this handler reads its
        /// SelectedStructure and SelectedGameObject on every call.
        /// </summary>
        HomeSiteManager homeSiteManager;

        /// <summary>
        /// True from the moment HandleDrag accepts a drag until OnEndDrag finishes.
        /// </summary>
        bool draggingBuilding = false;
        bool wasLastDraggingShorterThanFixedUpdateInterval = false;
        /// <summary>
        /// Time.time at which the current drag started, written by WriteDraggingStartTime.
        /// </summary>
        float draggingStartTime = 0f;
        /// <summary>
        /// Unsnapped position that accumulates raw drag deltas, so slow drags still cross cell
        /// boundaries even though the visible object only moves in whole cells.
        /// </summary>
        Vector3 virtualPosition;
        ScreenScrollDuringDrag screenScroller = new ScreenScrollDuringDrag();

        int cornerStartX = 0;
        int cornerStartY = 0;

        int tutorialTriggerX = 0;
        int tutorialTriggerY = 0;

        /// <summary>
        /// Lazily instantiated replace-obstacle preview, reused by toggling it active instead of
        /// being created again.
        /// </summary>
        GameObject obstacleDraggingIndicator;
        /// <summary>
        /// Origin set by RecordObstacleOriginPosition and handed to the preview in
        /// ShowObstacleReplaceIndicator.
        /// </summary>
        Vector3 beforeReplacingPositionOfObstacle = new Vector3();

        /// <summary>
        /// Set while an obstacle replace preview is in use; cleared when the preview is hidden
        /// without a redrag.
        /// </summary>
        public bool draggingObstacles;

        #region Wiring
        /// <summary>
        /// Each wiring property below resolves its service from the main context on every access;
        /// nothing is cached in this class.
        /// </summary>
        static Obbenor.Game.IOC.Context context
        {
            get
            {
                return Obbenor.Game.IOC.MainContext.Instance;
            }
        }

        HomePrefabModel homePrefabModel
        {
            get
            {
                return context.GetInstance<HomePrefabModel>();
            }
        }

        SimulationManager simManager
        {
            get
            {
                return context.GetInstance<SimulationManager>();
            }
        }

        World.WorldEngine worldEngine
        {
            get
            {
                return context.GetInstance<World.WorldEngine>();
            }
        }

        Obbenor.Game.Util.ILoggerHandler logger
        {
            get
            {
                return context.GetInstance<Obbenor.Game.Util.ILoggerHandler>();
            }
        }

        World.IWorldEventHandler worldEventHandler
        {
            get
            {
                return context.GetInstance<World.IWorldEventHandler>();
            }
        }

        Data.UserDataModel userDataModel
        {
            get
            {
                return context.GetInstance<Core.UserDataManager>().GetLocalUserData();
            }
        }

        Core.UserSiteManager userSiteManager
        {
            get
            {
                return context.GetInstance<Core.UserSiteManager>();
            }
        }

        Core.UserDataManager userDataManager
        {
            get
            {
                return context.GetInstance<Core.UserDataManager>();
            }
        }

        HomeSiteAudioManager homeSiteAudioManager
        {
            get
            {
                return context.GetInstance<HomeSiteAudioManager>();
            }
        }

        Obbenor.Game.Data.IStaticDataModel staticData
        {
            get
            {
                return context.GetInstance<Obbenor.Game.Data.IStaticDataModel>();
            }
        }

        Tutorial.TutorialManager tutorialManager
        {
            get
            {
                return context.GetInstance<Tutorial.TutorialManager>();
            }
        }

        Obbenor.Game.Util.TaskManager taskManager
        {
            get
            {
                return context.GetInstance<Obbenor.Game.Util.TaskManager>();
            }
        }

        Obbenor.Game.Core.TimerManager timerManager
        {
            get
            {
                return context.GetInstance<Obbenor.Game.Core.TimerManager>();
            }
        }

        HomeSiteUiManager homeSiteUIManager
        {
            get
            {
                return context.GetInstance<HomeSiteUiManager>();
            }
        }
        #endregion

        /// <summary>
        /// The manager supplies the selection and indicator that every other method depends on.
        /// </summary>
        public HomeSiteDragHandler(HomeSiteManager homeSiteManager)
        {
            this.homeSiteManager = homeSiteManager;
        }

        /// <summary>
        /// Returns true while a building drag is in progress, so the caller can keep the camera
        /// from panning; returns false when no drag was started.
        /// </summary>
        public bool HandleDrag(Vector3 previousDragWorldPos, Vector3 currentDragWorldPos, List<GameObject> startingDragOnObjects)
        {
            // A drag can only begin if one was not already running and the pointer went down on at
            // least one object.
            if (!draggingBuilding)
            {
                if (startingDragOnObjects != null && startingDragOnObjects.Count > 0)
                {
                    // Walls, structures with a pending removal timer and quarantine stations
                    // cannot start a drag here.
                    var isAllowedToMove = this.homeSiteManager.SelectedStructure.IsWall() == false;
                    isAllowedToMove &= this.timerManager.GetObjectRemovalTimer(this.userDataManager.GetLocalUserData(), this.homeSiteManager.SelectedStructure.Id)==null;
                    isAllowedToMove &= !this.homeSiteManager.SelectedStructure.HasTag(Core.StructureTag.QuarantineStation);
                    // Outside the store preview, the press must have landed on the selected object
                    // itself.
                    if (homeSiteManager.IsStorePreview == false)
                    {
                        isAllowedToMove &= startingDragOnObjects.Contains(homeSiteManager.SelectedGameObject);
                    }
                    else 
                    {
                        // In the store preview the press must be near the object's center instead:
                        // within half the footprint on axes wider than one square, else within one
                        // unit. For example, GridSizeX 3 gives a half-width of 1.5.
                        int quarter = homeSiteManager.SelectedStructure.GridSizeX <= 1 ? 1 : 2;
                        int quarter2 = homeSiteManager.SelectedStructure.GridSizeY <= 1 ? 1 : 2;
                        isAllowedToMove &= (Mathf.Abs(previousDragWorldPos.x - homeSiteManager.SelectedGameObject.transform.position.x
                           ) < 1.0f * homeSiteManager.SelectedStructure.GridSizeX / quarter
                           && Mathf.Abs(previousDragWorldPos.z - homeSiteManager.SelectedGameObject.transform.position.z
                           ) < 1.0f * homeSiteManager.SelectedStructure.GridSizeY / quarter2);
                    }

                    // Seeds the virtual position from the current object so that deltas accumulate
                    // from where the structure actually is.
                    if (isAllowedToMove)
                    {
                        draggingBuilding = true;
                        this.WriteDraggingStartTime();
                        virtualPosition = homeSiteManager.SelectedGameObject.transform.position;

                        // The indicator is sized to the footprint and shown in its valid or
                        // invalid colour before any movement happens.
                        homeSiteManager.SetIndicatorSizes(homeSiteManager.SelectedStructure.GridSizeX, homeSiteManager.SelectedStructure.GridSizeY);
                        bool isValid = IsSelectedBuildingLocationValid();
                        homeSiteManager.ShowIndicator(isValid);

                        // A preview left over from an earlier obstacle move is cancelled in redrag
                        // mode, which keeps draggingObstacles set.
                        HideObstacleReplaceIndicator(true);
                    }
                }
            }

            // Reached both for a drag that started this frame and for one that was already
            // running.
            if (!draggingBuilding)
            {
                return false;
            }

            Vector3 dragDelta = currentDragWorldPos - previousDragWorldPos;
            // Offset from the footprint's center to its bottom-left square's center. For a 3x2
            // structure it is (1, 0, 0.5).
            Vector3 halfTotalSquareSize = new Vector3(homeSiteManager.SelectedStructure.GridSizeX - 1, 0, homeSiteManager.SelectedStructure.GridSizeY - 1) * (GridSquareSize / 2.0f);
            {
                // Grid cell of the bottom-left square before the delta is applied, used to detect
                // when a cell boundary is crossed.
                World.Vec2 worldObjectBottomLeftPosition = (virtualPosition - halfTotalSquareSize).Vec2();
                int oldGridX;
                int oldGridZ;
                worldEngine.World.NavGrid.GetGridCoords(worldObjectBottomLeftPosition, out oldGridX, out oldGridZ);
                // The raw delta moves only the virtual position; the visible object stays put
                // until the cell changes.
                virtualPosition += dragDelta;

                worldObjectBottomLeftPosition = (virtualPosition - halfTotalSquareSize).Vec2();
                int newGridX;
                int newGridZ;
                worldEngine.World.NavGrid.GetGridCoords(worldObjectBottomLeftPosition, out newGridX, out newGridZ);
                // Snapping, the grid sound and the edge-scroll check all run only on a cell
                // change, so they fire once per square instead of every frame.
                if (oldGridX != newGridX || oldGridZ != newGridZ)
                {
                    LockSelectedStructureToPosition(worldObjectBottomLeftPosition);
                    screenScroller.CheckDragCorner(currentDragWorldPos, homeSiteManager.WorldCamera.CameraComp, homeSiteManager.InputManager.DraggingBuilding);
                }
            }

            // Listeners are notified on every drag frame, including frames where nothing snapped.
            if (homeSiteManager.UpdatedHomeSite != null)
            {
                homeSiteManager.UpdatedHomeSite();
            }

            return true;
        }

        /// <summary>
        /// Moves the selected object so its bottom-left square sits on the grid cell that contains
        /// bottomLeftPosition, then refreshes the validity indicator.
        /// </summary>
        public void LockSelectedStructureToPosition(World.Vec2 bottomLeftPosition)
        {
            // The same center-to-bottom-left offset as in HandleDrag, added back so that the
            // object's transform holds its center.
            Vector3 halfTotalSquareSize = new Vector3(homeSiteManager.SelectedStructure.GridSizeX - 1, 0, homeSiteManager.SelectedStructure.GridSizeY - 1) * (GridSquareSize / 2.0f);
            
            int newGridX;
            int newGridZ;
            worldEngine.World.NavGrid.GetGridCoords(bottomLeftPosition, out newGridX, out newGridZ);
            // Converts the cell back to a world position so that any fractional part of the input
            // is discarded.
            World.Vec2 newPos = worldEngine.World.NavGrid.GetGridSquarePostion(newGridX, newGridZ);

            this.homeSiteAudioManager.PlaySoundEffect(AudioDataType.Move_Building_Grid, SceneAudioManager.SoundGroups.Default);

            homeSiteManager.SelectedGameObject.transform.position = newPos.Vector3() + halfTotalSquareSize;
            bool isValid = IsSelectedBuildingLocationValid();
            homeSiteManager.ShowIndicator(isValid);
        }


        /// <summary>
        /// Checks the selected structure against the current transform of its game object, not
        /// against its stored position.
        /// </summary>
        public bool IsSelectedBuildingLocationValid()
        {
            return IsStructureLocationValid(homeSiteManager.SelectedStructure, homeSiteManager.SelectedGameObject);
        }

        /// <summary>
        /// Searches outward in square rings around the structure's current grid cell, moving
        /// visualObject to each candidate and testing it. On success it writes the found center
        /// into structure.Position and validPos and returns true. Otherwise validPos is the
        /// unchanged structure position.
        /// </summary>
        public bool GetNearbyValidLocation(World.Structure structure, GameObject visualObject, out Vector3 validPos)
        {
            // Center-to-bottom-left offset for this structure's footprint.
            Vector3 halfTotalSquareSize = new Vector3(structure.GridSizeX - 1, 0, structure.GridSizeY - 1) * (GridSquareSize / 2.0f);
            
            int gridX;
            int gridZ;
            worldEngine.World.NavGrid.GetGridCoords(structure.Position, out gridX, out gridZ);
            float buildingLocationSearchDistance = BuildingLocationSearchDistanceDefault;
            // Overwrites the default with the static-data value when the constant exists.
            DataUtil.TryGetFloatConstantWithName(this.staticData, BuildingLocationSearchDistanceConstName, out buildingLocationSearchDistance, BuildingLocationSearchDistanceDefault);
            // Ring 0 is the cell itself. The loop stops once the ring distance in world units
            // reaches the search distance.
            for (int searchDistance = 0; searchDistance * GridSquareSize < buildingLocationSearchDistance; searchDistance++)
            {
                for (int xCoord = gridX - searchDistance; xCoord <= gridX + searchDistance; xCoord++)
                {
                    for (int zCoord = gridZ - searchDistance; zCoord <= gridZ + searchDistance; zCoord++)
                    {
                        // Only the perimeter of each square is tested, so ring d visits 8d cells
                        // and inner cells are not tested twice.
                        if (Math.Abs(xCoord - gridX) == searchDistance || Math.Abs(zCoord - gridZ) == searchDistance)
                        {
                            // The object is moved before validation, because
                            // IsStructureLocationValid reads the candidate from the transform.
                            visualObject.transform.position = this.worldEngine.World.NavGrid.GetGridSquarePostion(xCoord, zCoord).Vector3() + halfTotalSquareSize;
                            if (IsStructureLocationValid(structure, visualObject))
                            {
                                // The structure's stored position is updated here as a side
                                // effect, not only the output value.
                                structure.Position = visualObject.transform.position.Vec2();
                                validPos = visualObject.transform.position;
                                return true;
                            }
                        }
                    }
                }
            }

            // No ring produced a valid spot.
            validPos = structure.Position.Vector3();
            return false;
        }

        /// <summary>
        /// Validates the footprint at testLocation's current transform: it must lie inside the grid
        /// and past the building minimum point, and may only overlap what its type allows. A
        /// quarantine station must overlap walls along exactly one wall line.
        /// </summary>
        bool IsStructureLocationValid(World.Structure structure, GameObject testLocation)
        {
            AI.WorldGrid worldGrid = worldEngine.World.NavGrid;

            int gridX;
            int gridY;
            // Bottom-left grid cell of the footprint, which is used for the bounds checks and the
            // overlap query.
            worldGrid.GetMinGridCoords(testLocation.transform.position.Vec2(), structure.GridSizeX, structure.GridSizeY, out gridX, out gridY);
            // The footprint has to fit completely inside the Squares array on both axes.
            if (gridX < 0 || gridY < 0 || gridX + structure.GridSizeX - 1 > worldGrid.Squares.Length - 1 || gridY + structure.GridSizeY - 1 > worldGrid.Squares[0].Length - 1)
            {
                return false;
            }
            //verification for wall
            int wallGridX = userDataModel.WestWallEnd != null ? userDataModel.WestWallEnd.GridPosX : 0;
            // The wall lines fall back to 0 when the user has no west or south wall end.
            int wallGridZ = userDataModel.SouthWallEnd != null ? userDataModel.SouthWallEnd.GridPosY : 0;

            // Structures tagged SpawnArea skip the check that the center lies strictly beyond the
            // building minimum point on x and z.
            if (!structure.HasAnyTag(Core.StructureTag.SpawnArea))
            {
                if (testLocation.transform.position.x <= worldEngine.GetBuildingMinPoint().x || testLocation.transform.position.z <= worldEngine.GetBuildingMinPoint().y)
                {
                    return false;
                }
            }

            // Collects everything blocking in the footprint, which can include the structure
            // itself at its current registration.
            var blockingStructures = worldGrid.GetBlockingStructuresInArea(gridX, gridY, structure.GridSizeX, structure.GridSizeY);
            if (blockingStructures.Count != 0)
            {
                // Overlapping only itself means the spot is still free. A quarantine station is
                // accepted only if it would stay at its own current cell.
                if (blockingStructures.Count == 1 && blockingStructures[0] == structure)
                {
                    if (structure.HasTag(StructureTag.QuarantineStation))
                    {
                        int prevGridGridX;
                        int prevGridGridY;
                        worldGrid.GetMinGridCoords(blockingStructures[0].Position, structure.GridSizeX, structure.GridSizeY, out prevGridGridX, out prevGridGridY);
                        // Compares the candidate bottom-left cell with the one computed from the
                        // structure's stored position.
                        return gridX == prevGridGridX && gridY == prevGridGridY;
                    }
                    else
                    {
                        return true;
                    }
                }

                // A quarantine station may overlap walls and itself but nothing else.
                if (structure.HasTag(Core.StructureTag.QuarantineStation))
                {
                    //structure cannot collide with anything except walls
                    for (int i = 0; i < blockingStructures.Count; i++)
                    {
                        // Walls are skipped here, so a list made only of walls and the station
                        // itself passes this loop.
                        if (blockingStructures[i].IsWall()) { continue; }
                        if (blockingStructures[i] != structure)
                        {
                            return false;
                        }
                    }
                    // Exactly one coordinate must match its wall line. For example, gridX equal to
                    // the west line with gridY off the south line passes, while the corner where
                    // both match fails.
                    if (!((gridX == wallGridX && gridY != wallGridZ) || (gridY == wallGridZ && gridX != wallGridX)))
                    {
                        return false;
                    }
                }
                else
                {
                    //structure cannot move on something
                    return false;
                }
            }
            else
            { 
                //structure cannot move out from the wall
                if (structure.HasTag(Core.StructureTag.QuarantineStation))
                {
                    // With nothing beneath it, a quarantine station would not be on the wall, so
                    // it is rejected.
                    return false;
                }
            }
            // Non-quarantine structures that reach this line overlap nothing.
            return true;
        }

        /// <summary>
        /// Finishes a drag and returns whether one was in progress. A valid move outside the store
        /// preview is committed to the user site, the grid and the world. Other outcomes commit
        /// nothing here.
        /// </summary>
        public bool OnEndDrag()
        {
            // Without a selected object the drag is dropped and nothing is checked or moved.
            if( (homeSiteManager.SelectedGameObject==null)) 
            {
                draggingBuilding = false;
                return false;
            }


            AI.WorldGrid worldGrid = worldEngine.World.NavGrid;
            // Captured before the flag is cleared so that every exit path reports the drag state
            // as it was at entry.
            bool wasDragging = draggingBuilding;
            if (draggingBuilding)
            {
                // Records whether this drag lasted no longer than the fixed interval, for
                // WasLastDraggingShorterThanFixedUpdateInterval.
                this.CheckDraggingWasShorterThanFixedTimeInterval();
                int oldGridX;
                int oldGridZ;
                worldGrid.GetGridCoords(homeSiteManager.SelectedStructure.Position, out oldGridX, out oldGridZ);
                
                int newGridX;
                int newGridZ;
                worldGrid.GetGridCoords(homeSiteManager.SelectedGameObject.transform.position.Vec2(), out newGridX, out newGridZ);
                // Compares the stored structure cell with the cell the visible object snapped to.
                bool didChangePosition = (oldGridX != newGridX || oldGridZ != newGridZ);
                // Releasing in the same cell ends the drag with no validation, no sound and no
                // commit.
                if (!didChangePosition)
                {
                    draggingBuilding = false;
                    return wasDragging;
                }

                // The moved sound plays for valid and for invalid drops.
                bool isValid = IsSelectedBuildingLocationValid();
                this.homeSiteAudioManager.PlayMovedStructureSound(isValid);

                if (isValid && !homeSiteManager.IsStorePreview)
                {
                    World.Structure structureToMove = homeSiteManager.SelectedStructure;

                    int gridX;
                    int gridY;
                    // The user-site move and the tutorial check use bottom-left cell coordinates,
                    // not the center.
                    worldGrid.GetMinGridCoords(homeSiteManager.SelectedGameObject.transform.position.Vec2(), homeSiteManager.SelectedStructure.GridSizeX, homeSiteManager.SelectedStructure.GridSizeY, out gridX, out gridY);
                    this.userSiteManager.MoveBuilding(structureToMove.Id, gridX, gridY);

                    // The tutorial trigger fires only when the drop lands on the configured point
                    // while a tutorial is active.
                    if (gridX == tutorialTriggerX && gridY == tutorialTriggerY && tutorialManager.IsTutorialActive())
                    {
                        tutorialManager.OnTrigger(Tutorial.TutorialManager.TutorialTrigger.BuildingMovedToPoint);
                    }

                    // Nature structures get the replace preview, and are passed the stored
                    // position from before it is updated below.
                    if (structureToMove.HasTag(Core.StructureTag.Nature))
                    {
                        ShowObstacleReplaceIndicator(homeSiteManager.SelectedGameObject, homeSiteManager.SelectedStructure, homeSiteManager.SelectedStructure.Position);
                    }

                    // An ordinary structure is re-registered in place. A quarantine station goes
                    // through full removal and respawn so that the walls can be rebuilt around it.
                    if (!structureToMove.HasTag(Core.StructureTag.QuarantineStation))
                    {
                        // Removed from the grid before its position changes, so that it is taken
                        // off the squares it occupied before.
                        worldGrid.RemoveStructure(structureToMove);
                        // Residents and assigned occupants are shifted by the same offset so that
                        // they stay placed relative to the building.
                        World.Vec2 deltaPosition = homeSiteManager.SelectedGameObject.transform.position.Vec2() - structureToMove.Position;
                        structureToMove.Position = homeSiteManager.SelectedGameObject.transform.position.Vec2();
                        worldGrid.AddStructure(structureToMove);

                        for (int i = 0; i < structureToMove.Residents.Count; i++)
                        {
                            structureToMove.Residents[i].Position += deltaPosition;
                        }

                        for (int i = 0; i < structureToMove.AssignedOccupants.Count; i++)
                        {
                            structureToMove.AssignedOccupants[i].Position += deltaPosition;
                        }

                        // Marks the world dirty after the grid and the pawns have changed.
                        worldEngine.World.MarkWorldDirty();
                    }
                    else
                    {
                        // The side of the old and new positions decides which wall runs need
                        // rebuilding.
                        bool oldPositionIsWest = homeSiteManager.IsAtWestSide(homeSiteManager.SelectedStructure.Position);
                        bool newPositionIsWest = homeSiteManager.IsAtWestSide(homeSiteManager.SelectedGameObject.transform.position.Vec2());

                        // ORs the flag for the old side and the new side. Moving from west to
                        // south gives 8 | 4 = 12; staying on the west side gives 8.
                        int wallRebuildMask = 0;
                        wallRebuildMask |= oldPositionIsWest ? WallRebuildWest : WallRebuildSouth;
                        wallRebuildMask |= newPositionIsWest ? WallRebuildWest : WallRebuildSouth;

                        // Walls under the new footprint are removed from the world and reported as
                        // removed before the station respawns.
                        List<World.Structure> blockingStructures = worldGrid.GetBlockingStructuresInArea(gridX, gridY, homeSiteManager.SelectedStructure.GridSizeX, homeSiteManager.SelectedStructure.GridSizeY);
                        for (int i = 0; i < blockingStructures.Count; i++)
                        {
                            if (blockingStructures[i].IsWall())
                            {
                                worldEngine.World.RemoveStructure(blockingStructures[i]);
                                worldEventHandler.OnWorldObjectRemoved(blockingStructures[i], false);
                            }
                        }

                        Vector3 newPosition = homeSiteManager.SelectedGameObject.transform.position;
                        // Deselects the structure and sets SelectionBlocked while the station is
                        // torn down and recreated.
                        homeSiteManager.DeselectStructure(true);
                        homeSiteManager.SelectionBlocked = true;
                        // The lists are copied first so that the occupants can be reassigned in
                        // the spawn callback.
                        List<World.Pawn> assignees = new List<World.Pawn>(structureToMove.AssignedOccupants); //need to copy the lists
                        List<World.Pawn> residents = new List<World.Pawn>(structureToMove.Residents);           //ExpelEveryone modifies these
                        structureToMove.ExpelEveryone(false);

                        // The old station instance is removed from the world and reported as
                        // removed, then respawned with the same name and id.
                        worldEngine.World.RemoveStructure(structureToMove);
                        for (int i = 0; i < structureToMove.Residents.Count; i++)
                        {
                            worldEngine.SpawnManager.DespawnPawn(structureToMove.Residents[i]);
                        }
                        worldEventHandler.OnWorldObjectRemoved(structureToMove, false);

                        // The callback runs once the new instance exists. It rebuilds the affected
                        // walls, restores occupants and residents, and moves builders over from
                        // the old instance.
                        worldEngine.SpawnManager.SpawnStructure(structureToMove.Name, structureToMove.Id, newPosition.Vec2(), delegate (World.WorldObject spawnedObject)
                        {
                            homeSiteManager.RebuildWalls(wallRebuildMask);

                            World.Structure spawnedStructure = (World.Structure)spawnedObject;
                            homeSiteManager.UpdateWallConstructionObjects(spawnedStructure);

                            // Assignees are re-occupied with true and residents with false,
                            // matching how they were held before.
                            for (int i = 0; i < assignees.Count; i++)
                            {
                                spawnedStructure.Occupy(assignees[i], true);
                            }
                            for (int i = 0; i < residents.Count; i++)
                            {
                                spawnedStructure.Occupy(residents[i], false);
                            }

                            homeSiteManager.ReassignBuilders(structureToMove, spawnedStructure);
                        }, true);

                    }
                }
            }

            // Reached after a commit, an invalid drop, a store-preview drop, or when no drag was
            // running.
            draggingBuilding = false;
            return wasDragging;
        }

        /// <summary>
        /// OnEndDrag compares the committed bottom-left cell with this point.
        /// </summary>
        public void SetTutorialTriggerPoint(int x, int y)
        {
            tutorialTriggerX = x;
            tutorialTriggerY = y;
        }

        public bool IsDraggingBuilding()
        {
            return draggingBuilding;
        }

        /// <summary>
        /// Stores where the obstacle started so that a later ShowObstacleReplaceIndicator can hand
        /// it to the preview.
        /// </summary>
        public void RecordObstacleOriginPosition(Vector3 pos)
        {
            beforeReplacingPositionOfObstacle = pos;
            draggingObstacles = true;
        }

        /// <summary>
        /// Hides the preview as a normal cancel and always clears draggingObstacles.
        /// </summary>
        public void HideObstacleReplaceIndicator()
        {
            HideObstacleReplaceIndicator(false);
            draggingObstacles = false;
        }

        /// <summary>
        /// isRedragging keeps draggingObstacles set and is passed through to the preview's Cancel.
        /// </summary>
        public void HideObstacleReplaceIndicator(bool isRedragging)
        {
            // Does nothing when the preview was never created or is already inactive.
            if (obstacleDraggingIndicator != null && obstacleDraggingIndicator.activeSelf)
            {
                if (!isRedragging)
                {
                    draggingObstacles = false;
                }

                ReplaceObstaclePreview comp = obstacleDraggingIndicator.GetComponent<ReplaceObstaclePreview>();
                comp.Cancel(isRedragging);
            }
        }

        /// <summary>
        /// Shows the replace preview attached to the selected object and points it at the obstacle,
        /// the recorded origin and its former position.
        /// </summary>
        public void ShowObstacleReplaceIndicator(GameObject obstacle, World.Structure structureOfObstacle, World.Vec2 formerPosition)
        {
            draggingObstacles = true;

            // The preview is created once and re-enabled on later calls.
            if (obstacleDraggingIndicator == null)
            {
                obstacleDraggingIndicator = MonoBehaviour.Instantiate(homePrefabModel.ObstacePreviewPrefab, homeSiteManager.SelectedGameObject.transform.position, Quaternion.identity);
            }
            else
            {
                obstacleDraggingIndicator.SetActive(true);
            }

            // Parents the preview to the selected object at zero local offset so that it follows
            // the object.
            obstacleDraggingIndicator.transform.SetParent(homeSiteManager.SelectedGameObject.transform);
            obstacleDraggingIndicator.transform.localPosition = Vector3.zero;

            // Links the canvas arrangement to the physical obstacle before positioning it.
            CanvasArrangement arr = obstacleDraggingIndicator.GetComponent<CanvasArrangement>();
            if (arr != null)
            {
                arr.PhysicalGameObject = obstacle;
            }
            arr.SetPosition();

            // The origin from RecordObstacleOriginPosition is passed along with the former world
            // position.
            ReplaceObstaclePreview comp = obstacleDraggingIndicator.GetComponent<ReplaceObstaclePreview>();
            comp.SetTargetObstacle(obstacle, beforeReplacingPositionOfObstacle, structureOfObstacle, formerPosition);
        }

        /// <summary>
        /// Reports the result of the last timing check made in OnEndDrag.
        /// </summary>
        public bool WasLastDraggingShorterThanFixedUpdateInterval()
        {
            return wasLastDraggingShorterThanFixedUpdateInterval;
        }

        public float GetDraggingStartTime()
        {
            return this.draggingStartTime;
        }

        /// <summary>
        /// Called when a drag starts; it also resets the short-drag flag so that a stale value does
        /// not carry over.
        /// </summary>
        void WriteDraggingStartTime()
        {
            this.draggingStartTime = Time.time;
            this.wasLastDraggingShorterThanFixedUpdateInterval = false;
        }

        /// <summary>
        /// A drag counts as short when the elapsed time is at most the fixed interval. For example,
        /// 0.02 s sets the flag and 0.05 s clears it.
        /// </summary>
        void CheckDraggingWasShorterThanFixedTimeInterval()
        {
            if (Time.time - this.draggingStartTime <= FixedIntervalTime)
            {
                this.wasLastDraggingShorterThanFixedUpdateInterval = true;
            }
            else
            {
                this.wasLastDraggingShorterThanFixedUpdateInterval = false;
            }
        }
    }
}
