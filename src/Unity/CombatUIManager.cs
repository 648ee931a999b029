/*
 * Runs the combat screen's HUD and turns player input into attack commands. It fills the
 * truck-slot and war-truck-ability panels, keeps the resource, defender, power and timer readouts
 * in step with the world engine each frame, and turns taps and drags on the map into war-truck
 * moves, cargo-truck deployments or ability casts. Every service is resolved from the main IOC
 * context on each access rather than stored. InitializeForCombat must run before Update, because
 * Update reads the caches, slots and cancel areas that it prepares, and assigning
 * EnvironmentHandler spawns the defender's parked trucks. Replays hand most panels to
 * ReplayUIManager and block map input, while live PvP adds a countdown, replay recording and a
 * shield penalty.
 */
using System;
using System.Collections.Generic;

using Obbenor.Game.Assets;
using Obbenor.Game.AI;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Network;
using Obbenor.Game.Tutorial;
using Obbenor.Game.UI;
using Obbenor.Game.Util;
using Obbenor.Game.World;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Structure = Obbenor.Game.World.Structure;

namespace Obbenor.Game.Unity
{
    public class CombatUIManager : UnitySingleton
    {
        #region Constants
        /// <summary>
        /// Localization keys passed to localizationManager.GetString. The "starts in" key titles
        /// the PvP waiting countdown and the "ends in" key titles the running battle timer.
        /// CheckPvpCombatStartTasks switches the title to "ends in" when a live PvP fight begins;
        /// revenge attacks show it from the start.
        /// </summary>
        private const string TimerBattleReadyFormat = "combat_battle_starts_in";
        private const string TimerBattleStartFormat = "combat_battle_ends_in";
        private const string NoMoreTrucksMessage = "combat_all_zombies_deployed";
        private const string CombatForceEndMessage = "combat_force_end_notification";
        private const string FailedToReceivePveRefugee = "combat_result_failed_to_receive_refugee_qs_full";
        private const string InsufficientAbilityPowerMessage = "combat_insufficient_ability_power";
        private const string NoZombiesOnCatapultMessage = "combat_no_zombies_on_catapult";
        private const string HowToStartWithAbilityMessage = "combat_war_truck_weapon_help";

        private const string HowToStartWithCargoTruckMessage = "combat_transporter_help";

        private const string EndBattlePopupDescription = "end_battle_description";
        private const string EndLosingBattlePopupDescription = "end_losing_battle_description";
        private const string NoticeRefugeeReward = "notice_pve_reward_refugee";

        /// <summary>
        /// Trigger fired on PowerIconAnimation by OnPowerAmountChange, but only when the war
        /// truck's power has risen above the cached value, not when it drops.
        /// </summary>
        private const string AnimatorTriggerDiamondName = "CollectingTrigger";

        /// <summary>
        /// Font size handed to UiUtil when the countdown and battle timer strings are built, so
        /// both timers render at the same size.
        /// </summary>
        private const int TimerTextFontSize = 40;
        /// <summary>
        /// Seconds remaining at or below which UpdateTimerText turns the live timer red and pulses
        /// it once for each new whole second.
        /// </summary>
        private const float DangerTimeThreshold = 30f;
        private const string TimerPulseAnimationName = "LeftTime";
        #endregion
        /// <summary>
        /// Input hold threshold in seconds. A press released before this counts as a tap in the
        /// public HandleLocationChosen; a longer hold before a PvP battle starts sets
        /// PeopleViewMode instead.
        /// </summary>
        public float EnterScoutModeTime = 0.5f;
        /// <summary>
        /// Extra size added to the bounding box of the slot panels when the drag cancel areas are
        /// sized, so a drag released just beyond the slots still cancels.
        /// </summary>
        public int TransporterDragCancelAreaExtraSize = 30;
        public int WarTruckAbilityDragCancelAreaExtraSize = 30;

        /// <summary>
        /// Read from static data in InitializeForCombat. The lane indicators and the drag preview
        /// use it, reduced by the damage table's far distance, to place where a rammed truck stops
        /// beyond the base edge.
        /// </summary>
        private float cargoTruckFollowThroughDistance;

        #region Const Variables
        private const string CombatCargoTrucksParentName = "Cargo Trucks";
        public const int MaxStars = 5;
        #endregion

        #region Public Fields
        public WorldCamera WorldCamera;
        public Camera UICamera;
        public InputManager InputManager;

        public GameObject CombatUICanvasObject;

        public GameObject CombatUIObjects;
        public GameObject ReplayUIObjects;
        public GameObject CombatTargetInfoUIObjects;
        public GameObject PveTargetInfoUIObjects;
        public GameObject DefenderTextObject;

        // War PEOPLE Reward
        public GameObject PveRefugeeRewardUIObject;
        public Text PveRefugeeRewardName;
        public GameObject PveRefugeeRewardResultUIObject;
        public Text PveRefugeeRewardResultText;

        public ReplayUIManager ReplayUIManager;

        public WarTruckAbilityPanel AbilitiesTogglePanel;
        public ZombieSpawnPanel SpawnTogglePanel;
        public GameObject EnterCombatDescriptionObject;
        public ResizingUIByText EnterCombatDescriptionText;

        public GameObject TimerObject;
        public Text TimerTitleText;
        public Text TimerValueText;
        public Animation TimerValueDangerAnimation;

        public CurrencySlider SupplyAmountSlider;
        public CurrencySlider GasAmountDisplaySlider;
        public Text NameDisplayText;
        public Text LeftEnemyPeopleText;
        // War TROPHY
        public Text TrophiesDisplayText;
        public LeagueTrophyUI TrophyIcon;

        public Text PveNameDisplayText;
        public Text PveLeftEnemyPeopleText;

        // War PEOPLE reward UI
        public PeopleInfoUIManager RefugeeRewardUI;
        public CombatResultScreenUI ResultUI;
        public CombatPlunderedResourceUI PlunderableResourceUI;
        public CombatConditionMessageUI CombatConditionMessageUI;

        public Text PowerDisplayText;
        public Animator PowerIconAnimation;

        public Button NextOpponentButton;
        public Text ScoutCostText;
        public ParticleSystem GroundTouchEffect;
        public GameObject AirborneDeployPreview;
        #endregion

        /// <summary>
        /// Invoked from Update with the new passenger count whenever the war truck's passenger
        /// count differs from the cached count.
        /// </summary>
        public Action<int> ZombieCountChanged;
        /// <summary>
        /// Invoked on the same count change as ZombieCountChanged when the count has reached
        /// MaxPassengerZombies, so it fires again on each further change while the truck stays
        /// full.
        /// </summary>
        public Action OnWarTruckFull;

        public Action OnOutOfPower;

        // event for enough power for  catapult
        public Action OnEnoughPower;

        /// <summary>
        /// Area-of-effect ring moved, resized and tinted while an ability is dragged over the map,
        /// and hidden whenever the pointer is over the ability cancel area or the drag ends.
        /// </summary>
        public AnimBasedScaler RadiusIndicatorObject;

        /// <summary>
        /// Screen rectangles where releasing a drag cancels it. They are sized lazily on the first
        /// drag, because the slot layout must be built before its corners can be measured.
        /// </summary>
        public RectTransform TransporterDragCancelArea;
        public RectTransform WarTruckAbilityDragCancelArea;

        /// <summary>
        /// Cleared by InitializeForCombat; the first ability or truck drag after that sets it and
        /// sizes both cancel areas at once.
        /// </summary>
        public bool isCancelAreaInitialized;

        private EnvironmentHandler environmentHandler;

        /// <summary>
        /// Assigning an environment spawns the defender's cargo trucks at its spawn points straight
        /// away, so combatModel.DefenderData must already be set. Each assignment creates another
        /// parent object and another set of trucks.
        /// </summary>
        public EnvironmentHandler EnvironmentHandler
        {
            get { return environmentHandler; }
            set
            {
                environmentHandler = value;
                SpawnSiteCargoTrucks();
            }
        }

        /// <summary>
        /// Service locator behind every private service property below; each property access
        /// resolves the instance again.
        /// </summary>
        private static IOC.Context context
        {
            get
            {
                return MainContext.Instance;
            }
        }

        private ILoggerHandler logger
        {
            get { return context.GetInstance<ILoggerHandler>(); }
        }

        private WorldEngine worldEngine
        {
            get { return context.GetInstance<WorldEngine>(); }
        }

        private SimulationManager simManager
        {
            get { return context.GetInstance<SimulationManager>(); }
        }

        private CombatAudioManager combatAudioManager
        {
            get { return context.GetInstance<CombatAudioManager>(); }
        }

        private AudioManager audioManager
        {
            get { return context.GetInstance<AudioManager>(); }
        }

        private CurrencyManager currencyManager
        {
            get { return context.GetInstance<CurrencyManager>(); }
        }

        private CombatModel combatModel
        {
            get { return context.GetInstance<CombatModel>(); }
        }

        private AchievementManager achievementManager
        {
            get { return context.GetInstance<AchievementManager>(); }
        }

        private UserDataManager userDataManager
        {
            get { return context.GetInstance<UserDataManager>(); }
        }

        private PvpManager pvpManager
        {
            get { return context.GetInstance<PvpManager>(); }
        }

        private SceneNavigationManager sceneNavigationManager
        {
            get { return context.GetInstance<SceneNavigationManager>(); }
        }

        private GameNotificationManager gameNotificationManager
        {
            get { return context.GetInstance<GameNotificationManager>(); }
        }

        private PlayerInfoUIManager playerInfoUIManager
        {
            get { return context.GetInstance<PlayerInfoUIManager>(); }
        }

        private CampaignManager campaignManager
        {
            get { return context.GetInstance<CampaignManager>(); }
        }

        private IStaticDataModel staticData
        {
            get { return context.GetInstance<IStaticDataModel>(); }
        }

        private TutorialManager tutorialManager
        {
            get { return context.GetInstance<TutorialManager>(); }
        }

        private TaskManager taskManager
        {
            get { return context.GetInstance<TaskManager>(); }
        }

        private LocalizationManager localizationManager
        {
            get { return context.GetInstance<LocalizationManager>(); }
        }

        private CargoTruckManager cargoTruckManager
        {
            get { return context.GetInstance<CargoTruckManager>(); }
        }

        private TimerManager timerManager
        {
            get { return context.GetInstance<TimerManager>(); }
        }

        private AssetLoader assetLoader
        {
            get { return context.GetInstance<AssetLoader>(); }
        }

        private UserRefugeeManager userRefugeeManager
        {
            get { return context.GetInstance<UserRefugeeManager>(); }
        }

        private SimulationManager simulationManager
        {
            get { return context.GetInstance<SimulationManager>(); }
        }

        private AssignmentBonusManager assignmentBonusManager
        {
            get { return context.GetInstance<AssignmentBonusManager>(); }
        }

        private static CombatPrefabModel combatPrefabModel
        {
            get { return context.GetInstance<CombatPrefabModel>(); }
        }

        [Serializable]
        public class SpawnUnit
        {
            public string truckId;
            public string truckName;
            public string description;

            public bool available;
        }

        /// <summary>
        /// Starts at -1 so the first Update sees a difference from any real passenger count (zero
        /// or more), fires ZombieCountChanged and refreshes ability availability.
        /// </summary>
        private int zombiesInWarTruck = -1;

        /// <summary>
        /// Last power value written to PowerDisplayText. OnPowerAmountChange compares against it to
        /// decide whether to play the rise animation, and Update compares against it to detect
        /// drops.
        /// </summary>
        private float cachedPowerAmount;
        /// <summary>
        /// Start at -1 so the first Update, when nothing has been plundered yet and the total is 0,
        /// still counts as a change and rewrites both sliders with plunder included.
        /// </summary>
        private float cachedSupplyAmount = -1;
        private float cachedGasAmount = -1;

        /// <summary>
        /// Attacker's own supply and gas, captured once in InitializeHUD. The sliders show these
        /// plus the plundered totals, so they are never refetched during the fight.
        /// </summary>
        private int userSupplyAmount;
        private int userGasAmount;

        /// <summary>
        /// Defenders destroyed and structures remaining as of the last progress update;
        /// UpdateCommonUI recomputes the score only when either of them changes.
        /// </summary>
        private int cachedEnemiesKilled;
        private int cachedBuildingsRemaining;
        /// <summary>
        /// Whole seconds shown on the previous timer update, used so the danger pulse restarts once
        /// per second rather than every frame.
        /// </summary>
        private int previousFrameSecondsRemaining = 0;

