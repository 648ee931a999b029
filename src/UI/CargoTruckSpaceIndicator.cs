/*
 * Binds one cargo truck's user data to a scene slot and keeps its visuals, world presence and
 * pooled indicator UI in step with the truck's upgrade and reinforce timers. SetCargoTruck clears
 * any previous truck, works out the truck's state from the timer manager, starts an asynchronous
 * prefab load that finishes in SpawnTruck, and builds a DummyStructure so world pawns can occupy
 * the truck. Each frame Update decides whether an indicator should exist, passes it selection,
 * busy and alert flags, toggles construction geometry and shows or hides the upgradable mark.
 * Timer, currency and HQ events, registered in Start for Home mode only, re-run the state checks.
 * The button handlers open upgrade, instant-complete and cancel popups whose callbacks act on the
 * shared busyTimerEvent.
 */
using UnityEngine;
using Obbenor.Game.Assets;
using Obbenor.Game.Util;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using Obbenor.Game.World;
using Obbenor.Game.Tutorial;

namespace Obbenor.Game.UI
{
    public class CargoTruckSpaceIndicator : MonoBehaviour
    {
        /// <summary>
        /// State the indicator buttons reflect: Upgrading or Reinforcing while a matching timer
        /// runs for this truck, otherwise Upgradable or UpgradeBlocked depending on whether the
        /// lock manager allows building the next level, and NotUpgradable when there is no truck or
        /// no next level.
        /// </summary>
        public enum CargoTruckUpgradableStates
        {
            NotUpgradable,
            Upgradable,
            Upgrading,
            Reinforcing,
            UpgradeBlocked
        }
        public Transform CanvasParent;
        public bool IsSelected { get; private set; }
        public CargoTruckAssignInfoIndicator caroTruckAssignInfoIndicator;
        private CargoTruckIndicatorUI indicatorUI;
        private CargoTruckUserData truckUserData;
        private GameObject physicalTruck;
        /// <summary>
        /// The running upgrade or reinforce timer for this truck, or null. CheckUpgradingState and
        /// CheckReinforcingState both write it, and each skips while the other kind is the current
        /// state, so an active timer of one kind is not overwritten by a lookup for the other.
        /// </summary>
        private TimerEvent busyTimerEvent;
        private bool constructionObjectVisible;
        private CargoTruckUpgradableStates upgradeState = CargoTruckUpgradableStates.NotUpgradable;
        private GeometryToggle constructionObjectGeotoggle;
        public GameObject workerAnchor;
        public Unity.EffectHandler EffectHandler;
        private UpgradableMark upgradableMark;
        /// <summary>
        /// Guards RegisterCallback so the timer, currency and HQ handlers are added at most once,
        /// and tells UnregisterCallback whether they need removing.
        /// </summary>
        private bool registeredCallbacks;
        public string CurrentTruckName { get; private set; }
        /// <summary>
        /// Returns an empty string when no truck is bound, whereas GetTruckId returns null in that
        /// case.
        /// </summary>
        public string CurrentTruckId { get { return truckUserData == null ? string.Empty : truckUserData.Id; } }
        public DummyStructure DummyStructure { get; private set; }
        /// <summary>
        /// Every service property below resolves from this context on each access rather than
        /// caching the instance.
        /// </summary>
        private static Context context
        {
            get { return MainContext.Instance; }
        }
        private IStaticDataModel staticData
        {
            get { return context.GetInstance<IStaticDataModel>(); }
        }
        private UserDataManager userDataManager
        {
            get { return context.GetInstance<UserDataManager>(); }
        }
        private ILoggerHandler logger
        {
            get { return context.GetInstance<ILoggerHandler>(); }
        }
        private AssetLoader assetLoader
        {
            get { return context.GetInstance<AssetLoader>(); }
        }
        private TimerManager timerManager
        {
            get { return context.GetInstance<TimerManager>(); }
        }
        private LockManager lockManager
        {
            get { return context.GetInstance<LockManager>(); }
        }
        private SimulationManager simulationManager
        {
            get { return context.GetInstance<SimulationManager>(); }
        }
        private SimulationManager.SimMode currentSimMode
        {
            get { return simulationManager.Mode; }
        }
        private HomeSiteManager homeSiteManager
        {
            get { return context.GetInstance<HomeSiteManager>(); }
        }
        private VisitSiteManager visitSiteManager
        {
            get { return context.GetInstance<VisitSiteManager>(); }
        }
        private CargoTruckManager cargoTruckManager
        {
            get { return context.GetInstance<CargoTruckManager>(); }
        }
        private AssignmentManager assignmentManager
        {
            get { return context.GetInstance<AssignmentManager>(); }
        }
        private HomeSiteAudioManager homeSiteAudioManager
        {
            get { return context.GetInstance<HomeSiteAudioManager>(); }
        }
        private GlobalManager globalManager
        {
            get { return GlobalManager.Instance; }
        }
        private BuildingInfoPopupManager buildingInfoManager
        {
            get { return context.GetInstance<BuildingInfoPopupManager>(); }
        }
        private ReinforceZombieUIManager reinforceZombieUIManager
        {
            get { return context.GetInstance<ReinforceZombieUIManager>(); }
        }
        private TutorialManager tutorialManager
        {
            get { return context.GetInstance<TutorialManager>(); }
        }
        private UISpriteLoader uiSpriteLoader
        {
            get { return context.GetInstance<UISpriteLoader>(); }
        }
        /// <summary>
        /// Fetched from the user data manager on every access, so it always reflects the current
        /// local user data.
        /// </summary>
        private UserDataModel userData
        {
            get { return userDataManager.GetLocalUserData(); }
        }
        private WorldEngine worldEngine
        {
            get { return context.GetInstance<WorldEngine>(); }
        }
        private LocalizationManager localizationManager
        {
            get { return context.GetInstance<LocalizationManager>(); }
        }
        private CurrencyManager currencyManager
        {
            get { return context.GetInstance<CurrencyManager>(); }
        }
        private UserSiteManager userSiteManager
        {
            get { return context.GetInstance<UserSiteManager>(); }
        }
        private PeopleManagementManager peopleManagementManager
        {
            get { return context.GetInstance<PeopleManagementManager>(); }
        }
        private HomeSitePoolManager homeSitePoolManager
        {
            get { return context.GetInstance<HomeSitePoolManager>(); }
        }
        private VisitSitePoolManager visitSitePoolManager
        {
            get { return context.GetInstance<VisitSitePoolManager>(); }
        }
        private HomePrefabModel homePrefabModel
        {
            get { return context.GetInstance<HomePrefabModel>(); }
        }
        public CargoTruckIndicatorUI IndicatorUI
        {
            get { return indicatorUI; }
        }
        /// <summary>
        /// Order matters: SetClear must run while the old truckUserData is still set, because it
        /// only clears when a truck is present, and InitStatus needs the new data before it queries
        /// timers. Because the prefab loads through a callback, physicalTruck, upgradableMark and
        /// the indicator may not exist until SpawnTruck runs. ResetCargoTruckStructure at the end
        /// reads both workerAnchor and the new truck name and id.
        /// </summary>
        public void SetCargoTruck(CargoTruckUserData truckUserData)
        {
            SetClear();
            this.truckUserData = truckUserData;
            CurrentTruckName = truckUserData.TruckName;
            // The static data is used here only for the prefab reference passed to the asset
            // loader.
            CargoTruckData cargoTruckData = staticData.GetFirstDataComponent<CargoTruckData>(truckUserData.TruckName, true);
            InitStatus();
            caroTruckAssignInfoIndicator.InitializeIndicator(truckUserData); 
            // Until SpawnTruck runs, physicalTruck stays null, which stops SetIndicatorUI from
            // creating an indicator in the meantime.
            assetLoader.Load(cargoTruckData.TruckPrefab, SpawnTruck);
            // Any earlier subscription is removed first so each handler is added once, and
            // UnregisterCallback removes them in every mode.
            assignmentManager.OnAssignment -= RecalculateAssignmentBonus;
            assignmentManager.OnAutoAssign -= RecalculateAssignmentBonus;
            assignmentManager.OnAssignment += RecalculateAssignmentBonus;
            assignmentManager.OnAutoAssign += RecalculateAssignmentBonus;
            // Selection goes to the home or visit site manager by mode, and the effect handler is
            // initialized only in Home mode.
            if(simulationManager.Mode == SimulationManager.SimMode.Home)
            {
                homeSiteManager.SelectStructure(gameObject, true);
                EffectHandler.Initialize(truckUserData.Id);
            }
            else
            {
                visitSiteManager.SelectStructure(gameObject, true);
            }
            ResetCargoTruckStructure();
        }
        /// <summary>
        /// Every argument except the user data is ignored; the truck's passengers are refitted by
        /// id. After ClearExistingTruck has nulled the truck data, this does nothing.
        /// </summary>
        private void RecalculateAssignmentBonus(UserDataModel userData, string refugeeName, string unassignRefugeeName, AssignmentUserData assignment)
        {
            if (truckUserData != null)
            {
                cargoTruckManager.FitCurrentPassengers(userData, truckUserData.Id);
            }
        }
        /// <summary>
        /// The state is reset first so that a Reinforcing value left by a previous truck cannot
        /// make CheckUpgradingState return early. The upgrade check runs before the reinforce
        /// check, and Unselect lets the next Update release the indicator unless the truck is busy.
        /// </summary>
        private void InitStatus()
        {
            upgradeState = CargoTruckUpgradableStates.NotUpgradable;
            if (null == truckUserData) return;
            CheckUpgradingState();
            CheckReinforcingState();
            Unselect();
        }
        /// <summary>
        /// The old dummy structure is deregistered by id before a new one is built at the worker
        /// anchor. Pawns occupying the old structure are then repointed and moved to the new one,
        /// so a rebuild keeps existing occupants. Throws if no truck data is bound.
        /// </summary>
        public void ResetCargoTruckStructure()
        {
            Structure oldStructure = DummyStructure;

            if (null != DummyStructure)
            {
                worldEngine.DeregisterNamedWorldObject(DummyStructure.Id);
            }

            //create a Dummy structure even at visit mode to prevent a crash.
            DummyStructure = new DummyStructure(worldEngine, workerAnchor.transform.position.Vec2(), truckUserData.TruckName, truckUserData.Id, new[] { StructureTag.CargoTruck });
            //put back pawns with dummy structure
            if (null != oldStructure)
            {
                // GetPawns yields an enumerator, which is walked here with MoveNext.
                var pawns = worldEngine.World.GetPawns();
                while (pawns.MoveNext())
                {
                    if (pawns.Current.OccupyingObject == oldStructure)
                        pawns.Current.OccupyingObject = DummyStructure;
                }
                //move pawns to new structure
                DummyStructure.MoveStructurePawns(oldStructure);
            }
            
        }
        /// <summary>
        /// Requires a bound truck, because it reads truckUserData.Id without a null check.
        /// </summary>
        public void ShowReinforcePopup()
        {
            homeSiteAudioManager.PlayGeneralButtonSound();
            reinforceZombieUIManager.DisplayReinforceUI(truckUserData.Id);
        }
        /// <summary>
        /// Returns early while Reinforcing so an active reinforce timer held in busyTimerEvent is
        /// not replaced. Otherwise it fetches this truck's upgrade timer, recomputes the state and
        /// re-activates the spawned truck if one exists.
        /// </summary>
        private void CheckUpgradingState()
        {
            if (truckUserData == null)
            {
                return;
            }

            if(CargoTruckUpgradableStates.Reinforcing == upgradeState)
            {
                return;
            }

            busyTimerEvent = timerManager.GetCargoTruckUpgradeTimer(worldEngine.SiteUserData, truckUserData.Id);

            UpdateUpgradeState();

            if(null != physicalTruck)
            {
                physicalTruck.SetActive(true);
            }
        }
        /// <summary>
        /// Mirrors CheckUpgradingState for reinforce timers and skips while Upgrading, so an
        /// upgrade timer held in busyTimerEvent is kept.
        /// </summary>
        private void CheckReinforcingState()
        {
            if (truckUserData == null)
            {
                return;
            }

            if(CargoTruckUpgradableStates.Upgrading == upgradeState)
            {
                return;
            }

            busyTimerEvent = timerManager.GetCargoTruckReinforceTimer(worldEngine.SiteUserData, truckUserData.Id);

            UpdateUpgradeState();
        }
        /// <summary>
        /// The state is recomputed before the open animation so the indicator buttons match the
        /// current timers and build rules.
        /// </summary>
        public void Select()
        {
            IsSelected = true;

            UpdateUpgradeState();

            if (null != indicatorUI)
            {
                indicatorUI.PlayOpenAnimation();
                indicatorUI.UpdateButtonState(upgradeState);
            }
        }
        /// <summary>
        /// Only clears the flag; the indicator is returned to the pool later by Update through
        /// SetIndicatorUI.
        /// </summary>
        public void Unselect()
        {
            IsSelected = false;
        }
        public void SetClear()
        {
            if (null != truckUserData)
            {
                ClearExistingTruck();
            }
        }
        /// <summary>
        /// In Visit mode RegisterCallback adds nothing, so timer and currency events do not refresh
        /// the truck there.
        /// </summary>
        protected void Start()
        {
            RegisterCallback();
        }
        /// <summary>
        /// Example: the truck is not selected, nothing else is selected, there is no special mode,
        /// and the state is Upgrading, so SetIndicatorUI(true) keeps the timer UI visible. If the
        /// state is instead Upgradable and the truck is not selected, the call passes false and the
        /// indicator goes back to the pool, provided busyTimerEvent is null.
        /// </summary>
        protected void Update()
        {
            if(null == truckUserData)
            {
                return;
            }

            // Special mode is only consulted in Home mode; in Visit mode it is always treated as
            // off.
            bool isInSpecialMode = simulationManager.Mode ==SimulationManager.SimMode.Home && homeSiteManager.IsSpecialMode();

            bool isUpgrading = upgradeState == CargoTruckUpgradableStates.Upgrading || upgradeState == CargoTruckUpgradableStates.Reinforcing;
            bool hasNoSelectedObject = simulationManager.Mode == SimulationManager.SimMode.Home ? homeSiteManager.SelectedGameObject == null : visitSiteManager.SelectedGameObject == null;
            bool shouldAnotherActive = hasNoSelectedObject && !isInSpecialMode;

            SetIndicatorUI(IsSelected || (shouldAnotherActive && isUpgrading));

            if (null != indicatorUI)
            {
                // The alert is suppressed while the building upgrade popup is open, so both are
                // not shown together.
                bool isBuildingUpgradePopupOpened = buildingInfoManager != null && buildingInfoManager.BuildingUpgradingContent != null && buildingInfoManager.BuildingUpgradingContent.IsOpened();
                bool shouldAlertActive = IsSelected && !isInSpecialMode && !isBuildingUpgradePopupOpened;
                bool shouldButtonActive = isUpgrading && (IsSelected || shouldAnotherActive);
                
                indicatorUI.UpdateStatus(IsSelected,
                    isUpgrading,
                    shouldAlertActive,
                    shouldButtonActive,
                    upgradeState == CargoTruckUpgradableStates.Reinforcing);
            }

            // The geometry is flipped only when its active state differs from whether an upgrade
            // timer is running, so it toggles once per change instead of every frame. A reinforce
            // timer counts as not upgrading. Example: an upgrade starts while the object is
            // inactive, so it is toggled on once and the next frame finds the two in agreement.
            if (null != constructionObjectGeotoggle && ((busyTimerEvent != null && busyTimerEvent.Type == TimerEvent.EventType.CargoTruckUpgrade) != constructionObjectGeotoggle.ObjectToToggle.activeSelf))
            {
                constructionObjectGeotoggle.ToggleGeometry();
            }

            // Hide/Show upgradable mark
            if (null != upgradableMark)
            {
                // The mark is also hidden while detail management mode is on, even when the truck
                // can be upgraded.
                if (showUpgradableMark && !peopleManagementManager.DetailManagementMode)
                {
                    upgradableMark.Show();
                }
                else
                {
                    upgradableMark.Hide();
                }
            }
        }

