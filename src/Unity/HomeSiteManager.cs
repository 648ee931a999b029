/*
 * Runs the player's home site: turning taps into selections, moving selected buildings by drag,
 * starting upgrades, removals and purchases, and reacting to construction timers and refugee
 * events. Start builds the drag handler and calls OnSimStarted, which subscribes to timer,
 * refugee, assignment, currency and site events; OnDestroy removes the same handlers. A tap goes
 * through HandleLocationChosen to SelectStructure, which sets SelectedStructure and
 * SelectedGameObject, attaches the indicators, highlights the object and focuses the camera.
 * Payments for new construction carry TryStartConstructionTask as their check, which caps how many
 * construction timers can run at once. Timer callbacks swap upgraded structures, rebuild walls and
 * play effects through coroutines that wait until the physical object exists.
 */
using UnityEngine;

using System.Collections.Generic;
using Obbenor.Game.UI;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Util;
using Obbenor.Game.World;
using System.Collections;
using Obbenor.Game.Assets;
using Obbenor.Game.Tutorial;

namespace Obbenor.Game.Unity
{
	public class HomeSiteManager : SiteManager
	{
		#region declaration
		/// <summary>
		/// Only one of the invalid and valid footprint indicators is shown at a time, through
		/// ShowIndicator. ShowSelectIndicators parents both under the selected object so they
		/// follow it during a drag, and DeselectStructure detaches them again, so destroying a
		/// preview object does not also destroy the indicators.
		/// </summary>
		public GameObject InvalidIndicator;
		public GameObject ValidIndicator;
		public GameObject EditModeIndicator;
		/// <summary>
		/// SetEditIndicatorTransform places the four arrows just outside the selected footprint, on
		/// the local X and Z axes of the edit indicator.
		/// </summary>
		public Transform EditIndicatorArrowLeft;
		public Transform EditIndicatorArrowRight;
		public Transform EditIndicatorArrowUp;
		public Transform EditIndicatorArrowDown;

		public GuideMissionUIController GuideMissionCotroller;

		/// <summary>
		/// Update keeps checking until the world exists, and this flag makes sure OnWorldChanged is
		/// only subscribed once.
		/// </summary>
		private bool isWorldEventHandlerRegistered;
		private HomeSiteDragHandler dragHandler;
		/// <summary>
		/// The instant-complete callback in TryStartConstructionTask sets this flag.
		/// OnInstanteComplete then skips its deselect for one event and clears the flag.
		/// </summary>
		private bool isMaxInstanteComplete = false;

		/// <summary>
		/// Start reads this from static data, using 4 when the constant is missing. It is passed to
		/// the cargo truck indicators whenever a wall is selected.
		/// </summary>
		private float cargoTruckFollowThroughDistance;

		/// <summary>
		/// Raised near the end of every SelectStructure call that leaves an object selected, before
		/// the camera focuses on it.
		/// </summary>
		public System.Action UpdatedHomeSite;

		public HomeSiteAdvertisementHandler HomeSiteAdvertisementHandler;

		/// <summary>
		/// Raised by OnRebuildWallsFinished once a wall rebuild completes.
		/// </summary>
		public System.Action OnRelocateQuarantineStation;

		/// <summary>
		/// Localization keys. They are passed to localizationManager.GetString and are never shown
		/// to the player as they are.
		/// </summary>
		private const string CompleteLastWorkshopTaskDescription = "complete_current_ws_task";
		private const string CompleteLastWorkshopTaskTitle = "complete_current_ws_task_title";
		private const string MaximumRemovalsReachedMessage = "maximum_obstacles_removed";
		private const string NotificationRefugeeArrivalNotFullId = "notification_refugee_arrived_qs_notfull";
		/// <summary>
		/// Names of static-data constants that SiteDebrisHandler reads. Each defaults to 0 when
		/// missing.
		/// </summary>
		private const string SiteRecoveryTimeBeforeFadeConstName = "SiteRecoveryTimeBeforeFade";
		private const string SiteRecoveryFadeTimeConstName = "SiteRecoveryFadeTime";

		#endregion // declaration

		#region Properties
		/// <summary>
		/// This getter and the service getters below look the service up in context each time they
		/// are used. Nothing is cached, so each access returns whatever the context holds at that
		/// moment.
		/// </summary>
		protected override UserDataModel userData {
			get { return context.GetInstance<UserDataManager>().GetLocalUserData(); }
		}

		private World.IWorldEventHandler worldEventHandler {
			get { return context.GetInstance<World.IWorldEventHandler>(); }
		}

		private BootstrapManager bootstrapManager {
			get { return context.GetInstance<BootstrapManager>(); }
		}

		private CargoTruckManager cargoTruckManager {
			get { return context.GetInstance<CargoTruckManager>(); }
		}

		private UserSiteManager userSiteManager {
			get { return context.GetInstance<UserSiteManager>(); }
		}

		private HomePrefabModel homePrefabModel {
			get { return context.GetInstance<HomePrefabModel>(); }
		}

		private LockManager lockManager {
			get { return context.GetInstance<LockManager>(); }
		}

		private HomeSiteUiManager homeSiteUiManager {
			get { return context.GetInstance<HomeSiteUiManager>(); }
		}

		/// <summary>
		/// Unlike the other getters, this one reads the static singleton instead of the context.
		/// </summary>
		private GlobalManager globalManager {
			get { return GlobalManager.Instance; }
		}

		private GameNotificationManager gameNotificationManager {
			get { return context.GetInstance<GameNotificationManager>(); }
		}

		private PurchaseManager purchaseManager {
			get { return context.GetInstance<PurchaseManager>(); }
		}

		private AssetLoader assetLoader {
			get { return context.GetInstance<AssetLoader>(); }
		}

		private TutorialManager tutorialManager {
			get { return context.GetInstance<TutorialManager>(); }
		}

		private PeopleManagementManager peopleManagementManager {
			get { return context.GetInstance<PeopleManagementManager>(); }
		}

		private LocalizationManager localizationManager {
			get { return context.GetInstance<LocalizationManager>(); }
		}

		private RemoteNotificationManager remoteNotificationManager
		{
			get { return context.GetInstance<RemoteNotificationManager>(); }
		}

        /// <summary>
        /// Created together with this component. Start initialises it and Update advances it every
        /// frame.
        /// </summary>
        private QuarantineStationDoorsHandler quarantineStationDoorsHandler = new QuarantineStationDoorsHandler();

		/// <summary>
		/// Indicators sit 0.2 units below the selected object's position.
		/// </summary>
		private Vector3 indicatorOffset = new Vector3(0f, -0.20f, 0f);

		/// <summary>
		/// True from StartStorePreview until ResetHomeSiteFocus. While it is set,
		/// SelectedGameObject is a temporary preview object that ResetHomeSiteFocus destroys, and
		/// OnEndDrag does not deselect.
		/// </summary>
		public bool IsStorePreview { get; set;}

		#endregion


		#region SimManager_Override
		/// <summary>
		/// Subscribed in Awake rather than Start so the notification check is hooked up before any
		/// Start runs. OnDestroy unsubscribes it after a null check.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			gameNotificationManager.CheckEnableNotifying += CheckEnableNotifying;
		}

		// Use this for initialization
		override protected void Start()
		{
			base.Start();

			// All three indicators start hidden. They appear only after a selection or a drag.
			InvalidIndicator.SetActive(false);
			ValidIndicator.SetActive(false);
			EditModeIndicator.SetActive(false);

			// The drag handler receives this manager. Every drag, preview and focus-reset path
			// uses it, so those calls rely on Start having run first.
			dragHandler = new HomeSiteDragHandler(this);


			// Called directly here. OnSimStarted first detaches itself from the bootstrap-complete
			// event, so that event cannot run it a second time after this call.
			OnSimStarted();
			if (userDataManager.IsCreated)
			{
				gameNotificationManager.ClearNotifications();
			}
			GlobalManager.IsPlayStarted = true;

            

				quarantineStationDoorsHandler.Init();
			

			// Falls back to 4 when static data has no such constant.
			DataUtil.TryGetFloatConstantWithName(staticData, "CargoTruckFollowThroughDistance", out cargoTruckFollowThroughDistance, 4f);

            InitSiteDebris(homePrefabModel.DeadBodyPrefabs, homePrefabModel.TireTracksTilePrefab, homePrefabModel.WallDebrisPrefabs);
			// The debris fade runs on its own coroutine, so Start returns without waiting for it.
			StartCoroutine(SiteDebrisHandler());
		}

		// Update is called once per frame
		protected void Update()
		{
			// The world can still be null in early frames, so the subscription is retried every
			// frame until it succeeds once.
			if (!isWorldEventHandlerRegistered && worldEngine.World != null)
			{
				worldEngine.World.OnWorldChanged += OnWorldChanged;
				isWorldEventHandlerRegistered = true;
			}

            // The doors handler runs every frame, whether or not the world is ready.
            quarantineStationDoorsHandler.Update();
		}

		/// <summary>
		/// An empty hit list clears the current focus. In every case the world objects are re-read
		/// and SingleInputCallback still fires, except when a zombie is killed.
		/// </summary>
		public override void HandleLocationChosen(List<RaycastHit> hits)
		{
			if (hits.Count == 0)
			{
				ResetHomeSiteFocus();
			}

			ReadWorldObjects();
			// SelectionBlocked is set while walls are being rebuilt, so taps during a rebuild
			// select nothing.
			if (hits.Count > 0 && !SelectionBlocked)
			{
				if (hits.Count > 1)
				{
					// sort so that the closest hit comes first
					hits.Sort(delegate(RaycastHit hit1, RaycastHit hit2)
					{
							// Sorts by ascending distance. For example, hits at 5.2 and 1.3 become
							// [1.3, 5.2], so GetBestHitObject sees the nearest hit first.
							return hit1.distance.CompareTo(hit2.distance);
					}
					);
				}

				GameObject hitObject = GetBestHitObject(hits);

				// Outside detail management, tapping a site zombie clears the selection and kills
				// it. The early return also skips SingleInputCallback.
				if (homeSiteZombieManager.IsHomeSiteZombie(hitObject) && !peopleManagementManager.DetailManagementMode)
				{
					ResetHomeSiteFocus();
					homeSiteZombieManager.KillZombie(hitObject);
					return;
				}

				SelectStructure(hitObject);
			}

			if (SingleInputCallback != null)
			{
				SingleInputCallback();
			}
		}