        /// <summary>
        /// Slot currently chosen. A spawn toggle makes map choices deploy its truck, an ability
        /// toggle makes them cast, and with none selected a choice can only move the war truck.
        /// </summary>
        private CombatSlotToggle selectedToggle;

        private Animator timerTextAnimator;

        private bool isPvP = false;
        /// <summary>
        /// Set by SetReplayMode; HandleLocationChosen then drops every map choice after its bounds
        /// checks and before it starts combat.
        /// </summary>
        private bool disableCombatInput = false;

        /// <summary>
        /// Physical objects whose highlight is on while an ability drag is aimed. Every entry is
        /// highlighted, and entries are switched off and removed when they leave the area or the
        /// drag ends.
        /// </summary>
        private List<PhysicalObject> targetedStructures = new List<PhysicalObject>();

        private readonly Color DefaultTimerTextColor = new Color(1f, 1f, 1f);
        private readonly Color DangerTimerTextColor = new Color(0.937254902f, 0.180392157f, 0.309803922f); //EF2E4FFF

        #region  Dragables
        /// <summary>
        /// Delay before the tap sound is allowed again. muteTap starts true, is cleared by
        /// InitializeButtonPanels, and is set while a map choice or drag drop runs so toggle
        /// changes made by that code play no tap sound.
        /// </summary>
        private const float DelayUnmuteTapIcon = 0.05f;
        private bool muteTap = true;
        #endregion

        /// <summary>
        /// Confirmation popup opened by OnEndCombat; Update destroys it once the engine reaches
        /// Finished, so it does not outlive the battle.
        /// </summary>
        private GameObject endCombatObject;

        #region PVE Refugee Reward
        /// <summary>
        /// Reward refugee model loaded in the background by PrepareForRewardRefugee and kept
        /// inactive. It stays null until the load completes, and ShowRewardRefugeeInfo passes
        /// whatever it holds to RefugeeRewardUI.
        /// </summary>
        private GameObject rewardRefugeeModel;
        #endregion

        /// <summary>
        /// Lower corner of the defender's building area, cached in InitializeForCombat. A point
        /// with x or z below it lies outside the base, where taps move the war truck instead of
        /// deploying or casting.
        /// </summary>
        private Vector3 buildingMinPoint;
        private Renderer radiusIndicatorRenderer;

        /// <summary>
        /// Clones of the dragged slot that follow the pointer. A non-null value means a drag is in
        /// progress, and the end-drag handlers treat a missing clone as a cancelled drag.
        /// </summary>
        private GameObject draggingAbilityToggleObject;
        private GameObject draggingZombieToggleObject;

        /// <summary>
        /// Truck drag preview. The parent holds the tire-track tiles and the loaded truck model,
        /// and it is built on the first drag and then reused. The loading flag blocks a second
        /// asset load while one is pending, and the name and id record which truck the model was
        /// built or bound for.
        /// </summary>
        private GameObject cargoTruckPreviewParent;
        private GameObject cargoTruckPreviewObject;
        private List<GameObject> cargoTruckPreviewTrackObjects;
        private bool cargoTruckPreviewLoading;
        private string previewTruckName;
        private string previewTruckId;

        /// <summary>
        /// Starts true to match the white tint applied in InitializeForCombat, so
        /// UpdateAirborneDeployPreview only recolours the preview when its validity actually flips.
        /// </summary>
        private bool airborneZombiePreviewValid = true;

        /// <summary>
        /// Set when the player commits to ending the battle or to scouting another opponent, so
        /// repeated presses do nothing. Only OnCancelEndCombat clears it.
        /// </summary>
        private bool leavingScene = false;

        /// <summary>
        /// Prepares the HUD for one fight. startCombat true means the battle is already running, so
        /// the pre-combat elements are hidden and battle music starts; false means a preview with
        /// preview music. The button panels are filled before InitializeHUD, because InitializeHUD
        /// calls OnPowerAmountChange, which walks the ability slots set up there.
        /// </summary>
        public void InitializeForCombat(bool startCombat)
        {
            isCancelAreaInitialized = false;
            isPvP = combatModel.IsPvp();
            PeopleViewMode = false;

            EnterCombatDescriptionObject.SetActive(false);

            InitializeButtonPanels();
            InitializeHUD();
            CombatConditionMessageUI.Initialize();
            if (startCombat)
            {
                HidePreCombatElements();
                ShowCombatElements();

                // The condition reduces to "not a tutorial, or not a replay", so music and the PvP
                // start tasks are skipped only for a replay played inside a tutorial.
                if (!tutorialManager.IsTutorialActive() || (tutorialManager.IsTutorialActive() && !combatModel.IsReplay))
                {
                    audioManager.StopAll();
                    combatAudioManager.PlayBattleOpponentBGM();
                    CheckPvpCombatStartTasks();
                }
            }
            else
                combatAudioManager.PlayPreviewOpponentBGM();

            // Loaded here rather than per drag because the lane indicators and the cargo truck
            // preview both read it repeatedly.
            DataUtil.TryGetFloatConstantWithName(staticData, "CargoTruckFollowThroughDistance", out cargoTruckFollowThroughDistance, 4);

            // Standard numeric format with group separators and no decimals, for example 12345.6
            // shows as "12,346" in an English culture.
            SupplyAmountSlider.amountTextFormat = "{0:n0}";
            GasAmountDisplaySlider.amountTextFormat = "{0:n0}";

            // The reward banner appears only in live PvE fights whose stage names a reward refugee
            // that the attacker has not yet received from that stage.
            if (!isPvP && !combatModel.IsReplay && !string.IsNullOrEmpty(campaignManager.GetStageRewardRefugeeId(combatModel.PveStageName)) &&
                !campaignManager.HasReceivedRefugeeFromStage(worldEngine.AttackerUserData, combatModel.PveStageName))
            {
                PrepareForRewardRefugee();
            }

            if (combatModel.IsPvp())
            {
                ResultUI.Initialize(combatModel.AttackerData.AdInfoUserData.DoubleCombatRewardTicket);
            }

            // Cached once here; every later hit test on the map compares against this corner.
            buildingMinPoint = worldEngine.GetBuildingMinPoint().Vector3();
            // Tints the airborne preview white at half alpha up front, matching
            // airborneZombiePreviewValid starting true.
            SetRenderersTransparent(AirborneDeployPreview);
        }

        /// <summary>
        /// Live PvP only. It switches the timer title to the battle-ends key, listens for a forced
        /// end, and records the start time and the auto-collecting toggle state in the replay. It
        /// runs from InitializeForCombat when the battle is already started and from StartCombat
        /// when it starts here.
        /// </summary>
        private void CheckPvpCombatStartTasks()
        {
            if (!IsReplay() && combatModel.IsPvp())
            {
                TimerTitleText.text = localizationManager.GetString(TimerBattleStartFormat);
                worldEngine.Objective.OnForceEndCombat += ShowCombatForceEndNotification;

                worldEngine.RecordingReplayData.RecordStartCombatTime(combatModel.StartTime);
                bool autoCollectingState = GetSubAbilityState(SubAbilityType.AutoCollecting);
                worldEngine.RecordingReplayData.RecordAutoCollectingStateAtStart(autoCollectingState);
            }
        }

        /// <summary>
        /// Replaces each renderer's material, inactive children included, with a new copy of its
        /// shared material, and sets its colour to white, or red when useRed is set, with alpha
        /// 0.5.
        /// </summary>
        void SetRenderersTransparent(GameObject parentObject, bool useRed = false)
        {
            Color renderColor = useRed ? Color.red : Color.white;
            renderColor.a = 0.5f;
            var renderers = new List<Renderer>(parentObject.GetComponentsInChildren<Renderer>(true));
            for (int i = 0; i < renderers.Count; i++)
            {
                renderers[i].material = new Material(renderers[i].sharedMaterial);
                renderers[i].material.color = renderColor;
            }
        }

        /// <summary>
        /// Fills the truck slots from index 0 with only the trucks that carry passengers and are
        /// not upgrading, so the slots stay packed. For example, trucks A with 3 passengers, B with
        /// 0 and C with 2 fill slot 0 with A and slot 1 with C, and the later slots are hidden.
        /// Drag callbacks are skipped during tutorials so only taps work there. Replays hand the
        /// whole job to ReplayUIManager.
        /// </summary>
        private void InitializeButtonPanels()
        {
            muteTap = false;
            if (IsReplay())
            {
                ReplayUIManager.InitializeButtonPanels();
                return;
            }

            //zombie Trucks init
            int index = 0;
            for (int i = 0; i < worldEngine.AttackerUserData.CargoTrucks.Count; i++)
            {
                CargoTruckUserData truckData = worldEngine.AttackerUserData.CargoTrucks[i];

                if (truckData.PassengerCount > 0 && !timerManager.IsCargoTruckUpgrading(worldEngine.AttackerUserData, truckData.Id) && index < SpawnTogglePanel.ZombieList.Length)
                {
                    SpawnTogglePanel.ZombieList[index].Initialize(
                        truckData.Id,
                        truckData.TruckName,
                        truckData.PassengerType,
                        truckData.PassengerCount,
                        OnToggleButtonClicked);
                    if (!tutorialManager.IsTutorialActive())
                    {
                        // Drag callbacks are registered by packed slot index.
                        SpawnTogglePanel.ZombieList[index].RegisterDragCallback(null, OnEndZombieDrag, OnZombieDrag);
                    }
                    ++index;
                }
                else if (index >= SpawnTogglePanel.ZombieList.Length)
                {
                    logger.LogWarning("Cargo truck count is over the spawn slot count!! : " + truckData.PassengerType);
                }
            }

            var layoutGroup = SpawnTogglePanel.GetComponent<GridLayoutGroup>();
            if (layoutGroup != null)
            {
                // Grid fills from the lower left, so the packed slots start at the bottom of the
                // panel.
                layoutGroup.startCorner = GridLayoutGroup.Corner.LowerLeft;
            }
            else
            {
                logger.LogError("Not able to find gridlayout");
            }

            for (int i = index; i < SpawnTogglePanel.ZombieList.Length; i++)
            {
                SpawnTogglePanel.ZombieList[i].SetActive(false);
            }

            // Outside tutorials the first filled slot is preselected, so a first tap on the base
            // deploys it; otherwise nothing is selected.
            if (SpawnTogglePanel.ZombieList.Length > 0 && SpawnTogglePanel.ZombieList[0].IsActivated() && !tutorialManager.IsTutorialActive())
            {
                SelectToggleButton(SpawnTogglePanel.ZombieList[0]);
            }
            else
            {
                DeselectToggleButton();
            }

            //War Truck init
            WarTruck warTruck = worldEngine.World.GetWarTruck();
            // Ability names come from the war truck's own ability table, so only abilities the
            // truck actually has get slots.
            List<string> availableAbilities = new List<string>(warTruck.Abilities.Keys);
            // An ability without order data becomes null and is removed before the sort and
            // initialisation below.
            List<IntConstantData> availableAbilitiesData = availableAbilities.ConvertAll(abilityName => 
                {
                    var data = staticData.GetDataComponents<IntConstantData>(abilityName);
                    for (int i = 0; i < data.Count; i++)
                    {
                        if (data[i].ConstantName == DataUtil.GetUIOrderDataName())
                            return data[i];
                    }
                    
                    logger.LogWarning("Ability doesn't have a order data : " + abilityName);
                    return null;
                });
            availableAbilitiesData.RemoveAll(abilityData => abilityData == null);
            // Ascending by UI order value. With values 5 and 2 the comparator returns 3, so the
            // ability ordered 2 takes the earlier slot.
            availableAbilitiesData.Sort((abilityA, abilityB) =>
            {
                return abilityA.Value - abilityB.Value;
            });
            // Each ordered ability takes the matching slot index; abilities beyond the slot count
            // only log a warning and get no slot.
            for (int i = 0; i < availableAbilitiesData.Count; i++)
            {
                if (i < AbilitiesTogglePanel.AbilityList.Length)
                {
                    AbilitiesTogglePanel.AbilityList[i].Initialize(
                        warTruck, 
                        availableAbilitiesData[i].EntityName, 
                        OnToggleButtonClicked,
                        OnSubAbilityToggled
                     );
                    if (!tutorialManager.IsTutorialActive())
                    {
                        AbilitiesTogglePanel.AbilityList[i].RegisterDragCallback(null, OnEndAbilityDrag, OnAbilityDrag);
                    }
                }
                else
                {
                    logger.LogWarning("Ability count is over the ability slot count!! : " + availableAbilitiesData[i].EntityName);
                }
            }

            // Spare ability slots lose their ZombieCountHandler and are hidden. Their EntityName
            // stays empty, which OnAbilityAvailabilityChanged reads as not executable.
            for (int i = availableAbilitiesData.Count; i < AbilitiesTogglePanel.AbilityList.Length; i++)
            {
                ZombieCountHandler handler = AbilitiesTogglePanel.AbilityList[i].GetComponentInChildren<ZombieCountHandler>();
                GameObject.Destroy(handler);
                AbilitiesTogglePanel.AbilityList[i].SetActive(false);
            }

            // Panel size and costs are set after every slot is initialised or hidden, so they
            // reflect only the filled slots.
            AbilitiesTogglePanel.SetPanelSize();
            SetAbilityNamesAndCosts();
        }