        /// <summary>
        /// Written by UpdateUpgradableUI, which only runs its checks in Home mode with a spawned
        /// mark, and read every frame by Update.
        /// </summary>
        private bool showUpgradableMark;

        protected void OnDestroy()
        {
            UnregisterCallback();
        }
        /// <summary>
        /// The prefab is instantiated at this transform and parented to it. The passenger
        /// controller and GeometryToggle are searched in its children, while UpgradableMark must
        /// sit on the spawned root because GetComponent is used. The highlighter is looked up under
        /// this object rather than the spawned truck and is initialized with the parent's object.
        /// UpdateUpgradableUI runs last because the mark only exists from this point.
        /// </summary>
        private void SpawnTruck(Object loadedPrefab)
        {
            //Visuals
            physicalTruck = (GameObject)Instantiate(loadedPrefab, transform.position, transform.rotation);
            physicalTruck.transform.SetParent(transform);
            
            constructionObjectGeotoggle = physicalTruck.GetComponentInChildren<GeometryToggle>();

            //Source data
            CargoTruckPassengerController cargoTruckPassengerController = physicalTruck.GetComponentInChildren<CargoTruckPassengerController>();
            // A missing passenger controller only logs a warning, and the rest of the setup still
            // runs.
            if (cargoTruckPassengerController != null)
            {
                cargoTruckPassengerController.SetTruckData(this.truckUserData, this.worldEngine.SiteUserData);
            }
            else
            {
                logger.LogWarning("No user data for cargo truck");
            }

            //Highlighter
            BuildingHighlighter highlighter = gameObject.GetComponentInChildren<BuildingHighlighter>();
            
            if (highlighter != null)
            {
                highlighter.Initialize(transform.parent.gameObject);
            }

            caroTruckAssignInfoIndicator.SpawnedCargoTruck();

            upgradableMark = physicalTruck.GetComponent<UpgradableMark>();
            UpdateUpgradableUI();
        }
        /// <summary>
        /// busyTimerEvent is nulled before SetIndicatorUI(false), because the pool return only
        /// happens when no timer is held, so even a truck that is mid-upgrade gives its indicator
        /// back. The DummyStructure is left in place until ResetCargoTruckStructure replaces it.
        /// </summary>
        private void ClearExistingTruck()
        {
            truckUserData = null;
            busyTimerEvent = null;
            CurrentTruckName = null;
            SetIndicatorUI(false);
            Destroy(physicalTruck);
        }
        /// <summary>
        /// Only events for this truck's id are handled. Upgrade and reinforce starts refresh their
        /// own state, and a reinforce start also loads the portrait from the refreshed
        /// busyTimerEvent. The indicator then receives the new state and the started timer.
        /// </summary>
        private void OnTimerEventStarted(TimerEvent timerEvent)
        {
            if (truckUserData != null && timerEvent.BuildingOrTruckId == truckUserData.Id)
            {
                if (timerEvent.Type == TimerEvent.EventType.CargoTruckUpgrade)
                {
                    CheckUpgradingState();
                }
                else if (timerEvent.Type == TimerEvent.EventType.CargoTruckReinforce)
                {
                    CheckReinforcingState();
                    if (null != indicatorUI)
                    {
                        indicatorUI.LoadPortraitImage(busyTimerEvent);
                    }
                }
                UpdateUpgradableUI();

                if (null != indicatorUI)
                {
                    indicatorUI.UpdateButtonState(upgradeState);
                    indicatorUI.SetTimerEvent(timerEvent);
                }
            }
        }
        /// <summary>
        /// A building upgrade event carrying this truck's id is handled in the same way as a truck
        /// upgrade. After an upgrade completes, the indicator's localized texts are refreshed.
        /// </summary>
        private void OnTimerEventCompleted(TimerEvent timerEvent)
        {
            if(truckUserData != null && timerEvent.BuildingOrTruckId == truckUserData.Id)
            {
                if (timerEvent.Type == TimerEvent.EventType.CargoTruckUpgrade || timerEvent.Type == TimerEvent.EventType.BuildingUpgrade)
                {
                    CheckUpgradingState();

                    if (null != indicatorUI)
                    {
                        indicatorUI.UpdateLocalizedTexts();
                    }
                }
                else if (timerEvent.Type == TimerEvent.EventType.CargoTruckReinforce)
                {
                    CheckReinforcingState();
                }
                UpdateUpgradableUI();

                if (null != indicatorUI)
                {
                    indicatorUI.UpdateButtonState(upgradeState);
                }
            }
        }
        /// <summary>
        /// Both checks run because the cancelled timer may be of either kind, and each check skips
        /// only while the other kind is the current state.
        /// </summary>
        private void OnTimerEventCancel(TimerEvent timerEvent)
        {
            if(truckUserData != null && timerEvent.BuildingOrTruckId == truckUserData.Id)
            {
                if (timerEvent.Type == TimerEvent.EventType.CargoTruckUpgrade || timerEvent.Type == TimerEvent.EventType.CargoTruckReinforce)
                {
                    CheckUpgradingState();
                    CheckReinforcingState();
                    UpdateUpgradableUI();

                    if (null != indicatorUI)
                    {
                        indicatorUI.UpdateButtonState(upgradeState);
                    }
                }
            }
        }
        /// <summary>
        /// A running timer takes priority over everything else. Without one, the next-level name
        /// from the lock manager decides: empty means NotUpgradable, otherwise CanBuildCargoTruck
        /// chooses between Upgradable and UpgradeBlocked. Example: there is no timer and a next
        /// level exists, but the build check returns false, so the state becomes UpgradeBlocked.
        /// </summary>
        private void UpdateUpgradeState()
        {
            if (busyTimerEvent != null && busyTimerEvent.Type == TimerEvent.EventType.CargoTruckUpgrade)
            {
                upgradeState = CargoTruckUpgradableStates.Upgrading;
                return;
            }
            else if (busyTimerEvent != null && busyTimerEvent.Type == TimerEvent.EventType.CargoTruckReinforce)
            {
                upgradeState = CargoTruckUpgradableStates.Reinforcing;
                return;
            }

            if (truckUserData == null)
            {
                upgradeState = CargoTruckUpgradableStates.NotUpgradable;
                return;
            }

            string targetOfEvent = lockManager.GetNextLevelEntityName(truckUserData.TruckName);
            if (string.IsNullOrEmpty(targetOfEvent))
            {
                upgradeState = CargoTruckUpgradableStates.NotUpgradable;
                return;
            }
            
            if (lockManager.CanBuildCargoTruck(worldEngine.SiteUserData, targetOfEvent, false))
            {
                upgradeState = CargoTruckUpgradableStates.Upgradable;
            }
            else
            {
                upgradeState = CargoTruckUpgradableStates.UpgradeBlocked;
            }
        }
        public void OnUpgradeButtonClick()
        {
            homeSiteAudioManager.PlayGeneralButtonSound();

            string truckId = truckUserData.Id;
            buildingInfoManager.DisplayUpgradingUI(truckId, true);
        }