		/// <summary>
		/// Stops at once when the camera cannot focus in, or when the same object is tapped again
		/// without forceSelected. Because &amp;&amp; binds tighter than ||, the reselect test only
		/// applies when forceSelected is false.
		/// </summary>
		public override void SelectStructure(GameObject hitObject, bool changeHighlight = true, bool forceSelected = false)
		{
			if (!WorldCamera.IsEnableFocusIn()
				|| !forceSelected && SelectedGameObject != null && hitObject == SelectedGameObject)
			{
				return;
			}

			int cargoTruckSpacesIndex = -1;
			bool isStructure = false;

			// True when something was already selected on entry. At the end, if the call leaves
			// nothing selected, the general button sound plays.
			bool isSameObject = SelectedGameObject != null;

			// Reset focus to eliminate the existing hightlight.
			if (IsStorePreview && hitObject != SelectedGameObject)
			{
				ResetHomeSiteFocus();
			}

			// An unknown object may belong to a structure added since the last scan, so the cache
			// is refreshed once before the lookup.
			if (!structureGameObjects.ContainsKey(hitObject))
			{
				ReadWorldObjects();
			}

			dragHandler.HideObstacleReplaceIndicator();

			// Structures tagged NotSelectable leave isStructure false, so they fall through to
			// deselection.
			if (structureGameObjects.ContainsKey(hitObject))
			{
				// FOUND A STRUCTURE
				if (!structureGameObjects[hitObject].HasTag(StructureTag.NotSelectable))
				{
					isStructure = true;
				}
			}
			else
			{
				// It's a cargo truck
				for (int x = CargoTruckSpaces.Count, i = 0; i < x; ++i)
				{
					if (CargoTruckSpaces[i].gameObject == hitObject 
						&& !string.IsNullOrEmpty(CargoTruckSpaces[i].CurrentTruckId))
					{
						cargoTruckSpacesIndex = i;
						break;
					}
				}
			}

			// Detail management only allows objects whose assignment category can be highlighted.
			// Anything else clears the selection. New buildings or trucks still under construction
			// leave the current selection as it is.
			if (peopleManagementManager.DetailManagementMode)
			{
				AssignmentData assignmentData = null;
				if (isStructure)
				{
					assignmentData = staticData.GetFirstDataComponent<AssignmentData>(structureGameObjects[hitObject].Name);
				}
				else if (cargoTruckSpacesIndex >= 0 && cargoTruckSpacesIndex < userData.CargoTrucks.Count)
				{
					assignmentData = staticData.GetFirstDataComponent<AssignmentData>(userData.CargoTrucks[cargoTruckSpacesIndex].TruckName);
				}
				if (assignmentData == null || !peopleManagementManager.CanHighlightCategory(assignmentData.AssignmentCategory))
				{
					DeselectStructure();
					return;
				}
				// && binds tighter than ||, so each side checks its own kind of object: a
				// structure under construction, or a truck space under construction.
				if (isStructure && (structureGameObjects[hitObject]).IsNewStructureUnderConstruction()
					|| cargoTruckSpacesIndex >= 0 && CargoTruckSpaces[cargoTruckSpacesIndex].IsNewCargoTruckUnderConstruction())
				{
					return;
				}
			}

			if (hitObject != SelectedGameObject)
			{
				// Focus only stops when the hit is neither a structure nor a truck. Switching from
				// one valid target to another keeps the camera focused.
				DeselectStructure(!isStructure && cargoTruckSpacesIndex == -1);
			}

			if (isStructure)
			{
				SelectedGameObject = hitObject;
				SelectedStructure = structureGameObjects[hitObject];
				// Any wall segment redirects the selection to the west or south wall's mid
				// section, together with its physical object. A whole wall side therefore acts as
				// one selectable object.
				if (SelectedStructure.HasTag(StructureTag.Wall))
				{
					tutorialManager.OnDelayedTrigger(TutorialManager.TutorialTrigger.WallSelected);
					if (IsAtWestSide(SelectedStructure.Position))
					{
						SelectedStructure = WallSectionHelper.GetWestWallMidsection();
					}
					else
					{
						SelectedStructure = WallSectionHelper.GetSouthWallMidsection();
					}
					SelectedGameObject = simManager.GetPhysicalObjectForWorldObject(SelectedStructure).gameObject;
				}
				if (SelectedStructure.HasTag(StructureTag.QuarantineStation))
				{
					tutorialManager.OnDelayedTrigger(TutorialManager.TutorialTrigger.QuarantineStationFirstUse);
				}
			}
			else if (cargoTruckSpacesIndex >= 0 && cargoTruckSpacesIndex < userData.CargoTrucks.Count)
			{
				SelectedGameObject = hitObject;
				SelectedCargoTruckData = userData.CargoTrucks[cargoTruckSpacesIndex];
			}

			MaxRangeIndicator.Hide();
			MinRangeIndicator.Hide();
			LoudSpeakerIndicator.Hide();

			if (SelectedGameObject != null)
			{
				if (SelectedStructure != null)
				{
					HomeStatusIndicator buildingIndicator = GetBuildingIndicator();

					
					if (!peopleManagementManager.DetailManagementMode
						&& !buildingInfoPopup.IsOpened())
					{
						// For resource, quarantine and mission buildings, if the status indicator
						// can collect held resources, the tap collects and clears the selection.
						// Indicators, highlight, sound and focus are all skipped. The earlier
						// selection was already deselected above.
						bool isNeedInstantCollect = SelectedStructure.HasAnyTag(new StructureTag[] { StructureTag.ResourceGeneration,
							StructureTag.QuarantineStation, StructureTag.MissionBuilding });

						if (isNeedInstantCollect && buildingIndicator.TryCollect())
						{
							// if collect holding resources
							// don't show subsequent popups
							SelectedStructure = null;
							SelectedGameObject = null;

							return;
						}
					}

					// Obstacles record where they started, so the drag handler can compare a new
					// spot against the original.
					if (SelectedStructure.HasTag(StructureTag.Nature))
					{
						dragHandler.RecordObstacleOriginPosition(SelectedGameObject.transform.position);
					}

					// Walls, quarantine stations and detail-management selections cannot be moved,
					// so the edit indicator is hidden. Every other structure shows it.
					if (SelectedStructure.HasAnyTag(new StructureTag[] { StructureTag.Wall, StructureTag.QuarantineStation })
						|| peopleManagementManager.DetailManagementMode)
					{
					 	LeaveEditMode();
					}
					else
					{
						EnterEditMode();
					}

					ShowSelectIndicators();


					// changeHighlight lets callers select without changing any highlight.
					if (changeHighlight)
					{
						if (!SelectedStructure.HasTag(StructureTag.Wall))
						{
							BuildingHighlighter highlighter = simManager.GetPhysicalObjectForWorldObject(SelectedStructure).GetHighlighter();
							if (highlighter != null)
							{
								highlighter.SetHighlighted(true, true);
							}
						}
						else
						{
							// Walls highlight every segment of the side rather than the single
							// mid-section object.
							HighlightAllWallSegments(SelectedStructure, true, true);
						}
					}

					if (SelectedStructure.HasTag(StructureTag.Wall)
						&& environmentHandler != null)
					{
						// Selecting a wall also shows the cargo truck indicators, with empty name
						// arguments and the follow distance read in Start.
						environmentHandler.ShowCargoTruckIndicators(staticData, string.Empty, string.Empty, cargoTruckFollowThroughDistance);
					}

					if (buildingIndicator != null)
					{
						buildingIndicator.Select();
					}

					homeSiteAudioManager.PlaySelectStructureSound(SelectedStructure);
				}
				else if (SelectedCargoTruckData != null)
				{
					CargoTruckSpaceIndicator indicator = GetCargoTruckIndicator();

					// Only the space whose object is the selection gets highlighted.
					for (int i = 0; i < CargoTruckSpaces.Count; i++)
					{
						if (CargoTruckSpaces[i].gameObject == SelectedGameObject)
						{
							BuildingHighlighter highlighter = SelectedGameObject.GetComponentInChildren<BuildingHighlighter>();
							if (highlighter != null)
							{
								highlighter.SetHighlighted(true, true);
							}
						}
					}

					if (indicator != null)
					{
						indicator.Select();
					}

					homeSiteAudioManager.PlaySoundEffect(AudioDataType.Tap_Building, SceneAudioManager.SoundGroups.Default);
				}

				if (UpdatedHomeSite != null)
				{
					UpdatedHomeSite();
				}

				// The camera focuses last, after the selection state and the listeners are up to
				// date.
				FocusInObject(SelectedGameObject.transform.position);
			}
			else
			{
				DeselectStructure();
			}

			// Plays the button sound only when a tap ended an existing selection without replacing
			// it.
			if (isSameObject && SelectedGameObject == null)
			{
				homeSiteAudioManager.PlayGeneralButtonSound();
			}
		}
		#endregion // SimManager_Override
		/// <summary>
		/// DeselectStructure records the object being deselected here. If that object has since
		/// been destroyed, Unity's null comparison makes SelectPreviousStructure do nothing.
		/// </summary>
		private GameObject previousSelectedObject;

		public void SelectPreviousStructure()
		{
			if (previousSelectedObject != null)
			{
				SelectStructure(previousSelectedObject);
			}
		}

		/// <summary>
		/// Needs both SelectedStructure and SelectedGameObject to be set. The indicators are sized
		/// from the structure's grid footprint and parented so they move with the object.
		/// </summary>
		protected override void ShowSelectIndicators()
		{
			base.ShowSelectIndicators();

			SetEditIndicatorTransform(SelectedStructure.GridSizeX, SelectedStructure.GridSizeY);

			InvalidIndicator.transform.position = SelectedGameObject.transform.position + indicatorOffset;
			InvalidIndicator.transform.parent = SelectedGameObject.transform;

			ValidIndicator.transform.position = SelectedGameObject.transform.position + indicatorOffset;
			ValidIndicator.transform.parent = SelectedGameObject.transform;

			// The footprint is sized at 0.5 units per grid cell. For example, a 3x2 footprint
			// gives scale x 1.5 and z 1.0.
			SetIndicatorSizes(SelectedStructure.GridSizeX, SelectedStructure.GridSizeY);

			EditModeIndicator.transform.position = SelectedGameObject.transform.position + indicatorOffset;
			EditModeIndicator.transform.parent = SelectedGameObject.transform;
		}