        /// <summary>
        /// Forces a layout rebuild so slot corners are current, unions the world corners of every
        /// truck slot, hidden or not, and stretches the cancel area's upper-right offset by that
        /// size plus the extra margin. For example, a box of 200 by 80 with a margin of 30 gives an
        /// offsetMax of (230, 110).
        /// </summary>
        private void InitTransporterDragCancelArea()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(SpawnTogglePanel.transform as RectTransform);
            Vector3 minAnchor = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 maxAnchor = new Vector3(float.MinValue, float.MinValue, float.MinValue);

            for (int i = 0; i < SpawnTogglePanel.ZombieList.Length; i++)
            {
                Vector3[] corners = new Vector3[4];
                SpawnTogglePanel.ZombieList[i].RectTransform.GetWorldCorners(corners);

                for (int j = 0; j < corners.Length; j++)
                {
                    minAnchor = Vector3.Min(minAnchor, corners[j]);
                    maxAnchor = Vector3.Max(maxAnchor, corners[j]);
                }
            }

            var size = maxAnchor - minAnchor;

            TransporterDragCancelArea.offsetMax = new Vector2(size.x + TransporterDragCancelAreaExtraSize, size.y + TransporterDragCancelAreaExtraSize);

        }

        /// <summary>
        /// Same bounding-box pass over the ability slots. Here the area grows upward through
        /// offsetMax.y and leftward through a negative offsetMin.x, and the other two edges keep
        /// their current offsets.
        /// </summary>
        private void InitTruckAbilityCancelArea()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(AbilitiesTogglePanel.transform as RectTransform);
            Vector3 minAnchor = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 maxAnchor = new Vector3(float.MinValue, float.MinValue, float.MinValue);

            for (int i = 0; i < AbilitiesTogglePanel.AbilityList.Length; i++)
            {
                Vector3[] corners = new Vector3[4];
                AbilitiesTogglePanel.AbilityList[i].RectTransform.GetWorldCorners(corners);

                for (int j = 0; j < corners.Length; j++)
                {
                    minAnchor = Vector3.Min(minAnchor, corners[j]);
                    maxAnchor = Vector3.Max(maxAnchor, corners[j]);
                }
            }

            var size = maxAnchor - minAnchor;