        /// <summary>
        /// Localization key used for the popup description when the busy timer is a reinforce.
        /// </summary>
        private const string instantCompleteReinforceDescription = "reinforce_instance_complete";

        /// <summary>
        /// The price is computed from busyTimerEvent at click time. The callback reads the field
        /// again when it runs, so it acts on whatever busyTimerEvent holds at confirmation. While a
        /// tutorial is active no payment popup is shown and completion happens at once. Requires a
        /// non-null busyTimerEvent.
        /// </summary>
        public void OnInstantCompleteButtonClick()
        {
            homeSiteAudioManager.PlayGeneralButtonSound();

            CurrencyAmount price = timerManager.GetInstantCompleteCost(busyTimerEvent);

            System.Action callback = delegate
            {
                timerManager.InstantComplete(worldEngine.SiteUserData, busyTimerEvent, false, null, true);
            };

            if (tutorialManager.IsTutorialActive())
            {
                callback();
            }
            else
            {
                string description = busyTimerEvent.Type == TimerEvent.EventType.CargoTruckReinforce
                    ? instantCompleteReinforceDescription : "instant_complete";
                globalManager.CreateAlertPopup()
                   .InitializePayment(callback, localizationManager.GetString("instant_complete_title"), localizationManager.GetString(description),
                   price, truckUserData.Id);
            }
        }
        /// <summary>
        /// The cancel percentage is formatted into the confirmation text. Refund tracking happens
        /// only when CancelTimerEvent reports success.
        /// </summary>
        public void OnCancelButtonClick()
        {
            homeSiteAudioManager.PlayGeneralButtonSound();

            int cancelPercentage = DataUtil.GetCancelBuildingActioValue();

            string cancelText = string.Format(localizationManager.GetString("cancel_upgrade"), cancelPercentage);
            string cancelTitle = localizationManager.GetString("cancel_upgrade_title");
            globalManager.CreateAlertPopup().InitializeCancel(delegate
            {
                // Copied before cancelling so the tracking uses the event that was cancelled, even
                // if busyTimerEvent is replaced during the cancel call.
                TimerEvent tempTimerEvent = busyTimerEvent;
                bool isCanceled = timerManager.CancelTimerEvent(worldEngine.SiteUserData, busyTimerEvent);
                if (isCanceled)
                {
                    TimerEventCancelTracking(tempTimerEvent);
                }

            }, null, cancelText, busyTimerEvent.BuildingOrTruckId, cancelTitle);
        }

