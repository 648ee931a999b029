/*
 * Drives the status overlay for one home-site structure; one instance is kept per building, and it
 * owns that building's upgrade state and special-function state (armory, lab, removable nature
 * object, bunker, mission). Initialize sets both states from static data and from any running
 * timers, and on the first call it subscribes to timer and currency events. The timer handlers
 * then move the states as upgrades, researches, removals or missions start, complete or are
 * canceled. UpdateStatus runs with the elapsed seconds, works out visibility flags from selection,
 * busy state and health, and takes pooled basic, quick-button and health widgets from the pool or
 * returns them. The button handlers play a sound and hand off to the matching manager, and
 * collects, instant completes and cancels also push analytics events.
 */
using Obbenor.Game.Assets;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Tutorial;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using Obbenor.Game.World;
using System;
using UnityEngine;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// HomeSite에서 건물이나 시설물들의 상태를 표시해주는 클래스로서 
    /// 아이소메트릭에서 항상 건물 위에 위치하기 위하여 건물 갯수만큼 instance화 되어 ObjectStatusListener에 의해서 관리된다.
    /// </summary>
    public class HomeStatusIndicator : ObjectStatusIndicator
    {
        /// <summary>
        /// Parent transform for every widget taken from the home-site pool in SetBasicIndicator,
        /// SetQuickButtonIndicator and SetHealthIndicator.
        /// </summary>
        public UnityEngine.Transform CanvasParent;
        /// <summary>
        /// Instantiated at the building's position on each successful collect. CollectResource
        /// reads PopupTextUI and CollectingEffectManager from the new instance, so the prefab needs
        /// both components.
        /// </summary>
        public GameObject CollectingResourcePrefab;
        /// <summary>
        /// SetPosition is called each time a pooled widget is attached under CanvasParent, so the
        /// widgets are arranged again whenever one is added.
        /// </summary>
        public CanvasArrangement UICanvasArrangement;

        /// <summary>
        /// Resolved once when the field is initialized, unlike the managers below, which are looked
        /// up on every access. While a tutorial is active, quick buttons are withheld and instant
        /// complete skips the payment popup.
        /// </summary>
        private TutorialManager tutorialManager = MainContext.Instance.GetInstance<TutorialManager>();

        // 건물 기본 정보 지시기
        private BuildingBasicIndicatorUI basicIndicator;
        // 건물 빠른 터치 정보 지시기
        private QuickButtonIndicatorUI quickButtonIndicator;
        // 체력 정보 지시기
        private HealthIndicator healthIndicator;

        // 건물 UI 제어에 사용될 객체들
        private Structure structure;
        /// <summary>
        /// Kept from Initialize so SetHealthIndicator can pass it to the health widget.
        /// </summary>
        private GameObject visualObject;
        /// <summary>
        /// Assigned near the top of Initialize, before the early return on missing static data.
        /// OnDestroy checks it for null before it unsubscribes the relocation handler.
        /// </summary>
        private HomeSiteManager homeSiteManager;
        private BuildingInfoPopupManager buildingInfoManager;

        // 건물 업그레이드 상태값
        private BuildingUpgradeStates buildingUpgradeState = BuildingUpgradeStates.NotUpgradable;
        // 건물 특수 기능 상태값
        private BuildingSpecialFunctionStates buildingSpecialFunctionState = BuildingSpecialFunctionStates.NoSpecialFunction;

        // 건물 상태 갱신에 이용하는 변수들
        private TimerEvent busyTimerEvent;

        // 건물 업그레이드 관련 변수
        private bool isWall;
        /// <summary>
        /// Set in Initialize from the structure's position. It picks which side's wall timer, wall
        /// end and midsection this wall piece follows.
        /// </summary>
        private bool isWestWall;
        /// <summary>
        /// Id of the west or south wall end. A BuildingUpgrade timer carrying this id marks this
        /// wall piece as upgrading, even though the piece has a different id.
        /// </summary>
        private string rootWallId;

        // 건물 생산 관련 변수
        private bool showNormalCanvas = true;

        /// <summary>
        /// When true, UpdateStatus enables the quick button only while the simulation reports the
        /// structure's resources as collectable.
        /// </summary>
        private bool isResourceBuilding;
        /// <summary>
        /// Null when static data has no StructureData for the object's name. Initialize then
        /// returns before subscribing to events or setting any state.
        /// </summary>
        private StructureData buildingData;
        /// <summary>
        /// When present and it reports the structure destroyed, UpdateStatus hides the type bubble
        /// and the instant complete button.
        /// </summary>
        private StructureRecoveryData recoveryData;
        /// <summary>
        /// Refugee count remembered at Initialize or at the last quarantine click.
        /// IsQuickButtonInteractable compares it with the current count to spot new arrivals, and
        /// lowers it when refugees leave.
        /// </summary>
        private int lastRefugeeCountInQS;
        /// <summary>
        /// Read only in Initialize to take the starting refugee count for a quarantine station.
        /// </summary>
        private RefugeeArrivalData arrivalData;

        private const float ViewportTooptipPositionRatio = -0.055f;
        private const float TooltipLimitPosition = 0.65f;
        private const int BuildingNameFontSize = 38;
        private const int BuildingLevelFontSize = 30;
        
        /// <summary>
        /// Minutes that must pass before the quick button becomes interactable again. For example,
        /// a generator last updated 9 minutes ago stays disabled, and one updated 11 minutes ago is
        /// enabled. A quarantine station uses the same wait, measured from its last quick-button
        /// click.
        /// </summary>
        private const int QuickCollectRefreshTimeMinutes = 10;

        private const string CautionDescription = "requires_stuff";
        /// <summary>
        /// Localization key for the alert shown when the produced amount is larger than what
        /// storage can hold. The message is formatted with the currency name.
        /// </summary>
        private const string UpgradeResourceStorageMessage = "storage_upgrade_required";
        /// <summary>
        /// Localization key for the alert shown when the currency manager reports that the
        /// structure has nothing collectable.
        /// </summary>
        private const string MaxStorageMessage = "cannot_collect_max_storage";

        // 건물에 타입이 있으면 타입 말풍선을 보여줌
        private bool hasTypeBubble = false;
        /// <summary>
        /// Recomputed by UpdateTypeBubble for an armory or lab and from the protection buff for a
        /// bunker. UpdateStatus combines it with the broken and health checks before it shows the
        /// type bubble.
        /// </summary>
        private bool canShowTypeBubble = true;

        // 건물 unlocked 말풍선
        private UpgradableMark upgradableMark;
        /// <summary>
        /// Computed by UpdateUpgradableMarkUI on events and applied to the mark in UpdateStatus on
        /// each update, unless detail management mode is on.
        /// </summary>
        private bool showUpgradableMark = false;

        // Bool for if the selected building is a generator
        private bool isGenerator;

        // Bool for if the selected building is a Quarantine Station
        private bool isQuarantineStation;

        // Bool for if it is a mission building
        private bool isMissionBuilding;

        /// <summary>
        /// Every manager property below resolves through this context on each access instead of
        /// caching the instance, so it returns whatever is registered at the time of the call.
        /// </summary>
        private static Context context
        {
            get
            {
                return MainContext.Instance;
            }
        }

        private IStaticDataModel staticData
        {
            get
            {
                return context.GetInstance<IStaticDataModel>();
            }
        }

        private UserDataManager userDataManager
        {
            get
            {
                return context.GetInstance<UserDataManager>();
            }
        }

        private UserDataModel userDataModel
        {
            get
            {
                // Calls GetLocalUserData again on every access instead of keeping a reference to
                // the local user data.
                return context.GetInstance<UserDataManager>().GetLocalUserData();
            }
        }

        private TimerManager timerManager
        {
            get
            {
                return context.GetInstance<TimerManager>();
            }
        }

        private LockManager lockManager
        {
            get
            {
                return context.GetInstance<LockManager>();
            }
        }

        private WarTruckGarageUIManager warTruckGarageUIManager
        {
            get
            {
                return context.GetInstance<WarTruckGarageUIManager>();
            }
        }

        private ZLabUIManager zLabUIManager
        {
            get
            {
                return context.GetInstance<ZLabUIManager>();
            }
        }

        private ILoggerHandler logger
        {
            get
            {
                return context.GetInstance<ILoggerHandler>();
            }
        }

        private CurrencyManager currencyManager
        {
            get
            {
                return context.GetInstance<CurrencyManager>();
            }
        }

        private UserRefugeeManager userRefugeeManager
        {
            get
            {
                return context.GetInstance<UserRefugeeManager>();
            }
        }

        private QuarantineStationManager quarantineStationManager
        {
            get
            {
                return context.GetInstance<QuarantineStationManager>();
            }
        }

        private BunkerManager bunkerManager
        {
            get
            {
                return context.GetInstance<BunkerManager>();
            }
        }

        private HomeSiteAudioManager homeSiteAudioManager
        {
            get
            {
                return context.GetInstance<HomeSiteAudioManager>();
            }
        }

        private MissionUIManager missionUIManager
        {
            get
            {
                return context.GetInstance<MissionUIManager>();
            }
        }

        private MissionManager missionManager
        {
            get
            {
                return context.GetInstance<MissionManager>();
            }
        }

        private UserSiteManager userSiteManager
        {
            get
            {
                return context.GetInstance<UserSiteManager>();
            }
        }

        private GlobalManager globalManager
        {
            get
            {
                // Taken from the GlobalManager singleton rather than from the context, unlike the
                // other properties.
                return GlobalManager.Instance;
            }
        }

        private AssetLoader assetLoader
        {
            get
            {
                return context.GetInstance<AssetLoader>();
            }
        }

        private SimulationManager simulationManager
        {
            get
            {
                return context.GetInstance<SimulationManager>();
            }
        }

        private BuffEffectManager buffEffectManager
        {
            get
            {
                return context.GetInstance<BuffEffectManager>();
            }
        }

        private GameNotificationManager gameNotificationManager
        {
            get
            {
                return context.GetInstance<GameNotificationManager>();
            }
        }

        private LocalizationManager localizationManager
        {
            get
            {
                return context.GetInstance<LocalizationManager>();
            }
        }

        private WorldEngine worldEngine
        {
            get
            {
                return context.GetInstance<WorldEngine>();
            }
        }

        // Assignment UI
        private PeopleManagementManager peopleManagementManager
        {
            get
            {
                return context.GetInstance<PeopleManagementManager>();
            }
        }

        private HomeSitePoolManager homeSitePoolManager
        {
            get
            {
                return context.GetInstance<HomeSitePoolManager>();
            }
        }

        private HomeSiteUiManager homeSiteUiManager
        {
            get
            {
                return context.GetInstance<HomeSiteUiManager>();
            }
        }

        // Assignment
        private AssignmentManager assignmentManager
        {
            get { return context.GetInstance<AssignmentManager>(); }
        }

        private HomePrefabModel homePrefabModel
        {
            get { return context.GetInstance<HomePrefabModel>(); }
        }

        /// <summary>
        /// Null whenever the basic widget is back in the pool, so callers must check it before use.
        /// </summary>
        public BuildingBasicIndicatorUI BasicIndicator
        {
            get { return basicIndicator; }
        }

        /// <summary>
        /// Created the first time NotifyAssignmentChange is called and reused after that.
        /// </summary>
        private AssignmentPopupTextController assignmentPopupTextController;

        /// <summary>
        /// Status indicator created by ObjectStatusListener.
        /// In contrast to other indicators this one is permanent.
        /// </summary>
        /// <param name="visualObject"></param>
        /// <param name="worldObject"></param>
        /// <param name="firstTime"></param>
        public override void Initialize(GameObject visualObject, World.WorldObject worldObject, bool firstTime)
        {
            // The base class sets itself up first; the rest of the method treats worldObject as a
            // Structure.
            base.Initialize(visualObject, worldObject, firstTime);

            homeSiteManager = MainContext.Instance.GetInstance<HomeSiteManager>();
            buildingInfoManager = MainContext.Instance.GetInstance<BuildingInfoPopupManager>();

            structure = worldObject as Structure;
            this.visualObject = visualObject;
            upgradableMark = visualObject.GetComponent<UpgradableMark>();
            // Static data is looked up by the object's name, so every level of a building has its
            // own entry.
            buildingData = staticData.GetFirstDataComponent<StructureData>(worldObject.Name);

            // Without building data the indicator keeps its default states, subscribes to nothing
            // and creates no health widget.
            if (buildingData == null)
            {
                return;
            }

            // Subscriptions happen only on the first initialization, so re-initializing the same
            // indicator does not add duplicate handlers. OnDestroy removes the same set.
            if (firstTime)
            {
                timerManager.OnTimerStarted += OnTimerEventStarted;
                timerManager.OnTimerCompleted += OnTimerEventCompleted;
                timerManager.OnTimerCanceled += OnTimerEventCancel;
                // Cancel has two handlers: OnTimerEventCancel updates the states, and
                // OnTimerEventCancelTracking sends the analytics events.
                timerManager.OnTimerCanceled += OnTimerEventCancelTracking;

                currencyManager.OnGasChanged += OnResourcesChanged;
                currencyManager.OnSupplyChanged += OnResourcesChanged;

                if (structure.HasTag(StructureTag.QuarantineStation))
                {
                    // Only a quarantine station listens for relocation, so its upgradable mark is
                    // recomputed after it moves.
                    homeSiteManager.OnRelocateQuarantineStation += UpdateUpgradableMarkUI;
                }
            }

            // 해당 건물이 생산하는 건물인지 알아온다.
            isGenerator = structure.HasTag(StructureTag.ResourceGeneration);
            isQuarantineStation = structure.HasTag(StructureTag.QuarantineStation);
            isMissionBuilding = structure.HasTag(StructureTag.MissionBuilding);

            // 건물 유닛 이름 지시기를 설정한다.
            StructureTypeNameData buildingTypeNameData = staticData.GetFirstDataComponent<StructureTypeNameData>(buildingData.EntityName);
            // The type bubble needs a type-name entry whose TypeName is not empty. A missing entry
            // or an empty name leaves it off.
            hasTypeBubble = (buildingTypeNameData != null) && !string.IsNullOrEmpty(buildingTypeNameData.TypeName);

            recoveryData = staticData.GetFirstDataComponent<StructureRecoveryData>(worldObject.Name);

            // 업그레이드 가능상태 설정
            if (!lockManager.IsMaxEntityLevel(worldObject.Name))
            {
                buildingUpgradeState = BuildingUpgradeStates.Upgradable;
            }
            else
            {
                buildingUpgradeState = BuildingUpgradeStates.NotUpgradable;
            }

            isWall = structure.HasTag(StructureTag.Wall);   

            if (!isWall)
            {
                // The lock manager refuses the next level, for example because of prerequisites,
                // so the button shows as blocked instead of upgradable.
                if (buildingUpgradeState == BuildingUpgradeStates.Upgradable && !IsBuildingUpgradeAvailable())
                {
                    buildingUpgradeState = BuildingUpgradeStates.UpgradeBlocked;
                }

                // A running upgrade timer for this structure sets Upgrading whatever the level
                // checks decided, and its timer becomes the busy timer.
                if (timerManager.IsBuildingUpgrading(userDataModel, structure.Id))
                {
                    busyTimerEvent = timerManager.GetBuildingUpgradeTimer(userDataModel, structure.Id);
                    buildingUpgradeState = BuildingUpgradeStates.Upgrading;
                }
            }
            else
            {
                isWestWall = homeSiteManager.IsAtWestSide(structure.Position);
                // Wall pieces are tracked per side. The root wall id comes from the west or south
                // wall end, depending on which side this piece stands on.
                rootWallId = isWestWall == true ? userDataModel.WestWallEnd.Id : userDataModel.SouthWallEnd.Id;

                if (buildingUpgradeState == BuildingUpgradeStates.Upgradable && !IsBuildingUpgradeAvailable())
                {
                    buildingUpgradeState = BuildingUpgradeStates.UpgradeBlocked;
                }

                // Wall timers are kept per side, not per piece, so every piece on an upgrading
                // side shows Upgrading.
                if (timerManager.IsWallUpgrading(userDataModel, isWestWall))
                {
                    busyTimerEvent = timerManager.GetWallUpgradeTimer(userDataModel, isWestWall);
                    buildingUpgradeState = BuildingUpgradeStates.Upgrading;
                }
            }

            // 특수 기능 상태 설정
            buildingSpecialFunctionState = BuildingSpecialFunctionStates.NoSpecialFunction;

            if (buildingData.HasTag(StructureTag.Armory))
            {
                buildingSpecialFunctionState = BuildingSpecialFunctionStates.ArmoryAvailable;
                UpdateTypeBubble();

                // The research timer becomes the busy timer only when no upgrade is running, so a
                // running upgrade keeps priority for the timer display.
                if (buildingUpgradeState != BuildingUpgradeStates.Upgrading)
                {
                    busyTimerEvent = timerManager.GetAbilityUpgradeTimer(userDataModel);
                    if (busyTimerEvent != null)
                    {
                        buildingSpecialFunctionState = BuildingSpecialFunctionStates.ArmoryResearching;

                        // The research effect is added to the child EffectHandler of the visual
                        // object if one exists. Without one, no effect is shown.
                        EffectHandler effectHandler = visualObject.GetComponentInChildren<EffectHandler>();

                        if (effectHandler != null)
                        {
                            effectHandler.AddEffect(Effects.WarTruckAbilityUpgrading, false, false, true, false, true);
                        }
                    }
                }
            }
            else if (buildingData.HasTag(StructureTag.Zlab))
            {
                buildingSpecialFunctionState = BuildingSpecialFunctionStates.ZLabAvailable;
                UpdateTypeBubble();

                if (buildingUpgradeState != BuildingUpgradeStates.Upgrading)
                {
                    busyTimerEvent = timerManager.GetZombieUpgradeTimer(userDataModel);
                    if (busyTimerEvent != null)
                    {
                        buildingSpecialFunctionState = BuildingSpecialFunctionStates.ZLabResearching;

                        EffectHandler effectHandler = visualObject.GetComponentInChildren<EffectHandler>();

                        if (effectHandler != null)
                        {
                            effectHandler.AddEffect(Effects.ZLabZombieUpgrading, true, false, true, false, true);
                        }
                    }
                }
            }
            else if (buildingData.HasTag(StructureTag.Nature))
            {
                // Nature objects start as removable. A running removal timer for this object makes
                // it busy as ObjectRemoving.
                buildingSpecialFunctionState = BuildingSpecialFunctionStates.ObjectRemovable;

                TimerEvent objectRemovalTimer = timerManager.GetObjectRemovalTimer(userDataModel, structure.Id);
                if (objectRemovalTimer != null)
                {
                    busyTimerEvent = objectRemovalTimer;
                    buildingSpecialFunctionState = BuildingSpecialFunctionStates.ObjectRemoving;
                }
            }
            else if (buildingData.HasTag(StructureTag.Bunker))
            {
                buildingSpecialFunctionState = BuildingSpecialFunctionStates.BunkerAvailable;
                // The bunker's type bubble is hidden while the user has a protection buff, and it
                // is shown again once the buff timer events refresh the flag.
                canShowTypeBubble = !buffEffectManager.HasProtectionBuff(userDataModel);
            }
            else if (buildingData.HasTag(StructureTag.MissionBuilding))
            {
                buildingSpecialFunctionState = BuildingSpecialFunctionStates.MissionAvailable;

                if (buildingUpgradeState != BuildingUpgradeStates.Upgrading)
                {
                    busyTimerEvent = timerManager.GetMissionTimer(userDataModel);
                    if (busyTimerEvent != null)
                    {
                        buildingSpecialFunctionState = BuildingSpecialFunctionStates.MissionProcessing;
                    }
                }
            }
            else if (buildingData.HasTag(StructureTag.QuarantineStation))
            {
                // Sets the starting refugee baseline, so a station that already holds refugees
                // does not look like it just received them.
                arrivalData = userRefugeeManager.GetRefugeeArrivalData(userDataModel, structure.Id);
                lastRefugeeCountInQS = userRefugeeManager.GetRefugeeCountInStation(arrivalData);
            }

            // 건물 자원 수거 여부
            isResourceBuilding = structure.HasAnyTag(StructureTag.ResourceGeneration);

            // Update Upgradable UI
            if (firstTime)
            {
                UpdateUpgradableMarkUI();
            }

            // A building that starts below max health gets its health widget right away.
            UpdateHealthIndicator();
        }

        protected void OnDestroy()
        {
            // These lines undo the subscriptions made in Initialize. Removing a handler that was
            // never added has no effect.
            timerManager.OnTimerStarted -= OnTimerEventStarted;
            timerManager.OnTimerCompleted -= OnTimerEventCompleted;
            timerManager.OnTimerCanceled -= OnTimerEventCancel;
            timerManager.OnTimerCanceled -= OnTimerEventCancelTracking;

            currencyManager.OnGasChanged -= OnResourcesChanged;
            currencyManager.OnSupplyChanged -= OnResourcesChanged;

            if (homeSiteManager != null && structure.HasTag(StructureTag.QuarantineStation))
            {
                homeSiteManager.OnRelocateQuarantineStation -= UpdateUpgradableMarkUI;
            }

            // Widgets still out are returned to the pool so another indicator can reuse them.
            if (homeSitePoolManager != null)
            {
                SetBasicIndicator(false);
                SetQuickButtonIndicator(false);
                SetHealthIndicator(false);
            }
        }

        /// <summary>
        /// Left empty: colliders are handed to each pooled widget in the Set methods when it is
        /// taken from the pool.
        /// </summary>
        public override void InitializedCollider(Collider collider)
        {
        }

        /// <summary>
        /// Pushes both states and the wall details to the basic widget. If the widget is in the
        /// pool this does nothing; SetBasicIndicator pushes the same values when it takes the
        /// widget again, so the two stay in step.
        /// </summary>
        private void UpdateUIFromState()
        {
            if (basicIndicator != null)
            {
                basicIndicator.UpdateUIFromState(buildingUpgradeState, buildingSpecialFunctionState, isWall, isWestWall, IsTimerDisplayAllowed());
            }
        }

        /// <summary>
        /// Handles timer events
        /// </summary>
        /// <param name="timerEvent"></param>
        private void OnTimerEventStarted(TimerEvent timerEvent)
        {
            // Every timer start in the game reaches every indicator, so each case filters by
            // structure id or by the current state before it changes anything.
            switch (timerEvent.Type)
            {
                case TimerEvent.EventType.BuildingUpgrade:
                    // A wall piece matches the side's root wall id and keeps the event itself. Any
                    // other building matches its own id and reads its upgrade timer back from the
                    // timer manager.
                    if (isWall && timerEvent.BuildingOrTruckId == rootWallId)
                    {
                        buildingUpgradeState = BuildingUpgradeStates.Upgrading;
                        busyTimerEvent = timerEvent;
                    }
                    else if (timerEvent.BuildingOrTruckId == structure.Id)
                    {
                        buildingUpgradeState = BuildingUpgradeStates.Upgrading;
                        busyTimerEvent = timerManager.GetBuildingUpgradeTimer(userDataModel, structure.Id);
                    }

                    // Reached for any building's upgrade start. The busy timer is pushed even when
                    // it did not change, and the mark is recomputed because the upgrade spent
                    // resources.
                    if (basicIndicator != null)
                    {
                        basicIndicator.SetBusyTimerEvent(busyTimerEvent);
                        UpdateUIFromState();
                    }

                    UpdateUpgradableMarkUI();

                    break;
                case TimerEvent.EventType.AbilityUpgrade:
                    // The ability timer belongs to the user, not to one building, so any armory
                    // indicator in ArmoryAvailable switches to researching on any ability-upgrade
                    // start.
                    if (buildingSpecialFunctionState == BuildingSpecialFunctionStates.ArmoryAvailable)
                    {
                        buildingSpecialFunctionState = BuildingSpecialFunctionStates.ArmoryResearching;
                        busyTimerEvent = timerManager.GetAbilityUpgradeTimer(userDataModel);

                        if (basicIndicator != null)
                        {
                            basicIndicator.SetBusyTimerEvent(busyTimerEvent);
                            basicIndicator.LoadPortraitImage();
                            UpdateUIFromState();
                        }

                        // Starts the research effect on the building's physical object, matching
                        // the effect added in Initialize when a research was already running.
                        simulationManager.GetPhysicalObjectForWorldObject(structure).SetStatusEffectActive(Effects.WarTruckAbilityUpgrading, true);
                        UpdateTypeBubble();
                    }
                    break;
                case TimerEvent.EventType.ZombieUpgrade:
                    if (buildingSpecialFunctionState == BuildingSpecialFunctionStates.ZLabAvailable)
                    {
                        buildingSpecialFunctionState = BuildingSpecialFunctionStates.ZLabResearching;
                        busyTimerEvent = timerManager.GetZombieUpgradeTimer(userDataModel);

                        if (basicIndicator != null)
                        {
                            basicIndicator.SetBusyTimerEvent(busyTimerEvent);
                            basicIndicator.LoadPortraitImage();
                            UpdateUIFromState();
                        }

                        simulationManager.GetPhysicalObjectForWorldObject(structure).SetStatusEffectActive(Effects.ZLabZombieUpgrading, true, true);
                        UpdateTypeBubble();
                    }
                    break;
                case TimerEvent.EventType.ObjectRemoval:
                    // Only this object's removal, and only while it is removable, moves it to
                    // ObjectRemoving.
                    if (timerEvent.BuildingOrTruckId == structure.Id && buildingSpecialFunctionState == BuildingSpecialFunctionStates.ObjectRemovable)
                    {
                        buildingSpecialFunctionState = BuildingSpecialFunctionStates.ObjectRemoving;
                        busyTimerEvent = timerManager.GetObjectRemovalTimer(userDataModel, structure.Id);

                        if (basicIndicator != null)
                        {
                            basicIndicator.SetBusyTimerEvent(busyTimerEvent);
                            UpdateUIFromState();
                        }
                    }
                    break;
                case TimerEvent.EventType.BuffEffect:
                    // The id check ties the event to this building. The type bubble is recomputed
                    // from the protection buff, and the same rule is repeated on completion and on
                    // cancel.
                    if (timerEvent.BuildingOrTruckId == structure.Id)
                    {
                        UpdateUIFromState();
                        canShowTypeBubble = !buffEffectManager.HasProtectionBuff(userDataModel);
                    }
                    break;
                case TimerEvent.EventType.Mission:
                    if (buildingSpecialFunctionState == BuildingSpecialFunctionStates.MissionAvailable)
                    {
                        buildingSpecialFunctionState = BuildingSpecialFunctionStates.MissionProcessing;
                        busyTimerEvent = timerManager.GetMissionTimer(userDataModel);

                        if (basicIndicator != null)
                        {
                            basicIndicator.SetBusyTimerEvent(busyTimerEvent);
                            basicIndicator.LoadPortraitImage();
                            UpdateUIFromState();
                        }
                    }
                    break;
            }
        }

        private void OnTimerEventCompleted(TimerEvent timerEvent)
        {
            switch (timerEvent.Type)
            {
                case TimerEvent.EventType.BuildingUpgrade:
                    // Runs for every building's upgrade completion. It returns to Upgradable an
                    // UpgradeBlocked building whose next level is now allowed, or a wall piece
                    // whose side can upgrade and is not already upgrading.
                    if ((buildingUpgradeState == BuildingUpgradeStates.UpgradeBlocked && IsBuildingUpgradeAvailable())
                        || IsWallUpgradeButtonAvailable())
                    {
                        buildingUpgradeState = BuildingUpgradeStates.Upgradable;
                        UpdateUIFromState();
                    }

                    // Re-enables the Remove button on a nature object's basic widget after an
                    // upgrade completes.
                    if (buildingSpecialFunctionState == BuildingSpecialFunctionStates.ObjectRemovable && basicIndicator != null)
                    {
                        basicIndicator.SetButton(BuildingButtons.Type.Remove, true);
                    }

                    UpdateUpgradableMarkUI();

                    break;
                case TimerEvent.EventType.AbilityUpgrade:
                    // Only an armory that is still researching goes back to available. The visual
                    // effect is turned off and the bubble recomputed, mirroring the start handler.
                    if (buildingSpecialFunctionState == BuildingSpecialFunctionStates.ArmoryResearching)
                    {
                        buildingSpecialFunctionState = BuildingSpecialFunctionStates.ArmoryAvailable;
                        UpdateUIFromState();
                        simulationManager.GetPhysicalObjectForWorldObject(structure).SetStatusEffectActive(Effects.WarTruckAbilityUpgrading, false);
                        UpdateTypeBubble();
                    }
                    break;
                case TimerEvent.EventType.ZombieUpgrade:
                    if (buildingSpecialFunctionState == BuildingSpecialFunctionStates.ZLabResearching)
                    {
                        buildingSpecialFunctionState = BuildingSpecialFunctionStates.ZLabAvailable;
                        UpdateUIFromState();
                        simulationManager.GetPhysicalObjectForWorldObject(structure).SetStatusEffectActive(Effects.ZLabZombieUpgrading, false, true);
                        UpdateTypeBubble();
                    }
                    break;
                case TimerEvent.EventType.BuffEffect:
                    if (timerEvent.BuildingOrTruckId == structure.Id)
                    {
                        UpdateUIFromState();
                        canShowTypeBubble = !buffEffectManager.HasProtectionBuff(userDataModel);
                    }
                    break;
                case TimerEvent.EventType.Mission:
                    // The mission timer is user-wide, so every mission indicator in
                    // MissionProcessing returns to MissionAvailable.
                    if (buildingSpecialFunctionState == BuildingSpecialFunctionStates.MissionProcessing)
                    {
                        buildingSpecialFunctionState = BuildingSpecialFunctionStates.MissionAvailable;
                        UpdateUIFromState();
                    }
                    break;
            }
        }

        private void OnTimerEventCancel(TimerEvent timerEvent)
        {
            switch (timerEvent.Type)
            {
                case TimerEvent.EventType.BuildingUpgrade:
                    // This building's own canceled upgrade returns it to Upgradable when the next
                    // level is allowed. For walls, the side check lets any canceled upgrade
                    // re-enable a wall piece.
                    if ((timerEvent.BuildingOrTruckId == structure.Id && IsBuildingUpgradeAvailable()) || IsWallUpgradeButtonAvailable())
                    {
                        buildingUpgradeState = BuildingUpgradeStates.Upgradable;
                        UpdateUIFromState();
                    }

                    if (buildingSpecialFunctionState == BuildingSpecialFunctionStates.ObjectRemovable && basicIndicator != null)
                    {
                        basicIndicator.SetButton(BuildingButtons.Type.Remove, true);
                    }

                    UpdateUpgradableMarkUI();

                    break;
                case TimerEvent.EventType.AbilityUpgrade:
                    if (buildingSpecialFunctionState == BuildingSpecialFunctionStates.ArmoryResearching)
                    {
                        buildingSpecialFunctionState = BuildingSpecialFunctionStates.ArmoryAvailable;
                        UpdateUIFromState();
                        simulationManager.GetPhysicalObjectForWorldObject(structure).SetStatusEffectActive(Effects.WarTruckAbilityUpgrading, false);
                        UpdateTypeBubble();
                    }
                    break;
                case TimerEvent.EventType.ZombieUpgrade:
                    if (buildingSpecialFunctionState == BuildingSpecialFunctionStates.ZLabResearching)
                    {
                        buildingSpecialFunctionState = BuildingSpecialFunctionStates.ZLabAvailable;
                        UpdateUIFromState();
                        simulationManager.GetPhysicalObjectForWorldObject(structure).SetStatusEffectActive(Effects.ZLabZombieUpgrading, false, true);
                        UpdateTypeBubble();
                    }
                    break;
                case TimerEvent.EventType.ObjectRemoval:
                    // A canceled removal of this object makes it removable again.
                    if (timerEvent.BuildingOrTruckId == structure.Id && buildingSpecialFunctionState == BuildingSpecialFunctionStates.ObjectRemoving)
                    {
                        buildingSpecialFunctionState = BuildingSpecialFunctionStates.ObjectRemovable;
                        UpdateUIFromState();
                    }
                    break;
                case TimerEvent.EventType.BuffEffect:
                    if (timerEvent.BuildingOrTruckId == structure.Id)
                    {
                        UpdateUIFromState();
                        canShowTypeBubble = !buffEffectManager.HasProtectionBuff(userDataModel);
                    }
                    break;
                case TimerEvent.EventType.Mission:
                    if (buildingSpecialFunctionState == BuildingSpecialFunctionStates.MissionProcessing)
                    {
                        buildingSpecialFunctionState = BuildingSpecialFunctionStates.MissionAvailable;
                        UpdateUIFromState();
                    }
                    break;
            }
        }

        private void OnTimerEventCancelTracking(TimerEvent timerEvent)
        {
            // Only cancels of this building's timers are tracked; a canceled user-wide research
            // carries this building's id only if the timer recorded it.
            if (timerEvent.BuildingOrTruckId != structure.Id)
            {
                return;
            }

            //Tracking
            string buildingEntityName = timerEvent.TargetOfEvent;
            CurrencyAmount cost = null;
            // The cost is read from the timer's target entity, which is the level being built or
            // researched.
            CostData costData = staticData.GetFirstDataComponent<CostData>(buildingEntityName);
            cost = new CurrencyAmount(costData);
            if (cost != null)
            {
                int percentValue = DataUtil.GetCancelBuildingActioValue();
                // Amount reported = cost × percent / 100, truncated. For example, a cost of 1500
                // at 50% gives 750, and a cost of 99 at 50% gives 49.5, reported as 49.
                int amount = (int)(cost.Amount * (percentValue / 100.0d));
                Currency currency = cost.Currency;

                switch (timerEvent.Type)
                {
                    case TimerEvent.EventType.BuildingUpgrade:
                    case TimerEvent.EventType.CargoTruckUpgrade:
                        {
                            UpgradableComponent upgrade = staticData.GetFirstDataComponent<UpgradableComponent>(timerEvent.TargetOfEvent);
                            if (upgrade != null)
                            {
                                // A level-1 target means a cancelled new construction, so it is
                                // labeled as a build instead of an upgrade.
                                if (upgrade.EntityLevel.Level == 1)
                                {
                                    TrackingEventListener.Instance.PushForResourceSpent(userDataModel, currency, amount, "Cancel (Build)", true);
                                    GoogleAnalyticsManager.Instance.PushForResourceSpent(userDataModel, currency, amount, "Cancel (Build)", true);
                                }
                                else
                                {
                                    TrackingEventListener.Instance.PushForResourceSpent(userDataModel, currency, amount, "Cancel (Upgrade Building)", true);
                                    GoogleAnalyticsManager.Instance.PushForResourceSpent(userDataModel, currency, amount, "Cancel (Upgrade Building)", true);
                                }
                            }
                        }
                        break;
                    case TimerEvent.EventType.ZombieUpgrade:
                        {
                            TrackingEventListener.Instance.PushForResourceSpent(userDataModel, currency, amount, "Cancel (Z-lab Research Upgrade)", true);
                            GoogleAnalyticsManager.Instance.PushForResourceSpent(userDataModel, currency, amount, "Cancel (Z-lab Research Upgrade)", true);
                        }
                        break;
                    case TimerEvent.EventType.AbilityUpgrade:
                        {
                            TrackingEventListener.Instance.PushForResourceSpent(userDataModel, currency, amount, "Cancel (Garage Research Upgrade)", true);
                            GoogleAnalyticsManager.Instance.PushForResourceSpent(userDataModel, currency, amount, "Cancel (Garage Research Upgrade)", true);
                        }
                        break;
                    case TimerEvent.EventType.ObjectRemoval:
                        {
                            TrackingEventListener.Instance.PushForResourceSpent(userDataModel, currency, amount, "Cancel (Remove Tree)", true);
                            GoogleAnalyticsManager.Instance.PushForResourceSpent(userDataModel, currency, amount, "Cancel (Remove Tree)", true);
                        }
                        break;
                }
            }
        }

        public override void UpdateStatus(float deltaSeconds)
        {
            // Nothing is updated until Initialize has set a structure.
            if (structure == null)
            {
                return;
            }

            bool isSpecialMode = homeSiteManager.IsSpecialMode();
            // The building counts as selected only when it is the selected structure and is not
            // being dragged.
            bool isThisSelectedBuilding = homeSiteManager.SelectedStructure == structure && homeSiteManager.IsDraggingBuilding() == false;
            // The busy rule: the building is upgrading or is in one of the four in-progress
            // special states. Select uses the same list.
            bool isBuildingBusy = buildingUpgradeState == BuildingUpgradeStates.Upgrading
                                  || buildingSpecialFunctionState == BuildingSpecialFunctionStates.ArmoryResearching
                                  || buildingSpecialFunctionState == BuildingSpecialFunctionStates.ZLabResearching
                                  || buildingSpecialFunctionState == BuildingSpecialFunctionStates.ObjectRemoving
                                  || buildingSpecialFunctionState == BuildingSpecialFunctionStates.MissionProcessing;
            // True only when nothing is selected and the home site is not in special mode, meaning
            // the overview is idle.
            bool isSelectedGameObjectNull = homeSiteManager.SelectedGameObject == null && !isSpecialMode;
            bool isBuildingInfoManagerOpened = buildingInfoManager.BuildingUpgradingContent.IsOpened();

            bool isObjectBroken = recoveryData != null && recoveryData.IsDestroyed(structure);

            if (!isThisSelectedBuilding)
            {
                // Once this building is deselected, its normal canvas stays off until Select sets
                // the flag again.
                showNormalCanvas = false;
            }

            // Hides the canvas at the very start of a drag. For example, a drag that started at
            // 10.00 s is checked at 10.02 s; 0.02 s is less than 0.033 s, so the canvas is hidden.
            if (homeSiteManager.GetDragHandler().WasLastDraggingShorterThanFixedUpdateInterval() &&
                Time.time - homeSiteManager.GetDragHandler().GetDraggingStartTime() < 0.033f)
            {
                showNormalCanvas = false;
            }

            // The basic widget is out in three cases: the building is selected with its normal
            // canvas on, the overview is idle and the building is busy, or the overview is idle
            // and the building has a type bubble.
            SetBasicIndicator(isThisSelectedBuilding && showNormalCanvas || isSelectedGameObjectNull && isBuildingBusy || isSelectedGameObjectNull && hasTypeBubble);
            bool showStructureNameAndLevel = isThisSelectedBuilding;
            bool showMinusButton = isThisSelectedBuilding && !isSpecialMode && !isBuildingInfoManagerOpened;
            // The type bubble gives way to the health widget and is hidden for broken objects.
            bool showType = canShowTypeBubble && !isObjectBroken && healthIndicator == null;
            bool showUpgradeButton = isSelectedGameObjectNull && !isBuildingBusy && hasTypeBubble && showType;
            // Instant complete needs a busy, unbroken building whose timer may be shown (wall
            // midsections only). The building must also be selected, or nothing may be selected.
            bool showInstantCompleteButton = isBuildingBusy && !isObjectBroken && IsTimerDisplayAllowed() && (isThisSelectedBuilding || isSelectedGameObjectNull);

            if (basicIndicator != null)
            {
                basicIndicator.UpdateStatus(isBuildingBusy, showStructureNameAndLevel, showMinusButton, showUpgradeButton, showInstantCompleteButton);
            }

            if (upgradableMark != null)
            {
                // The upgradable mark is hidden while refugee detail management mode is on,
                // whatever the computed flag.
                if (showUpgradableMark && !peopleManagementManager.DetailManagementMode)
                {
                    upgradableMark.Show();
                }
                else
                {
                    upgradableMark.Hide();
                }
            }

            // While the building is busy the quick widget is not touched here; it keeps whatever
            // state it had.
            if (!isBuildingBusy)
            {
                // Collect, Quarantine 버튼 상태 업데이트
                bool quickButtonIndicatorEnable = true;
                bool isQuickButtonInteractable = IsQuickButtonInteractable();
                // Any selection, special mode or active tutorial counts as something more
                // important, and the quick button is withdrawn.
                bool isOtherInterestingObjectExist = isSpecialMode || (homeSiteManager.SelectedGameObject != null) || tutorialManager.IsTutorialActive();

                if (isResourceBuilding)
                {
                    // For resource buildings the quick widget may be out but shown disabled when
                    // the simulation reports nothing collectable.
                    quickButtonIndicatorEnable = simulationManager.IsSiteStructureResourceCollectable(structure.Id);
                }

                if (!isOtherInterestingObjectExist && isQuickButtonInteractable)
                {
                    SetQuickButtonIndicator(true);
                }
                else if (isOtherInterestingObjectExist || !isQuickButtonInteractable)
                {
                    SetQuickButtonIndicator(false);
                }

                if (quickButtonIndicator != null)
                {
                    quickButtonIndicator.UpdateStatus(isBuildingBusy, isSpecialMode, quickButtonIndicatorEnable);
                }
            }

            if (healthIndicator != null)
            {
                healthIndicator.UpdateStatus(deltaSeconds);
            }

            // Runs after the health widget update, so damage taken this update gets a widget, and
            // repaired buildings return it.
            UpdateHealthIndicator();
        }

        /// <summary>
        /// Decides from the structure's own tags. An upgrading building collects nothing; a
        /// generator needs at least 1 storable unit; a quarantine station needs at least one
        /// refugee physically inside.
        /// </summary>
        private bool IsSomethingCollectable(StructureTag structureTag)
        {
            if (buildingUpgradeState == BuildingUpgradeStates.Upgrading)
            {
                return false;
            }

            if (structure.HasTag(StructureTag.ResourceGeneration))
            {
                return (simulationManager.GetSiteStorableCollectableCurrency(structure.Id).Amount >= 1);
            }

            if (structure.HasTag(StructureTag.QuarantineStation))
            {
                return RefugeeUtil.GetRefugeesPhysicallyInStation(structure.Id).Count > 0;
            }

            return false;
        }

        // Quick Button이 Interact 가능한 상태인지 확인한다 (board view에서 사용됨)
        private bool IsQuickButtonInteractable()
        {
            // Used by UpdateStatus and TryCollect. An upgrading building is never interactable.
            if (buildingUpgradeState == BuildingUpgradeStates.Upgrading)
            {
                return false;
            }

            if (isGenerator)
            {
                // Generators use game time from GlobalManager against the currency's last update
                // time. It must be strictly more than 10 minutes, so exactly 10 does not pass.
                return (GlobalManager.Instance.GetTime() - currencyManager.GetLastUpdatedTime(userDataModel, structure.Id)) > TimeSpan.FromMinutes(QuickCollectRefreshTimeMinutes);
            }
            else if (isQuarantineStation)
            {
                int currentRefugeesInQS = RefugeeUtil.GetRefugeesPhysicallyInStation(structure.Id).Count;
                // Keeps the old baseline for this check before it may be lowered below.
                int lastNumberOfRefugees = lastRefugeeCountInQS;

                // When it was opened last time, available space in QS is decreased and no new refugees arrived.
                if (lastRefugeeCountInQS > currentRefugeesInQS)
                {
                    // Lowering the baseline when refugees leave means later arrivals are measured
                    // from the smaller count. For example, last 3 and now 2 sets the baseline to
                    // 2, and a later count of 3 then reads as a new arrival.
                    lastRefugeeCountInQS = currentRefugeesInQS;
                }

                // When it was opened last time, there were refugees in QS
                // and 10 minutes has passed
                // or new refugees arrived
                // then you can click it
                if ((lastNumberOfRefugees != 0 && DateTime.Now - quarantineStationManager.QuickButtonClickedTime > TimeSpan.FromMinutes(QuickCollectRefreshTimeMinutes))
                    || lastNumberOfRefugees < currentRefugeesInQS)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (isMissionBuilding)
            {
                // Mission buildings depend only on the mission manager's event check.
                return missionManager.CheckMissionEvent();
            }

            return false;
        }

        private bool IsBuildingUpgradeAvailable()
        {
            // Asks the lock manager whether the next level's entity can be built by this user.
            return lockManager.CanBuildBuilding(userDataModel, lockManager.GetNextLevelEntityName(structure.Name), false);
        }

        private bool IsWallUpgradeButtonAvailable()
        {
            // The wall upgrade button needs a wall piece whose next level is allowed and whose
            // side has no running upgrade.
            return isWall && IsBuildingUpgradeAvailable() && !timerManager.IsWallUpgrading(userDataModel, isWestWall);
        }

        // Give a chance to collect from board view
        public bool TryCollect()
        {
            // The same interactable gate as the quick button, so a collect from the board view
            // respects the 10-minute wait.
            if (IsQuickButtonInteractable())
            {
                return OnQuickButtonClicked();
            }

            return false;
        }

        public bool OnQuickButtonClicked()
        {
            bool successed = true;

            // Leaves the store preview focus before acting.
            if (homeSiteManager.IsStorePreview)
            {
                homeSiteManager.ResetHomeSiteFocus();
            }

            // Mission and quarantine clicks always count as successful. Any other building
            // succeeds only when the currency manager reports something collectable.
            if (structure.HasTag(StructureTag.MissionBuilding))
            {
                homeSiteAudioManager.PlayGeneralButtonSound();
                missionUIManager.QuickOpenMissionScreen(structure.Name);
            }
            else if (structure.HasTag(StructureTag.QuarantineStation))
            {
                OnQuarantineStationButtonClicked();
            }
            else
            {
                bool isCollectable = currencyManager.IsStructureResourceCollectable(userDataModel, structure.Id);

                if (isCollectable)
                {
                    CollectResource();
                }
                else
                {
                    successed = false;
                }
            }

            return successed;
        }

        public bool CollectResource()
        {
            // This check alone decides whether the "storage full" alert appears.
            // IsSomethingCollectable then also requires the building not to be upgrading and at
            // least 1 storable unit.
            bool isCollectable = currencyManager.IsStructureResourceCollectable(userDataModel, structure.Id);
            bool isMaxStorage = false;

            // Try collect
            if (isCollectable && IsSomethingCollectable(StructureTag.ResourceGeneration))
            {
                var originalCurrency = currencyManager.GetCollectableCurrency(userDataModel, structure.Id);
                var collectableCurrency = currencyManager.GetStorableCollectableCurrency(userDataModel, structure.Id);

                // Warns when only part of the produce fits. For example, with 500 produced and
                // room for 300, the upgrade-storage alert is shown and the collect goes ahead.
                if (originalCurrency.Amount > collectableCurrency.Amount)
                {
                    gameNotificationManager.ShowMessage(string.Format(localizationManager.GetString(UpgradeResourceStorageMessage), originalCurrency.Currency.ToString()), GameNotificationManager.InGameMessageType.Alert);
                }

                // The stored rate comes from the currency manager as a percentage and is turned
                // into a 0–1 fraction for the effect. For example, 40 becomes 0.4.
                float storedCurrencyRate = currencyManager.GetStoredCurrencyRate(userDataModel, structure.Id) / 100f;
                CurrencyAmount currencyAmount = currencyManager.CollectResourceFromStructure(userDataModel, structure.Id, false);

                if (currencyAmount != null) // true if capacity allows
                {
                    PhysicalObject physicalObject = simulationManager.GetPhysicalObjectForWorldObject(structure);
                    physicalObject.ShowCollectEffect();
                    homeSiteAudioManager.PlayCollectingSound(currencyAmount.Currency);
                    // The effect is created at the building's world position on the highlight
                    // layer. Its popup text shows the amount with thousands separators.
                    GameObject collectingEffectGameObject = GameObject.Instantiate(CollectingResourcePrefab, physicalObject.transform.position, CollectingResourcePrefab.transform.rotation);
                    collectingEffectGameObject.layer = LayerMask.NameToLayer("FrontHighlightLayer");

                    PopupTextUI popupText = collectingEffectGameObject.GetComponent<PopupTextUI>();
                    popupText.Initialize(currencyAmount.Amount.ToString("n0"));

                    CollectingEffectManager collectingEffectManager = collectingEffectGameObject.GetComponent<CollectingEffectManager>();
                    int maxLevel = lockManager.GetMaxLevel(structure.Name);
                    int entityLevel = lockManager.GetEntityLevel(structure.Name);
                    collectingEffectManager.SetUICamera(homeSiteManager.UICamera);
                    collectingEffectManager.SetToResourceIcon(currencyAmount.Currency);
                    // When the flying icon reaches the resource bar, the callback plays the
                    // increase sound and animates the bar by the collected amount over the time
                    // the effect reports.
                    collectingEffectManager.StartEffect(maxLevel, entityLevel, storedCurrencyRate, homeSiteUiManager.GetResourceBarUI(currencyAmount.Currency), (collectingTime) =>
                    {
                        homeSiteAudioManager.PlayIncreaseResourcesSound(currencyAmount.Currency);
                        homeSiteUiManager.ChangeResourceAmount(currencyAmount.Currency, currencyAmount.Amount, collectingTime);
                    });
                }

                if (basicIndicator != null)
                {
                    basicIndicator.CollectResource();
                }

                // The quick widget goes back to the pool after a collect. UpdateStatus takes it
                // out again once IsQuickButtonInteractable passes.
                SetQuickButtonIndicator(false);

                //Tracking 
                isMaxStorage = true;
                TrackingEventListener.Instance.PushForResourceSpent(userDataModel, currencyAmount.Currency, currencyAmount.Amount, "Site Produced", true);
                TrackingEventListener.Instance.PushForResourceStatus(userDataModel, currencyAmount.Currency, currencyAmount.Amount, "Town", true);
                GoogleAnalyticsManager.Instance.PushForResourceSpent(userDataModel, currencyAmount.Currency, currencyAmount.Amount, "Site Produced", true);
                GoogleAnalyticsManager.Instance.PushForResourceStatus(userDataModel, currencyAmount.Currency, currencyAmount.Amount, "Town", true);
            }
            else if (!isCollectable) // full
            {
                gameNotificationManager.ShowMessage(localizationManager.GetString(MaxStorageMessage), GameNotificationManager.InGameMessageType.Alert);
            }

            return isMaxStorage;
        }

        public void OnQuarantineStationButtonClicked()
        {
            int currentRefugeeCount = RefugeeUtil.GetRefugeesPhysicallyInStation(structure.Id).Count;
            // Resets the baseline and the click time, so the quick button stays disabled until new
            // refugees arrive or 10 minutes pass.
            lastRefugeeCountInQS = currentRefugeeCount;
            quarantineStationManager.QuickButtonClickedTime = DateTime.Now;
            quarantineStationManager.DisplayUI(structure.Id);
            homeSiteAudioManager.PlayGeneralButtonSound();
            SetQuickButtonIndicator(false);
        }

        public void OnUpgradeButtonClick()
        {
            homeSiteAudioManager.PlayGeneralButtonSound();
            // Uses the home site's currently selected structure id, not necessarily this
            // indicator's structure.
            string selectedStructureId = homeSiteManager.GetSelectedStructureId();
            buildingInfoManager.DisplayUpgradingUI(selectedStructureId, false);
        }

        // 즉시 업그레이드
        public void OnInstantCompleteButtonClick()
        {
            homeSiteAudioManager.PlayGeneralButtonSound();
            // The diamond cost is read before the confirmation. The action reads busyTimerEvent
            // when it runs, so the timer current at confirm time is the one completed.
            CurrencyAmount diamondAmount = timerManager.GetInstantCompleteCost(busyTimerEvent);
            Action completeFunc = () =>
            {
                // A quarantine station's refugee handling runs before the timer is completed,
                // followed by tracking.
                if (DataUtil.IsQuarantineStation(userDataModel, busyTimerEvent.BuildingOrTruckId))
                {
                    userRefugeeManager.OnQuarantineStationUpgradeCompleteTimer(busyTimerEvent.BuildingOrTruckId);
                }

                TrackingForUpgradeToExchange(busyTimerEvent, diamondAmount);
                timerManager.InstantComplete(userDataModel, busyTimerEvent);
            };

            // During a tutorial the completion runs at once, without the payment popup.
            if (!tutorialManager.IsTutorialActive())
            {
                globalManager.CreateAlertPopup().InitializePayment(
                    completeFunc,
                    localizationManager.GetString("instant_complete_title"),
                    localizationManager.GetString("instant_complete"),
                    diamondAmount, structure.Id);
            }
            else
            {
                completeFunc();
            }
        }

        private bool IsTimerDisplayAllowed()
        {
            // Only the west and south wall midsections show a timer, so each wall side shows one
            // timer instead of one per piece. Every non-wall building may show it.
            if (isWall)
            {
                if (structure != homeSiteManager.WallSectionHelper.GetWestWallMidsection() &&
                    structure != homeSiteManager.WallSectionHelper.GetSouthWallMidsection())
                {
                    return false;
                }
            }

            return true;
        }

        // Tracking
        private void TrackingForUpgradeToExchange(TimerEvent timerEvent, CurrencyAmount diamondAmount)
        {
            // Builds the diamond-spent label from the timer type. Upgrade and cargo-truck timers
            // go through GetLevel and IsNewBuilding to choose between an upgrade label and a
            // new-building label.
            switch (timerEvent.Type)
            {
                case TimerEvent.EventType.BuildingUpgrade:
                case TimerEvent.EventType.CargoTruckUpgrade:
                    int level = GetLevel(timerEvent);
                    // Above level 1 it is always an upgrade. At level 1 or below it is a new
                    // building only when the timer targets the current entity; otherwise it is
                    // still labeled an upgrade.
                    if (level > 1)
                    {
                        TrackingEventListener.Instance.PushForDiamondSpent(userDataModel, diamondAmount.Amount, "Upgrade - {0} ({1})", new string[] { "Dropdown Menu", "Just for Time" });
                        GoogleAnalyticsManager.Instance.PushForDiamondSpent(userDataModel, diamondAmount.Amount, "Upgrade - {0} ({1})", new string[] { "Dropdown Menu", "Just for Time" });
                    }
                    else if (IsNewBuilding(timerEvent))
                    {
                        TrackingEventListener.Instance.PushForDiamondSpent(userDataModel, diamondAmount.Amount, "New Building - {0} ({1})", new string[] { "Dropdown Menu", "Just for Time" });
                        GoogleAnalyticsManager.Instance.PushForDiamondSpent(userDataModel, diamondAmount.Amount, "New Building - {0} ({1})", new string[] { "Dropdown Menu", "Just for Time" });
                    }
                    else
                    {
                        TrackingEventListener.Instance.PushForDiamondSpent(userDataModel, diamondAmount.Amount, "Upgrade - {0} ({1})", new string[] { "Dropdown Menu", "Just for Time" });
                        GoogleAnalyticsManager.Instance.PushForDiamondSpent(userDataModel, diamondAmount.Amount, "Upgrade - {0} ({1})", new string[] { "Dropdown Menu", "Just for Time" });
                    }
                    break;
                case TimerEvent.EventType.AbilityUpgrade:
                    TrackingEventListener.Instance.PushForDiamondSpent(userDataModel, diamondAmount.Amount, "War Truck - {0} ({1})", new string[] { "Dropdown Menu", "Just for Time" });
                    GoogleAnalyticsManager.Instance.PushForDiamondSpent(userDataModel, diamondAmount.Amount, "War Truck - {0} ({1})", new string[] { "Dropdown Menu", "Just for Time" });
                    break;
                case TimerEvent.EventType.ZombieUpgrade:
                    TrackingEventListener.Instance.PushForDiamondSpent(userDataModel, diamondAmount.Amount, "Z Lab - {0} ({1})", new string[] { "Dropdown Menu", "Just for Time" });
                    GoogleAnalyticsManager.Instance.PushForDiamondSpent(userDataModel, diamondAmount.Amount, "Z Lab - {0} ({1})", new string[] { "Dropdown Menu", "Just for Time" });
                    break;
                case TimerEvent.EventType.ObjectRemoval:
                    TrackingEventListener.Instance.PushForDiamondSpent(userDataModel, diamondAmount.Amount, "Remove Tree - {0} ({1})", new string[] { "Dropdown Menu", "Just for Time" });
                    GoogleAnalyticsManager.Instance.PushForDiamondSpent(userDataModel, diamondAmount.Amount, "Remove Tree - {0} ({1})", new string[] { "Dropdown Menu", "Just for Time" });
                    break;
            }
        }

        // Get building level
        private int GetLevel(TimerEvent timerEvent)
        {
            // Returns the current entity level of the object the timer is on, resolved through
            // world object, static data and lock manager. Other event types return -1, which
            // counts as not above 1.
            int level = -1;
            switch (timerEvent.Type)
            {
                case TimerEvent.EventType.BuildingUpgrade:
                    {
                        WorldObject worldObject = worldEngine.GetWorldObjectFromId(timerEvent.BuildingOrTruckId);
                        StructureData structureData = staticData.GetFirstDataComponent<StructureData>(worldObject.Name);
                        level = lockManager.GetEntityLevel(structureData.EntityName);
                    }
                    break;
                case TimerEvent.EventType.CargoTruckUpgrade:
                    {
                        WorldObject worldObject = worldEngine.GetWorldObjectFromId(timerEvent.BuildingOrTruckId);
                        CargoTruckData cargoTruckData = staticData.GetFirstDataComponent<CargoTruckData>(worldObject.Name);
                        level = lockManager.GetEntityLevel(cargoTruckData.EntityName);
                    }
                    break;
            }
            return level;
        }

        // New Building
        private bool IsNewBuilding(TimerEvent timerEvent)
        {
            // Compares the object's current entity name with the timer's target, ignoring case. A
            // match means the timer is building that entity itself rather than its next level.
            bool isNew = false;
            switch (timerEvent.Type)
            {
                case TimerEvent.EventType.BuildingUpgrade:
                    {
                        WorldObject worldObject = worldEngine.GetWorldObjectFromId(timerEvent.BuildingOrTruckId);
                        StructureData structureData = staticData.GetFirstDataComponent<StructureData>(worldObject.Name);
                        isNew = structureData.EntityName.ToLower().Equals(timerEvent.TargetOfEvent.ToLower());
                    }
                    break;
                case TimerEvent.EventType.CargoTruckUpgrade:
                    {
                        WorldObject worldObject = worldEngine.GetWorldObjectFromId(timerEvent.BuildingOrTruckId);
                        CargoTruckData cargoTruckData = staticData.GetFirstDataComponent<CargoTruckData>(worldObject.Name);
                        isNew = cargoTruckData.EntityName.ToLower().Equals(timerEvent.TargetOfEvent.ToLower());
                    }
                    break;
            }
            return isNew;
        }

        public void OnCancelButtonClick()
        {
            homeSiteAudioManager.PlayGeneralButtonSound();
            int percentValue = DataUtil.GetCancelBuildingActioValue();
            // The cancel percentage is inserted into the localized confirmation text; it is the
            // same value used for the cancel tracking amount.
            string format = string.Format(localizationManager.GetString("cancel_upgrade"), percentValue);
            string title = localizationManager.GetString("cancel_upgrade_title");

            globalManager.CreateAlertPopup().InitializeCancel(
                () =>
                {
                    // Runs only on confirmation and reads busyTimerEvent at that moment. The user
                    // site manager is told about the cancel only when the timer manager reports
                    // success.
                    bool success = timerManager.CancelTimerEvent(userDataModel, busyTimerEvent);

                    if (success)
                    {
                        userSiteManager.OnCancelBuildingUpgrade(structure.Id);
                    }
                },
                null, 
                format,
                busyTimerEvent.BuildingOrTruckId,
                title);
        }

        public void OnWarTruckResearchClick()
        {
            homeSiteAudioManager.PlayGeneralButtonSound();
            // The garage screen opens for this structure's id, while the mission screen below is
            // opened by structure name.
            warTruckGarageUIManager.DisplayWarTruckGarageUI(structure.Id);
        }

        public void OnZLabResearchClick()
        {
            homeSiteAudioManager.PlayGeneralButtonSound();
            zLabUIManager.DisplayResearchUI(structure.Id);
        }

        public void OnRemoveObstacleClick()
        {
            homeSiteAudioManager.PlayGeneralButtonSound();
            // Removes whichever object the home site has selected, not necessarily this
            // indicator's structure.
            homeSiteManager.RemoveSelectedObject();
        }

        public void OnBunkerBankingClick()
        {
            homeSiteAudioManager.PlayGeneralButtonSound();
            bunkerManager.DisplaySavingUI(structure.Id);
        }

        public void OnBunkerProtectionClick()
        {
            homeSiteAudioManager.PlayGeneralButtonSound();
            bunkerManager.DisplayProtectionUI(structure.Id);
        }

        public void OnMissionClick()
        {
            homeSiteAudioManager.PlayGeneralButtonSound();
            missionUIManager.DisplayMissionUI(structure.Name);
        }

        /// <summary>
        /// A gas or supply change can change affordability, so the mark and the armory or lab
        /// bubble are recomputed. The current local user data is used rather than the argument.
        /// </summary>
        private void OnResourcesChanged(UserDataModel userData)
        {
            UpdateUpgradableMarkUI();
            UpdateTypeBubble();
        }

        // 업그레이드 버튼 UI 업데이트
        public void UpdateUpgradableMarkUI()
        {
            // Outside Home mode, or without an UpgradableMark component, the flag keeps its
            // previous value.
            if (simulationManager.Mode == SimulationManager.SimMode.Home && upgradableMark != null)
            {
                if (buildingUpgradeState == BuildingUpgradeStates.Upgradable)
                {
                    if (structure.HasTag(StructureTag.Wall))
                    {
                        Structure masterWall;

                        if (isWestWall)
                        {
                            masterWall = homeSiteManager.WallSectionHelper.GetWestWallMidsection();
                        }
                        else
                        {
                            masterWall = homeSiteManager.WallSectionHelper.GetSouthWallMidsection();
                        }

                        // Only the side's midsection shows the mark, so one mark stands for the
                        // whole wall side.
                        if (masterWall.Id != structure.Id)
                        {
                            showUpgradableMark = false;
                            return;
                        }
                    }

                    string nextBuilding = lockManager.GetNextLevelEntityName(structure.Name);
                    CostData costData = staticData.GetFirstDataComponent<CostData>(nextBuilding);

                    // for test warehouse
                    if (costData == null)
                    {
                        showUpgradableMark = false;
                        return;
                    }

                    // The mark shows only when the user can afford the next level's cost. An
                    // unaffordable building keeps it off until resources change.
                    CurrencyAmount nextCost = new CurrencyAmount(costData);

                    if (currencyManager.CanAfford(userDataModel, nextCost))
                    {
                        showUpgradableMark = true;
                    }
                    else
                    {
                        showUpgradableMark = false;
                    }
                }
                else
                {
                    // Blocked, upgrading or max-level buildings never show the mark.
                    showUpgradableMark = false;
                }
            }
        }

        public void Select()
        {
            // Turns the normal canvas back on after UpdateStatus cleared it on deselection. The
            // busy list below must stay the same as the one in UpdateStatus.
            showNormalCanvas = true;
            bool isBuildingBusy = buildingUpgradeState == BuildingUpgradeStates.Upgrading
                                   || buildingSpecialFunctionState == BuildingSpecialFunctionStates.ArmoryResearching
                                   || buildingSpecialFunctionState == BuildingSpecialFunctionStates.ZLabResearching
                                   || buildingSpecialFunctionState == BuildingSpecialFunctionStates.ObjectRemoving
                                   || buildingSpecialFunctionState == BuildingSpecialFunctionStates.MissionProcessing;

            if (basicIndicator != null)
            {
                basicIndicator.Select(isBuildingBusy, buildingSpecialFunctionState);
            }
        }

        private void UpdateTypeBubble()
        {
            // Armory and lab bubbles show only when their screens report upgradable content; other
            // building types keep their current flag.
            if (buildingData.HasTag(StructureTag.Armory))
            {
                canShowTypeBubble = warTruckGarageUIManager.CheckUpgradableContent(true);
            }
            else if (buildingData.HasTag(StructureTag.Zlab))
            {
                canShowTypeBubble = zLabUIManager.CheckUpgradableContent(true);
            }
        }

        #region Pool Access Functions

        private void SetBasicIndicator(bool active)
        {
            // Each Set method is a toggle: the widget is returned when it is out and active is
            // false, taken when it is in the pool and active is true, and nothing happens
            // otherwise.
            if (basicIndicator != null && !active)
            {
                homeSitePoolManager.GetObjectBack(basicIndicator);
                basicIndicator = null;
            }
            else if (basicIndicator == null && active)
            {
                PhysicalObject physicalObject = simulationManager.GetPhysicalObjectForWorldObject(structure);
                // Without a physical object no widget is taken, and the field stays null, so the
                // next call tries again.
                if (physicalObject != null)
                {
                    basicIndicator = homeSitePoolManager.GetObject<BuildingBasicIndicatorUI>(CanvasParent);
                    // A widget fresh from the pool gets this indicator, the structure, the current
                    // busy timer and the current states before it is arranged.
                    basicIndicator.Initialize(this, structure, busyTimerEvent);
                    basicIndicator.InitializedCollider(physicalObject.Collider);
                    basicIndicator.UpdateUIFromState(buildingUpgradeState, buildingSpecialFunctionState, isWall, isWestWall, IsTimerDisplayAllowed());
                    UICanvasArrangement.SetPosition();
                }
            }
        }

        private void SetQuickButtonIndicator(bool active, bool forceBringBack = false)
        {
            if (quickButtonIndicator != null && !active)
            {
                homeSitePoolManager.GetObjectBack(quickButtonIndicator);
                quickButtonIndicator = null;
            }
            else if (quickButtonIndicator == null && active)
            {
                PhysicalObject physicalObject = simulationManager.GetPhysicalObjectForWorldObject(structure);
                if (physicalObject != null)
                {
                    quickButtonIndicator = homeSitePoolManager.GetObject<QuickButtonIndicatorUI>(CanvasParent);
                    // Initialized with the current busy timer so the quick widget can read timer
                    // state.
                    quickButtonIndicator.Initialize(this, structure, busyTimerEvent);
                    quickButtonIndicator.InitializedCollider(physicalObject.Collider);
                    UICanvasArrangement.SetPosition();
                }
            }
        }

        #endregion

        #region HealthUI

        private void UpdateHealthIndicator()
        {
            // Any health below maximum shows the widget; full health returns it to the pool.
            if (structure.Health < structure.MaxHealth)
            {
                SetHealthIndicator(true);
            }
            else
            {
                SetHealthIndicator(false);
            }
        }

        private void SetHealthIndicator(bool active)
        {
            if (healthIndicator != null && !active)
            {
                homeSitePoolManager.GetObjectBack(healthIndicator);
                healthIndicator = null;
            }
            else if (healthIndicator == null && active)
            {
                PhysicalObject physicalObject = simulationManager.GetPhysicalObjectForWorldObject(structure);
                if (physicalObject != null)
                {
                    healthIndicator = homeSitePoolManager.GetObject<HealthIndicator>(CanvasParent);
                    // The health widget is set up with the visual object, the same way other
                    // status indicators are initialized.
                    healthIndicator.Initialize(visualObject, structure, true);
                    UICanvasArrangement.SetPosition();
                }
            }
        }

        #endregion

        #region Assignment

        /// <summary>
        /// Called by HomeSiteAssignButtonUI in Assignment popup
        /// </summary>
        public void NotifyAssignmentChange(string refugeeName, string unassignRefugeeName, AssignmentUserData assignmentUserData)
        {
            if (assignmentPopupTextController == null)
            {
                // The popup controller is created on first use from the prefab held by
                // HomePrefabModel.
                assignmentPopupTextController = new AssignmentPopupTextController(homePrefabModel.ShowAssignIndicatorPrefab);
            }

            // The popup is moved to the structure's current position on each call, so it follows a
            // building that has been relocated.
            assignmentPopupTextController.UpdatePosition(structure.Position.Vector3());
            assignmentPopupTextController.Show(refugeeName, unassignRefugeeName, assignmentUserData);
        }

        #endregion

        /// <summary>
        /// Available and in-progress values come in pairs for armory, lab, removal and mission.
        /// UpdateStatus and Select treat the four in-progress values as busy; BunkerAvailable has
        /// no in-progress value.
        /// </summary>
        public enum BuildingSpecialFunctionStates
        {
            NoSpecialFunction = 0,
            ArmoryAvailable = 1,
            ArmoryResearching = 2,
            ZLabAvailable = 3,
            ZLabResearching = 4,
            ObjectRemovable = 5,
            ObjectRemoving = 6,
            BunkerAvailable = 7,
            MissionAvailable = 8,
            MissionProcessing = 9,
        }

        /// <summary>
        /// Initialize derives the starting value: NotUpgradable at max level, UpgradeBlocked when
        /// the lock manager refuses the next level, Upgradable otherwise, and Upgrading whenever a
        /// matching timer is running.
        /// </summary>
        public enum BuildingUpgradeStates
        {
            NotUpgradable = 0,
            UpgradeBlocked = 1,
            Upgradable = 2,
            Upgrading = 3,
        }
    }

}