		/// <summary>
		/// Only resizes the range indicators. SelectStructure hides them, and nothing here shows
		/// them. When MaxRange is positive, the assignment bonus is added (MaxRange 6 with bonus
		/// 1.5 gives 7.5); otherwise the area damage radius is used.
		/// </summary>
		public void UpdateRangeIndicators()
		{
			if(SelectedStructure != null 
				&& SelectedStructure.HasTag(StructureTag.Defence)
				&& SelectedStructure.DefenceWeapon != null)
			{
				float maxRange = SelectedStructure.DefenceWeapon.MaxRange > 0 ?
					SelectedStructure.DefenceWeapon.MaxRange + assignmentBonusManager.GetMaxRangeIncrease(userData, SelectedStructure.Id)
					:
					SelectedStructure.DefenceWeapon.AreaDamageRadius;

				MaxRangeIndicator.SetSize(maxRange);

				// The minimum ring is only resized for weapons that have a positive minimum range.
				if (SelectedStructure.DefenceWeapon.MinRange > 0.0f)
				{
					MinRangeIndicator.SetSize(SelectedStructure.DefenceWeapon.MinRange);
				}
			}
		}

		/// <summary>
		/// The indicators are detached before anything else can destroy the deselected object, then
		/// hidden. The cargo truck indicators opened for walls are hidden as well.
		/// </summary>
		public override void DeselectStructure(bool stopFocusing = true)
		{
			if (SelectedGameObject != null)
			{
				previousSelectedObject = SelectedGameObject;
			}
			base.DeselectStructure(stopFocusing);

			EditModeIndicator.transform.parent = null;
			EditModeIndicator.SetActive(false);
			InvalidIndicator.transform.parent = null;
			ValidIndicator.transform.parent = null;
			LeaveEditMode();
			InvalidIndicator.SetActive(false);
			ValidIndicator.SetActive(false);

			if (environmentHandler != null)
			{
				environmentHandler.HideCargoTruckIndicators();
			}
		}

		/// <summary>
		/// DragInputCallback fires on every drag event, even one that is then rejected. A drag is
		/// refused with no selection, on walls, or in detail management. A valid position shows the
		/// grid and closes the info and people popups.
		/// </summary>
		public bool HandleDrag(Vector3 previousDragWorldPos, Vector3 currentDragWorldPos, List<GameObject> startingDragOnObjects)
		{
			if (DragInputCallback != null)
			{
				DragInputCallback();
			}

			if (SelectedStructure == null || SelectedStructure.HasAnyTag(new StructureTag[] { StructureTag.Wall })
				|| peopleManagementManager.DetailManagementMode)
			{
				return false;
			}
			bool validLocation = dragHandler.HandleDrag(previousDragWorldPos, currentDragWorldPos, startingDragOnObjects);

			SetGrid(validLocation);

			if (validLocation)
			{
				CloseBuildingInfoMode();
				if (peopleManagementManager.IsOpened())
				{
					peopleManagementManager.OnCloseButtonClick();
				}
			}

			return validLocation;
		}

		/// <summary>
		/// The grid is hidden on every drag end. Deselection happens only after a successful drag
		/// to a valid spot, outside store preview and not for obstacles. Short-circuiting means
		/// dragHandler.OnEndDrag runs only when something is selected.
		/// </summary>
		public void OnEndDrag()
		{
			SetGrid(false);
			if (SelectedGameObject != null 
				&& dragHandler.OnEndDrag()
				&& SelectedGameObject != null 
				&& dragHandler.IsSelectedBuildingLocationValid()
				&& !IsStorePreview
				&& !dragHandler.draggingObstacles)
			{
				DeselectStructure();
			}
		}

		public bool IsDraggingBuilding()
		{
			return dragHandler.IsDraggingBuilding();
		}

		public void UpgradeSelectedBuilding()
		{

			if (SelectedStructure == null)
			{
				return;
			}

			// Walls are upgraded under the id returned by GetWallId instead of the id of the
			// selected segment.
			string builtUponSelected = SelectedStructure.Id;

			if (SelectedStructure.HasTag(StructureTag.Wall))
			{
				builtUponSelected = GetWallId(SelectedStructure);
			}

			PaymentContent paymentContent = new PaymentContent ();
			// TryStartConstructionTask runs as the payment's check step, so an upgrade cannot
			// start without a free construction slot.
			paymentContent.OnCheckProcess = TryStartConstructionTask;
			paymentContent.OnDiamondExchangeTracking = TrackingForResourcesUsedToUpgrade;

			userSiteManager.StartBuildingUpgrade(userData, builtUponSelected, SelectedStructure.Name, null, false, paymentContent);
		}

		private void TrackingForResourcesUsedToUpgrade(CurrencyAmount diamondAmount, Currency exchangeTarget)
		{
			// Both tracking listeners receive the same format text, category and exchanged
			// currency.
			TrackingEventListener.Instance.PushForDiamondSpent(userData, diamondAmount.Amount, "Upgrade - {0} ({1})", "Resource Buying", exchangeTarget.ToString());
			GoogleAnalyticsManager.Instance.PushForDiamondSpent(userData, diamondAmount.Amount, "Upgrade - {0} ({1})", "Resource Buying", exchangeTarget.ToString());
		}

		/// <summary>
		/// Opens the removal popup only below the removal cap, and otherwise shows an alert. The
		/// price comes from the cost table, indexed by headquarters level minus one, so level 3
		/// reads entry 2. A successful payment clears the selection.
		/// </summary>
		public void RemoveSelectedObject()
		{
			if (SelectedStructure == null)
			{
				return;
			}

			int removedObstaclesCount = userData.GetRemovedObstaclesCount();
			int maxRemovals = userSiteManager.GetMaxRemovals();

			if (removedObstaclesCount < maxRemovals)
			{
				CostByHqLevelData dataByHqLevel = staticData.GetFirstDataComponent<Obbenor.Game.Data.CostByHqLevelData>("ObstacleRemoveData");
				int amount = dataByHqLevel.AmountByHqLevel[userSiteManager.GetHqLevel() - 1];
				CurrencyAmount fakeCost = new CurrencyAmount(dataByHqLevel.CostType, amount);

				PaymentContent paymentContent = new PaymentContent(userData, fakeCost, null, TryStartConstructionTask);
				paymentContent.OnSucessCallback = delegate()
				{
					DeselectStructure();
				};
				paymentContent.OnDiamondExchangeTracking = TrackingForResourcesUsedToRemoval;

				homeSiteUiManager.RemoveSiteObstaclePopup.Show(userData, SelectedStructure, paymentContent);
			}
			else
			{
				gameNotificationManager.ShowMessage(localizationManager.GetString(MaximumRemovalsReachedMessage), GameNotificationManager.InGameMessageType.Alert);
			}
		}

		public void UpgradeBuildingInstant(string structureId, string structureName, string buildingToUpgradeTo)
		{
			// Starts an instant upgrade with no payment content. The meaning of the trailing flags
			// is defined by StartBuildingUpgrade.
			userSiteManager.StartBuildingUpgrade(userData, structureId, structureName, buildingToUpgradeTo, true, null, true, true);
		}

		private void TrackingForResourcesUsedToRemoval(CurrencyAmount diamondAmount, Currency exchangeTarget)
		{
			TrackingEventListener.Instance.PushForDiamondSpent(userData, diamondAmount.Amount, "Remove Tree - {0} ({1})", "Resource Buying", exchangeTarget.ToString());
			GoogleAnalyticsManager.Instance.PushForDiamondSpent(userData, diamondAmount.Amount, "Remove Tree - {0} ({1})", "Resource Buying", exchangeTarget.ToString());
		}

		/// <summary>
		/// Returns true in edit mode and while fewer construction timers run than allowed. With
		/// zero allowed, it logs and fails. When all slots are busy (for example, 2 timers with a
		/// maximum of 2), it offers to finish the cheapest running task for a cost and returns
		/// false.
		/// </summary>
		public bool TryStartConstructionTask(PaymentContent paymentContent)
		{
			if (simManager.IsEditMode)
			{
				return true;
			}

			int maxSimultaneousConstruction = userSiteManager.GetMaxSimultaneousConstruction();
			if (maxSimultaneousConstruction == 0)
			{
				logger.LogError("No construction is ever possible. No workshops");
				return false;
			}

			bool canStartTask = false;

			List<string> siteConstructionTasks = timerManager.GetConstructionTimers(userData);

			if (siteConstructionTasks.Count < maxSimultaneousConstruction)
			{
				canStartTask = true;
			}
			else
			{
				TimerEvent cheapestTimerEvent = GetCheapestTimerToFinish(siteConstructionTasks);
				CurrencyAmount instantCompleteCost = timerManager.GetInstantCompleteCost(cheapestTimerEvent);

				// Clearing OnCheckProcess stops the instant completion's own payment from running
				// this slot check again. The flag makes OnInstanteComplete skip its deselect for
				// this completion.
				System.Action instantCompleteActoionCallback = delegate()
				{
					isMaxInstanteComplete = true;
					paymentContent.OnCheckProcess = null;
					
					timerManager.InstantComplete(userData, cheapestTimerEvent, false, paymentContent, true);

					TrackingEventListener.Instance.PushForDiamondSpent(userData, "Intant Finish when All Workers are Busy", paymentContent.Cost.Amount);
				};

				AlertPopup alert = globalManager.CreateAlertPopup();
				alert.InitializePayment(instantCompleteActoionCallback, 
					localizationManager.GetString(CompleteLastWorkshopTaskTitle),
					localizationManager.GetString(CompleteLastWorkshopTaskDescription),
					instantCompleteCost, cheapestTimerEvent.BuildingOrTruckId); // Cheapest Tact Time Object Id
			}

			return canStartTask;
		}