        /// <summary>
        /// The base cost for a reinforce comes from the cost to fill the truck with zombies;
        /// otherwise it is the target's CostData. The refund is that amount times the cancel
        /// percentage. Example: 1000 at 50 gives 500; 999 at 33 gives 329.67, which is truncated to
        /// 329. Upgrade cancels are labelled as a new build when the target is level 1 and as an
        /// upgrade otherwise. No upgrade tracking is sent if the target has no UpgradableComponent.
        /// </summary>
        private void TimerEventCancelTracking(TimerEvent timerEvent)
        {
            string targetOfEvent = timerEvent.TargetOfEvent;
            CurrencyAmount originalCurrencyAmount = null;
            if (timerEvent.Type == TimerEvent.EventType.CargoTruckReinforce)
            {
                originalCurrencyAmount = cargoTruckManager.GetCostToFillTruckWithZombie(userData, timerEvent.BuildingOrTruckId, timerEvent.TargetOfEvent);
            }
            else
            {
                CostData costData = staticData.GetFirstDataComponent<CostData>(targetOfEvent, false);
                originalCurrencyAmount = new CurrencyAmount(costData);
            }

            if (originalCurrencyAmount != null)
            {
                int cancelPercentage = DataUtil.GetCancelBuildingActioValue();

                int refundAmount = (int)(originalCurrencyAmount.Amount * (cancelPercentage / 100d));
                Currency refundCurrency = originalCurrencyAmount.Currency;
                switch (timerEvent.Type)
                {
                    case TimerEvent.EventType.CargoTruckUpgrade:
                        UpgradableComponent upgradableComp = staticData.GetFirstDataComponent<UpgradableComponent>(timerEvent.TargetOfEvent, false);
                        if (upgradableComp != null)
                        {
                            if (upgradableComp.EntityLevel.Level == 1)
                            {
                                TrackingEventListener.Instance.PushForResourceSpent(userData, refundCurrency, refundAmount, "Cancel (Transpoter)", true);
                                GoogleAnalyticsManager.Instance.PushForResourceSpent(userData, refundCurrency, refundAmount, "Cancel (Transpoter)", true);
                            }
                            else
                            {
                                TrackingEventListener.Instance.PushForResourceSpent(userData, refundCurrency, refundAmount, "Cancel (Upgrade Transporter)", true);
                                GoogleAnalyticsManager.Instance.PushForResourceSpent(userData, refundCurrency, refundAmount, "Cancel (Upgrade Transporter)", true);
                            }
                        }
                        break;
                    case TimerEvent.EventType.CargoTruckReinforce:
                        TrackingEventListener.Instance.PushForResourceSpent(userData, refundCurrency, refundAmount, "Cancel (Reinforce)", true);
                        GoogleAnalyticsManager.Instance.PushForResourceSpent(userData, refundCurrency, refundAmount, "Cancel (Reinforce)", true);
                        break;
                }
            }
        }

