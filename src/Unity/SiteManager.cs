using Obbenor.Game.AI;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.UI;
using Obbenor.Game.Util;
using Obbenor.Game.World;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Obbenor.Game.Unity
{
	/// <summary>
	/// Configures the world and UI for a single site and handles input & output, as well as holding references for the current simulation.
	/// </summary>
	public abstract class SiteManager : UnitySingleton
	{
		[SerializeField]
		protected EnvironmentHandler environmentHandler;

		public EnvironmentHandler EnvironmentHandler
		{
			get { return environmentHandler; }

			set
			{
				environmentHandler = value;
				// Truck positions are set before the off-mesh paths, and both follow the new
				// handler.
				ResetCargoTruckSpacePositions();
				SetOffMeshPaths();
			}
		}

		/// The WorldCamera in the scene.
		public WorldCamera WorldCamera;
		/// The UICamera in the scene.
		public Camera UICamera;
		/// A reference to the input manager.
		public InputManager InputManager;
		/// A reference to the building min range indicator in the scene's khao san.
		public AnimBasedScaler MinRangeIndicator;
		/// A reference to the building max range indicator in the scene's khao san.
		public AnimBasedScaler MaxRangeIndicator;
		/// A reference to the loudspeaker range indicator in the scene's khao san.
		public AnimBasedScaler LoudSpeakerIndicator;
		/// A class to handle getting the correct structure / wall information from input on the WallSectionHelper object in the scene.
		public WallSectionHelper WallSectionHelper;

        ///The cargo truck spaces at site, which belongs to its user data's cargo trucks.
        public List<CargoTruckSpaceIndicator> CargoTruckSpaces;

		/// The GameObject of the object that is currently selected, if any.
		public GameObject SelectedGameObject { get; protected set; }
		/// The static structure data for the currently selected structure, ie defence<b>, </b>trap etc.
		public Structure SelectedStructure { get; set; }
		/// The static data for the currently selected cargo truck space, ie trucks in the khao san.
		public CargoTruckUserData SelectedCargoTruckData { get; set; }

		/// A way to toggle highlight on gameobjects in the scene.
		protected Dictionary<GameObject, Structure> structureGameObjects;

		/// Callback from the WorldCamera / Khao San to the SimManager to notify when a structure has been selected.
		public Action SelectedCallback { get; set; }
		/// Callback from the WorldCamera / Khao San to the SimManager to notify when a structure has been deselected.
		public Action DeselectedCallback { get; set; }
		/// Callback from the InputManager to the simmanager when a single input (tap/click) has happened.
		public Action SingleInputCallback { get; set; }
		/// Callback from the InputManager to the simmanager when a drag input (swipe/click) has happened.
		public Action DragInputCallback { get; set; }

		/// Flag indicating that structure selection should be blocked, ie when some UI element has been interacted with
		public bool SelectionBlocked { get; set; }
        public List<Renderer> siteRecoveryRenderers = new List<Renderer>();
        protected abstract UserDataModel userData { get; }
        private System.Random rand = new System.Random();
        protected GameObject siteRecoveryItemsRoot;

        private static Converter<UnityEngine.GameObject, Vec2> xy = delegate (UnityEngine.GameObject pathObject)
        {
            return pathObject.transform.position.Vec2();
        };

        protected static Context context { get { return MainContext.Instance; } }
        protected WorldEngine worldEngine { get { return context.GetInstance<WorldEngine>(); } }
        protected IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(); } }
        protected UserDataManager userDataManager { get { return context.GetInstance<UserDataManager>(); } }
        protected ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(); } }
        protected HomeSiteZombieManager homeSiteZombieManager { get { return context.GetInstance<HomeSiteZombieManager>(); } }
        protected SimulationManager simManager { get { return context.GetInstance<SimulationManager>(); } }
        protected HomeSiteAudioManager homeSiteAudioManager { get { return context.GetInstance<HomeSiteAudioManager>(); } }
        protected AssignmentManager assignmentManager { get { return context.GetInstance<AssignmentManager>(); } }
        protected AssignmentBonusManager assignmentBonusManager { get { return context.GetInstance<AssignmentBonusManager>(); } }
        protected TimerManager timerManager { get { return context.GetInstance<TimerManager>(); } }
        protected UserRefugeeManager userRefugeeManager { get { return context.GetInstance<UserRefugeeManager>(); } }
        protected BuildingInfoPopupManager buildingInfoPopup { get { return context.GetInstance<BuildingInfoPopupManager>(); } }
        protected CurrencyManager currencyManager { get { return context.GetInstance<CurrencyManager>(); } }
        protected SimulationManager simulationManager { get { return context.GetInstance<SimulationManager>(); } }

        /// <summary>
        /// Handles a location chosen by input, given the raycast hits at that location.
        /// </summary>
        public abstract void HandleLocationChosen(List<RaycastHit> hits);
        /// <summary>
        /// Selects the structure represented by the passed in gameobject.
        /// </summary>
        public abstract void SelectStructure(GameObject hitObject, bool changeHighlight = true, bool forceSelected = false);
        /// <summary>
        /// Called when the currently focused object is being left.
        /// </summary>
        protected abstract void LeavingSelectObject();
        /// <summary>
        /// Returns the wall debris for this site.
        /// </summary>
        public abstract WallDebris GetWallDebris();

        protected virtual void Start()
		{
			MaxRangeIndicator.Hide ();
			MinRangeIndicator.Hide ();
			LoudSpeakerIndicator.Hide ();
			// ReadWorldObjects and GetStructureForGameObject rely on this dictionary, so it has to
			// exist before they are used.
			structureGameObjects = new Dictionary<GameObject, Structure> ();
		}

        
        /// <summary>
        ///  When the sim starts up, this method is called <br></br>
        ///  - Gets reference to camera and subscribes to the UpdateCamera Event
        /// </summary>
        public virtual void OnSimStarted()
        {
            WorldCamera.UpdateCameraCallback += UpdateCameraCallback;
            ResetCargoTrucks();
            LoadRefugeesAssignedToCargoTrucks();
            List<string> constructionQueue = timerManager.GetConstructionTimers(worldEngine.SiteUserData);
            for (int i = 0; i < constructionQueue.Count; i++)
            {
                // Construction timers are stored by id. Ids with no world object are skipped.
                Structure structure = (Structure)worldEngine.GetWorldObjectFromId(constructionQueue[i]);
                // people don't build nature
                if (structure != null && !structure.HasTag(StructureTag.Nature))
                {
                    // Teleporting is used here because the construction is already running when
                    // the sim starts.
                    AssignBuilderToUpgrade(structure, true);
                }
            }

            homeSiteAudioManager.PlayHomeSiteBGM();

            // The bounds start centred on the origin with the world's size, so they reach half the
            // size each way. Truck spaces outside that are then taken in, and the whole box grows
            // by 10%. For example, SizeX 40 gives x from -20 to 20 before the growth, then a width
            // of 44 after it. The height of 1000 keeps vertical limits out of the way.
            Bounds combinedBounds = new Bounds(Vector3.zero, new Vector3(worldEngine.World.SizeX * 1f, 1000f, worldEngine.World.SizeY * 1f));
            for (int i = 0; i < CargoTruckSpaces.Count; i++)
            {
                combinedBounds.Encapsulate(CargoTruckSpaces[i].transform.position);
            }
            combinedBounds.size *= 1.1f;
            WorldCamera.SetValidZoomBounds(combinedBounds);
        }

        /// <summary>
        /// Deselect a structure. <br></br>
        /// - Helper method to stop indicators, sets global references to null
        /// </summary>
        public virtual void DeselectStructure(bool stopFocusing = true)
        {
            if (SelectedGameObject != null)
            {
                if (SelectedStructure != null)
                {
                    // This puts the object back at its simulated position, since selection may
                    // have moved the transform.
                    SelectedGameObject.transform.position = SelectedStructure.Position.Vector3();
                }
                else if (SelectedCargoTruckData != null)
                {
                    for (int i = 0; i < CargoTruckSpaces.Count; i++)
                    {
                        if (CargoTruckSpaces[i].gameObject == SelectedGameObject)
                        {
                            CargoTruckSpaces[i].Unselect();
                        }
                    }
                }
                if (SelectedStructure != null && SelectedStructure.HasTag(StructureTag.Wall))
                {
                    HighlightAllWallSegments(SelectedStructure, false, false);
                }
				else
				{
                    bool isSpecialMode = IsSpecialMode();
                    BuildingHighlighter hl = SelectedGameObject.GetComponentInChildren<BuildingHighlighter>();
                    if (hl != null)
                    {
                        // In people management mode, a deselected building stays highlighted.
                        // Otherwise the highlight is turned off.
                        hl.SetHighlighted(isSpecialMode);
                    }
                }
            }
            if (stopFocusing)
            {
                LeavingSelectObject();
            }
            SelectedStructure = null;
            SelectedCargoTruckData = null;
            SelectedGameObject = null;
            // The indicators are unparented so they no longer follow the building that was
            // deselected.
            MaxRangeIndicator.transform.parent = null;
            MaxRangeIndicator.Hide();
            MinRangeIndicator.transform.parent = null;
            MinRangeIndicator.Hide();
            LoudSpeakerIndicator.transform.parent = null;
            LoudSpeakerIndicator.Hide();
        }
		/// <summary>
        /// Wires up the WorldObjects to their respective GameObjects representations in the scene.<br></br>
        /// - Used to jump between physical pos and global pos in WorldEngine via InputManager
        /// </summary>
        public void ReadWorldObjects()
        {
            // The dictionary is rebuilt from scratch. Dictionary.Add throws if two structures map
            // to the same GameObject.
            structureGameObjects.Clear();
            IEnumerator<Structure> structureEnumerator = worldEngine.World.GetStructuresIncludingNature().GetEnumerator();

            while (structureEnumerator.MoveNext())
            {
                var physicalObject = simManager.GetPhysicalObjectForWorldObject(structureEnumerator.Current);
                if (physicalObject != null)
                    structureGameObjects.Add(physicalObject.gameObject, structureEnumerator.Current);
            }
        }

        protected virtual void UpdateCameraCallback()
        {
            LeavingSelectObject();
		}

        /// <summary>
        /// Called when camera has focused in. <br></br>
        /// - Show different indicators <br></br>
        /// - Look up which object to show: if its a defence structure, show max / min range <br></br>
        ///  - if its a trap, show loudspeaker / trigger radius indicator <br></br>
        /// </summary>
        protected virtual void ShowSelectIndicators()
        {
            
            if (SelectedStructure.HasTag(StructureTag.Defence) && SelectedStructure.DefenceWeapon != null)
            {
                // The attack range uses MaxRange plus the assignment bonus when MaxRange is
                // positive. Otherwise it falls back to AreaDamageRadius, which gets no bonus. For
                // example, MaxRange 10 with a bonus of 2 shows 12, while MaxRange 0 with an area
                // radius of 3 shows 3.
                float attackRange = SelectedStructure.DefenceWeapon.MaxRange > 0f ? SelectedStructure.DefenceWeapon.MaxRange + assignmentBonusManager.GetMaxRangeIncrease(userData, SelectedStructure.Id) : SelectedStructure.DefenceWeapon.AreaDamageRadius;
                MaxRangeIndicator.transform.position = SelectedGameObject.transform.position;
                // Parenting the indicator makes it move with the selected object.
                MaxRangeIndicator.transform.SetParent(SelectedGameObject.transform);
                MaxRangeIndicator.Show();
                MaxRangeIndicator.SetSize(attackRange);
                if (SelectedStructure.DefenceWeapon.MinRange > 0f)
                {
                    MinRangeIndicator.transform.position = SelectedGameObject.transform.position;
                    MinRangeIndicator.transform.SetParent(SelectedGameObject.transform);
                    MinRangeIndicator.Show();
                    MinRangeIndicator.SetSize(SelectedStructure.DefenceWeapon.MinRange);
                }
            }
            else if ((SelectedStructure.HasTag(StructureTag.Defence) && SelectedStructure.AttachedLoudspeaker != null) || SelectedStructure.HasTag(StructureTag.Trap))
            {
                LoudSpeakerIndicator.Show();
                LoudSpeakerIndicator.transform.SetParent(SelectedGameObject.transform);
                LoudSpeakerIndicator.transform.position = SelectedGameObject.transform.position;
                float radius = 0f;
                if (SelectedStructure.AttachedLoudspeaker != null)
                {
                    radius = SelectedStructure.AttachedLoudspeaker.TriggerArea + assignmentBonusManager.GetTriggerRadiusIncrease(userData, SelectedStructure.Id);
                }
                else if (SelectedStructure.HasTag(StructureTag.Trap))
                {
                    // managed structures don't have their data set up the same way, ie the static values are removed
                    if (SelectedStructure.StructureController == null)
                    {
                        // Without a controller, the trigger radius comes from the static data for
                        // the structure's name. It stays 0 if there is none.
                        StructureControllerData staticData = this.staticData.GetFirstDataComponent<StructureControllerData>(SelectedStructure.Name);
                        if (staticData != null)
                            radius = staticData.TriggerRadius;
                    }
                    else
                    {
                        radius = SelectedStructure.StructureController.TriggerRadius;
                    }
                }
                LoudSpeakerIndicator.SetSize(radius);
            }
        }
		/// <summary>
		/// In the homesite, we let builders pick between just going to a site OR upgrading a structure, so we need to find a builder and tell them to go to <see cref="building"/> to build it, 
		/// by setting the pawn's manual target <see cref="PawnController.ManualTarget"/> to the building in question.
		/// </summary>
		/// <param name="building"></param>
		/// <param name="teleport">Should we teleport the builder, for example because time has already expired. Setting this to false is useful for things like recasting a wall builder who got lost.</param>
		protected void AssignBuilderToUpgrade(WorldObject building, bool teleport = false)
		{
			// less than ideal, but it's not like we can actually ask the other pawns to build things
			List<string> builderIds = null;
			// get a list of people who can build
			for (int i = 0; i < userData.Buildings.Count; i++)
			{
				// The first construction building that has an assignment provides the builder
				// list. Any later ones are ignored.
				if (userData.Buildings[i].HasTag(StructureTag.AllowsConstruction))
				{
					// use the builder screen listing to select pawn
					AssignmentUserData builderList = assignmentManager.GetAssignmentForObjectId(userData, userData.Buildings[i].Id);
					if (builderList != null)
					{
						builderIds = builderList.AssignedPeople;
						break;
					}
				}
			}
			
			// There is no builder list at all, so the building is left unassigned.
			if(builderIds == null)
			{
				logger.LogWarning("No builders for construction task");
				return;
			}

			// find a builder with the correct state
			for (int i = 0; i < builderIds.Count; i++)
			{
				var builderPawn = worldEngine.GetWorldObjectFromId(builderIds[i]) as Pawn;
				if (builderPawn == null)
				{
					logger.LogError("Builder not found: " + builderIds[i]);
					continue;
				}
				// first, check if the builder is already assigned to a structure
				WorldObject targetBuilding = builderPawn.PawnController.ManualTarget;
				if (targetBuilding != null)
				{
					Structure targetStructure = (Structure)targetBuilding;
					// wall hack check: if we care about walls, we should really be saying that instead of saying they're buildings elsewhere
					if (targetStructure != null && targetStructure.HasTag(StructureTag.Wall))
					{
						// what we want is to compare our location to the building location and see which of x,y is smaller: that way we can assign the builder to the right wall
						targetBuilding = IsAtWestSide(targetStructure.Position) ? worldEngine.GetWorldObjectFromId(userData.WestWallEnd.Id) : worldEngine.GetWorldObjectFromId(userData.SouthWallEnd.Id);
					}
				}
				
				// if this builder doesn't have a target, or that target currently doesn't need building, assign it to the passed structure
				if (targetBuilding == null || (!timerManager.IsBuildingUpgrading(userData, targetBuilding.Id) && 
					!timerManager.IsCargoTruckUpgrading(userData, targetBuilding.Id) && !timerManager.IsTreeBeingCut(userData, targetBuilding.Id)))
				{
					builderPawn.PawnController.ManualTarget = building;
					// hack to get the pawn to immediately reenter the Priority state of their job where they process their manual target
					if(builderPawn.PawnController.CurrentPriority != null)
					{
						// Resetting the current priority makes the pawn pick up the new manual
						// target straight away.
						builderPawn.PawnController.CurrentPriority.Reset();
					}

					if (teleport)
						TeleportBuilderToTarget(builderPawn, building);

					break;
				}
				
				// otherwise we loop around and check the next builder
			}

		}

		protected System.Collections.IEnumerator AssignBuilderDelayed(string buildingId)
		{
			// This waits one frame at a time until the object exists. If it never appears, the
			// coroutine never finishes.
			while(worldEngine.GetWorldObjectFromId(buildingId) == null)
			{
				yield return null;
			}
			AssignBuilderToUpgrade((Structure)worldEngine.GetWorldObjectFromId(buildingId));
			yield break;
		}

		protected void TeleportBuilderToTarget(Pawn builderPawn, WorldObject target)
		{
			// here we separate out the job of teleporting the builder from the job of telling them to build something
			// in that if a new structure is really far away and it's out instead of in, we don't want to move them transform the middle of the zone they're in
			Structure currentZone = (Structure)builderPawn.OccupyingObject;
			Vec2 zonePos = builderPawn.Position;
			if (currentZone != null)
			{
				// The builder leaves its zone first, and the zone's position is used as the start.
				// This way the builder lands on the side of the target that faces where it came
				// from.
				currentZone.Abandon(builderPawn, true);
				zonePos = currentZone.Position;
			}
			
			builderPawn.Position = target.GetClosestPointOnObject(zonePos);
			// The builder is set to face from the start point toward the target.
			builderPawn.LastMovedDirection = (target.Position - zonePos).normalized;
		}

		protected bool IsNature()
        {
            // Nature only counts outside edit mode. A selected structure is required.
            if (simManager.IsEditMode == false && SelectedStructure.HasTag(StructureTag.Nature))
            {
                return true;
            }
            return false;
        }

		/// <summary>
		/// If the passed in gameobject is a structure we know about, returns the database reference, otherwise null.
		/// </summary>
		/// <param name="possibleStructure"></param>
		/// <returns></returns>
		public Structure GetStructureForGameObject(GameObject possibleStructure)
		{
			// This returns null for objects that were not registered by ReadWorldObjects.
			return structureGameObjects.ContainsKey(possibleStructure) ? structureGameObjects[possibleStructure] : null;
		}

		public string GetSelectedStructureId()
		{
			// This requires a selected structure, because the Id is read without a null check.
			string structureId = SelectedStructure.Id;
			// hack: we want to use the 0th segment for the id for if it's a wall to avoid having one id for each
			if (SelectedStructure.HasTag(StructureTag.Wall))
			{
				structureId = GetWallId(SelectedStructure);
			}
			return structureId;
		}

		/// <summary>
		/// Returns a physical object for the passed in ID
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		protected PhysicalObject FindPhysicalObject(string id)
		{
			WorldObject structure = worldEngine.GetWorldObjectFromId(id);
			return simManager.GetPhysicalObjectForWorldObject(structure);
		}

		/// <summary>
		/// Because the simulation sees all wall segments as distinct, we have to do some hoop-jumping to get the actual ProceduralWall for the wall section
		/// </summary>
		/// <param name="structure"></param>
		/// <returns></returns>
		public string GetWallId(Structure structure)
		{
			// these 'positions' are really the 2 relevant ID : ie the one with the x position (zero) or the y position (4)
			bool isWest = IsAtWestSide(structure.Position);
			// All segments on one side share the id of that side's wall end.
			return isWest ? userData.WestWallEnd.Id : userData.SouthWallEnd.Id;
		}

		public bool IsAtWestSide(Vec2 position)
		{
			// this seems like a strange mow to do it, but position is in homesite anyway
			Vec2 localPosition = position - worldEngine.GetBuildingMinPoint();
			// The position is made relative to the building minimum point, and it counts as west
			// when its x offset is smaller than its y offset. For example, a min point of (2,2)
			// and a position of (3,10) give (1,8), which is west. A position of (10,3) gives
			// (8,1), which is south. Equal offsets count as south.
			return localPosition.x < localPosition.y;
		}

		/// <summary>
		/// Unity sees the raycasts as a collection of gameobjject, we need the closest one because structures smaller than the terrain (8,4,4) might be missed otherwise
		/// </summary>
		/// <param name="hits"></param>
		/// <returns></returns>
		public GameObject GetBestHitObject(List<RaycastHit> hits)
		{
			GameObject returnValue = null;
			float closestPointSqrDistance = Mathf.Infinity;
			RaycastHit? allowanceHit = null;

			for (int i = 0; i < hits.Count; i++)
			{
				if (hits[i].collider.gameObject == environmentHandler.InputListener)
				{
					allowanceHit = hits[i];
					break;
				}
			}

			if (allowanceHit != null)
			{
				// A hit on the input listener plane takes priority. Whatever structure occupies
				// that grid square is picked, and the raycast scan below is skipped.
				GridSquare square = worldEngine.World.NavGrid.GetGridSquareContainingPosition(allowanceHit.Value.point.Vec2());
				if (square != null && square.OccupyingStructure != null)
				{
					PhysicalObject phys = simulationManager.GetPhysicalObjectForWorldObject(square.OccupyingStructure);

					closestPointSqrDistance = (phys.transform.position - allowanceHit.Value.point).sqrMagnitude;
					returnValue = phys.gameObject;
				}
			}

			if (allowanceHit == null || returnValue == null)
			{
				for (int i = 0; i < hits.Count; i++)
				{
					GameObject otherObject = hits[i].collider.gameObject;
					if (structureGameObjects.ContainsKey(otherObject))
					{
						// Hits on known structures win over other hits. Once a structure is
						// chosen, later structure hits only replace it if they are closer.
						if (returnValue == null || !structureGameObjects.ContainsKey(returnValue))
						{
							closestPointSqrDistance = (otherObject.transform.position - hits[i].point).sqrMagnitude;
							returnValue = otherObject;
							continue;
						}
					}
					if (ContainGameObjectWithTruck(otherObject))
					{
						// Hits on a truck space win over anything that is not a truck, including a
						// structure chosen earlier. Among trucks, the closer one wins.
						if (returnValue == null || !ContainGameObjectWithTruck(returnValue))
						{
							closestPointSqrDistance = (otherObject.transform.position - hits[i].point).sqrMagnitude;
							returnValue = otherObject;
							continue;
						}
					}
					if ((otherObject.transform.position - hits[i].point).sqrMagnitude < closestPointSqrDistance)
					{
						closestPointSqrDistance = (otherObject.transform.position - hits[i].point).sqrMagnitude;
						returnValue = otherObject;
					}
				}
			} 

			return returnValue;
		}

		private bool ContainGameObjectWithTruck(GameObject item)
        {
			bool contain = false;
			for (int i = 0; i < CargoTruckSpaces.Count; i++)
			{
				// A space only counts as a truck if the user data has a truck at the same index.
				// Spaces beyond the truck count act like empty ground.
				if(i < userData.CargoTrucks.Count && CargoTruckSpaces[i].gameObject == item)
                {
					contain = true;
					break;
				}
			}
			return contain;
		}

		protected bool CheckEnableNotifying()
		{
			// Notifying is only allowed while the camera is not animating.
			return !WorldCamera.CameraIsAnimating;
		}

        public CargoTruckSpaceIndicator GetCargoTruckIndicator()
		{
			return CargoTruckSpaces.Find(spaceIndicator => spaceIndicator.gameObject == SelectedGameObject);
        }

        /// <summary>
        /// Resets the places that cargo trucks should be parked based on the data model.<br></br>
        /// - If data model has less trucks than places, set them to clear/empty <br></br>
        /// - If the names of the current trucks don't match the data, reset the parked truck <br></br>
        /// </summary>
        public void ResetCargoTrucks()
        {

            for (int i = 0; i < CargoTruckSpaces.Count; i++)
            {
                if (i < userData.CargoTrucks.Count)
                {
                    // A space is only refreshed when the truck's name or id differs, so a truck
                    // that already matches is left as it is.
                    if (CargoTruckSpaces[i].CurrentTruckName != userData.CargoTrucks[i].TruckName || 
                        CargoTruckSpaces[i].CurrentTruckId != userData.CargoTrucks[i].Id)
                    {
                        CargoTruckSpaces[i].SetCargoTruck(userData.CargoTrucks[i]);
                    }
                }
                else
                {
                    // Spaces past the number of trucks are emptied.
                    CargoTruckSpaces[i].SetClear();
                }
            }
        }

        private void ResetCargoTruckStructures()
        {
            for (int i = 0; i < CargoTruckSpaces.Count; i++)
            {
                if (i < userData.CargoTrucks.Count)
                {
                    // Only spaces that hold a truck get their structure reset.
                    CargoTruckSpaces[i].ResetCargoTruckStructure();
                }
            }
        }

		private void SetOffMeshPaths()
		{
			// Off-mesh paths are only set up in home mode.
			if(worldEngine.Mode == WorldEngine.SimMode.Home)
			{
				// copy of code in Vec2 Extensions.GetComponentsIncludingOwn
				List<OffMeshPath> ladderPaths = new List<OffMeshPath>(this.EnvironmentHandler.GetComponentsInChildren<OffMeshPath>());
				List <List<Vec2>> offMeshPathVecs = new List<List<Vec2>>();
				for (int i = 0; i < ladderPaths.Count; i++)
				{
					// The waypoint GameObjects are flattened to 2D positions for the nav mesh.
					List<Vec2> pathPoints = ladderPaths[i].Waypoints.ConvertAll(xy);
					offMeshPathVecs.Add(pathPoints);
				}
				worldEngine.World.NavGrid.NavMesh.OffMeshPathCoords = offMeshPathVecs;
				worldEngine.World.NavGrid.NavMesh.OffMeshPaths = ladderPaths;
			}
		}

		protected void ResetCargoTruckSpacePositions()
		{
			for (int i = 0; i < CargoTruckSpaces.Count; i++)
			{
				// Spaces without a matching spawnpoint, or any space when there is no handler,
				// keep their current position.
				if (this.EnvironmentHandler != null && i < this.EnvironmentHandler.CargoTruckSpawnpoints.Count)
					CargoTruckSpaces[i].transform.position = this.EnvironmentHandler.CargoTruckSpawnpoints[i].position;
			}
			ResetCargoTruckStructures();
		}

		protected void LoadRefugeesAssignedToCargoTrucks()
		{
			for (int i = 0; i < userData.Assignments.Count; i++)
			{
				AssignmentUserData userAssignmentData = userData.Assignments[i];
				for (int j = 0; j < CargoTruckSpaces.Count; j++)
				{
					CargoTruckSpaceIndicator cargoTruckSpace = CargoTruckSpaces[j];
					// The crew for each truck is found by matching the assignment id to the truck
					// id on that space.
					if (userAssignmentData.Id == cargoTruckSpace.CurrentTruckId)
					{
						for (int spawnPawn = 0; spawnPawn < userAssignmentData.AssignedPeople.Count; spawnPawn++)
						{
							string pawnEntityName = userRefugeeManager.GetRefugeePawnEntityName(userAssignmentData.AssignedPeople[spawnPawn]);
							worldEngine.SpawnManager.SpawnPawn(pawnEntityName, userAssignmentData.AssignedPeople[spawnPawn], cargoTruckSpace.DummyStructure.Position, cargoTruckSpace.DummyStructure.Team, delegate (WorldObject newObject)
							{
                                // Each pawn spawns at the truck's dummy structure and then
                                // occupies it.
                                cargoTruckSpace.DummyStructure.Occupy(newObject as Pawn, true);
                            });
                        }
					}
				}
			}
		}

        #region input mode
        public enum InputMode { None = 0, PeopleManagement_Mode }
        protected InputMode inputMode = InputMode.None;
		public InputMode GetInputMode()
		{
			return inputMode;
		}
        public bool IsSpecialMode() { return inputMode == InputMode.PeopleManagement_Mode; }
        public void EnterPeopleManagementMode()
        {
            // People management mode can only be entered from None, and left only from itself.
            if (inputMode == InputMode.None)
            {
                inputMode = InputMode.PeopleManagement_Mode;
            }
        }

        public void LeavePeopleManagementMode ()
        {
            if(inputMode == InputMode.PeopleManagement_Mode)
            {
                inputMode = InputMode.None;
            }
        }
        #endregion

        protected void FocusInObject(Vector3 targetPosition)
        {
            if (WorldCamera.IsEnableFocusIn())
            {
                if (SelectedCallback != null)
                {
                    SelectedCallback();
                }

                CloseBuildingInfoMode();

                // EnterBuildingInfoMode runs as the camera's callback once the focus movement has
                // finished.
                WorldCamera.FocusInObject(targetPosition, EnterBuildingInfoMode);
            }
        }
		/// <summary>
		/// Called to notify the site manager to transition to the BuildingInfo state
		/// </summary>
		public virtual void EnterBuildingInfoMode()
		{
            
        }
		/// <summary>
		/// Called to notify the site manager to transition away from the BuildingInfo state
		/// </summary>
		protected virtual void CloseBuildingInfoMode()
		{

		}

        protected void ResetStoredResource(UserDataModel userDataModel)
        {
            IEnumerator<Structure> structureEnumerator = worldEngine.World.GetStructures();
            while (structureEnumerator.MoveNext())
            {
                if (structureEnumerator.Current.HasTag(StructureTag.ResourceStorage))
                {
                    List<CurrencyAmount> amountInStructures = currencyManager.GetCurrencyStoredInBuilding(userData, structureEnumerator.Current.Id);
                    if (amountInStructures != null)
                    {
                        for (int i = 0; i < amountInStructures.Count; i++)
                        {
                            // Each stored currency amount is written back into its storage
                            // structure.
                            structureEnumerator.Current.ResetContainedResource(amountInStructures[i]);
                        }
                    }
                }
            }
        }

        protected void LeaveSelectedObject()
        {
            if (DeselectedCallback != null)
            {
                DeselectedCallback();
            }

            CloseBuildingInfoMode();

            // This passes false, so LeavingSelectObject is not run from here.
            DeselectStructure(false);
        }

        /// <summary>
        /// Turn on / off object highlights
        /// </summary>
        /// <param name="buildingId"></param>
        /// <param name="highlightEnabled"></param>
        /// <param name="shadeEnabled"></param>
        public void SetHighlight(string buildingId, bool isTruck, bool highlightEnabled, bool shadeEnabled)
        {
            BuildingHighlighter highlighter = null;
            if (!isTruck && !string.IsNullOrEmpty(buildingId))
            {
                WorldObject wo = worldEngine.GetWorldObjectFromId(buildingId);
                Structure structure = wo as Structure;

                if (structure != null && structure.HasTag(StructureTag.Wall))
                {
                    HighlightAllWallSegments(structure, highlightEnabled, highlightEnabled);
                }
                else
                {
                    PhysicalObject physicalObject = simManager.GetPhysicalObjectForWorldObject(wo);
                    highlighter = physicalObject != null ? physicalObject.GetHighlighter() : null;
                }
            }
            else if (SelectedCargoTruckData != null && SelectedCargoTruckData.Id == buildingId)
            {
                // For the selected truck, the first highlighter under the simulation manager is
                // used.
                highlighter = simManager.GetComponentInChildren<BuildingHighlighter>();
            }

            if (highlighter != null)
            {
                highlighter.SetHighlighted(highlightEnabled, highlightEnabled);
            }

            // The shade is set every time, whether or not a highlighter was found.
            WorldCamera.HighlightShade.SetActive(shadeEnabled);
        }

		protected void HighlightAllWallSegments(Structure wall, bool highlighted, bool accentuate)
		{
			// get all walls within this zone
			IEnumerator<Structure> structureEnumerator = worldEngine.World.GetStructures();

			while (structureEnumerator.MoveNext())
			{
				// Only wall segments that share an x or a y with the given wall are kept. So every
				// segment in the same row or column gets highlighted, not just the one that was
				// picked.
				if (!structureEnumerator.Current.HasTag(StructureTag.Wall) || (structureEnumerator.Current.Position.x != wall.Position.x && structureEnumerator.Current.Position.y != wall.Position.y))
				{
					continue;
				}
				var physicalObject = simManager.GetPhysicalObjectForWorldObject(structureEnumerator.Current);

				BuildingHighlighter hl = physicalObject.GetHighlighter();
				if (hl != null)
				{
					hl.SetHighlighted(highlighted, accentuate);
				}
			}

			// deal with the dummy structures
			BuildingHighlighter highlighter = null;
			if (IsAtWestSide(wall.Position))
			{
				if (this.EnvironmentHandler.WestWallConstruction != null)
					highlighter = this.EnvironmentHandler.WestWallConstruction.GetComponent<BuildingHighlighter>();
			}
			else 
			{
				if (this.EnvironmentHandler.SouthWallConstruction != null)
					highlighter = this.EnvironmentHandler.SouthWallConstruction.GetComponent<BuildingHighlighter>();
			}

			if (highlighter != null)
			{
				highlighter.SetHighlighted(highlighted);
			}
		}

		protected void InitSiteDebris(List<GameObject> deadBodies, GameObject tireTracksTile, WallDebris wallDebris)
        {
            // The root is created before the data check, so it exists even when there is nothing
            // to place.
            this.siteRecoveryItemsRoot = new GameObject("SiteRecovery");
            this.siteRecoveryItemsRoot.transform.SetParent(null);

            SiteRecoveryData recoveryData = userData.RecoveryData;
            if(recoveryData == null)
            {
                return;
            }
			//DeadBodies
			for (int i = 0; i < recoveryData.ZombieData.Count; i++)
            {
                // When there is body data, deadBodies must contain at least one item. A random
                // prefab is picked for each body.
                GameObject bodyItem = Instantiate(deadBodies[rand.Next(deadBodies.Count)], siteRecoveryItemsRoot.transform);
                Vector3 position = Vector3.zero;
                position.x = recoveryData.ZombieData[i].DeathGridSquareCoordinates.x;
                // Bodies sit just above y 0 at their death grid coordinates, with grid y mapped to
                // world z.
                position.y = 0.01f;
                position.z = recoveryData.ZombieData[i].DeathGridSquareCoordinates.y;
                bodyItem.transform.position = position;

                siteRecoveryRenderers.AddRange(bodyItem.GetComponentsIncludingOwn<Renderer>());
            }
            // Somehow Dead bodies are diappearing from site once we open building info popup
            userData.RecoveryData.ZombieData.Clear();

            //TireTracks
            for (int i = 0; i < recoveryData.TransporterData.Count; i++)
            {
                SiteRecoveryTransporter transporterData = recoveryData.TransporterData[i];
                Vec2 pathStart = transporterData.StartPosition.ToVec2();
                Vec2 pathEnd = transporterData.EndPosition.ToVec2();
                Vec2 pathDirect = (pathEnd - pathStart).normalized;
                // One tile is placed per whole unit of path length, and the fraction is dropped.
                // For example, going from (0,0) to (3.7,0) places 3 tiles at x 0, 1 and 2. A path
                // shorter than 1 unit places none.
                int tracksCount = Mathf.FloorToInt((pathEnd - pathStart).magnitude);
                Vec2 nextTrackPosition = pathStart;
                for (int j = 0; j < tracksCount; j++)
                {
                    GameObject tireTracksItem = Instantiate(tireTracksTile, siteRecoveryItemsRoot.transform);
                    Vector3 position = nextTrackPosition.Vector3();
                    position.y = 0.01f;
                    tireTracksItem.transform.position = position;
                    // This rotates the tile from the way it currently faces onto the path
                    // direction, so the tracks line up along the route.
                    tireTracksItem.transform.rotation = Quaternion.FromToRotation(tireTracksItem.transform.forward, pathDirect.Vector3());
                    nextTrackPosition += pathDirect;

                    siteRecoveryRenderers.AddRange(tireTracksItem.GetComponentsIncludingOwn<Renderer>());
                }
            }
            // Tire track data is used up in the same way, so the tracks are laid out only once.
            userData.RecoveryData.TransporterData.Clear();// Somehow tire trucks are diappearing from site once we open building info popup
        }
    }
}