		/// <summary>
		/// Each id is tried as a building upgrade, then a cargo truck upgrade, then an object
		/// removal. The lowest instant-complete cost wins, and on a tie the earlier entry stays:
		/// costs 30, 12, 12 pick the second. An empty list returns null.
		/// </summary>
		public TimerEvent GetCheapestTimerToFinish(List<string> constructionTasks)
		{
			CurrencyAmount instantCompleteCost = null;
			TimerEvent cheapestTimerEvent = null;

			for (int i = 0; i < constructionTasks.Count; i++)
			{
				TimerEvent timerEvent = timerManager.GetBuildingUpgradeTimer(userData, constructionTasks[i]);
				if (timerEvent == null)
				{
					timerEvent = timerManager.GetCargoTruckUpgradeTimer(userData, constructionTasks[i]);
				}
				if (timerEvent == null)
				{
					timerEvent = timerManager.GetObjectRemovalTimer(userData, constructionTasks[i]);
				}

				CurrencyAmount timerInstantCompleteCost = timerManager.GetInstantCompleteCost(timerEvent);
				if (instantCompleteCost == null || timerInstantCompleteCost.Amount < instantCompleteCost.Amount)
				{
					instantCompleteCost = timerInstantCompleteCost;
					cheapestTimerEvent = timerEvent;
				}
			}

			return cheapestTimerEvent;
		}

		public void UpgradeCargoTruck(UserDataModel userDataModel, string truckId, bool skipPayment = false, bool sendServerCommand = true, bool isInstant = false)
		{
			// When the id has no truck, only a warning is logged and nothing else happens.
			CargoTruckUserData cargoTruck = cargoTruckManager.GetTruckFromId(userDataModel, truckId);

			if (cargoTruck == null)
			{
				logger.LogWarning("No cargo truck found with id " + truckId);
				return;
			}

			PaymentContent paymentContent = new PaymentContent();
			paymentContent.OnCheckProcess = TryStartConstructionTask;
			paymentContent.OnDiamondExchangeTracking = TrackingForResourcesUsedToUpgrade;

			// The target is the next level's entity name from the lock manager. Payment goes
			// through the same slot check as building upgrades.
			timerManager.RequestCargoTruckUpgrade(userDataModel, truckId, lockManager.GetNextLevelEntityName(cargoTruck.TruckName), skipPayment, null, paymentContent, sendServerCommand, isInstant);

			if (userSiteManager.OnHomeSiteUpdated != null)
			{
				userSiteManager.OnHomeSiteUpdated(userData);
			}
		}

		/// <summary>
		/// Only X and Z are set, at half a unit per cell; the Y scale is left as it was. Both
		/// indicators share the same scale.
		/// </summary>
		public void SetIndicatorSizes(int xSize, int ySize)
		{
			Vector3 scale = InvalidIndicator.transform.localScale;
			scale.x = 0.5f * xSize;
			scale.z = 0.5f * ySize;

			InvalidIndicator.transform.localScale = scale;
			ValidIndicator.transform.localScale = scale;
		}

		public void ShowIndicator (bool valid)
		{
			InvalidIndicator.SetActive (!valid);
			ValidIndicator.SetActive (valid);
		}

		/// <summary>
		/// The grid is only toggled when its state actually changes.
		/// </summary>
		public void SetGrid(bool show)
		{
			if (EnvironmentHandler.WorldGrid.activeSelf != show)
			{
				EnvironmentHandler.WorldGrid.SetActive(show);
			}
		}

		/// <summary>
		/// Clears the selection and zooms out before showing the world map badge and the people
		/// store button and informing the notification, guide mission and tutorial systems.
		/// </summary>
		public void OnTutorialComplete()
		{
			DeselectStructure();
			WorldCamera.ZoomOut();
			homeSiteUiManager.WorldMapBadge.SetActive(true);
			homeSiteUiManager.PeopleStoreButton.SetActiveIfNot(true);
			remoteNotificationManager.OnTutorialComplete();
			GuideMissionCotroller.OnTutorialCompleted();
			tutorialManager.AddTutorialFlag("_TRY_ENTER_WORLD_MAP", true);
		}

		/// <summary>
		/// Takes the builders from the first AllowsConstruction building that has an assignment.
		/// Any of them whose manual target is the old structure is pointed at the new one. A
		/// builder id with no pawn is logged and skipped.
		/// </summary>
		public void ReassignBuilders(Structure oldStructure, Structure newStructure)
		{
			List<string> builderIds = null;
			for (int i = 0; i < userData.Buildings.Count; i++)
			{
				if (userData.Buildings[i].HasTag(StructureTag.AllowsConstruction))
				{
					AssignmentUserData builderAssignment = assignmentManager.GetAssignmentForObjectId(userData, userData.Buildings[i].Id);
					if (builderAssignment != null)
					{
						builderIds = builderAssignment.AssignedPeople;
						break;
					}
				}
			}

			if (builderIds == null)
			{
				return;
			}

			for (int i = 0; i < builderIds.Count; i++)
            {
                Pawn builder = worldEngine.GetWorldObjectFromId(builderIds[i]) as Pawn;
                if (builder == null)
                {
                    logger.LogError("Builder not found: " + builderIds[i]);
                }
                else
                {
                    World.WorldObject target = builder.PawnController.ManualTarget;
                    if (target == oldStructure)
                    {
                        builder.PawnController.ManualTarget = newStructure;
                    }
                }
            }
		}

		/// <summary>
		/// The quarantine station is either the one passed in or the first one found among the
		/// user's buildings. It is handed only to the wall side it stands on. Each side's
		/// construction objects are switched on while its wall end has an upgrade running.
		/// </summary>
		public void UpdateWallConstructionObjects(Structure newQuarantineStation = null)
		{
			if (EnvironmentHandler == null)
			{
				return;
			}

			Structure quarantineStation = newQuarantineStation;
			if (quarantineStation == null)
			{
				for (int i = 0; i < userData.Buildings.Count; i++)
				{
					if (userData.Buildings[i].HasTag(StructureTag.QuarantineStation))
					{
						quarantineStation = worldEngine.GetWorldObjectFromId(userData.Buildings[i].Id) as Structure;
						break;
					}
				}
			}

			if (EnvironmentHandler.WestWallConstruction != null)
			{
				Structure usedForConstruction = null;
				if(quarantineStation != null && IsAtWestSide(quarantineStation.Position))
				{
					usedForConstruction = quarantineStation;
				}

				EnvironmentHandler.WestWallConstruction.ToggleWallConstructionObjects(
					timerManager.IsBuildingUpgrading(worldEngine.SiteUserData, worldEngine.SiteUserData.WestWallEnd.Id),
					usedForConstruction);
			}

			if (EnvironmentHandler.SouthWallConstruction != null)
			{
				Structure usedForConstruction = null;
				if(quarantineStation != null &&  !IsAtWestSide(quarantineStation.Position))
				{
					usedForConstruction = quarantineStation;
				}

				EnvironmentHandler.SouthWallConstruction.ToggleWallConstructionObjects(
					timerManager.IsBuildingUpgrading(worldEngine.SiteUserData, worldEngine.SiteUserData.SouthWallEnd.Id),
					usedForConstruction);
			}
		}

		/// <summary>
		/// Every check filters by timer type itself, so all of them run for each started timer.
		/// </summary>
		void CheckAboutTimerStarted(TimerEvent timerEvent)
		{
			CheckForUpgradingBuilding(timerEvent);
			CheckForUpgradingCargoTruck(timerEvent);
			CheckForRemovingTree(timerEvent);
			CheckForBunkerProtectionBuff(timerEvent);
			
			OnBuildingStarted(timerEvent);
		}

		void CheckForUpgradingBuilding(TimerEvent timerEvent)
		{
			if (timerEvent.Type == TimerEvent.EventType.BuildingUpgrade)
			{
				World.WorldObject structure = worldEngine.GetWorldObjectFromId(timerEvent.BuildingOrTruckId);
				if (structure != null)
				{
					AssignBuilderToUpgrade(structure);
				}
				else
				{
					// If the structure is not in the world yet, assigning a builder waits on a
					// coroutine instead.
					StartCoroutine(AssignBuilderDelayed(timerEvent.BuildingOrTruckId));
				}
				UpdateWallConstructionObjects();
			}
		}

		void CheckForUpgradingCargoTruck(TimerEvent timerEvent)
		{
			if (timerEvent.Type == TimerEvent.EventType.CargoTruckUpgrade)
			{
				// Truck upgrades are matched to the space holding the truck, and the builder is
				// sent to that space's dummy structure.
				World.WorldObject cargoTruckObject = null;
				for (int i = 0; i < CargoTruckSpaces.Count && cargoTruckObject == null; i++)
				{
					CargoTruckSpaceIndicator indicator = CargoTruckSpaces[i];
					if (indicator.CurrentTruckId == timerEvent.BuildingOrTruckId)
					{
						cargoTruckObject = indicator.DummyStructure;
					}
				}

				if (cargoTruckObject != null)
				{
					AssignBuilderToUpgrade(cargoTruckObject);
				}
			}
		}

		private void CheckForRemovingTree(TimerEvent timerEvent)
		{
			if (timerEvent.Type == TimerEvent.EventType.ObjectRemoval)
			{
				World.WorldObject obstacle = worldEngine.GetWorldObjectFromId(timerEvent.BuildingOrTruckId);
				if (obstacle != null)
				{
					AssignBuilderToUpgrade(obstacle);
				}
			}
		}

		void CheckForBunkerProtectionBuff(TimerEvent timerEvent)
		{
			if (timerEvent.Type == TimerEvent.EventType.BuffEffect)
			{
				StartCoroutine(ShowBunkerProtectionEffects(timerEvent));
			}
		}

        /// <summary>
        /// Only non-instant building upgrades get the start effect. It selects the building and
        /// plays the effect once its physical object exists.
        /// </summary>
        void OnBuildingStarted(TimerEvent timerEvent)
        {
            if (timerEvent.Type != TimerEvent.EventType.BuildingUpgrade)
            {
                return;
            }
            if (!timerEvent.IsInstant)
            {
                StartCoroutine(DelayedStartEffect(timerEvent.BuildingOrTruckId));
            }
        }

        private IEnumerator DelayedStartEffect(string id)
        {
            // Waits one frame at a time, with no limit, until the physical object appears.
            while (FindPhysicalObject(id) == null)
            {
                yield return null;
            }
            SelectStructure(FindPhysicalObject(id).gameObject, true, false);
            FindPhysicalObject(id).PlayEffect(Effects.StartBuilding);
        }