        public string GetTruckId()
        {
            if (truckUserData == null)
            {
                return null;
            }
            return truckUserData.Id;
        }

        /// <summary>
        /// An upgrade timer whose target equals the truck's own name means this truck itself is
        /// being built, not upgraded to another level.
        /// </summary>
        public bool IsNewCargoTruckUnderConstruction()
        {
            if (truckUserData == null)
            {
                return false;
            }

            TimerEvent upgradeTimer = timerManager.GetCargoTruckUpgradeTimer(worldEngine.SiteUserData, truckUserData.Id);

            if (upgradeTimer == null)
            {
                return false;
            }

            return upgradeTimer.TargetOfEvent == truckUserData.TruckName;
        }
        /// <summary>
        /// The changed user data argument is ignored; the mark is recomputed from current state.
        /// </summary>
        private void OnResourcesChanged(UserDataModel userData)
        {
            UpdateUpgradableUI();
        }
        private void OnHqUpgraded(UserDataModel userData)
        {
            UpdateUpgradableUI();
        }
        /// <summary>
        /// Runs only in Home mode once the mark has spawned, and recomputes upgradeState as a side
        /// effect. The mark is shown only when the state is Upgradable, the next level has cost
        /// data, and the currency manager says the user can afford that cost.
        /// </summary>
        private void UpdateUpgradableUI()
        {
            if (simulationManager.Mode == SimulationManager.SimMode.Home && upgradableMark != null)
            {
                UpdateUpgradeState();

                if (upgradeState != CargoTruckUpgradableStates.Upgradable)
                {
                    showUpgradableMark = false;
                    return;
                }

                string targetOfEvent = lockManager.GetNextLevelEntityName(truckUserData.TruckName);
                CostData costData = staticData.GetFirstDataComponent<CostData>(targetOfEvent, false);
                if (costData == null)
                {
                    showUpgradableMark = false;
                    return;
                }

                CurrencyAmount currencyAmount = new CurrencyAmount(costData);
                if (currencyManager.CanAfford(userData, currencyAmount))
                {
                    showUpgradableMark = true;
                }
                else
                {
                    showUpgradableMark = false;
                }
            }
        }
        private void RegisterCallback()
        {
            if (simulationManager.Mode == SimulationManager.SimMode.Home && !registeredCallbacks)
            {
                timerManager.OnTimerStarted += OnTimerEventStarted;
                timerManager.OnTimerCompleted += OnTimerEventCompleted;
                timerManager.OnTimerCanceled += OnTimerEventCancel;

                currencyManager.OnGasChanged += OnResourcesChanged;
                currencyManager.OnSupplyChanged += OnResourcesChanged;

                userSiteManager.OnHqUpgraded += OnHqUpgraded;

                registeredCallbacks = true;
            }
        }
        /// <summary>
        /// The assignment handlers are removed without a check, because SetCargoTruck adds them in
        /// every mode, while the other handlers are removed only if RegisterCallback added them.
        /// </summary>
        private void UnregisterCallback()
        {
            assignmentManager.OnAssignment -= RecalculateAssignmentBonus;
            assignmentManager.OnAutoAssign -= RecalculateAssignmentBonus;
            if (registeredCallbacks)
            {
                timerManager.OnTimerStarted -= OnTimerEventStarted;
                timerManager.OnTimerCompleted -= OnTimerEventCompleted;
                timerManager.OnTimerCanceled -= OnTimerEventCancel;

                currencyManager.OnGasChanged -= OnResourcesChanged;
                currencyManager.OnSupplyChanged -= OnResourcesChanged;

                userSiteManager.OnHqUpgraded -= OnHqUpgraded;

                registeredCallbacks = false;
            }
        }