            WarTruckAbilityDragCancelArea.offsetMax = new Vector2(
                WarTruckAbilityDragCancelArea.offsetMax.x,
                size.y + WarTruckAbilityDragCancelAreaExtraSize
             );
            WarTruckAbilityDragCancelArea.offsetMin = new Vector2(
                -size.x - WarTruckAbilityDragCancelAreaExtraSize,
                WarTruckAbilityDragCancelArea.offsetMin.y
            );
        }

        /// <summary>
        /// Fills the static HUD values: currency sliders, opponent name and defender count, timer
        /// visibility, power, the scout button and the plunderable resources. Replays delegate the
        /// currency part to ReplayUIManager.
        /// </summary>
        private void InitializeHUD()
        {
            PveRefugeeRewardUIObject.SetActive(false);
            if (!IsReplay())
            {
                userSupplyAmount = currencyManager.GetCurrencyAmount(worldEngine.AttackerUserData, Currency.Supply);
                SupplyAmountSlider.MaxAmount = currencyManager.GetCurrencyMax(worldEngine.AttackerUserData, Currency.Supply);
                SupplyAmountSlider.Amount = userSupplyAmount;
                SupplyAmountSlider.AmountText.text = userSupplyAmount.ToString("n0");

                userGasAmount = currencyManager.GetCurrencyAmount(worldEngine.AttackerUserData, Currency.Gas);
                GasAmountDisplaySlider.MaxAmount = currencyManager.GetCurrencyMax(worldEngine.AttackerUserData, Currency.Gas);
                GasAmountDisplaySlider.Amount = userGasAmount;
                GasAmountDisplaySlider.AmountText.text = userGasAmount.ToString("n0");
            }
            else
            {
                ReplayUIManager.InitializeHUD();
            }

            CombatTargetInfoUIObjects.SetActive(combatModel.IsPvp());
            PveTargetInfoUIObjects.SetActive(!combatModel.IsPvp());
            if (!combatModel.IsPvp())
            {
                // The stage is looked up by the defender's name. If it is not found, the method
                // returns early, leaving the timer, power, scout cost and resource view unset.
                StageDataComponent stageInfo = campaignManager.GetStageDataComponent(combatModel.DefenderData.Name);
                if (stageInfo == null)
                {
                    logger.LogError("Could not get StageDataComponent with name " + combatModel.DefenderData.Name);
                    return;
                }
                if (!string.IsNullOrEmpty(stageInfo.DisplayName))
                    PveNameDisplayText.text = localizationManager.GetString(stageInfo.DisplayName);
                else
                    PveNameDisplayText.text = combatModel.DefenderData.Name.Replace('_', ' ');

                PveLeftEnemyPeopleText.text = worldEngine.World.TotalOriginalDefenders.ToString();
            }
            else
            {
                NameDisplayText.text = combatModel.DefenderData.Name;
                LeftEnemyPeopleText.text = worldEngine.World.TotalOriginalDefenders.ToString();
                TrophiesDisplayText.text = combatModel.DefenderData.Trophy.ToString("n0");
                TrophyIcon.DisplayUI(combatModel.DefenderData);
            }

            // The countdown is shown only for PvP battles that are not local combats.
            TimerObject.SetActive(isPvP && !combatModel.LocalCombat);
            if (!IsReplay() && isPvP)
            {
                // Revenge attacks title the timer with the battle-ends key from the outset; other
                // PvP attacks show the starts-in key until the battle begins.
                TimerTitleText.text = localizationManager.GetString(combatModel.AttackIsRevenge ? TimerBattleStartFormat : TimerBattleReadyFormat);
                TimerValueText.color = DefaultTimerTextColor;
            }

            OnPowerAmountChange();
            // Scouting another opponent is offered only before the battle starts;
            // HidePreCombatElements removes it later.
            NextOpponentButton.gameObject.SetActive(!worldEngine.IsCombatStarted());
            CurrencyAmount scoutCost = currencyManager.GetScoutCost(userDataManager.GetLocalUserData());
            ScoutCostText.text = scoutCost.Amount.ToString("n0");

            // Taken from the timer text object itself; UpdateTimerText plays the danger pulse on
            // it.
            timerTextAnimator = TimerValueText.GetComponent<Animator>();

            UpdateResourceView(true);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// Set true by the first map choice that passes the bounds and input checks; nothing shown
        /// resets it.
        /// </summary>
        public Boolean CombatEngaged { get; private set; }


        /// <summary>
        /// True only on frames where UpdatePeopleViewMode sees a long press during the PvP
        /// pre-battle wait.
        /// </summary>
        public bool PeopleViewMode { get; private set; }

        /// <summary>
        /// Per-frame driver. It clears a stale end popup, bails out once the world or war truck is
        /// missing or the engine has finished, shows the start hint while waiting, and refreshes
        /// the shared readouts. A live fight then tracks passengers, power, the PvP timer, the
        /// plunder sliders and people view; a replay starts combat on its first frame and then
        /// shows the timer.
        /// </summary>
        public void Update()
        {
            // Runs before the early return below so the popup is removed even on the frame the
            // engine finishes.
            if (endCombatObject != null && worldEngine.GameState == WorldEngine.EngineState.Finished)
            {
                GameObject.Destroy(endCombatObject);
                endCombatObject = null;
            }

            if (worldEngine == null || worldEngine.World == null || worldEngine.World.GetWarTruck() == null || worldEngine.GameState == WorldEngine.EngineState.Finished)
                return;

            if (worldEngine.GameState == WorldEngine.EngineState.Waiting && !combatModel.IsReplay && !tutorialManager.IsTutorialActive())
            {
                EnterCombatDescriptionObject.SetActive(true);
            }

            UpdateCommonUI();

            if (!IsReplay())
            {
                WarTruck warTruck = worldEngine.World.GetWarTruck();

                // Change detection against the cached count, so the events and the availability
                // refresh run once per change rather than every frame.
                if (warTruck.PassengerZombies.Count != zombiesInWarTruck)
                {
                    zombiesInWarTruck = warTruck.PassengerZombies.Count;

                    if (ZombieCountChanged != null)
                        ZombieCountChanged.Invoke(zombiesInWarTruck);

                    if (OnWarTruckFull != null && zombiesInWarTruck >= warTruck.MaxPassengerZombies)
                        OnWarTruckFull.Invoke();

                    OnAbilityAvailabilityChanged();
                }

                // Only a drop below the cached value refreshes the power display from this loop.
                float newAmount = worldEngine.World.GetWarTruck().Power;
                if (newAmount < cachedPowerAmount)
                    OnPowerAmountChange();

                if (isPvP)
                {
                    // Before the battle, the waiting countdown is shown until its time runs out,
                    // and then the battle starts without a player action. Afterwards the battle
                    // timer updates while time remains.
                    if (!worldEngine.IsCombatStarted())
                    {
                        if (!worldEngine.WaitingTimeOver())
                        {
                            // In PvP, attack wait time.
                            TimerValueText.text = UiUtil.GetTimeStringWithStringBuilderAndTextSize(worldEngine.Objective.WaitingTimeRemaining, TimerTextFontSize);
                        }
                        else
                        {
                            StartCombat();
                        }
                    }
                    else if (worldEngine.IsCombatStarted())
                    {
                        if (worldEngine.Objective.TimeRemaining.TotalMilliseconds > 0)
                            UpdateTimerText();
                    }
                }

                // The sliders show the attacker's starting amount plus the plundered total,
                // truncated to an integer. For example, 5000 supply plus 1234.7 plundered shows
                // 6234, and when the starting supply is already at the slider maximum the plunder
                // is not added.
                float plunderedSupplyAmount = worldEngine.GetTotalPlunderedResource(Currency.Supply);
                float plunderedGasAmount = worldEngine.GetTotalPlunderedResource(Currency.Gas);
                if (plunderedSupplyAmount != cachedSupplyAmount)
                {
                    cachedSupplyAmount = plunderedSupplyAmount;

                    float showUserSupplyAmount = userSupplyAmount + (int)cachedSupplyAmount;
                    if (userSupplyAmount >= SupplyAmountSlider.MaxAmount)
                        showUserSupplyAmount = userSupplyAmount;

                    SupplyAmountSlider.Amount = showUserSupplyAmount;
                    SupplyAmountSlider.AmountText.text = showUserSupplyAmount.ToString("n0");
                }

                if (plunderedGasAmount != cachedGasAmount)
                {
                    cachedGasAmount = plunderedGasAmount;

                    float showUserGasAmount = userGasAmount + (int)cachedGasAmount;
                    if (userGasAmount > GasAmountDisplaySlider.MaxAmount)
                        showUserGasAmount = userGasAmount;

                    GasAmountDisplaySlider.Amount = showUserGasAmount;
                    GasAmountDisplaySlider.AmountText.text = showUserGasAmount.ToString("n0");
                }

                UpdatePeopleViewMode();
            }
            else
            {
                if (!worldEngine.IsCombatStarted())
                {
                    StartCombat();
                }
                UpdateTimerText();
            }
        }

        /// <summary>
        /// Shared by live fights and replays. It writes the remaining defender count into the PvP
        /// or PvE label and recomputes the score only when kills or remaining structures change.
        /// For example, 20 original defenders with 7 remaining gives 13 destroyed, and the label
        /// shows 20 - 13 = 7.
        /// </summary>
        public void UpdateCommonUI()
        {
            UpdateResourceView();

            var remainDefenders = worldEngine.GetDefendersRemaining();
            var destroyedDefenders = worldEngine.World.TotalOriginalDefenders - remainDefenders;
            var totalDefenders = worldEngine.World.TotalOriginalDefenders;
            var people = combatModel.IsPvp() ? LeftEnemyPeopleText : PveLeftEnemyPeopleText;
            if (totalDefenders > 0)
                people.text = (totalDefenders - destroyedDefenders).ToString();
            else
                people.text = "0";

            int remainStructures = worldEngine.Objective.GetRemainingStructures();
            if (destroyedDefenders != cachedEnemiesKilled || remainStructures != cachedBuildingsRemaining)
            {
                cachedEnemiesKilled = destroyedDefenders;
                cachedBuildingsRemaining = remainStructures;

                // The freshly read counts are passed in so CheckForCurrentProgress does not query
                // them again.
                CheckForCurrentProgress(remainStructures, remainDefenders);
                CombatConditionMessageUI.UpdateScoreEvent();
            }
        }

        /// <summary>
        /// Walks every structure and sums the resources still held, per entry of its contained
        /// resources, for supply, gas and the third currency, then truncates the sums to integers
        /// for the plunder panel. PvP also passes the two trophy values from the objective. In
        /// replays ReplayUIManager does the work and receives the initializing flag.
        /// </summary>
        private void UpdateResourceView(bool initializing = false)
        {
            if (!IsReplay())
            {
                var structures = worldEngine.World.GetStructures();
                float supply = 0;
                float gas = 0;
                float zchemical = 0;
                while (structures.MoveNext())
                {
                    for (int i = 0; i < structures.Current.ContainedResources.Count; i++)
                    {
                        switch (structures.Current.ContainedResources[i].Currency)
                        {
                            case Currency.Supply:
                                supply += structures.Current.GetRemainedResource(Currency.Supply);
                                break;
                            case Currency.Gas:
                                gas += structures.Current.GetRemainedResource(Currency.Gas);
                                break;
                            case Currency.ZChemical:
                                zchemical += structures.Current.GetRemainedResource(Currency.ZChemical);
                                break;
                        }
                    }
                }

                if (combatModel.IsPvp())
                {
                    PlunderableResourceUI.DisplayResourceWithTrophyPoint(
                        (int)gas, (int)supply, (int)zchemical,
                        worldEngine.Objective.GetTrophyReward(5), worldEngine.Objective.GetTrophyReward(0));
                }
                else
                {
                    PlunderableResourceUI.DisplayResourceWithoutTrophyPoint((int)gas, (int)supply, (int)zchemical);
                }
            }
            else
            {
                ReplayUIManager.UpdateResourceView(initializing);
            }
        }

        /// <summary>
        /// Turns remaining counts into destruction and kill percentages. A negative argument means
        /// it fetches that count itself, and a zero total leaves the value at 100. For example, 40
        /// structures with 10 remaining gives (int)(100 - 25) = 75.
        /// </summary>
        public void CheckForCurrentProgress(int remainStructures = -1, int remainDerfenders = -1)
        {
            int percentageDestroyed = 100;
            int percentageKilled = 100;
            int totalStructures = worldEngine.Objective.GetTotalStrucutres();

            if (remainStructures < 0)
                remainStructures = worldEngine.Objective.GetRemainingStructures();

            if (remainDerfenders < 0)
                remainDerfenders = worldEngine.GetDefendersRemaining();

            if (totalStructures > 0)
                percentageDestroyed = (int)(100 - 100.0f * remainStructures / totalStructures);

            if (worldEngine.World.TotalOriginalDefenders > 0)
                percentageKilled = (int)(100 - 100.0f * remainDerfenders / worldEngine.World.TotalOriginalDefenders);

            CombatConditionMessageUI.UpdateCombatPoint(percentageDestroyed, percentageKilled);
        }

        public void ToggleWorldSpeed()
        {
            simManager.ToggleWorldSpeed();
        }

        /// <summary>
        /// Adds the end event to the replay only for live PvP, then ends the simulation with true.
        /// </summary>
        private void EndCombat()
        {
            if (!IsReplay() && combatModel.IsPvp())
            {
                worldEngine.RecordingReplayData.AddEndCombatEvent();
            }
            simManager.EndCombat(true);
        }

        /// <summary>
        /// Asks for confirmation only in a live fight that has started; before the first action, or
        /// in a replay, it ends at once. PvP with zero win conditions met uses the losing text.
        /// leavingScene is set before the popup opens, so cancelling must clear it again.
        /// </summary>
        public void OnEndCombat()
        {
            if (leavingScene)
                return;

            leavingScene = true;
            if (!combatModel.IsReplay && worldEngine.IsCombatStarted())
            {
                string popupDesc = null;
                int star = worldEngine.Objective.GetWinConditionsMet();

                if (combatModel.IsPvp())
                {
                    if (star > 0)
                    {
                        popupDesc = localizationManager.GetString(EndBattlePopupDescription);
                    }
                    else
                    {
                        popupDesc = localizationManager.GetString(EndLosingBattlePopupDescription);
                    }
                }
                else
                {
                    popupDesc = localizationManager.GetString(EndBattlePopupDescription);
                }

                var popup = GlobalManager.Instance.CreateAlertPopup();
                popup.InitializeCancel(EndCombat, OnCancelEndCombat, popupDesc);

                endCombatObject = popup.gameObject;
            }
            else
            {
                EndCombat();
            }
        }

        void OnCancelEndCombat()
        {
            leavingScene = false;
        }

        /// <summary>
        /// First payment pass with FakePurchase set. Its success marks the scene as leaving,
        /// records the scout spend for tracking, queues FetchOpponentAndPreview as a step to run
        /// before the scene change, and loads the mission scene.
        /// </summary>
        public void PreviewNextOpponent()
        {
            if (leavingScene)
                return;

            PaymentContent paymentContent = new PaymentContent();
            paymentContent.InitializeData(userDataManager.GetLocalUserData(), currencyManager.GetScoutCost(userDataManager.GetLocalUserData()));
            paymentContent.FakePurchase = true;
            paymentContent.OnSucessCallback = () => 
            {
                leavingScene = true;
                CurrencyAmount scoutCost = currencyManager.GetScoutCost(userDataManager.GetLocalUserData());
                TrackingEventListener.Instance.PushForResourceSpent(userDataManager.GetLocalUserData(), scoutCost.Currency, scoutCost.Amount, "Scout", false);
                GoogleAnalyticsManager.Instance.PushForResourceSpent(userDataManager.GetLocalUserData(), scoutCost.Currency, scoutCost.Amount, "Scout", false);
                sceneNavigationManager.PreSceneChangeActions.Enqueue(FetchOpponentAndPreview);
                sceneNavigationManager.LoadScene(Scene.Mission);
            };
            paymentContent.StartPayment();
        }

        /// <summary>
        /// Requests a random opponent. Success continues to NotifyPreloadStepComplete and failure
        /// falls back to GoBack.
        /// </summary>
        private void FetchOpponentAndPreview()
        {
            pvpManager.PreviewRandomOpponent(NotifyPreloadStepComplete, GoBack);
            TrackingEventListener.Instance.PushForScout(userDataManager.GetLocalUserData(), "Preview");
            GoogleAnalyticsManager.Instance.PushForScout(userDataManager.GetLocalUserData(), "Preview");
        }

        /// <summary>
        /// Replays end with true. Otherwise the fight ends with false and the pending pre-scene
        /// step is marked complete so navigation is not left waiting.
        /// </summary>
        public void GoBack()
        {
            if (combatModel.IsReplay)
            {
                simManager.EndCombat(true);
            }
            else
            {
                simManager.EndCombat(false);
                sceneNavigationManager.NotifyPreSceneChangeStepComplete();
            }
        }

        /// <summary>
        /// Second payment pass after the opponent has been found, run with
        /// PurchaseStraightWithoutWarning set. Only its success completes the pre-scene step, and a
        /// diamond exchange during it is reported through TrackingForResourceExchange.
        /// </summary>
        private void NotifyPreloadStepComplete()
        {
            PaymentContent paymentContent = new PaymentContent();
            paymentContent.InitializeData(userDataManager.GetLocalUserData(), currencyManager.GetScoutCost(userDataManager.GetLocalUserData()));
            paymentContent.PurchaseStraightWithoutWarning = true;
            paymentContent.OnSucessCallback = () =>
                sceneNavigationManager.NotifyPreSceneChangeStepComplete();
            paymentContent.OnDiamondExchangeTracking = TrackingForResourceExchange;
            paymentContent.StartPayment();
        }

        private void TrackingForResourceExchange(CurrencyAmount diamondAmount, Currency exchangeTarget)
        {
            // The "Scouting - {0}" text is passed as it stands, with no value formatted into it
            // here.
            TrackingEventListener.Instance.PushForDiamondSpent(userDataManager.GetLocalUserData(), diamondAmount.Amount, "Scouting - {0}", "Not enough Resource");
            GoogleAnalyticsManager.Instance.PushForDiamondSpent(userDataManager.GetLocalUserData(), diamondAmount.Amount, "Scouting - {0}", "Not enough Resource");
        }


        /// <summary>
        /// Switches the canvas to replay mode: the defender label and replay controls show, the
        /// live controls hide, and map input is blocked through disableCombatInput.
        /// </summary>
        public void SetReplayMode()
        {
            DefenderTextObject.SetActive(IsReplay());
            CombatUIObjects.SetActive(!IsReplay());
            ReplayUIObjects.SetActive(IsReplay());
            PveTargetInfoUIObjects.SetActive(!IsReplay());

            HidePreCombatElements();
            ShowCombatElements();
            disableCombatInput = true;
        }

        #region HUD
        /// <summary>
        /// Refreshes the power readout from the war truck, playing the collect animation only when
        /// power rose above the cached value, and then recomputes which abilities can be used.
        /// </summary>
        public void OnPowerAmountChange()
        {
            float newAmount = worldEngine.World.GetWarTruck().Power;
            if (newAmount > cachedPowerAmount)
                PowerIconAnimation.SetTrigger(AnimatorTriggerDiamondName);
            cachedPowerAmount = newAmount;
            PowerDisplayText.text = cachedPowerAmount.ToString();

            OnAbilityAvailabilityChanged();
        }

        /// <summary>
        /// Re-enables every ability slot and colours it by whether its ability can execute now; a
        /// slot with no EntityName counts as unavailable. Each available catapult-type ability
        /// fires OnEnoughPower again on every call.
        /// </summary>
        public void OnAbilityAvailabilityChanged()
        {
            WarTruck warTruck = worldEngine.World.GetWarTruck();
            for (int i = 0; i < AbilitiesTogglePanel.AbilityList.Length; i++)
            {
                WarTruckAbilityToggleUI abilityToggle = AbilitiesTogglePanel.AbilityList[i];
                bool hasEnough = !string.IsNullOrEmpty(abilityToggle.EntityName) && warTruck.Abilities[abilityToggle.EntityName].CanExecute() == WarTruckAbility.AbilityExecuteState.OK;
                abilityToggle.SetToggleState(true);
                abilityToggle.SetColorState(hasEnough);

                if (hasEnough)
                {
                    if (OnEnoughPower != null && warTruck.Abilities[abilityToggle.EntityName].CanExecute() == WarTruckAbility.AbilityExecuteState.OK && DataUtil.GetAbilityDataFromName(abilityToggle.EntityName) == WarTruckAbility.AbilityType.ZombieCatapult)
                    {
                        OnEnoughPower.Invoke();
                    }
                    if (OnOutOfPower != null && warTruck.Abilities[abilityToggle.EntityName].CanExecute() != WarTruckAbility.AbilityExecuteState.OK && DataUtil.GetAbilityDataFromName(abilityToggle.EntityName) == WarTruckAbility.AbilityType.ZombieCatapult)
                    {
                        OnOutOfPower.Invoke();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// No-op until an EnvironmentHandler has been assigned.
        /// </summary>
        private void HighlightTownInside(bool highlight)
        {
            if (EnvironmentHandler != null)
            {
                EnvironmentHandler.InsideHighlight.SetActive(highlight);
            }
        }

        /// <summary>
        /// Starts the battle, with the engine started last so the UI, the PvP shield penalty, the
        /// match start and replay recording are in place first. Replays instead let ReplayUIManager
        /// start its own playback view.
        /// </summary>
        private void StartCombat()
        {
            audioManager.StopAll();
            combatAudioManager.PlayBattleOpponentBGM();

            HidePreCombatElements();
            ShowCombatElements();

            if (!IsReplay() && combatModel.IsPvp())
            {
                CheckUserShield();
                pvpManager.StartPvpMatch();
                CheckPvpCombatStartTasks();
            }
            else if (IsReplay())
            {
                ReplayUIManager.StartCombat();
            }
            worldEngine.StartCombat();
        }

        private void HidePreCombatElements()
        {
            EnterCombatDescriptionObject.SetActive(false);
            NextOpponentButton.gameObject.SetActive(false);
        }

        private void ShowCombatElements()
        {
            CombatConditionMessageUI.gameObject.SetActive(true);
        }

        #region Drag & Drop + Tap
        /// <summary>
        /// Public entry for map taps. Presses held at least EnterScoutModeTime are ignored here,
        /// because UpdatePeopleViewMode treats those as long presses.
        /// </summary>
        public void HandleLocationChosen(Vector3 hitPoint)
        {
            var inputTime = InputManager.GetInputTime();
            if (inputTime < EnterScoutModeTime)
            {
                HandleLocationChosen(hitPoint, true);
            }
        }

        /// <summary>
        /// Handles one chosen map point. Points in the far quarter of either axis are ignored, as
        /// are points past the middle of one axis while level with or inside the base on the other.
        /// With a world 100 wide, x = 80 is rejected, and x = 60 is rejected when z is at or beyond
        /// the base corner. The first accepted choice starts the battle, then the point moves the
        /// war truck, deploys the selected truck or casts the selected ability.
        /// </summary>
        private void HandleLocationChosen(Vector3 hitPoint, bool warTruckMove)
        {
            if (hitPoint.x > worldEngine.World.SizeX * 0.75f || hitPoint.z > worldEngine.World.SizeY * 0.75f)
                return;

            if ((hitPoint.x > worldEngine.World.SizeX * 0.5f && hitPoint.z >= buildingMinPoint.z) ||
                (hitPoint.z > worldEngine.World.SizeY * 0.5f && hitPoint.x >= buildingMinPoint.x))
                return;

            if (disableCombatInput)
                return;

            CombatEngaged = true;

            if (!worldEngine.IsCombatStarted())
            {
                StartCombat();
            }

            if (!combatModel.IsPvp() && EnterCombatDescriptionObject.activeSelf)
            {
                EnterCombatDescriptionObject.SetActive(false);
            }

            Vector3 newHitPoint = hitPoint;
            newHitPoint.y = 0.0f;

            // Mutes the tap sound while this choice changes toggles, and a coroutine on
            // taskManager unmutes it after DelayUnmuteTapIcon.
            muteTap = true;
            taskManager.StartCoroutine(UnmuteTap());

            // Outside the base only a tap moves the war truck. Drag drops pass warTruckMove false,
            // so a drop there does nothing except the touch effect.
            if (newHitPoint.x < buildingMinPoint.x || newHitPoint.z < buildingMinPoint.z)
            {
                if (warTruckMove)
                {
                    worldEngine.MoveWarTruckToLocation(hitPoint.Vec2());
                    if (combatModel.IsPvp())
                    {
                        worldEngine.RecordingReplayData.AddMovingWarTruckEvent(hitPoint.Vec2());
                    }
                }
            }
            else if (selectedToggle != null && selectedToggle.IsSpawnToggle)
            {
                ZombieSpawnToggleUI zombieSpawnToggle = (ZombieSpawnToggleUI)selectedToggle;
                DeployCargoTruck(zombieSpawnToggle, hitPoint.Vec2());
            }
            else if (selectedToggle != null && !selectedToggle.IsSpawnToggle)
            {
                DoWarTruckAbility(selectedToggle.EntityName, hitPoint);
            }
            ShowGroundTouchEffect(newHitPoint);
        }

        /// <summary>
        /// Spawns the slot's truck at the point. If the engine refuses, it returns with the
        /// selection unchanged. On success the slot's skill button is shown but not clickable, the
        /// deploy is recorded and sent as a command, the slot is disabled, and selection moves on
        /// to the next slot.
        /// </summary>
        private void DeployCargoTruck(ZombieSpawnToggleUI spawnToggle, Vec2 position)
        {
            {
                bool executed = worldEngine.ZombieManager.ExecuteSpawnZombieTruck(spawnToggle.TruckId, position);

                if (!executed)
                    return;

                spawnToggle.SkillButton.gameObject.SetActive(true);
                spawnToggle.SkillButton.interactable = false;
                if (combatModel.IsPvp())
                {
                    worldEngine.RecordingReplayData.AddCagoTruckRushEvent(position, spawnToggle.TruckId);
                }

                var command = new DeployedTransporterCommand(spawnToggle.TruckId);
                command.Send();
            }
            spawnToggle.SetToggleState(false);

            var shouldContinue = false;
            CombatSlotToggle nextEnableSlot = null;
            var selectedIdx = -1;
            // Finds the deployed slot's index by truck id, so the search for the next slot starts
            // right after it.
            for (int i = 0; i < SpawnTogglePanel.ZombieList.Length; i++)
            {
                var spawnUnitSlot = SpawnTogglePanel.ZombieList[i];
                if (spawnToggle.TruckId == spawnUnitSlot.TruckId)
                {
                    selectedIdx = i;
                    break;
                }
            }

            if (selectedIdx != -1)
            {
                // Round-robin search for the next slot that is active and enabled. With 4 slots
                // and the deployed one at index 1, it checks 2, 3 and then 0, and stops on the
                // first match. With a single slot, r equals the deployed index at once and the
                // loop is skipped.
                var r = (selectedIdx + 1) % SpawnTogglePanel.ZombieList.Length;

                while (r != selectedIdx && nextEnableSlot == null)
                {
                    var nextSlot = SpawnTogglePanel.ZombieList[r];
                    if (nextSlot.IsActivated() && nextSlot.IsEnable())
                    {
                        nextEnableSlot = nextSlot;
                        SelectToggleButton(nextSlot);
                        shouldContinue = true;
                    }
                    r = (r + 1) % SpawnTogglePanel.ZombieList.Length;
                }
            }

            // shouldContinue and nextEnableSlot are set together, so when no next slot is found
            // the indicators are hidden, selection is cleared and the "all deployed" notice
            // appears together.
            if (!shouldContinue)
            {
                HideCargoTruckIndicators();
            }

            if (nextEnableSlot == null)
            {
                DeselectToggleButton();
                gameNotificationManager.ShowMessage(localizationManager.GetString(NoMoreTrucksMessage), GameNotificationManager.InGameMessageType.Notice, 1f);
            }
        }

        /// <summary>
        /// When the toggle's colour scaler is not turned on, the ability is executed and, on
        /// success, costs are refreshed and live PvP records the cast. Otherwise CanExecute picks
        /// the alert text, and any state other than insufficient power or no zombies throws.
        /// </summary>
        private void DoWarTruckAbility(string entityName, Vector3 point)
        {
            if (!selectedToggle.ToggleColorScaler.IsTurnedOn)
            {
                bool success = worldEngine.DoWarTruckAbility(selectedToggle.EntityName, point.Vec2());

                if (success)
                {
                    SetAbilityNamesAndCosts();
                    if (combatModel.IsPvp())
                    {
                        worldEngine.RecordingReplayData.AddWarTruckActionEvent(point.Vec2(), selectedToggle.EntityName);
                    }
                }
            }
            else
            {
                switch (worldEngine.World.GetWarTruck().Abilities[entityName].CanExecute())
                {
                    case WarTruckAbility.AbilityExecuteState.InsufficientPower:
                        gameNotificationManager.ShowMessage(localizationManager.GetString(InsufficientAbilityPowerMessage), GameNotificationManager.InGameMessageType.Alert, 0f);
                        break;
                    case WarTruckAbility.AbilityExecuteState.NoZombiesInWarTruck:
                        gameNotificationManager.ShowMessage(localizationManager.GetString(NoZombiesOnCatapultMessage), GameNotificationManager.InGameMessageType.Alert, 0f);
                        break;
                    default:
                        throw new Exception("Unhandled war truck ability execute state");
                }
            }
        }

        public string GetSelectedAbility()
        {
            if (selectedToggle != null && !selectedToggle.IsSpawnToggle)
                return selectedToggle.EntityName;
            else
                return null;
        }

        /// <summary>
        /// Returns the selected truck's id, or null when nothing is selected or the selection is an
        /// ability.
        /// </summary>
        public string GetSelectedUnit()
        {
            if (selectedToggle != null && selectedToggle.IsSpawnToggle)
                return ((ZombieSpawnToggleUI)selectedToggle).TruckId;
            else
                return null;
        }

        /// <summary>
        /// Shows lane indicators for the first slot only, and only when it is filled and active.
        /// </summary>
        public void ShowCargoTruckIndicators()
        {
            if (SpawnTogglePanel.ZombieList.Length > 0 && !string.IsNullOrEmpty(SpawnTogglePanel.ZombieList[0].EntityName) && SpawnTogglePanel.ZombieList[0].IsActivated())
            {
                ShowAttackIndicator(SpawnTogglePanel.ZombieList[0]);
            }
        }

        public void DisableAllButtons()
        {
            for (int i = 0; i < AbilitiesTogglePanel.AbilityList.Length; ++i)
            {
                AbilitiesTogglePanel.AbilityList[i].SetToggleState(false);
            }
            for (int i = 0; i < SpawnTogglePanel.ZombieList.Length; i++)
            {
                ZombieSpawnToggleUI spawn = SpawnTogglePanel.ZombieList[i];
                spawn.SetToggleState(false);
            }
        }

        /// <summary>
        /// Ability slots are re-enabled through the availability check. A truck slot is re-enabled
        /// only when its truck is not present in the world and its stored data still has
        /// passengers.
        /// </summary>
        public void EnableUsableButtons()
        {
            OnAbilityAvailabilityChanged();
            for (int i = 0; i < SpawnTogglePanel.ZombieList.Length; i++)
            {
                ZombieSpawnToggleUI spawn = SpawnTogglePanel.ZombieList[i];
                if (!string.IsNullOrEmpty(spawn.TruckId))
                {
                    spawn.SetToggleState(worldEngine.GetWorldObjectFromId(spawn.TruckId) == null && cargoTruckManager.GetTruckFromId(userDataManager.GetLocalUserData(), spawn.TruckId).PassengerCount != 0);
                }
            }
        }

        /// <summary>
        /// Refreshes the displayed cost of every active ability slot after a cast, since the war
        /// truck's costs can change once it is used.
        /// </summary>
        private void SetAbilityNamesAndCosts()
        {
            WarTruck warTruck = worldEngine.World.GetWarTruck();
            for (int i = 0; i < AbilitiesTogglePanel.AbilityList.Length; i++)
            {
                WarTruckAbilityToggleUI abilityToggle = AbilitiesTogglePanel.AbilityList[i];
                if (abilityToggle.IsActivated())
                {
                    abilityToggle.UpdateAbilityCost(warTruck);
                }
            }
        }

        /// <summary>
        /// A toggle switched on becomes the selection. Switching off the current selection clears
        /// it, and switching off any other toggle changes nothing.
        /// </summary>
        public void OnToggleButtonClicked(CombatSlotToggle toggleButton, bool toggle)
        {
            if (!muteTap)
            {
                audioManager.PlayOneShot(CustomAudioSource.Type.Effect, AudioDataType.Tap_Icon);
            }

            if (toggleButton == selectedToggle && !toggle)
                DeselectToggleButton();
            else if (toggle)
                SelectToggleButton(toggleButton);
        }

        /// <summary>
        /// Applied to the engine straight away. The replay records the change only once a PvP
        /// battle has started, since the state at start is captured by CheckPvpCombatStartTasks.
        /// </summary>
        public void OnSubAbilityToggled(WarTruckSubAbilityData subAbilityData, bool toggle)
        {
            worldEngine.DoWarTruckSubAbility(subAbilityData.EntityName, toggle);
            if (worldEngine.IsCombatStarted() && combatModel.IsPvp())
            {
                worldEngine.RecordingReplayData.AddWarTruckSubActionEvent(toggle, subAbilityData.EntityName);
            }
        }

        /// <summary>
        /// Records the selection, turns its toggle on, and updates the map indicators and the start
        /// hint to match the kind of slot.
        /// </summary>
        void SelectToggleButton(CombatSlotToggle toggleButton)
        {
            selectedToggle = toggleButton;
            selectedToggle.ToggleOn(true);

            ShowAttackIndicator(toggleButton);
            ShowCombatDescription(toggleButton);
        }

        /// <summary>
        /// Trucks whose passengers fly to a position highlight the base interior. Ground trucks
        /// clear that highlight and show lane indicators when an environment exists, and abilities
        /// highlight the interior.
        /// </summary>
        private void ShowAttackIndicator(CombatSlotToggle toggleButton)
        {
            ZombieSpawnToggleUI spawnToggle = toggleButton as ZombieSpawnToggleUI;
            if (spawnToggle != null)
            {
                PawnControllerData pawnController = staticData.GetFirstDataComponent<PawnControllerData>(spawnToggle.EntityName);
                if (pawnController.Priorities.Contains(PawnBehaviour.Priority.FlyToPosition))
                {
                    HighlightTownInside(true);
                }
                else
                {
                    HighlightTownInside(false);
                    if (EnvironmentHandler != null)
                    {
                        EnvironmentHandler.ShowCargoTruckIndicators(staticData, spawnToggle.TruckName, spawnToggle.TruckId, cargoTruckFollowThroughDistance);
                    }
                }
            }
            else
            {
                HighlightTownInside(true);
            }
        }

        private void ShowCombatDescription(CombatSlotToggle toggleButton)
        {
            ZombieSpawnToggleUI spawnToggle = toggleButton as ZombieSpawnToggleUI;
            if (spawnToggle != null)
            {
                EnterCombatDescriptionText.SetText(localizationManager.GetString(HowToStartWithCargoTruckMessage));
            }
            else
            {
                EnterCombatDescriptionText.SetText(localizationManager.GetString(HowToStartWithAbilityMessage));
            }
        }

        /// <summary>
        /// Clears the selection and every map indicator; calling it with nothing selected does
        /// nothing.
        /// </summary>
        public void DeselectToggleButton()
        {
            if (selectedToggle != null)
            {
                selectedToggle.ToggleOn(false);
                selectedToggle = null;

                HighlightTownInside(false);
                HideCargoTruckIndicators();

            }
        }

        private void HideCargoTruckIndicators()
        {
            if (EnvironmentHandler != null)
            {
                EnvironmentHandler.HideCargoTruckIndicators();
            }
        }
        #endregion

        /// <summary>
        /// Losing focus destroys any drag clone, so a drag end delivered after focus returns finds
        /// no clone and is treated as cancelled.
        /// </summary>
        void OnApplicationFocus(bool focusStatus)
        {
            if (!focusStatus)
            {
                if (draggingAbilityToggleObject != null)
                {
                    Destroy(draggingAbilityToggleObject);
                    draggingAbilityToggleObject = null;
                }

                if (draggingZombieToggleObject != null)
                {
                    Destroy(draggingZombieToggleObject);
                    draggingZombieToggleObject = null;
                }
            }
        }

        #region Drag
        /// <summary>
        /// Ends an ability drag. The radius ring and every structure highlight are cleared. A drag
        /// that still had its clone and was released outside the ability cancel area raycasts the
        /// release point and casts there through HandleLocationChosen with no truck move, with the
        /// tap sound muted for the duration.
        /// </summary>
        private void OnEndAbilityDrag(PointerEventData eventData, CombatSlotToggle toggle)
        {
            RadiusIndicatorObject.Hide();

            bool validAbility = draggingAbilityToggleObject != null;
            if (draggingAbilityToggleObject != null)
            {
                Destroy(draggingAbilityToggleObject);
                if (targetedStructures != null)
                {
                    for (int i = 0; i < targetedStructures.Count; i++)
                    {
                        targetedStructures[i].GetHighlighter().SetHighlighted(false);
                    }
                    targetedStructures.Clear();
                }
            }

            if (validAbility)
            {
                muteTap = true;
                if (!UiUtil.CheckCameraRenderUIValid(eventData.position, WarTruckAbilityDragCancelArea, UICamera))
                {
                    RaycastHit[] hitInfo = InputManager.GetRaycastHits((Vector3)eventData.position);
                    if (hitInfo.Length > 0)
                    {
                        HandleLocationChosen(hitInfo[0].point, false);
                    }
                }
                muteTap = false;
            }
        }

        /// <summary>
        /// Per drag step. The first step measures the cancel areas and creates a canvas clone of
        /// the slot that follows the pointer, selecting the real slot. Over the cancel area the
        /// clone shows and the ring hides; over the map the clone hides and the ring follows the
        /// raycast hit, sized from the ability data.
        /// </summary>
        private void OnAbilityDrag(PointerEventData eventData, CombatSlotToggle toggle, WarTruckAbilityData abilityData, WeaponData weaponData)
        {
            if (!isCancelAreaInitialized)
            {
                isCancelAreaInitialized = true;
                InitTransporterDragCancelArea();
                InitTruckAbilityCancelArea();
            }
            if (draggingAbilityToggleObject == null)
            {
                draggingAbilityToggleObject = toggle.CreateInstantiate();
                draggingAbilityToggleObject.transform.SetParent(CombatUICanvasObject.transform);

                var toggleUI = draggingAbilityToggleObject.GetComponent<WarTruckAbilityToggleUI>();
                toggleUI.InitializeToggleEvent();

                toggleUI.ToggleOn(true);
                toggle.ToggleOn(false);
                SelectToggleButton(toggle);
            }
            var pos = UICamera.ScreenToWorldPoint(eventData.position);
            pos.z = 0;
            draggingAbilityToggleObject.transform.position = pos;
            if (UiUtil.CheckCameraRenderUIValid(eventData.position, WarTruckAbilityDragCancelArea, UICamera))
            {
                if (!draggingAbilityToggleObject.activeSelf)
                    draggingAbilityToggleObject.SetActive(true);

                RadiusIndicatorObject.Hide();
            }
            else
            {
                if (draggingAbilityToggleObject.activeSelf)
                {
                    draggingAbilityToggleObject.SetActive(false);
                }

                var hitInfo = InputManager.GetRaycastHits((Vector3)eventData.position);
                if (hitInfo.Length == 0)
                    return;

                var position = RadiusIndicatorObject.transform.position;
                position.x = hitInfo[0].point.x;
                position.z = hitInfo[0].point.z;
                RadiusIndicatorObject.transform.position = position;

                float rangeIndicatorSize = abilityData.AreaOfEffectRadius;

                bool useSingleCell = false;

                // An ability with zero duration and zero area behaves like a single shot, so the
                // ring uses the weapon's splash radius. If the size is still zero, the ring is
                // drawn at size 1 and only the single grid cell under it is targeted.
                bool isUnitAbility = Mathf.Approximately(abilityData.Duration, 0) && Mathf.Approximately(abilityData.AreaOfEffectRadius, 0);
                if (isUnitAbility)
                {
                    rangeIndicatorSize = weaponData.AreaDamageRadius;
                }

                if (Mathf.Approximately(rangeIndicatorSize, 0))
                {
                    rangeIndicatorSize = 1f;
                    useSingleCell = true;
                }

                RadiusIndicatorObject.Show();
                RadiusIndicatorObject.SetSize(rangeIndicatorSize);

                if (radiusIndicatorRenderer == null)
                {
                    radiusIndicatorRenderer = RadiusIndicatorObject.GetComponentInChildren<Renderer>();
                }

                //change radius color (Can Skill use?)
                if (position.x < buildingMinPoint.x || position.z < buildingMinPoint.z ||
                    (position.x > worldEngine.World.SizeX * 0.5f && position.z >= buildingMinPoint.z) ||
                    (position.z > worldEngine.World.SizeY * 0.5f && position.x >= buildingMinPoint.x))
                {
                    // Red marks spots where a drop would not cast: outside the base corner, or in
                    // the regions HandleLocationChosen rejects past the map's middle.
                    radiusIndicatorRenderer.material.color = new Color(1, 0, 0);
                }
                else
                {
                    radiusIndicatorRenderer.material.color = new Color(1, 1, 1);
                    if (isUnitAbility)
                    {
                        // Highlights are updated by difference. Newly covered structures are
                        // switched on and added, then any previous target missing from this step's
                        // list is switched off and removed. For example, targets {A, B} and a new
                        // area over {B, C} switch C on and A off.
                        var structures = worldEngine.GetStructuresInArea(position.Vec2(), rangeIndicatorSize);

                        var structurePhysicalObjects = new List<PhysicalObject>();
                        for (int i = 0; i < structures.Count; i++)
                        {
                            var structure = structures[i];

                            var physicalObject = simulationManager.GetPhysicalObjectForWorldObject(structure);

                            // 1. A new obj which would be in the effect
                            if (!targetedStructures.Contains(physicalObject))
                            {
                                targetedStructures.Add(physicalObject);
                                physicalObject.GetHighlighter().SetHighlighted(true);
                            }


                            structurePhysicalObjects.Add(physicalObject);
                        }

                        // 2. Previous obj which would not be in the effect
                        for (int i = targetedStructures.Count - 1; i >= 0; i--)
                        {
                            var structure = targetedStructures[i];
                            if (!structurePhysicalObjects.Contains(structure))
                            {
                                structure.GetHighlighter().SetHighlighted(false);
                                targetedStructures.RemoveAt(i);
                            }
                        }
                    }
                    else if (useSingleCell)
                    {
                        // Single-cell aim uses the structure occupying the cell under the ring.
                        // The highlight is reset only when that object changes or is missing, and
                        // nature and wall structures are never highlighted.
                        var gridSquare = worldEngine.World.NavGrid.GetGridSquareContainingPosition(position.Vec2());
                        var structure = gridSquare.OccupyingStructure;

                        var physicalObject = simulationManager.GetPhysicalObjectForWorldObject(structure);
                        if (physicalObject == null || !targetedStructures.Contains(physicalObject))
                        {
                            ClearTargetedStructures();

                            // No highlights on trees or walls
                            if (physicalObject != null && !structure.HasAnyTag(StructureTag.Nature,
                                                                                StructureTag.Wall))
                            {
                                targetedStructures.Add(physicalObject);
                                physicalObject.GetHighlighter().SetHighlighted(true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ends a truck drag. A valid drop outside the cancel area inside the base deploys at the
        /// hit point. A drop outside the base, with no airborne preview showing, is snapped onto
        /// the nearer base edge and deployed there, while an airborne drop outside the base deploys
        /// nothing.
        /// </summary>
        private void OnEndZombieDrag(PointerEventData eventData, CombatSlotToggle toggle)
        {
            if (cargoTruckPreviewParent != null)
            {
                cargoTruckPreviewParent.SetActive(false);
            }

            var validDeploy = draggingZombieToggleObject != null;
            if (draggingZombieToggleObject != null)
            {
                Destroy(draggingZombieToggleObject);
            }

            if (validDeploy)
            {
                muteTap = true;
                if (!UiUtil.CheckCameraRenderUIValid(eventData.position, TransporterDragCancelArea, UICamera))
                {
                    RaycastHit[] hitInfo = InputManager.GetRaycastHits((Vector3)eventData.position);
                    if (hitInfo.Length > 0)
                    {
                        Vec2 smallStep = Vec2.one;
                        Vec2 buildingMin = worldEngine.GetBuildingMinPoint() + smallStep;
                        Vec2 wallMinPosition = worldEngine.GetWallMinPoint();

                        if (hitInfo[0].point.x > buildingMin.x && hitInfo[0].point.z > buildingMin.y)
                        {
                            HandleLocationChosen(hitInfo[0].point, false);
                        }
                        else if (!AirborneDeployPreview.activeSelf)
                        {
                            // Chooses the lane axis by which base edge is closer. With a base
                            // corner of (21, 21) and a hit at (5, 18), |18 - 21| = 3 is less than
                            // |5 - 21| = 16, so the vertical line is used and the point becomes x
                            // = 21 with z = max(18, wall minimum z + 0.5).
                            bool useVerticalLine = Math.Abs(hitInfo[0].point.z - buildingMin.y) < Math.Abs(hitInfo[0].point.x - buildingMin.x);
                            float cargoTruckSpawnFudge = .5f;
                            Vector3 deployPoint;
                            if (useVerticalLine)
                            {
                                deployPoint = new Vector3(Math.Max(hitInfo[0].point.x, buildingMin.x),
                                                          0,
                                                          Math.Max(hitInfo[0].point.z, wallMinPosition.y + cargoTruckSpawnFudge));
                            }
                            else
                            {
                                deployPoint = new Vector3(Math.Max(hitInfo[0].point.x, wallMinPosition.x + cargoTruckSpawnFudge),
                                                          0,
                                                          Math.Max(hitInfo[0].point.z, buildingMin.y));
                            }
                            HandleLocationChosen(deployPoint, false);
                        }
                    }
                }
                muteTap = false;
            }
            AirborneDeployPreview.SetActive(false);
        }

        /// <summary>
        /// Per truck drag step. It measures the cancel areas on the first step, hides the map
        /// previews over the cancel area, and creates a canvas clone that follows the pointer. Over
        /// the map, trucks whose passengers fly to a position get the airborne marker, and others
        /// get the lane preview.
        /// </summary>
        void OnZombieDrag(PointerEventData eventData, CombatSlotToggle toggle, string truckName)
        {
            if (!isCancelAreaInitialized)
            {
                isCancelAreaInitialized = true;
                InitTransporterDragCancelArea();
                InitTruckAbilityCancelArea();
            }
            var zombieToggleUI = (ZombieSpawnToggleUI)toggle;

            if (UiUtil.CheckCameraRenderUIValid(eventData.position, TransporterDragCancelArea, UICamera))
            {
                if (cargoTruckPreviewParent != null)
                {
                    cargoTruckPreviewParent.SetActive(false);
                }
                AirborneDeployPreview.SetActive(false);
            }

            if (draggingZombieToggleObject == null)
            {
                draggingZombieToggleObject = Instantiate(toggle.gameObject);
                draggingZombieToggleObject.transform.SetParent(CombatUICanvasObject.transform);

                var toggleUI = draggingZombieToggleObject.GetComponent<ZombieSpawnToggleUI>();
                toggleUI.InitializeToggleEvent();

                toggleUI.ToggleOn(true);
                toggle.ToggleOn(false);
                SelectToggleButton(toggle);
            }

            var pos = UICamera.ScreenToWorldPoint(eventData.position);
            pos.z = 0;
            draggingZombieToggleObject.transform.position = pos;
            if (UiUtil.CheckCameraRenderUIValid(eventData.position, TransporterDragCancelArea, UICamera))
            {
                if (!draggingZombieToggleObject.activeSelf)
                    draggingZombieToggleObject.SetActive(true);
            }
            else
            {
                if (draggingZombieToggleObject.activeSelf)
                {
                    draggingZombieToggleObject.SetActive(false);
                }

                var hitInfo = InputManager.GetRaycastHits((Vector3)eventData.position);
                if (hitInfo.Length == 0)
                    return;


                Vector3 rayCastHit = hitInfo[0].point;

                var cargoData = cargoTruckManager.GetTruckFromId(worldEngine.AttackerUserData, zombieToggleUI.TruckId);
                var passengerPawnController = staticData.GetFirstDataComponent<PawnControllerData>(cargoData.PassengerType, false);
                if (passengerPawnController.Priorities.Contains(PawnBehaviour.Priority.FlyToPosition))
                {
                    UpdateAirborneDeployPreview(rayCastHit);
                }
                else
                {
                    UpdateCargoTruckPreview(zombieToggleUI, cargoData, rayCastHit);
                }
            }
        }

        /// <summary>
        /// Shows the lane a dragged truck would take. The first block rebinds passengers when the
        /// id changes but the model stays. A missing or mismatched model builds the track tiles
        /// once, starts one asset load and returns until it arrives. Otherwise the point is snapped
        /// onto a lane through the west or south wall, the stopping distance comes from the wall's
        /// remaining health against the truck's damage, and the run is clipped at the first
        /// blocking structure.
        /// </summary>
        void UpdateCargoTruckPreview(ZombieSpawnToggleUI zombieToggleUI, CargoTruckUserData truckUserData, Vector3 hitPoint)
        {
            if (cargoTruckPreviewObject != null && truckUserData.Id != previewTruckId)
            {
                var passengerController = cargoTruckPreviewObject.GetComponentInChildren<CargoTruckPassengerController>();
                passengerController.SetTruckData(truckUserData, worldEngine.AttackerUserData, true);
                passengerController.Update();
                previewTruckId = truckUserData.Id;
            }

            if (cargoTruckPreviewObject == null || previewTruckName != zombieToggleUI.TruckName)
            {
                if (cargoTruckPreviewParent == null)
                {
                    cargoTruckPreviewParent = new GameObject("CargoTruckPreview");
                    cargoTruckPreviewTrackObjects = new List<GameObject>();
                    // One tile per unit along the larger world side plus 5, laid backward along -z
                    // so the longest lane can be covered. For a 60 by 80 world that is 85 tiles.
                    for (int i = 0; i < Math.Max(worldEngine.World.SizeX, worldEngine.World.SizeY) + 5; i++)
                    {
                        var trackObj = Instantiate(combatPrefabModel.TireTracksTilePrefab);
                        trackObj.transform.position = -i * Vector3.forward;
                        trackObj.transform.SetParent(cargoTruckPreviewParent.transform);
                        cargoTruckPreviewTrackObjects.Add(trackObj);
                    }
                }

                // load preview cargo truck model
                if (cargoTruckPreviewLoading == false)
                {
                    if (cargoTruckPreviewObject != null)
                    {
                        GameObject.Destroy(cargoTruckPreviewObject);
                    }

                    cargoTruckPreviewLoading = true;
                    var d = staticData.GetFirstDataComponent<CargoTruckData>(zombieToggleUI.TruckName);
                    assetLoader.Load(d.TruckPrefab, (loadedObject) =>
                    {
                        OnCargoTruckPreviewLoaded(loadedObject, zombieToggleUI.TruckName, zombieToggleUI.TruckId, truckUserData);
                    });
                }
                return;
            }
            cargoTruckPreviewParent.SetActive(true);

            // Stays at float.MaxValue when the slot has no name or id, which makes the
            // health-minus-damage lookup below as low as possible.
            float attackPower = float.MaxValue;
            if (!string.IsNullOrEmpty(zombieToggleUI.TruckName) && !string.IsNullOrEmpty(zombieToggleUI.TruckId))
            {
                var pawnData = staticData.GetFirstDataComponent<PawnData>(zombieToggleUI.TruckName);
                var weaponData = staticData.GetFirstDataComponent<WeaponData>(pawnData.DefaultWeapon);
                attackPower = weaponData.Damage + assignmentBonusManager.GetCargoTruckWallDamageIncrease(worldEngine.AttackerUserData, zombieToggleUI.TruckId);
            }
            Vec2 newHitPoint = hitPoint.Vec2();
            Vec2 oldHitPoint = newHitPoint;

            Vec2 buildingMin = worldEngine.GetBuildingMinPoint();
            Vec2 wallMinPosition = worldEngine.GetWallMinPoint();

            string blockingStructureHealthName = null;

            // Picks the vertical lane when the hit lies further past the base corner on y than on
            // x. With a corner of (20, 20) and a hit of (10, 30), 10 is greater than -10, so the
            // vertical lane is used.
            bool lockToVerticalLine = newHitPoint.y - buildingMin.y > newHitPoint.x - buildingMin.x;
            // Fixed to true, so the Floor branch runs and the coordinate lands on a cell centre,
            // for example 12.8 becomes 12.5.
            bool lockAtGridCenter = true;            
            if (lockToVerticalLine)
            {
                // Clamped between one unit past the wall minimum and one unit short of the world's
                // midpoint before snapping.
                newHitPoint.y = Math.Max(newHitPoint.y, wallMinPosition.y + 1f);
                newHitPoint.y = Math.Min(newHitPoint.y, worldEngine.World.SizeY * .5f - 1f);
                if (lockAtGridCenter)
                {
                    newHitPoint.y = (float)Math.Floor(newHitPoint.y) + .5f;
                }
                else
                {
                    newHitPoint.y = (float)Math.Round(newHitPoint.y) + .5f;
                }

                cargoTruckPreviewParent.transform.rotation = Quaternion.LookRotation(Vector3.right);

                // The vertical lane faces +x through the west wall, whose end piece supplies the
                // health tested below; the other lane faces +z through the south wall.
                blockingStructureHealthName = worldEngine.SiteUserData.WestWallEnd.ObjectName;
            }
            else
            {
                newHitPoint.x = Math.Max(newHitPoint.x, wallMinPosition.x + 1f);
                newHitPoint.x = Math.Min(newHitPoint.x, worldEngine.World.SizeX * .5f - 1f);
                if (lockAtGridCenter)
                {
                    newHitPoint.x = (float)Math.Floor(newHitPoint.x) + .5f;
                }
                else
                {
                    newHitPoint.x = (float)Math.Round(newHitPoint.x) + .5f;
                }

                cargoTruckPreviewParent.transform.rotation = Quaternion.LookRotation(Vector3.forward);

                blockingStructureHealthName = worldEngine.SiteUserData.SouthWallEnd.ObjectName;
            }

            var structureData = staticData.GetFirstDataComponent<StructureData>(blockingStructureHealthName);
            float blockingStructureHeath = structureData.Health;

            Vec2 wallPosition;
            if (lockToVerticalLine)
            {
                wallPosition = new Vec2(worldEngine.World.NavGrid.GetGridSquarePostion(worldEngine.SiteUserData.WestWallEnd.GridPosX, worldEngine.SiteUserData.WestWallEnd.GridPosY).x, newHitPoint.y);
            }
            else
            {
                Vec2 gridSquarePosition = worldEngine.World.NavGrid.GetGridSquarePostion(worldEngine.SiteUserData.SouthWallEnd.GridPosX, worldEngine.SiteUserData.SouthWallEnd.GridPosY);
                wallPosition = new Vec2(newHitPoint.x, gridSquarePosition.y);
            }

            //eliminate blocking structure health
            //  detect wall blocking
            var removedStructures = worldEngine.World.GetRemovedStructures();
            int gapCount = 0;
            while (removedStructures.MoveNext())
            {
                if (removedStructures.Current.IsWall()
                    && (removedStructures.Current.Position - wallPosition).sqrMagnitude
                        <= Math.Pow(1.5f, 2))
                {
                    ++gapCount;
                }
            }

            if (gapCount >= 3)
            {
                blockingStructureHeath = 0;
            }

            // The table entry is chosen by how much health would remain after the hit, and its far
            // distance shortens how far past the base edge the truck travels.
            var cargoDataForDamage = DataUtil.GetCargoVsWallDataForValue(blockingStructureHeath - attackPower);

            float followThroughDistance = cargoTruckFollowThroughDistance - cargoDataForDamage.FarDistanceFromSpawnPoint;

            int previewTrackLength = 0;
            if (lockToVerticalLine)
            {
                newHitPoint.x = buildingMin.x + followThroughDistance;

                Vec2 wallAdjustment = wallPosition + new Vec2(1, 0) * 1f;
                Vec2 wallAdjustmentToLocation = newHitPoint - wallAdjustment;

                List<Vec2> testAdjustments = new List<Vec2>
                {
                    wallAdjustment,
                    wallAdjustment + new Vec2(0, 1) * RamWallBehaviour.CargoTruckPathCollisionRequiredWidth * .5f,
                    wallAdjustment - new Vec2(0, 1) * RamWallBehaviour.CargoTruckPathCollisionRequiredWidth * .5f,
                };

                // Three parallel probes, the centre and half the required path width to either
                // side, run from just past the wall to the stopping point. Each blocking structure
                // pulls the stop back to its closest point if that is nearer.
                for (int adjidx = 0; adjidx < testAdjustments.Count; adjidx++)
                {
                    var colliding = worldEngine.World.NavGrid.GetBlockingStructureOnLine(testAdjustments[adjidx],
                                                                                           testAdjustments[adjidx] + wallAdjustmentToLocation);
                    if (colliding != null)
                    {
                        newHitPoint.x = Math.Min(colliding.GetClosestPointOnObject(testAdjustments[adjidx]).x,
                                                 newHitPoint.x);
                    }
                }
                // Tiles needed from the lane's far end to the stop. For example, a stop at x = 30
                // in a world 80 wide gives (int)(30 + 40 + 5) = 75, so tiles 0 to 75 are shown and
                // the rest hidden.
                previewTrackLength = (int)(newHitPoint.x + worldEngine.World.SizeX * .5f + 5);
            }
            else
            {
                newHitPoint.y = buildingMin.y + followThroughDistance;

                Vec2 wallAdjustment = wallPosition + new Vec2(0, 1) * 1f;
                Vec2 wallAdjustmentToLocation = (newHitPoint - wallAdjustment);

                List<Vec2> testAdjustments = new List<Vec2>
                {
                    wallAdjustment,
                    wallAdjustment + new Vec2(1, 0) * RamWallBehaviour.CargoTruckPathCollisionRequiredWidth * .5f,
                    wallAdjustment - new Vec2(1, 0) * RamWallBehaviour.CargoTruckPathCollisionRequiredWidth * .5f,
                };

                for (int adjidx = 0; adjidx < testAdjustments.Count; adjidx++)
                {
                    var colliding = worldEngine.World.NavGrid.GetBlockingStructureOnLine(testAdjustments[adjidx],
                                                                                           testAdjustments[adjidx] + wallAdjustmentToLocation);
                    if (colliding != null)
                    {
                        newHitPoint.y = Math.Min(colliding.GetClosestPointOnObject(testAdjustments[adjidx]).y,
                                                 newHitPoint.y);
                    }
                }
                previewTrackLength = (int)(newHitPoint.y + worldEngine.World.SizeY * .5f + 5);
            }
            cargoTruckPreviewParent.transform.position = newHitPoint.Vector3();
            for (int i = 0; i < cargoTruckPreviewTrackObjects.Count; i++)
            {
                bool showTrack = i <= previewTrackLength;
                if (cargoTruckPreviewTrackObjects[i].activeSelf != showTrack)
                {
                    cargoTruckPreviewTrackObjects[i].SetActive(showTrack);
                }
            }
        }

        /// <summary>
        /// Moves the airborne marker to the hit and tints it red outside the base, with a one-unit
        /// margin past the corner. Renderers are recoloured only when validity changes.
        /// </summary>
        void UpdateAirborneDeployPreview(Vector3 hitPoint)
        {
            AirborneDeployPreview.SetActive(true);
            AirborneDeployPreview.transform.position = hitPoint;

            Vec2 smallStep = Vec2.one;
            Vec2 buildingMin = worldEngine.GetBuildingMinPoint() + smallStep;

            bool valid = hitPoint.x > buildingMin.x
                         && hitPoint.z > buildingMin.y;
            if (valid != airborneZombiePreviewValid)
            {
                airborneZombiePreviewValid = valid;
                SetRenderersTransparent(AirborneDeployPreview, !airborneZombiePreviewValid);
            }
        }

        /// <summary>
        /// Completes the asynchronous preview load. The model is parented at the preview origin,
        /// made half-transparent, moved to the front highlight layer, and has its particle systems
        /// and trail renderers switched off. Then the loading flag is cleared and the passengers
        /// are bound to the truck data captured when the load started.
        /// </summary>
        void OnCargoTruckPreviewLoaded(UnityEngine.Object loadedObject, string truckName, string truckId, CargoTruckUserData data)
        {
            cargoTruckPreviewObject = (GameObject)Instantiate(loadedObject);
            cargoTruckPreviewObject.transform.SetParent(cargoTruckPreviewParent.transform);
            cargoTruckPreviewObject.transform.localRotation = Quaternion.identity;
            cargoTruckPreviewObject.transform.localPosition = Vector3.zero;

            SetRenderersTransparent(cargoTruckPreviewObject);
            cargoTruckPreviewObject.transform.TranslateLayer("FrontHighlightLayer", true);

            //hide particle systems
            var particleSystems = new List<ParticleSystem>(cargoTruckPreviewObject.GetComponentsInChildren<ParticleSystem>(true));
            for (int i = 0; i < particleSystems.Count; i++)
            {
                particleSystems[i].gameObject.SetActive(false);
            }

            //hide trail renderers
            var trailRenderers = new List<TrailRenderer>(cargoTruckPreviewObject.GetComponentsInChildren<TrailRenderer>(true));
            for (int i = 0; i < trailRenderers.Count; i++)
            {
                trailRenderers[i].enabled = false;
            }

            previewTruckName = truckName;
            cargoTruckPreviewLoading = false;
            if (cargoTruckPreviewObject != null)
            {
                var passengerController = cargoTruckPreviewObject.GetComponentInChildren<CargoTruckPassengerController>();
                passengerController.SetTruckData(data, worldEngine.AttackerUserData, true);
                passengerController.Update();
                previewTruckId = data.Id;
            }
        }

        /// <summary>
        /// Turns off every highlight and empties the list; used when the single-cell aim moves to a
        /// different object.
        /// </summary>
        void ClearTargetedStructures()
        {
            if (targetedStructures != null)
            {
                for (int i = 0; i < targetedStructures.Count; i++)
                {
                    targetedStructures[i].GetHighlighter().SetHighlighted(false);
                }
                targetedStructures.Clear();
            }
        }
        #endregion

        /// <summary>
        /// Hides the combat canvas before showing results. Live PvE stages with a reward refugee
        /// also show whether it was received; replays use the replay result view.
        /// </summary>
        public void DisplayResult(BattleLogRecord battleLog, int destructionPct, int killPct, int getTrophy, SimulationManager.RewardRefugeeResult rewardRefugeeStatus)
        {
            CombatUICanvasObject.SetActive(false);
            if (!IsReplay())
            {
                ResultUI.DisplayResult(battleLog, destructionPct, killPct, getTrophy);

                bool hasPveRefugeeReward = !isPvP && !string.IsNullOrEmpty(campaignManager.GetStageRewardRefugeeId(combatModel.PveStageName));
                PveRefugeeRewardResultUIObject.SetActive(hasPveRefugeeReward);
                if (hasPveRefugeeReward)
                {
                    PveRefugeeRewardResultText.text = CampaignManager.GetRewardRefugeeStatusText(rewardRefugeeStatus == SimulationManager.RewardRefugeeResult.EligibleAndReceived);
                }
            }
            else
            {
                ReplayUIManager.DisplayResult(battleLog, destructionPct, killPct);
            }
        }

        /// <summary>
        /// Replays shown inside a tutorial are handled as live fights by this UI, while the raw
        /// combatModel.IsReplay flag still gates recording and timer colouring.
        /// </summary>
        public bool IsReplay()
        {
            return combatModel.IsReplay && !tutorialManager.IsTutorialActive();
        }

        /// <summary>
        /// Applies only when the local user is the attacker and currently has a shield. The attack
        /// count indexes the penalty list, clamped to its last entry, and the value becomes the
        /// negative hours part of the TimeSpan. For example, a list of [1, 2, 4] with an attack
        /// count of 5 uses 4, giving -4 hours.
        /// </summary>
        void CheckUserShield()
        {
            var attacker = combatModel.AttackerData.Name == userDataManager.GetLocalUserData().Name ? combatModel.AttackerData : null;
            if (attacker != null && userDataManager.CheckShield(attacker))
            {
                var data = staticData.GetFirstDataComponent<FloatListData>(DataUtil.GetShieldDataName(), false);
                int penaltyStage = attacker.Shield.AttackCount;
                penaltyStage = (penaltyStage < data.Floats.Count) ? penaltyStage : data.Floats.Count - 1;
                int penaltyMinutes = (int)data.Floats[penaltyStage];
                userDataManager.SetShieldPenalty(attacker, new TimeSpan(-penaltyMinutes, 0, 0));
            }
        }

        /// <summary>
        /// Spawns a one-off copy of the touch effect and destroys it after its main duration.
        /// </summary>
        void ShowGroundTouchEffect(Vector3 position)
        {
            var effect = Instantiate(GroundTouchEffect.gameObject, position, Quaternion.identity);
            Destroy(effect, GroundTouchEffect.main.duration);
        }

        /// <summary>
        /// Re-enables the tap sound after DelayUnmuteTapIcon; started from HandleLocationChosen on
        /// taskManager.
        /// </summary>
        System.Collections.IEnumerator UnmuteTap()
        {
            yield return new WaitForSeconds(DelayUnmuteTapIcon);
            muteTap = false;
        }

        void ShowCombatForceEndNotification()
        {
            gameNotificationManager.ShowMessage(localizationManager.GetString(CombatForceEndMessage), GameNotificationManager.InGameMessageType.Notice, 1f);
        }

        /// <summary>
        /// Pairs the defender's trucks with the environment's spawn points by index, stopping at
        /// the shorter list. Each prefab loads asynchronously under one shared parent, and the
        /// loop-local variables give each callback its own truck and transform.
        /// </summary>
        void SpawnSiteCargoTrucks()
        {
            GameObject parent = new GameObject(CombatCargoTrucksParentName);
            for (int i = 0; i < combatModel.DefenderData.CargoTrucks.Count && i < environmentHandler.CargoTruckSpawnpoints.Count; i++)
            {
                CargoTruckUserData truckUserData = combatModel.DefenderData.CargoTrucks[i];
                CargoTruckData data = staticData.GetFirstDataComponent<CargoTruckData>(truckUserData.TruckName);
                Transform targetTransform = environmentHandler.CargoTruckSpawnpoints[i];
                assetLoader.Load(data.TruckPrefab, (loadedAsset) =>
                {
                    GameObject obj = Instantiate(loadedAsset, targetTransform.position, targetTransform.rotation, parent.transform) as GameObject;
                    CargoTruckPassengerController passengerController = obj.GetComponentInChildren<CargoTruckPassengerController>();
                    if (passengerController != null)
                    {
                        passengerController.SetTruckData(truckUserData, combatModel.DefenderData, false);
                    }
                    else
                    {
                        logger.LogWarning("No user data for cargo truck");
                    }
                });
            }
        }

        /// <summary>
        /// Writes the remaining time in white. Live fights turn it red at or below
        /// DangerTimeThreshold and restart the pulse when the whole second changes. For example,
        /// going from 30.4 s (second 30) to 29.9 s (second 29) triggers one pulse. Replays keep the
        /// text white.
        /// </summary>
        void UpdateTimerText()
        {
            TimerValueText.text = UiUtil.GetTimeStringWithStringBuilderAndTextSize(worldEngine.Objective.TimeRemaining, TimerTextFontSize);
            TimerValueText.color = DefaultTimerTextColor;
            if (!combatModel.IsReplay)
            {
                int secondsRemaining = (int)Math.Floor(worldEngine.Objective.TimeRemaining.TotalSeconds);
                if (worldEngine.Objective.TimeRemaining.TotalSeconds <= DangerTimeThreshold)
                {
                    TimerValueText.color = DangerTimerTextColor;
                    if (secondsRemaining != previousFrameSecondsRemaining) //play only once when moves on to a new second
                    {
                        timerTextAnimator.Play(TimerPulseAnimationName, 0, 0);
                    }
                }

                previousFrameSecondsRemaining = secondsRemaining;
            }
        }

        /// <summary>
        /// Shows the stage's reward refugee in reward mode with its notice text, passing the
        /// preloaded model, which is null if its load has not finished.
        /// </summary>
        public void ShowRewardRefugeeInfo(Action callback)
        {
            var refugeeId = campaignManager.GetStageRewardRefugeeId(combatModel.PveStageName);
            RefugeeRewardUI.DisplayPeopleInfo(userDataManager.GetLocalUserData(), refugeeId, true, callback, PeopleInfoUIManager.ShowMode.Reward, rewardRefugeeModel);
            RefugeeRewardUI.SetRewardNoticeText(localizationManager.GetString(NoticeRefugeeReward));
        }

        /// <summary>
        /// Shows the reward banner at once and loads the refugee's model in the background, set up
        /// and kept inactive until ShowRewardRefugeeInfo needs it.
        /// </summary>
        void PrepareForRewardRefugee()
        {
            var refugeeId = campaignManager.GetStageRewardRefugeeId(combatModel.PveStageName);
            var refugee = userRefugeeManager.GetRefugeeData(refugeeId, false);
            PveRefugeeRewardName.text = CampaignManager.GetRewardRefugeeStatusText(true);
            PveRefugeeRewardUIObject.SetActive(true);
            AssetUtil.LoadRefugeeByID(refugee, staticData, assetLoader, (loadedAsset) =>
            {
                rewardRefugeeModel = GameObject.Instantiate(loadedAsset as GameObject);
                SimulationManager.SetupRefugeeModel(refugee, rewardRefugeeModel);
                rewardRefugeeModel.SetActive(false);
            });
        }

        /// <summary>
        /// Recomputed every live frame, so people view lasts only while a press longer than
        /// EnterScoutModeTime is held during the PvP wait before the battle.
        /// </summary>
        void UpdatePeopleViewMode()
        {
            bool enterPeopleViewMode = false;
            if (isPvP && !worldEngine.IsCombatStarted() && InputManager.InputDown())
            {
                var inputTime = InputManager.GetInputTime();
                if (inputTime > EnterScoutModeTime)
                {
                    enterPeopleViewMode = true;
                }
            }
            PeopleViewMode = enterPeopleViewMode;
        }

        /// <summary>
        /// Reads a sub-ability toggle's current state, falling back to false with a warning when
        /// the toggle is missing or not initialised.
        /// </summary>
        private bool GetSubAbilityState(SubAbilityType type)
        {
            WarTruckSubAbilityToggleUI toggleUI = AbilitiesTogglePanel.GetSubAbilityToggleUI(type);
            bool state = false;
            if (toggleUI != null && toggleUI.Initialized())
            {
                state = toggleUI.IsOn();
            }
            else
            {
                logger.LogWarning("Cannot find the auto collecting UI " + type);
            }
            return state;
        }
    }
}