		/// <summary>
		/// The type checks inside each handler decide which of them act on this timer.
		/// </summary>
		void CheckAboutTimerCompleted(TimerEvent timerEvent)
		{
			CheckForUpgradedBuilding(timerEvent);
			CheckForRemovedObject(timerEvent);
			CheckForUpgradedCargoTruck(timerEvent);
			CheckForExpiredBunkerProtection(timerEvent);

			OnBuildingCompleted(timerEvent);
		}

		/// <summary>
		/// Non-wall upgrades replace the structure: the old one is removed and announced, its
		/// occupants expelled, and the upgraded entity spawned with the same id and position. Wall
		/// upgrades flag their side, play finish effects and rebuild that side.
		/// </summary>
		void CheckForUpgradedBuilding(TimerEvent timerEvent)
		{
			if (timerEvent.Type == TimerEvent.EventType.BuildingUpgrade)
			{
				Structure structure = worldEngine.World.GetStructureFromId(timerEvent.BuildingOrTruckId);
				string upgradedToBuildingName = timerEvent.TargetOfEvent;
				
				
				if (!structure.HasTag(StructureTag.Wall))
				{
					// dragging cannot be in progress while building upgrade takes effect
					if (dragHandler.IsDraggingBuilding() && SelectedStructure.Id == timerEvent.BuildingOrTruckId)
					{
						OnEndDrag();
					}

					worldEngine.World.RemoveStructure(structure);
					worldEventHandler.OnWorldObjectRemoved(structure, false);
					structure.ExpelEveryone(true);
					worldEngine.SpawnManager.SpawnStructure(upgradedToBuildingName, structure.Id, structure.Position, null, true);

					if (structure.HasTag(StructureTag.ResourceStorage))
					{
						// Storage capacity changes with the upgrade, so the stored resource
						// display is reset.
						ResetStoredResource(userData);
					}

					if (structure.HasTag(StructureTag.Headquarters))
					{
						homeSiteUiManager.ReplaceSiteObstaclePopup.OnClose();

						// The level reported to tracking comes from the next-level name of the old
						// structure.
						string nextLevelName = lockManager.GetNextLevelEntityName(structure.Name);
						UpgradableComponent upgradableComponent = staticData.GetFirstDataComponent<UpgradableComponent>(nextLevelName);
						if (upgradableComponent.EntityLevel != null)
						{
							TrackingEventListener.Instance.PushForLevelAchieved(upgradableComponent.EntityLevel.Level);
							GoogleAnalyticsManager.Instance.PushForLevelAchieved(upgradableComponent.EntityLevel.Level);
						}
					}

					if (SelectedStructure != null && SelectedStructure.Id == structure.Id)
					{
						DeselectStructure();
					}
				}
				else
				{
					Structure wallStructure = worldEngine.World.GetStructureFromId(timerEvent.BuildingOrTruckId);
					if (IsAtWestSide(wallStructure.Position))
					{
						isUpgradedWestWall = true;
					}
					else
					{
						isUpgradedSouthWall = true;
					}

					StartCoroutine(WallFinish(timerEvent.BuildingOrTruckId));
					// 0x8 is bit 3, which RebuildWalls reads as the west wall, and 0x4 is bit 2,
					// the south wall.
					int wallMask = timerEvent.BuildingOrTruckId == userData.WestWallEnd.Id ? 0x8 : 0x4;
					RebuildWalls(wallMask);
				}

				// Waits one frame so a timer newly started on the wall is visible before the
				// construction objects refresh.
				StartCoroutine(UpdateWallConstructionAfterDelay());
			}
		}

		IEnumerator UpdateWallConstructionAfterDelay()
		{
			// Delay to allow for new timer on wall
			yield return null;

			UpdateWallConstructionObjects();
		}

		void CheckForRemovedObject(TimerEvent timerEvent)
		{
			if (timerEvent.Type == TimerEvent.EventType.ObjectRemoval)
			{
				// Obstacles are deselected without stopping camera focus. Other removed objects
				// stop it. Either way the structure is then removed and announced.
				Structure removedObject = worldEngine.World.GetStructureFromId(timerEvent.BuildingOrTruckId);
				if (removedObject.Equals(SelectedStructure))
				{
					if (SelectedStructure.HasTag(StructureTag.Nature))
					{
						DeselectStructure(false);
					}
					else
					{
						DeselectStructure();
					}
				}
				worldEngine.World.RemoveStructure(removedObject);
				worldEventHandler.OnWorldObjectRemoved(removedObject, false);
			}
		}

		void CheckForUpgradedCargoTruck(TimerEvent timerEvent)
		{
			if (timerEvent.Type == TimerEvent.EventType.CargoTruckUpgrade)
			{
				// Rebuilds the cargo truck display to show the upgraded truck.
				ResetCargoTrucks();
				homeSiteAudioManager.PlaySoundEffect(AudioDataType.Upgrade_CargoTruck, SceneAudioManager.SoundGroups.Default);
			}
		}

		

		void CheckForExpiredBunkerProtection(TimerEvent timerEvent)
		{
			if (timerEvent.Type == TimerEvent.EventType.BuffEffect)
			{
				// Turns off the idle protection status and plays the end effect on the buff's
				// structure.
				World.Structure structure = worldEngine.World.GetStructureFromId(timerEvent.BuildingOrTruckId);
				PhysicalObject physicalObject = simManager.GetPhysicalObjectForWorldObject(structure);
				physicalObject.SetStatusEffectActive(World.Effects.BunkerProtectionEffectIdle, false, false);
				physicalObject.PlayEffect(World.Effects.BunkerProtectionEffectEnd);
			}
		}

        void OnBuildingCompleted(TimerEvent timerEvent)
        {
            if (timerEvent.Type != TimerEvent.EventType.BuildingUpgrade)
            {
                return;
            }
            StartCoroutine(DelayedFinishEffect(timerEvent.BuildingOrTruckId));
        }

        /// <summary>
        /// Square footprints from 1 to 5 use the matching upgrade effect; any other size uses the
        /// generic finish effect, so a 2x3 building plays FinishBuilding. Headquarters wait 0.5 s
        /// before the reward UI is updated.
        /// </summary>
        IEnumerator DelayedFinishEffect(string id)
        {
            while (FindPhysicalObject(id) == null)
            {
                yield return null;
            }
            var physicalObject = FindPhysicalObject(id);
            var structure = worldEngine.GetWorldObjectFromId(id) as Structure;
            var x = structure.GridSizeX;
            var y = structure.GridSizeY;
			var effect = Effects.FinishBuilding;
			if (x == 1 && y == 1)
            {
                effect = Effects.UpgradingBuilding1;
            }
            else if (x == 2 && y == 2)
            {
                effect = Effects.UpgradingBuilding2;
            }
            else if (x == 3 && y == 3)
            {
                effect = Effects.UpgradingBuilding3;
            }
            else if (x == 4 && y == 4)
            {
                effect = Effects.UpgradingBuilding4;
            }
            else if (x == 5 && y == 5)
            {
                effect = Effects.UpgradingBuilding5;
            }
            physicalObject.PlayEffect(effect);
            // Re-reads the world objects so the selection cache knows the new physical object.
            ReadWorldObjects();
			if (structure.HasTag(StructureTag.Headquarters))
			{
				yield return new WaitForSeconds(0.5f);
				homeSiteUiManager.EnteringPopupHandler.UpdateHQUpgradeRewardUI();
			}
        }

		#region Remove_Event
		/// <summary>
		/// Mirrors the subscriptions made in OnSimStarted and Update. Removing a delegate that was
		/// never added is a no-op in C#, so this runs even if the world handler was never
		/// registered.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			worldEngine.World.OnWorldChanged -= OnWorldChanged;
			timerManager.OnTimerStarted -= CheckAboutTimerStarted;
			timerManager.OnTimerCompleted -= CheckAboutTimerCompleted;
			timerManager.OnTimerInstantCompleted -= OnInstanteComplete;
			timerManager.OnTimerCanceled -= OnTimerEventCancelled;
			userRefugeeManager.OnRefugeeArrived -= OnRefugeeArrived;
			userRefugeeManager.OnRefugeeBury -= OnRefugeeBury;
			userRefugeeManager.OnRefugeeRevive -= OnRefugeeRevive;
			userRefugeeManager.OnAccept -= OnAccept;
			assignmentManager.OnStorageCapacityBonusChange -= ResetStoredResource;
			assignmentManager.OnAssignment -= OnAssignmentChanged;
			currencyManager.OnGasChanged -= ResetStoredResource;
			currencyManager.OnSupplyChanged -= ResetStoredResource;
			currencyManager.OnZChemicalChanged -= ResetStoredResource;
			userSiteManager.OnBuildingAdded -= OnBuildingAdded;
			userSiteManager.OnInstantStoreBuilding -= OnInstanShopBuilding;
			userSiteManager.OnReward-= OnReward;
			cargoTruckManager.OnNewCargoTruckAdded -= ResetCargoTrucks;