        /// <summary>
        /// An existing indicator is kept while any timer is held, even when active is false, so a
        /// busy truck keeps its UI. A new one is created only after the truck has spawned, because
        /// it is positioned on physicalTruck. Example: the truck is deselected while idle, so
        /// busyTimerEvent is null and active is false, and the indicator returns to the pool.
        /// </summary>
        private void SetIndicatorUI(bool active)
        {
            if (indicatorUI != null && busyTimerEvent == null && !active) //We set it back to pool when it is not selected nor during upgrade
            {
                GetPoolManager().GetObjectBack(indicatorUI);
                indicatorUI = null;
            }
            else if (indicatorUI == null && active && physicalTruck != null) // We create one
            {  
                indicatorUI = GetPoolManager().GetObject<CargoTruckIndicatorUI>(CanvasParent);
                indicatorUI.SetCargoTruck(this, truckUserData, busyTimerEvent);
                indicatorUI.UpdateButtonState(upgradeState);
                indicatorUI.SetUIPosition(physicalTruck);
                UICanvasArrangement.SetPosition();
            }
        }

        /// <summary>
        /// Returns null for any mode other than Home or Visit.
        /// </summary>
        private UIPoolManager GetPoolManager()
        {
            UIPoolManager poolManager = null;
            if (simulationManager.Mode == SimulationManager.SimMode.Home)
            {
                poolManager = homeSitePoolManager;
            }
            else if (simulationManager.Mode == SimulationManager.SimMode.Visit)
            {
                poolManager = visitSitePoolManager;
            }
            return poolManager;
        }
        public CanvasArrangement UICanvasArrangement;
        private AssignmentPopupTextController assignmentPopupTextController;
        /// <summary>
        /// The popup text controller is created on the first call and reused afterwards, and it is
        /// moved to this object's position on every call before it is shown.
        /// </summary>
        public void NotifyAssignmentChange(string refugeeName, string unassignRefugeeName, AssignmentUserData assignmentUserData)
        {
            if (assignmentPopupTextController == null)
            {
                 assignmentPopupTextController = new Obbenor.Game.UI.AssignmentPopupTextController(homePrefabModel.ShowAssignIndicatorPrefab);
            }
            assignmentPopupTextController.UpdatePosition(transform.position); 
            assignmentPopupTextController.Show(refugeeName, unassignRefugeeName, assignmentUserData);
        }
        const float ViewportTooptipPositionRatio = -0.055f;
        const float TooltipLimitPosition = 0.65f;
    }
}
