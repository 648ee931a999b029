/*
 * Rebuilds the south and/or west wall lines in two asynchronous phases that share one counter.
 * Phase one walks each chosen line from its start square to the grid edge, spawning walls on empty
 * squares and replacing existing walls after caching their physical objects by position; each
 * spawn adds one to the counter and its callback subtracts one. At zero, phase two links each
 * cached physical object to the new wall at that position and loads a neighbour-matched prefab for
 * it, counting those loads the same way. The finish callback runs when that count reaches zero, or
 * at once if a phase has nothing to do.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.Data;
using Obbenor.Game.Unity;
using Obbenor.Game.Core;
using Obbenor.Game.World;
using Obbenor.Game.Assets;
using Obbenor.Game.IOC;
using Obbenor.Game.AI;

namespace Obbenor.Game.Util {
  public class WallRebuilder {
    AssetLoader assetLoader;
    WorldEngine worldEngine;
    SimulationManager simManager;
    IWorldEventHandler worldEventHandler;
    readonly Action rebuildFinishedCallback;
    StructureUserData southWallData;
    StructureUserData westWallData;
    WallPrefabData southWallPrefabData;
    WallPrefabData westWallPrefabData;
    bool rebuildSouthWall;
    bool rebuildWestWall;
    /// <summary>
    /// Number of spawn or prefab-load callbacks still outstanding in the current phase; reaching
    /// zero starts phase two or finishes the rebuild.
    /// </summary>
    int processedWallsCounter;
    /// <summary>
    /// Old physical objects of replaced walls, keyed by grid position, so phase two can reattach
    /// each one to the new wall spawned on the same square. Dictionary.Add throws if a position is
    /// added twice.
    /// </summary>
    Dictionary<Vec2, PhysicalObject> physicalObjectCache;

    public WallRebuilder(
        bool rebuildSouthWall, StructureUserData southWallData, 
        bool rebuildWestWall, StructureUserData westWallData,
        IStaticDataModel staticData, AssetLoader assetLoader, 
        WorldEngine worldEngine, SimulationManager simManager, 
        IWorldEventHandler worldEventHandler, Action rebuildFinishedCallback = null) {
      this.rebuildSouthWall = rebuildSouthWall;
      this.rebuildWestWall = rebuildWestWall;
      this.southWallData = southWallData;
      this.westWallData = westWallData;
      this.assetLoader = assetLoader;
      this.worldEngine = worldEngine;
      this.simManager = simManager;
      this.worldEventHandler = worldEventHandler;
      this.rebuildFinishedCallback = rebuildFinishedCallback;
      processedWallsCounter = 0;
      physicalObjectCache = new Dictionary<Vec2, PhysicalObject>();

      // Prefab sets for each wall name, used in phase two to choose each segment's prefab from its
      // neighbours.
      southWallPrefabData = staticData.GetFirstDataComponent<WallPrefabData>(southWallData.ObjectName, true);
      westWallPrefabData = staticData.GetFirstDataComponent<WallPrefabData>(westWallData.ObjectName, true);
    }

    public void StartRebuilding() {
      if (rebuildSouthWall) {
        // South is processed before west, and the counts are summed so that the shared counter
        // covers every spawn from both sides.
        processedWallsCounter += ProcessWallsSingleSide(false);
      }
      if(rebuildWestWall) {
        processedWallsCounter += ProcessWallsSingleSide(true);
      }
      // With zero spawns, no callback will ever decrement the counter, so finishing has to be
      // signalled here.
      if(processedWallsCounter == 0 && rebuildFinishedCallback != null) {
        rebuildFinishedCallback();
      }
    }

    int ProcessWallsSingleSide(bool isWestSide) {
      int numWallsProcessed = 0;

      WorldGrid grid = worldEngine.World.NavGrid;
      // The south line runs along x at a fixed y, and the west line runs along y at a fixed x.
      // Example: a south wall at (5, 2) on a 40-square grid visits x = 5..39 with y = 2.
      int startCoord = isWestSide? westWallData.GridPosY : southWallData.GridPosX;
      var wallData = isWestSide? westWallData : southWallData;

      for ( int i = startCoord; i < grid.Squares.Length; i++ ) {
        int x = isWestSide? wallData.GridPosX : i;
        int y = isWestSide? i : wallData.GridPosY;

        Structure worldObject = grid.Squares[x][y].OccupyingStructure;

       // If there's nothing there, spawn a new temp wall
        if ( worldObject == null ) {
          worldEngine.SpawnManager.SpawnStructure(
            wallData.ObjectName,
            i == startCoord ? wallData.Id : string.Empty, // Only first segment needs an id, it is required by castle data
            grid.GetGridSquarePostion(x, y),
            (spawnedObject) => WaitForProcessedWalls(),
            true);
          ++numWallsProcessed;
        } else if(worldObject.IsWall()) {
          var physicalObject = simManager.GetPhysicalObjectForWorldObject(worldObject);
          // A wall with no physical object is left in place and not counted. Nothing is cached for
          // its position, so phase two skips it as well.
          if(physicalObject == null) {
            continue;
          }

          // The physical object is cached before the structure is removed, so the replacement wall
          // at the same position can take it over in phase two.
          physicalObjectCache.Add(worldObject.Position, physicalObject);
          worldEngine.World.RemoveStructure(worldObject);
          worldEventHandler.OnWorldObjectRemoved(worldObject, true);

          worldEngine.SpawnManager.SpawnStructure(
            wallData.ObjectName,
            i == startCoord ? wallData.Id : string.Empty, // Only first segment needs an id, it is required by castle data
            grid.GetGridSquarePostion(x, y),
            (spawnedObject) => WaitForProcessedWalls());
          ++numWallsProcessed;
        }
      }

      return numWallsProcessed;
    }

    void WaitForProcessedWalls() {
      // Spawn callback. When the last phase-one spawn reports, the counter is back at zero and
      // phase two starts, after every new segment exists.
      --processedWallsCounter;
      if(processedWallsCounter == 0) {
        UpdateRebuiltWalls();
      }
    }

    void UpdateRebuiltWalls() {
      if(rebuildSouthWall) {
        processedWallsCounter += UpdateRebuiltWallsSingleSide(false);
      }
      if(rebuildWestWall) {
        processedWallsCounter += UpdateRebuiltWallsSingleSide(true);
      }
      if(processedWallsCounter == 0 && rebuildFinishedCallback != null) {
        rebuildFinishedCallback();
      }
    }

    /// <summary>
    /// Walks the same squares as ProcessWallsSingleSide but only acts on positions found in the
    /// cache, that is, walls that replaced an existing one. Segments spawned on empty squares are
    /// not touched here.
    /// </summary>
    int UpdateRebuiltWallsSingleSide(bool isWestSide) {
      int numWallsProcessed = 0;

      WorldGrid grid = worldEngine.World.NavGrid;

      int startCoord = isWestSide ? westWallData.GridPosY : southWallData.GridPosX;
      var wallData = isWestSide ? westWallData : southWallData;
      var wallPrefabData = isWestSide ? westWallPrefabData : southWallPrefabData;

      for ( int i = startCoord; i < grid.Squares.Length; i++ ) {
        int x = isWestSide ? wallData.GridPosX : i;
        int y = isWestSide ? i : wallData.GridPosY;

        Structure wall = grid.Squares[x][y].OccupyingStructure;

        if(!wall.IsWall()) {
          continue;
        }

        if(!physicalObjectCache.ContainsKey(wall.Position)) {
          continue;
        }

        var physicalObject = physicalObjectCache[wall.Position];

        // The new wall is linked to the old physical object right away; its visuals are updated
        // later, when the asynchronous load returns.
        simManager.LinkNewWorldObjectToOldPhysicalObject(wall, physicalObject);
        // The prefab is chosen from the wall's neighbours at this point, with the whole rebuilt
        // line in place, so corners and junctions match the new layout.
        assetLoader.Load(WallUtil.GetPrefabForWall(wall, worldEngine.World, wallPrefabData), (loadedObject) => {
            UpdateNewWallPhysicalObject(wall, physicalObject, loadedObject);
        }, true);
        ++numWallsProcessed;
      }

      return numWallsProcessed;
    }

    /// <summary>
    /// Copies the loaded prefab's upgradable-mark property, plus the mesh and material of its first
    /// two children, onto the matching children of the existing visual object. Both objects need at
    /// least two children, each with a MeshFilter and a MeshRenderer.
    /// </summary>
    void UpdateNewWallPhysicalObject(WorldObject wall, PhysicalObject physicalObject, UnityEngine.Object wallPrefab) {
      var wallGO = wallPrefab as UnityEngine.GameObject;
      var physicalGO = physicalObject.VisualObject;

      var physUpgradableMark = physicalGO.GetComponent<UpgradableMark>();
      var upgradableMark = wallGO.GetComponent<UpgradableMark>();

      physUpgradableMark.ChangeProperty(upgradableMark);

      var physMeshTransform = physicalGO.transform.GetChild(0);
      var physMeshTransformAlt = physicalGO.transform.GetChild(1);

      var prefabMeshTransform = wallGO.transform.GetChild(0);
      var prefabMeshTransformAlt = wallGO.transform.GetChild(1);

      var physMeshFilter = physMeshTransform.GetComponent<UnityEngine.MeshFilter>();
      var physMeshRenderer = physMeshTransform.GetComponent<UnityEngine.MeshRenderer>();

      var physMeshFilterAlt = physMeshTransformAlt.GetComponent<UnityEngine.MeshFilter>();
      var physMeshRendererAlt = physMeshTransformAlt.GetComponent<UnityEngine.MeshRenderer>();

      var prefabMeshFilter = prefabMeshTransform.GetComponent<UnityEngine.MeshFilter>();
      var prefabMeshRenderer = prefabMeshTransform.GetComponent<UnityEngine.MeshRenderer>();

      var prefabMeshFilterAlt = prefabMeshTransformAlt.GetComponent<UnityEngine.MeshFilter>();
      var prefabMeshRendererAlt = prefabMeshTransformAlt.GetComponent<UnityEngine.MeshRenderer>();


      physMeshFilter.mesh = prefabMeshFilter.sharedMesh;
      physMeshRenderer.material = prefabMeshRenderer.sharedMaterial;

      physMeshFilterAlt.mesh = prefabMeshFilterAlt.sharedMesh;
      physMeshRendererAlt.material = prefabMeshRendererAlt.sharedMaterial;

      // Each finished load lowers the phase-two counter, and the load that brings it to zero calls
      // the finish callback.
      --processedWallsCounter;
      if(processedWallsCounter == 0 && rebuildFinishedCallback != null) {
        rebuildFinishedCallback();
      }

      physicalObject.CreateMeshAndStatusIndicator(wall, wallGO);

      // Update upgradable mark
      physicalObject.GetComponent<Obbenor.Game.UI.HomeStatusIndicator>().UpdateUpgradableMarkUI();
    }
  }
}