			if (gameNotificationManager != null)
			{
				gameNotificationManager.CheckEnableNotifying -= CheckEnableNotifying;
			}
		}
		#endregion // Remove_Event

		#region SimManager_Event
		private void OnWorldChanged()
		{
			ReadWorldObjects();
		}

        /// <summary>
        /// Store buildings placed instantly get the upgrade sound and the same finish effect as a
        /// completed upgrade.
        /// </summary>
        private void OnInstanShopBuilding(string buildingId)
        {
            homeSiteAudioManager.PlaySoundEffect(AudioDataType.Upgrade_Building, SceneAudioManager.SoundGroups.Default);
            StartCoroutine(DelayedFinishEffect(buildingId));
        }

        public override void OnSimStarted()
		{
			bootstrapManager.OnBootstrapComplete -= OnSimStarted;

			#region timerManager_event
			timerManager.OnTimerStarted += CheckAboutTimerStarted;
			timerManager.OnTimerCompleted += CheckAboutTimerCompleted;
			timerManager.OnTimerInstantCompleted += OnInstanteComplete;
			timerManager.OnTimerCanceled += OnTimerEventCancelled;
			userRefugeeManager.OnRefugeeArrived += OnRefugeeArrived;
			userRefugeeManager.OnRefugeeBury += OnRefugeeBury;
			userRefugeeManager.OnRefugeeRevive += OnRefugeeRevive;
			userRefugeeManager.OnAccept += OnAccept;
			assignmentManager.OnStorageCapacityBonusChange += ResetStoredResource;
			assignmentManager.OnAssignment += OnAssignmentChanged;
			currencyManager.OnGasChanged += ResetStoredResource;
			currencyManager.OnSupplyChanged += ResetStoredResource;
			currencyManager.OnZChemicalChanged += ResetStoredResource;
			userSiteManager.OnBuildingAdded += OnBuildingAdded;
			userSiteManager.OnReward += OnReward;
            userSiteManager.OnInstantStoreBuilding += OnInstanShopBuilding;
            cargoTruckManager.OnNewCargoTruckAdded += ResetCargoTrucks;
			#endregion
			// Notifications are unpaused before the base sim start runs. The advertisement handler
			// is initialised last.
			gameNotificationManager.SetPaused(false);
			base.OnSimStarted();

			HomeSiteAdvertisementHandler.Intialize();
		}

		private void OnRefugeeBury(string refugeeName)
		{
			World.WorldObject obj = worldEngine.GetWorldObjectFromId(refugeeName);
			// The cast assumes the id refers to a pawn.
			worldEngine.SpawnManager.DespawnPawn((Pawn)obj);
		}

		private void OnRefugeeRevive(string refugeeName)
		{
			World.WorldObject obj = worldEngine.GetWorldObjectFromId(refugeeName);
			PhysicalObject phyObj = simManager.GetPhysicalObjectForWorldObject(obj);

            // The pawn keeps its world object and its physical object returns to life.
            phyObj.UnDie();
		}

		private void OnRefugeeArrived(string refugeeEntity, string stationId)
		{
			Structure station = (Structure)worldEngine.GetWorldObjectFromId(stationId);
			Vector3 spawnPoint = GetSpawnPointForStation(station);
			// Refugees appear at the world edge in line with their station (see
			// GetSpawnPointForStation).
			SpawnRefugee(refugeeEntity, stationId, spawnPoint);
		}

		public void SpawnRefugee(string refugeeEntity, string stationId, Vector3 spawnPoint)
		{
			// The pawn is spawned on the defense team, using the refugee's name as its world id.
			string pawnEntityName = userRefugeeManager.GetRefugeePawnEntityName(refugeeEntity, true);
            worldEngine.SpawnManager.SpawnPawn(pawnEntityName, refugeeEntity, spawnPoint.Vec2(), World.WorldObject.GameTeam.Defense);

			string message = NotificationRefugeeArrivalNotFullId;
			message = localizationManager.GetString(message);

			gameNotificationManager.ShowMessage(message, GameNotificationManager.InGameMessageType.Notice, 1f);

			userDataManager.SetNewComer(refugeeEntity);
		}

		/// <summary>
		/// Merges the accepted ids into the comma list stored in player prefs, keeps only ids still
		/// in the user's refugees, saves the list and shows its count on the badge. For example,
		/// stored "a,b" plus accepted "c" with refugees a and c saves "a,c" and sets the badge to
		/// 2.
		/// </summary>
		private void OnAccept(string stationId, List<string> acceptedRefugees)
		{
			worldEventHandler.OnAcceptRefugee(stationId);

			string survivors = PlayerPrefs.HasKey("NewSurvivorsPlayerPref") ? PlayerPrefs.GetString("NewSurvivorsPlayerPref") : string.Empty;
			string[] nsArr = survivors.Split(',');
			List<string> newSurvivors = new List<string>(nsArr);
			newSurvivors.AddRange(acceptedRefugees);
			// An empty stored value splits into a single empty entry, and this filter drops it
			// unless some refugee id is empty.
			newSurvivors.RemoveAll(survivor => !userData.Refugees.Contains(survivor));
			survivors = string.Join(','.ToString(), newSurvivors.ToArray());
			PlayerPrefs.SetString("NewSurvivorsPlayerPref", survivors);

			peopleManagementManager.PeopleManagementBadge.SetBadge(newSurvivors.Count);
		}

		private Vector3 GetSpawnPointForStation(Structure station)
		{
			// The point nearest the far negative corner is the station's corner that faces the
			// negative edges of the world.
			Vector3 spawnPoint = station.GetClosestPointOnObject(new World.Vec2(float.MinValue, float.MinValue)).Vector3();
			Vector3 finalSpawnPoint = spawnPoint;
			// A point within 1 unit of the building area's minimum Y lies on the south side, so Z
			// moves to the world edge at -SizeY/2. Otherwise X moves to -SizeX/2.
			bool northOrSouthWall = System.Math.Abs(spawnPoint.z - worldEngine.GetBuildingMinPoint().y) < 1f;
			if(northOrSouthWall)
			{
				finalSpawnPoint.z = -worldEngine.World.SizeY/2f;
			}
			else
			{
				finalSpawnPoint.x = -worldEngine.World.SizeX/2f;
			}
			return finalSpawnPoint;
		}

		#endregion // SimManager_Event

		/// <summary>
		/// Entering and leaving edit mode also fire the matching tutorial triggers.
		/// </summary>
		private void EnterEditMode()
		{
			EditModeIndicator.SetActive(true);
			tutorialManager.OnTrigger(TutorialManager.TutorialTrigger.EnterEditMode);
		}

		private void LeaveEditMode()
		{
			EditModeIndicator.SetActive(false);
			tutorialManager.OnTrigger(TutorialManager.TutorialTrigger.LeaveEditMode);
		}

		/// <summary>
		/// The button sound plays only when focus is allowed and the info popup is open.
		/// </summary>
		protected override void UpdateCameraCallback()
		{
			if (WorldCamera.IsEnableFocusIn() && buildingInfoPopup.IsOpened())
			{
				homeSiteAudioManager.PlayGeneralButtonSound();
			}
			base.UpdateCameraCallback();
		}
	        
        /// <summary>
        /// Leaves the selected object only while focus is allowed and the info popup is open.
        /// </summary>
        protected override void LeavingSelectObject()
        {
            if (WorldCamera.IsEnableFocusIn() && buildingInfoPopup.IsOpened())
            {
                LeaveSelectedObject();
            }
        }

		public override void EnterBuildingInfoMode()
		{
			if(SelectedStructure != null)
			{
				string structureId = SelectedStructure.Id;

				// Walls show info under their wall id, the same one used for upgrades.
				if(SelectedStructure.HasTag(StructureTag.Wall))
				{
					structureId = GetWallId(SelectedStructure);
				}

				buildingInfoPopup.DisplayBuildingInfo(userData, structureId, false);
			}
			else if(SelectedCargoTruckData != null)
			{
				buildingInfoPopup.DisplayBuildingInfo(userData, SelectedCargoTruckData.Id, SelectedCargoTruckData.TruckName, true);
			}
		}

		protected override void CloseBuildingInfoMode()
		{
			if(buildingInfoPopup.IsOpened())
			{
				buildingInfoPopup.CloseBuildingPopup();
			}

            // The obstacle removal popup is closed together with the info popup.
            if (homeSiteUiManager.RemoveSiteObstaclePopup.IsOpened())
            {
                homeSiteUiManager.RemoveSiteObstaclePopup.Close();
            }
		}

		/// <summary>
		/// For a structure, it removes the structure from the nav grid and the world handlers.
		/// Building data, accommodation and assignment entries are then removed, or nature entries
		/// for obstacles. With a null structure but a selection, it clears the selected cargo truck
		/// space.
		/// </summary>
		public void DeleteStructure(Structure structure)
		{
			if(structure != null)
			{
				DeselectStructure();

				worldEngine.World.NavGrid.RemoveStructure(structure);
				worldEventHandler.OnWorldObjectRemoved(structure, false);
				structure.OnStructureDestroyed();
				if (!structure.HasTag(StructureTag.Nature))
				{
					StructureUserData structUserData = userData.Buildings.Find (
						structureUserData => structure.Id == structureUserData.Id
					);
					userData.Buildings.Remove (structUserData);

					AccommodationData accom = userData.Accommodations.Find (
						accomodation => accomodation.StructureId == structure.Id
					);

					if (accom != null)
					{
						// The occupant list is kept before the accommodation goes. Each occupant
						// moves to the next free accommodation, or is banished when none exists.
						List<string> occupants = accom.Occupants;
						userData.Accommodations.Remove(accom);

						for(int i = 0; i < occupants.Count; i++)
						{
							AccommodationData accomData = userRefugeeManager.GetAccommodationForNextOccupant(userData);
							if (accomData != null)
							{
								accomData.Occupants.Add(occupants[i]);
							}
							else
							{
								userRefugeeManager.BanishRefugee(userData, occupants[i]);
							}
						}

						userRefugeeManager.OnRefugeesChanged(userData);
					}

					AssignmentUserData assignmentData = userData.Assignments.Find (
						assignment => { return assignment.Id == structure.Id; }
					);
					if(assignmentData != null)
					{
						userData.Assignments.Remove(assignmentData);
					}
				}
				else
				{
					for (int i = 0; i < userData.Nature.Count; i++)
					{
						if(userData.Nature[i].Id == structure.Id)
						{
							userData.Nature.RemoveAt(i);
						}
					}
				}
			}
			else if(SelectedGameObject != null)
			{
				CargoTruckSpaceIndicator indicator = GetCargoTruckIndicator();

				DeselectStructure();

				if(indicator != null)
				{
					indicator.SetClear();
				}
			}
		}

		public void DeleteAllStructures()
		{
			// A copy is iterated because each deletion can change the live dictionary.
			List<Structure> structures = new List<Structure>(structureGameObjects.Values);
			for (int i = structures.Count - 1; i >= 0; --i)
			{
				Structure structure = structures[i];
				this.DeleteStructure(structure);
			}
		}

		/// <summary>
		/// Bit 2 of the mask rebuilds the south wall and bit 3 the west wall; 0xC rebuilds both.
		/// Selection stays blocked until OnRebuildWallsFinished.
		/// </summary>
		public void RebuildWalls(int wallMask)
		{
			DeselectStructure();

			SelectionBlocked = true;

			bool needRebuildSouthWall = userData.SouthWallEnd != null && (wallMask & (0x1 << 2)) != 0;
			bool needRebuildWestWall = userData.WestWallEnd != null && (wallMask & (0x1 << 3)) != 0;

            WallRebuilder wallRebuilder = new WallRebuilder(needRebuildSouthWall, userData.SouthWallEnd, needRebuildWestWall, userData.WestWallEnd, staticData, assetLoader, worldEngine, simManager, worldEventHandler, OnRebuildWallsFinished);

			wallRebuilder.StartRebuilding();
		}

		/// <summary>
		/// Set when a wall upgrade completes, and cleared after the rebuild has refreshed that
		/// side's upgrade mark.
		/// </summary>
		bool isUpgradedWestWall = false;
		bool isUpgradedSouthWall = false;

		private void OnRebuildWallsFinished()
		{
			// Mid sections are recomputed before selection is allowed again, because wall
			// selection redirects to them.
			WallSectionHelper.UpdateWallMidSections();
			SelectionBlocked = false;

			if(OnRelocateQuarantineStation != null)
			{
				OnRelocateQuarantineStation();
			}

			if(isUpgradedWestWall)
			{
				PhysicalObject wallMidSection = simulationManager.GetPhysicalObjectForWorldObject(WallSectionHelper.GetWestWallMidsection());
				HomeStatusIndicator indicator = wallMidSection.GetComponentInChildren<HomeStatusIndicator>();
				indicator.UpdateUpgradableMarkUI();
				isUpgradedWestWall = false;
			}

			if(isUpgradedSouthWall)
			{
				PhysicalObject wallMidSection = simulationManager.GetPhysicalObjectForWorldObject(WallSectionHelper.GetSouthWallMidsection());
				HomeStatusIndicator indicator = wallMidSection.GetComponentInChildren<HomeStatusIndicator>();
				indicator.UpdateUpgradableMarkUI();
				isUpgradedSouthWall = false;
			}
		}

		public void OnBuildingAdded(StructureUserData structureUserData)
		{
			DeselectStructure(false);
		}

		/// <summary>
		/// A fake purchase only checks the cost; its pre-success callback opens the preview. The
		/// real payment happens in ConfirmStorePreview.
		/// </summary>
		public void TryStartStorePreview(string structureName)
		{
			CurrencyAmount cost = new CurrencyAmount(staticData.GetFirstDataComponent<CostData>(structureName));
			
			PaymentContent paymentContent = new PaymentContent();
			paymentContent.InitializeData(userData, cost);
			paymentContent.FakePurchase = true;
			paymentContent.OnPreSucessCallback = delegate() 
			{
				StartStorePreview(structureName);
			};

			paymentContent.StartPayment();
		}

		/// <summary>
		/// Places a preview of the structure where the camera looks, moves it to a nearby valid
		/// spot, loads the prefab into it, and locks the dragged structure to that position.
		/// </summary>
		public void StartStorePreview(string structureName)
		{
			Vector3 centerPosition;

			ResetHomeSiteFocus();

			// Get center
			Ray rayToCenter = new Ray(WorldCamera.transform.position, WorldCamera.transform.forward);
			RaycastHit[] hits = Physics.RaycastAll(rayToCenter, WorldCamera.transform.position.magnitude * 2);
			// When the ray hits nothing, the point is where it crosses the y = 0 plane. With
			// origin y 10 and direction y -0.5, the distance is 20 units along the ray.
			if (hits == null || hits.Length == 0)
			{
				Vector3 origin = rayToCenter.origin;
				Vector3 direction = rayToCenter.direction;
				float rayDistance = origin.y / -direction.y;
				centerPosition = origin + (rayDistance * direction);
			}
			else
			{
				centerPosition = hits[0].point;
			}

			Structure structure = new Structure(worldEngine,
				centerPosition.Vec2(),
				structureName,
				World.WorldObject.GameTeam.Defense, null, null);
				

			SelectedStructure = structure;

			// World input stays blocked until the load callback below has put the prefab in place
			// and decrements the count.
			this.InputManager.BlockWorldInput++;
			GameObject previewGameObject = GameObject.Instantiate(homePrefabModel.StorePreviewPrefab, centerPosition, Quaternion.identity);
			SelectedGameObject = previewGameObject;

			StructureData structData = staticData.GetFirstDataComponent<StructureData>(structureName);

			Vector3 nearbyPosition;
			if (dragHandler.GetNearbyValidLocation(structure, previewGameObject, out nearbyPosition))
			{
				centerPosition = nearbyPosition;
			}

			structure.Position = centerPosition.Vec2();

			previewGameObject.transform.position = centerPosition;

			assetLoader.Load(structData.Prefab, delegate(UnityEngine.Object loadedObject)
			{
				if (loadedObject != null)
				{
					// The prefab becomes a child of the preview object, so dragging and destroying
					// the preview also move and destroy it.
					GameObject structureGo = GameObject.Instantiate((GameObject)loadedObject, centerPosition, Quaternion.identity);
					structureGo.transform.SetParent(previewGameObject.transform);
					structureGo.transform.localPosition = Vector3.zero;

					CanvasArrangement canvasArrangement = previewGameObject.GetComponentInChildren<CanvasArrangement>();
					
					if (canvasArrangement != null)
					{
						canvasArrangement.PhysicalGameObject = structureGo;
					} 
					else 
					{
						logger.LogError("Could not find CanvasArrangement in store preview");
					}

					MonobehaviourUtil.TranslateLayer(previewGameObject.transform, "BackHighlightLayer", true);
					PhysicalObject.AddColliderToObject(previewGameObject, structureGo, structData.GridSizeX, structData.GridSizeY, simManager);
					this.InputManager.BlockWorldInput--;
				}
                else
                {
                    logger.LogError("Could not load prefab for structure " + structureName);
                }
			}, true);

			EnterEditMode();
			ShowSelectIndicators();

			// The offset is half of (size - 1) per axis; a 3x3 building gives (1, 1). Subtracting
			// it turns the centre into the position passed to the lock.
			World.Vec2 offset = new World.Vec2(structData.GridSizeX - 1, structData.GridSizeY - 1) * 1f / 2;
			dragHandler.LockSelectedStructureToPosition(centerPosition.Vec2() - offset);

			IsStorePreview = true;
		}

		public bool IsPreviewLocationValid()
		{
			return dragHandler.IsSelectedBuildingLocationValid();
		}

		/// <summary>
		/// Grid coordinates and the building name are read before ResetHomeSiteFocus, which
		/// destroys the preview object. Outside edit mode, whether diamonds are used is decided
		/// before payment from current affordability.
		/// </summary>
		public void ConfirmStorePreview()
		{
			int maxSimultaneousConstruction = userSiteManager.GetMaxSimultaneousConstruction();
			if (maxSimultaneousConstruction == 0 && !simManager.IsEditMode)
			{
				logger.LogError("No construction is ever possible. No workshops");
				return;
			}

			int gridX;
			int gridY;
			worldEngine.World.NavGrid.GetMinGridCoords(SelectedGameObject.transform.position.Vec2(), SelectedStructure.GridSizeX, SelectedStructure.GridSizeY, out gridX, out gridY);

			string buildingName = SelectedStructure.Name;

			ResetHomeSiteFocus();

			if (!simManager.IsEditMode)
			{
				PaymentContent paymentContent = new PaymentContent();
				paymentContent.OnCheckProcess = TryStartConstructionTask;
				CurrencyAmount purchaseCost = new CurrencyAmount(staticData.GetFirstDataComponent<CostData>(buildingName));
				bool usingDiamonds = !currencyManager.CanAfford(userData, purchaseCost);
                paymentContent.OnPreSucessCallback = delegate()
                {
                    userSiteManager.AddPurchasedBuilding(buildingName, gridX, gridY, usingDiamonds);
                    ResourceTrackingForWithoutConstructionTime(buildingName, purchaseCost);
                };

                purchaseManager.PurchaseBuilding(buildingName, paymentContent);
            }
			else
			{
				userSiteManager.AddPurchasedBuilding(buildingName, gridX, gridY, false);
			}
		}

        private void ResourceTrackingForWithoutConstructionTime(string buildingName, CurrencyAmount cost)
        {
            // Only purchases whose action time is at most one second report this resource
            // spending.
            if (timerManager.GetUserActionTime(buildingName, null).TotalSeconds <= 1)
            {
                TrackingEventListener.Instance.PushForDiamondSpent(userData, "Residence", cost.Amount);
                TrackingEventListener.Instance.PushForResourceStatus(userData, cost.Currency, cost.Amount, "Building", false);
                GoogleAnalyticsManager.Instance.PushForDiamondSpent(userData, "Residence", cost.Amount);
                GoogleAnalyticsManager.Instance.PushForResourceStatus(userData, cost.Currency, cost.Amount, "Building", false);
            }
        }

        private void OnTimerEventCancelled(TimerEvent timerEvent)
		{
			if (timerEvent.Type == TimerEvent.EventType.BuildingUpgrade)
			{
				// Only cancelled upgrades on a wall end refresh the wall construction objects.
				if (timerEvent.BuildingOrTruckId == userData.WestWallEnd.Id || timerEvent.BuildingOrTruckId == userData.SouthWallEnd.Id)
				{
					UpdateWallConstructionObjects();
				}
			}
		}

		/// <summary>
		/// The selected object is kept before DeselectStructure clears it, so a store preview
		/// object can still be destroyed afterwards. Any drag in progress is ended first.
		/// </summary>
		public void ResetHomeSiteFocus()
		{
			GameObject go = SelectedGameObject;

			DeselectStructure();

			dragHandler.HideObstacleReplaceIndicator();

			if (IsDraggingBuilding())
			{
				dragHandler.OnEndDrag();
			}

			if (go != null && IsStorePreview)
			{
				Destroy(go);
			}

			IsStorePreview = false;
			LeaveEditMode();
		}

		public HomeSiteDragHandler GetDragHandler()
		{
			return dragHandler;
		}

		IEnumerator WallFinish(string id)
		{
			// Waits each frame until the wall's physical object exists before playing effects on
			// every segment.
			while (FindPhysicalObject(id) == null)
			{
				yield return null;
			}
			
			Structure wallStructure = worldEngine.GetWorldObjectFromId(id) as Structure;

			FinishEffectAllWallSegments(wallStructure);
		}

		/// <summary>
		/// Does nothing with no selection, and consumes the flag set by the all-workers-busy
		/// instant completion. Otherwise, completing an upgrade of the selected building or truck,
		/// or a timer with an empty id, clears the selection.
		/// </summary>
		void OnInstanteComplete(TimerEvent timerEvent)
		{
			if ((SelectedStructure == null && SelectedCargoTruckData == null)
				|| isMaxInstanteComplete)
            {
                isMaxInstanteComplete = false;
                return;
            }

			if ((timerEvent.Type == TimerEvent.EventType.CargoTruckUpgrade
				|| timerEvent.Type == TimerEvent.EventType.BuildingUpgrade)
				&& ((SelectedStructure != null && SelectedStructure.Id.Equals(timerEvent.BuildingOrTruckId))
				|| (SelectedCargoTruckData != null && SelectedCargoTruckData.Id.Equals(timerEvent.BuildingOrTruckId))
                || string.IsNullOrEmpty(timerEvent.BuildingOrTruckId)))
			{
				DeselectStructure();
			}
		}

		public HomeStatusIndicator GetBuildingIndicator()
		{
			if (SelectedGameObject == null)
			{
				return null;
			}

			// Null when the selected object has no status indicator component on itself.
			HomeStatusIndicator homeStatusIndicator = SelectedGameObject.GetComponent<HomeStatusIndicator>();

			return homeStatusIndicator;
		}

		/// <summary>
		/// Returns the first space holding that truck id, or null when none does.
		/// </summary>
		public CargoTruckSpaceIndicator GetCargoTruckIndicator(string id)
		{
			for (int i = 0; i < CargoTruckSpaces.Count; i++)
			{
				if (CargoTruckSpaces[i].CurrentTruckId == id)
				{
					return CargoTruckSpaces[i];
				}
			}

			return null;
		}

		public override Util.WallDebris GetWallDebris()
		{
			return homePrefabModel.WallDebrisPrefabs;
		}

		#region rewards
		void OnReward (CurrencyAmount currency, string id)
		{
			Structure structure = worldEngine.World.GetStructureFromId (id);

			GameObject rewardEffect = GameObject.Instantiate (homePrefabModel.CollectingRewardResourcePrefab,
				structure.Position.Vector3 (),
				homePrefabModel.CollectingRewardResourcePrefab.transform.rotation);
			
			PopupTextUI popupText = rewardEffect.GetComponent<PopupTextUI> ();
			// "n0" formats with group separators and no decimals, so 12500 shows as "12,500" in
			// cultures that use commas.
			popupText.Initialize (currency.Amount.ToString ("n0"), false);

			int divider = 1;
			float totalAngle = 90.0f;
			float term = 0.0f;

			CollectingEffectManager collectingEffect = rewardEffect.GetComponent<CollectingEffectManager> ();
			collectingEffect.ResetProperty (divider, divider, term, totalAngle);
			collectingEffect.SetUICamera (UICamera);
			collectingEffect.SetToResourceIcon (currency.Currency);
			// The effect flies toward the resource bar of the rewarded currency. Both sounds play
			// when it arrives.
			collectingEffect.StartEffect (homeSiteUiManager.GetResourceBarUI (currency.Currency), (float collectingTime) => {
				homeSiteAudioManager.PlayCollectingSound (currency.Currency);
				homeSiteAudioManager.PlayIncreaseResourcesSound (currency.Currency);
			});
		}
		#endregion rewards



		/// <summary>
		/// A truck space holding the assignment's id is notified first. Otherwise the structure
		/// with that id gets the notice through its status indicator, if it has one.
		/// </summary>
		private void OnAssignmentChanged(UserDataModel userData, string refugeeName, string unassignRefugeeName, AssignmentUserData assignmentUserData)
		{
			bool found = false;

			for(int i = 0; i < CargoTruckSpaces.Count; i++)
			{
				if(CargoTruckSpaces[i].CurrentTruckId == assignmentUserData.Id)
				{
					CargoTruckSpaces[i].NotifyAssignmentChange(refugeeName, unassignRefugeeName, assignmentUserData);
					found = true;
					break;
				}
			}

			if(!found)
			{
				World.WorldObject structure = worldEngine.GetWorldObjectFromId(assignmentUserData.Id);
	            PhysicalObject physicalObj = simulationManager.GetPhysicalObjectForWorldObject(structure);

	            if (physicalObj != null)
	            {
	                HomeStatusIndicator indicator = physicalObj.GetComponent<HomeStatusIndicator>();
	                if (indicator != null)
	                {
	                	indicator.NotifyAssignmentChange(refugeeName, unassignRefugeeName, assignmentUserData);
	                }
	            }
			}
		}

		/// <summary>
		/// Every wall segment that shares an X or a Y coordinate with the given wall plays the
		/// upgrade effect.
		/// </summary>
		private void FinishEffectAllWallSegments(World.WorldObject wall)
		{
			IEnumerator<Structure> structures = worldEngine.World.GetStructures();
			while (structures.MoveNext())
			{
				if (structures.Current.HasTag(StructureTag.Wall)
					&& (structures.Current.Position.x == wall.Position.x || structures.Current.Position.y == wall.Position.y))
				{
					PhysicalObject physicalObj = simManager.GetPhysicalObjectForWorldObject(structures.Current);
					if (physicalObj != null)
					{
						physicalObj.PlayEffect(Effects.UpgradingBuilding1);
					}
				}
			}
		}

		private IEnumerator ShowBunkerProtectionEffects(TimerEvent timerEvent)
		{
			// Idle protection starts after the start effect's duration, clamped to at least zero.
			// Then every resource storage or generation building plays its protection effect.
			float effectDuration = Mathf.Max(0.0f, EffectHandler.GetEffectDuration(Effects.BunkerProtectionEffectStart));
			World.Structure bunker = worldEngine.World.GetStructureFromId(timerEvent.BuildingOrTruckId);
			PhysicalObject bunkerObject = simManager.GetPhysicalObjectForWorldObject(bunker);
			bunkerObject.PlayEffect(Effects.BunkerProtectionEffectStart);
			yield return new WaitForSeconds(effectDuration);
			bunkerObject.SetStatusEffectActive(Effects.BunkerProtectionEffectIdle, true, false);

			IEnumerator<Structure> structures = worldEngine.World.GetAllStructures().GetEnumerator();
			while (structures.MoveNext())
			{
				Structure structure = structures.Current;
				if (structure.HasAnyTag(new StructureTag[] { StructureTag.ResourceStorage, StructureTag.ResourceGeneration }))
				{
					bunkerObject = simManager.GetPhysicalObjectForWorldObject(structure);
					bunkerObject.PlayEffect(Effects.BunkerProtectionEffectResourceBuilding);
				}
			}
		}

		/// <summary>
		/// Both outputs stay null unless the object is a selectable structure or a space holding a
		/// truck. An empty cache is filled first.
		/// </summary>
		public void GetEntityNameAndIdOfObject(GameObject targetObject, out string id, out string name)
		{
			if (structureGameObjects.Count == 0)
			{
				ReadWorldObjects();
			}

			id = null;
			name = null;

			if (targetObject == null)
			{
				return;
			}

			if (structureGameObjects.ContainsKey(targetObject))
			{
				// FOUND A STRUCTURE
				if (!structureGameObjects[targetObject].HasTag(StructureTag.NotSelectable))
				{
					id = structureGameObjects[targetObject].Id;
					name = structureGameObjects[targetObject].Name;
				}
			}
			else
			{
				// It's a cargo truck
				for (int x = CargoTruckSpaces.Count, i = 0; i < x; ++i)
				{
					if (CargoTruckSpaces[i].gameObject == targetObject && !string.IsNullOrEmpty(CargoTruckSpaces[i].CurrentTruckId))
					{
						id = CargoTruckSpaces[i].CurrentTruckId;
						name = CargoTruckSpaces[i].CurrentTruckName;
					}
				}
			}
		}

		private void SetEditIndicatorTransform(int gridSizeX, int gridSizeY)
		{
			Vector3 transform = Vector3.zero;
			// Each arrow sits 0.95 units beyond half the footprint; size 2 gives ±1.95.
			transform.x = -(0.95f + 0.5f * gridSizeX);
			EditIndicatorArrowLeft.localPosition = transform;

			transform = Vector3.zero;
			transform.x = 0.95f + 0.5f * gridSizeX;
			EditIndicatorArrowRight.localPosition = transform;

			transform = Vector3.zero;
			transform.z = 0.95f + 0.5f * gridSizeY;
			EditIndicatorArrowUp.localPosition = transform;

			transform = Vector3.zero;
			transform.z = -(0.95f + 0.5f * gridSizeY);
			EditIndicatorArrowDown.localPosition = transform;
		}

		/// <summary>
		/// Waits the configured time, then fades each renderer's alpha every frame until the fade
		/// time has passed, and finally destroys the debris root.
		/// </summary>
		private IEnumerator SiteDebrisHandler()
		{
			float 
				timeBeforeFade = 0,
				fadeTime = 0,
				fadeStartTime = 0;

			DataUtil.TryGetFloatConstantWithName(staticData, SiteRecoveryTimeBeforeFadeConstName, out timeBeforeFade, 0f);
			DataUtil.TryGetFloatConstantWithName(staticData, SiteRecoveryFadeTimeConstName, out fadeTime, 0f);

			yield return new WaitForSeconds(timeBeforeFade);
			fadeStartTime = Time.time;

			while (Time.time - fadeStartTime < fadeTime)
			{
				for (int i = 0; i < siteRecoveryRenderers.Count; ++i)
				{
					Color tempColour = siteRecoveryRenderers[i].material.color;
					// Lerp clamps t to [0, 1], and t here is the elapsed seconds, so 0.5 s gives
					// alpha 0.5.
					tempColour.a = Mathf.Lerp(1f, 0f, Time.time - fadeStartTime);
					siteRecoveryRenderers[i].material.color = tempColour;
				}

                yield return null;
			}

			// With a zero fade time the loop never runs, and the root is destroyed right after the
			// wait.
			Destroy(siteRecoveryItemsRoot);
		}
	}
}
