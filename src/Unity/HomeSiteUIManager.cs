/*
 * Drives the home-site HUD: the resource bars, diamond count, population, trophies, shield timer,
 * badges and context buttons, all fed from managers looked up through the main context. Initialize
 * must run once those services exist. It subscribes refresh handlers to currency, refugee,
 * assignment, timer, achievement and ad events, sets slider formats and paints the first state,
 * and OnDestroy removes most of those subscriptions. RefreshDisplay is the common repaint path and
 * ends in UpdateLocalizedTexts, which also redraws the shield, while Update only re-polls the
 * shield every half second while one is running. The diamond and shield displays remember their
 * last shown value, so a rise can start an animation or restart the shield object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using Obbenor.Game.Core;
using Obbenor.Game.Tutorial;
using Obbenor.Game.UI;
using Obbenor.Game.Data;

namespace Obbenor.Game.Unity
{
	public class HomeSiteUiManager : UnitySingleton
	{
		#region Const Variable

		/// <summary>
		/// Composite format strings where {0:n0} groups thousands and drops decimals; supply and
		/// gas are public so other code can reuse them.
		/// </summary>
		public const string SupplyDisplayFormat = "{0:n0}";
		public const string GasDisplayFormat = "{0:n0}";
		private const string ZChemDisplayFormat = "{0:n0}";
		private const string DiamondDisplayFormat = "{0:n0}";
		/// <summary>
		/// Takes the current count and then the maximum; Initialize assigns it to the population
		/// slider.
		/// </summary>
		private const string PeopleDisplayFormat = "{0:n0}/{1:n0}";
		/// <summary>
		/// UpdateLocalizedTexts fills this with free builders first and the total second, so 3
		/// slots with 1 busy shows "2/3".
		/// </summary>
		private const string ArchitectCountFormat = "{0}/{1}";
		private const string MaxCurrencyFormat = "max_value_description";
		/// <summary>
		/// Localization key that RefreshShieldDisplay shows in the shield text when no shield time
		/// remains.
		/// </summary>
		private const string ShieldEmptyStringId = "shield_empty_text";

		private const float TruckEmptyWarningTime = 3f;

		/// <summary>
		/// Animator trigger fired whenever the displayed diamond count goes up.
		/// </summary>
		private const string AnimatorTriggerDiamondName = "CollectingTrigger";

		#endregion

		#region Variable

		// UI element
		public Text NameDisplayText;
		public CurrencySlider SupplyAmountSlider;
		public CurrencySlider GasAmountDisplaySlider;
		public CurrencySlider ZChemAmountDisplaySlider;
		public Animator DiamondAnimator;
		public Text DiamondAmountDisplayText;
		public PopulationSlider SitePopulationSlider;		
		public Text TrophiesDisplayText;
		public LeagueTrophyUI HUDTrophyIcon;
		public GameObject BattleLogButton;
		public BadgeUI BattleLogBadge;
		public RefillCargoTrucksPopup RefillPopup;
		public GameObject RefillButton;
		public GameObject FinishAllReinforcesButton;
		public BadgeUI StoreBadge;
		public GameObject ShieldUI;
		public Text ShieldText;
		public GameObject ShieldInactiveObject;
		public GameObject ShieldActiveObject;
		/// <summary>
		/// True while shield time left is strictly positive; RefreshShieldDisplay sets it, and it
		/// gates the periodic re-poll in Update.
		/// </summary>
		bool shieldOperation = false;
		public GameObject AchievementBadge;

		// For update
		private float previousDiamondValue = -1;
		/// <summary>
		/// Seconds between shield re-polls in Update; currentRefreshTimeDelta is passed by
		/// reference to UpdateTime.UpdateTimeInaccurately, so the helper can change it from frame
		/// to frame.
		/// </summary>
		private float refreshTimeFrequency = 0.5f;
		private float currentRefreshTimeDelta = 0f;

		// Popup prefab
		public GameObject ChangeNamePopupPrefab;
		/// <summary>
		/// Live instance of the rename popup; while it is non-null, OnTryToChangeName creates no
		/// second one.
		/// </summary>
		private GameObject changeNamePopupObject;

		// Edit mode
		public GameObject DestroyBuildingButton;
		public Text ArchitectCountText;
		public GameObject HUDButtonList;
		public GameObject PlayerInfoButton;		

		private bool showingTruckEmptyWarning = false;

		// Temporary
		public GameObject ShadowBackgroundObject;
		/// <summary>
		/// Multicast callback that DisplayShadowBackground adds to and OnShadowBackgroundClick
		/// runs; only HideShadowBackground clears it, so repeated displays without a hide stack up
		/// handlers.
		/// </summary>
		private Action onShadowBackgroundClick;

		// Town name
		public GameObject NameDisplay;

		// Settings
		public GameObject SettingsButton;

		// World map
		public WorldMapManager HomeWorldMapManager;
		/// <summary>
		/// Lit by CheckWorldMapBadgeState and cleared when the world map is opened.
		/// </summary>
		public GameObject WorldMapBadge;
		//한번 세팅된 이후에 바뀌는 값은 출력제한으로 이전 값을 저장
		private TimeSpan previousShieldLeftTime;

		// Etc Button
		public GameObject PeopleManagementButton;
		public GameObject PeopleStoreButton;

		// Obstacle remove popup
		public RemoveSiteObstaclePopup RemoveSiteObstaclePopup;

		// Use this to disable obstacles
		public ReplaceSiteObstaclePopup ReplaceSiteObstaclePopup;

		/// <summary>
		/// Initialized near the end of Initialize, after the maintenance notice delay is requested.
		/// </summary>
		public HomeSiteEnteringPopupHandler EnteringPopupHandler;

		/// <summary>
		/// GetResourceBarUI returns these for supply, gas and diamond; any other currency gets
		/// null.
		/// </summary>
		public Transform SupplyIconTransform;
		public Transform GasIconTransform;
		public Transform DiamondIconTransform;

		#endregion

		#region Property

		/// <summary>
		/// OnOpenUI invokes this before resetting the home-site focus; leaving it null is allowed.
		/// </summary>
		public Action OnEnterUICallback { get; set; }

		#endregion

		#region Service

		/// <summary>
		/// Every service property below resolves through the main context on each access instead of
		/// caching, and passes true to each lookup.
		/// </summary>
		private static Context context
		{
			get { return MainContext.Instance; }
		}

		private ILoggerHandler logger
		{
			get { return context.GetInstance<ILoggerHandler>(true); }
		}

		private UserDataManager userDataManager
		{
			get { return context.GetInstance<UserDataManager>(true); }
		}

		private UserDataModel userData
		{
			// Fetches the local user data model again on each access, so methods that use this
			// property read the model current at that moment.
			get { return context.GetInstance<UserDataManager>(true).GetLocalUserData(); }
		}

		private CurrencyManager currencyManager
		{
			get { return context.GetInstance<CurrencyManager>(true); }
		}
		private UserRefugeeManager refugeeManager
		{
			get { return context.GetInstance<UserRefugeeManager>(true); }
		}

		private AssignmentManager assignmentManager
		{
			get { return context.GetInstance<AssignmentManager>(true); }
		}

		private UserSiteManager userSiteManager
		{
			get { return context.GetInstance<UserSiteManager>(true); }
		}

		private HomeSiteAudioManager homeSiteAudioManager
		{
			get { return context.GetInstance<HomeSiteAudioManager>(true); }
		}

		private CargoTruckManager cargoTruckManager
		{
			get { return context.GetInstance<CargoTruckManager>(true); }
		}

		private SimulationManager simulationManager
		{
			get { return context.GetInstance<SimulationManager>(true); }
		}

		private HomeSiteManager homeSiteManager
		{
			get { return context.GetInstance<HomeSiteManager>(true); }
		}
		
		private TimerManager timerManager
		{
			get { return context.GetInstance<TimerManager>(true); }
		}

		private GameNotificationManager gameNotificationManager
		{
			get { return context.GetInstance<GameNotificationManager>(true); }
		}

		private PurchaseManager purchaseManager
		{
			get { return context.GetInstance<PurchaseManager>(true); }
		}

		private LockManager lockManager
		{
			get { return context.GetInstance<LockManager>(true); }
		}

		private IStaticDataModel staticData
		{
			get { return context.GetInstance<IStaticDataModel>(true); }
		}

		private StoreUIManager storeUIManager
		{
			get { return context.GetInstance<StoreUIManager>(true); }
		}

		private TutorialManager tutorialManager
		{
			get { return context.GetInstance<TutorialManager>(true); }
		}

		private PlayerInfoUIManager playerInfoUIManager
		{
			get { return context.GetInstance<PlayerInfoUIManager>(true); }
		}

		private AchievementManager achievementManager
		{
			get { return context.GetInstance<AchievementManager>(true); }
		}

		private SceneNavigationManager sceneNavigationManager
		{
			get { return context.GetInstance<SceneNavigationManager>(true); }
		}

		private LocalizationManager localizationManager
		{
			get { return context.GetInstance<LocalizationManager>(true); }
		}

		private AdvertisementManager advertisementManager
		{
			get { return context.GetInstance<AdvertisementManager>(true); }
		}

		private IMaintenanceHandler maintenanceHandler
		{
			get { return context.GetInstance<IMaintenanceHandler>(true); }
		}
		#endregion

		#region Event handler

		#region Lifecycle event

		/// <summary>
		/// Polls only while a shield is running; once RefreshShieldDisplay finds no time left,
		/// polling stops until an event or another refresh calls it again.
		/// </summary>
		void Update()
		{			
			if (shieldOperation == true && UpdateTime.UpdateTimeInaccurately(refreshTimeFrequency, ref currentRefreshTimeDelta) == true)
			{				
				RefreshShieldDisplay();
			}		
		}

		#endregion
		
		#endregion

		#region Public method

		/// <summary>
		/// Draws the shield first so shieldOperation is valid before Update starts polling, and
		/// sets the slider formats before the first RefreshDisplay so the initial amounts use them.
		/// </summary>
		public void Initialize()
		{
			this.RefreshShieldDisplay();
			this.currencyManager.OnSupplyChanged += this.RefreshDisplay;
			this.currencyManager.OnGasChanged += this.RefreshDisplay;
			this.currencyManager.OnDiamondChanged += this.RefreshDisplay;
			this.currencyManager.OnZChemicalChanged += this.RefreshDisplay;
			this.refugeeManager.OnRefugeesChanged += this.RefreshDisplay;
			this.userDataManager.OnShieldUpdated += this.RefreshShieldDisplay;
			this.userSiteManager.OnHomeSiteUpdated += this.RefreshDisplay;
			this.assignmentManager.OnStorageCapacityBonusChange += this.RefreshDisplay;
			this.assignmentManager.OnAssignment += this.RefreshDisplay;
			this.assignmentManager.OnAutoAssign += this.RefreshDisplay;
			this.simulationManager.OnEditModeChangeEvent += this.EditModeChangeEvent;
			this.refugeeManager.OnRefugeeArrived += this.UpdateStoreNewItemsBadgeOnRefugeeChange;
			this.timerManager.OnTimerCompleted += this.OnTimerCompleted;
			this.timerManager.OnTimerStarted += this.OnTimerStarted;
			this.timerManager.OnTimerCanceled += this.OnTimerCanceled;
			
			// Name changes made from the player info screen also go through OnChangedName.
			this.playerInfoUIManager.OnChangedNameCallback += this.OnChangedName;

            achievementManager.OnAchieved += CheckAndDisplayAchievementBadge;
            achievementManager.OnGetReward += CheckAndDisplayAchievementBadge;

			this.advertisementManager.OnReceivedReward += this.OnReceivedAdReward;

			// Set text format
			this.SupplyAmountSlider.amountTextFormat = SupplyDisplayFormat;
			this.GasAmountDisplaySlider.amountTextFormat = GasDisplayFormat;
			this.SitePopulationSlider.amountTextFormat = PeopleDisplayFormat;

			// First repaint; previousDiamondValue is still the -1 start value here, so no diamond
			// animation fires.
			this.RefreshDisplay(this.userData); // initial set display parm
			ShowRefillButtonIfNeeded();

			UpdateBattleLogBadge();

			this.UpdateStoreNewItemsBadge();
            this.CheckAndDisplayAchievementBadge();
            
            // Here the town name object is revealed only for names shorter than 15 characters,
            // while OnChangedName reveals it whatever the length.
            if (this.userData.Name.Length < 15)
            {
                this.UnhideTownName();
            }

			this.CheckWorldMapBadgeState();

			// The people store button is tied to whether the tutorial has been completed.
			this.PeopleStoreButton.SetActiveIfNot(this.tutorialManager.HasTutorialBeenCompleted());

			this.maintenanceHandler.MaintenanceNoticePopupDisplayedDelay();
			this.EnteringPopupHandler.Initialize();

			this.HUDTrophyIcon.DisplayUI(this.userData);
		}

        /// <summary>
        /// Adapter that matches the achievement event signature; it ignores its arguments and
        /// recomputes the badge from user data.
        /// </summary>
        private void CheckAndDisplayAchievementBadge(BaseAchievementData achievementData, AchievementRecord record)
        {
            CheckAndDisplayAchievementBadge();
        }

        public void CheckAndDisplayAchievementBadge()
        {
			// The badge shows only while the achievement manager reports newly achieved data for
			// this user.
			bool isThereNewAchievedData = achievementManager.IsThereNewAchievedData(userData);
			this.AchievementBadge.SetActive(isThereNewAchievedData);
        }

        /// <summary>
        /// The badge shows if the user holds a double combat reward ticket or the world map
        /// tutorial flag is set; OnReceivedAdReward also calls this.
        /// </summary>
        private void CheckWorldMapBadgeState() {
			bool displayBadge = this.userData.AdInfoUserData.DoubleCombatRewardTicket;
			displayBadge = displayBadge || this.tutorialManager.HasTutorialFlag("_TRY_ENTER_WORLD_MAP");
			this.WorldMapBadge.SetActive(displayBadge);
		}

		/// <summary>
		/// Clears the badge, logs a "WorldMap" content view to both trackers, opens the map and
		/// fires the tutorial trigger. It then removes the one-shot flag so CheckWorldMapBadgeState
		/// stops lighting the badge for it, and finally pauses the simulation.
		/// </summary>
		public void OpenWorldMap() {
			this.WorldMapBadge.SetActive(false);
            TrackingEventListener.Instance.PushForContentview(new string[] { "WorldMap" });
            GoogleAnalyticsManager.Instance.PushForContentview(new string[] { "WorldMap" });
			this.HomeWorldMapManager.OpenWorldMap();
			this.tutorialManager.OnTrigger(TutorialManager.TutorialTrigger.WorldMapSceneStarted);
			if (this.tutorialManager.HasTutorialFlag("_TRY_ENTER_WORLD_MAP")) {
				this.tutorialManager.RemoveTutorialFlag("_TRY_ENTER_WORLD_MAP", true);
			}
			this.simulationManager.TogglePause(true);
		}

		public void ShowBattleLogButton()
		{			
			UpdateBattleLogBadge();
			this.BattleLogButton.SetActive(true);			
		}

		/// <summary>
		/// The two buttons never show together: any empty truck shows Refill and hides finish-all,
		/// otherwise finish-all shows only while at least one reinforce timer exists. Initialize
		/// and the cargo-truck timer handlers call this.
		/// </summary>
		public void ShowRefillButtonIfNeeded()
		{			
			if(this.cargoTruckManager.CheckIfEmptyTruck(userData))
			{
				RefillButton.SetActive(true);
				FinishAllReinforcesButton.SetActive(false);
			}
			else
			{
				RefillButton.SetActive(false);
				FinishAllReinforcesButton.SetActive(timerManager.GetReinforceTimers(userData).Count > 0);
			}
		}

		/// <summary>
		/// After the popup opens the refill button stays hidden until ShowRefillButtonIfNeeded runs
		/// again.
		/// </summary>
		public void OpenRefillAllTrucks()
		{
			RefillPopup.DisplayUI();
			RefillButton.SetActive(false); // off refill button
		}
		public void OnCompleteAllReinforcesButton()
		{
			RefillPopup.DisplayCompleteAllUI();
			FinishAllReinforcesButton.SetActive(false);
		}
		/// <summary>
		/// Returns true only when the user has no reinforce timers.
		/// </summary>
		private bool CheckReinforceEventCount()
		{
            List<TimerEvent> reinforces = timerManager.GetReinforceTimers(userData);
			if (reinforces.Count == 0)
				return true;
			
			return false;

		}

		/// <summary>
		/// Makes the refill button non-clickable without hiding it.
		/// </summary>
		public void OnPopupOpened()
		{
			RefillButton.GetComponent<Button>().interactable = false;
		}

		/// <summary>
		/// Repaint handler shared by the currency, refugee, site and assignment events. The name
		/// text is shown only when the user's name differs from the default new-player name;
		/// otherwise it is blank.
		/// </summary>
		public void RefreshDisplay(UserDataModel userData)
		{
			// Set name
			string defaultName = DataUtil.GetNewPlayerData().Name; // It is weird to follow this way to get a default 
			if (userData.Name != defaultName)
			{
                this.NameDisplayText.text = this.userDataManager.GetName();
            }
			else
			{
				// if empty, set empty string
				this.NameDisplayText.text = string.Empty;
			}

			// Supply Display
			this.SupplyAmountSlider.MaxAmount = this.currencyManager.GetCurrencyMax(userData, Currency.Supply);
			this.SupplyAmountSlider.Amount = this.currencyManager.GetCurrencyAmount(userData, Currency.Supply);

			// Gas Display
			GasAmountDisplaySlider.MaxAmount = this.currencyManager.GetCurrencyMax(userData, Currency.Gas);
			GasAmountDisplaySlider.Amount = this.currencyManager.GetCurrencyAmount(userData, Currency.Gas);

			// Diamond Display
			float tempgold = this.currencyManager.GetCurrencyAmount(userData, Currency.Diamond);
			// Animates only on a rise and not on the first call, when the stored value is still
			// the -1 start value. For example 100 then 150 triggers, but 150 then 120 does not.
			if (tempgold > previousDiamondValue && !Mathf.Approximately(previousDiamondValue, -1f)) {
				DiamondAnimator.SetTrigger(AnimatorTriggerDiamondName);
			}
			this.DiamondAmountDisplayText.text = tempgold.ToString ("n0");
						
			// Stored so the next refresh and ChangeResourceAmount compare against the number now
			// on screen.
			previousDiamondValue = tempgold;

			// Refugee Display
			this.SitePopulationSlider.MaxAmount = this.refugeeManager.GetRefugeeMax(userData);
			this.SitePopulationSlider.Amount = this.refugeeManager.GetRefugeeCount(userData);

			this.TrophiesDisplayText.text = userData.Trophy.ToString("n0");

			// Also redraws the architect count and, through UpdateLocalizedTexts, the shield.
			this.UpdateLocalizedTexts();

			
		}

		/// <summary>
		/// Overload matching the assignment event signature; the extra arguments are ignored.
		/// </summary>
		public void RefreshDisplay(UserDataModel userData, string refugeeName, string unassignRefugeeName, AssignmentUserData assignmentUserData)
		{
			this.RefreshDisplay(userData);
		}

		/// <summary>
		/// Free builders equal the maximum simultaneous constructions minus running construction
		/// timers: a maximum of 3 with 1 timer shows "2/3". The shield is then refreshed as well.
		/// </summary>
		public void UpdateLocalizedTexts()
		{
			int maxConsturctionCount = userSiteManager.GetMaxSimultaneousConstruction();
			int currentConsturctionCount = timerManager.GetConstructionTimers(userData).Count;			
			this.ArchitectCountText.text = string.Format(ArchitectCountFormat, maxConsturctionCount - currentConsturctionCount, maxConsturctionCount);

			this.RefreshShieldDisplay();
		}

		/// <summary>
		/// Runs the base teardown first, then detaches the handlers added in Initialize.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			this.currencyManager.OnSupplyChanged -= this.RefreshDisplay;
			this.currencyManager.OnGasChanged -= this.RefreshDisplay;
			this.currencyManager.OnDiamondChanged -= this.RefreshDisplay;
			this.currencyManager.OnZChemicalChanged -= this.RefreshDisplay;
			this.refugeeManager.OnRefugeesChanged -= this.RefreshDisplay;
			this.userDataManager.OnShieldUpdated -= this.RefreshShieldDisplay;
			this.userSiteManager.OnHomeSiteUpdated -= this.RefreshDisplay;
			this.assignmentManager.OnStorageCapacityBonusChange -= this.RefreshDisplay;
			this.assignmentManager.OnAssignment -= this.RefreshDisplay;
			this.assignmentManager.OnAutoAssign -= this.RefreshDisplay;
			this.refugeeManager.OnRefugeeArrived -= this.UpdateStoreNewItemsBadgeOnRefugeeChange;
			this.timerManager.OnTimerCompleted -= this.OnTimerCompleted;
			this.timerManager.OnTimerStarted -= this.OnTimerStarted;
			this.timerManager.OnTimerCanceled -= this.OnTimerCanceled;

            this.achievementManager.OnAchieved -= CheckAndDisplayAchievementBadge;
            this.achievementManager.OnGetReward -= CheckAndDisplayAchievementBadge;

			this.advertisementManager.OnReceivedReward -= this.OnReceivedAdReward;
		}

		/// <summary>
		/// leftTime is the expiration minus the global clock and goes negative after expiry.
		/// previousShieldLeftTime starts at zero, so the first call that sees a running shield also
		/// counts as a rise.
		/// </summary>
		private void RefreshShieldDisplay()
		{
			TimeSpan leftTime = this.userData.Shield.ExpirationTime - GlobalManager.Instance.GetTime();

			// 보호막이 늘어났을 때 UI 상의 보호막 개체를 강제로 비활성화
			// 보통 IAP로 인해 보호막이 늘어남
			if (leftTime > previousShieldLeftTime) {
				// When time remains, the lines below switch this object back on, so a rise turns
				// it off and on within one call and it goes through a fresh enable.
				ShieldActiveObject.SetActive(false);
			}

			// Exactly zero time left counts as no shield.
			this.shieldOperation = leftTime > TimeSpan.Zero;
			this.ShieldInactiveObject.SetActive(!this.shieldOperation);
			this.ShieldActiveObject.SetActive(this.shieldOperation);

			// Empty text
			if (this.shieldOperation == false)
			{
				this.ShieldText.text = this.localizationManager.GetString(ShieldEmptyStringId);
			}
			else
			{
                // A running shield shows its remaining time, formatted by the helper with both
                // flags false.
                this.ShieldText.text = UiUtil.GetTimeStringWithStringBuilder(leftTime, false, false);
            }

			// Kept for the next call's rise check; between normal polls leftTime only shrinks, so
			// no restart happens then.
			previousShieldLeftTime = leftTime;
		}

		/// <summary>
		/// Plays the button sound and runs the OnOpenUI steps before showing this user's player
		/// info, passing false as the second argument.
		/// </summary>
		public void OnOpenPlayerInfo()
		{
			homeSiteAudioManager.PlayGeneralButtonSound();
			this.OnOpenUI();
			this.playerInfoUIManager.DisplayPlayerInfo(this.userData, false);
		} 

		/// <summary>
		/// Creates a popup only when a prefab is assigned and none is live; after Unity destroys
		/// the instance, the field compares equal to null, so a new one can open. The popup reports
		/// success back to OnChangedName.
		/// </summary>
		public void OnTryToChangeName(bool force)
		{
			if (this.ChangeNamePopupPrefab != null && this.changeNamePopupObject == null)
			{ 
				// Create the ui
				this.changeNamePopupObject = GameObject.Instantiate(this.ChangeNamePopupPrefab);

				// Set variables
				this.changeNamePopupObject.GetComponent<ChangeNamePopup>().Initialize(force, this.OnChangedName); // success callback: OnChangedName
			}
		}

		/// <summary>
		/// Reveals the town name whatever its length, then repaints.
		/// </summary>
		private void OnChangedName()
		{
			this.UnhideTownName();
			this.RefreshDisplay(this.userData);
		}

        /// <summary>
        /// Deletes whichever structure the home-site manager currently has selected.
        /// </summary>
        public void OnDestroyStructure()
        {
            homeSiteManager.DeleteStructure(homeSiteManager.SelectedStructure);
        }

		/// <summary>
		/// Adapter for the refugee arrival event; both arguments are ignored.
		/// </summary>
		public void UpdateStoreNewItemsBadgeOnRefugeeChange(string pawn, string station)
		{
			this.UpdateStoreNewItemsBadge();
		}

		/// <summary>
		/// Counts buildable structures across the attack, defence, buildings and people categories
		/// for the store badge, then hands the same store list to the store UI for its own badges.
		/// </summary>
		public void UpdateStoreNewItemsBadge()
		{
            Dictionary<StoreData.StoreCategory, List<StoreItem>> storeList = this.purchaseManager.RequestStoreList();
            int buildable = this.purchaseManager.GetBuildableStrctureCount(storeList, new StoreData.StoreCategory[] {
                                                                           StoreData.StoreCategory.Attack,
                                                                           StoreData.StoreCategory.Defence,
                                                                           StoreData.StoreCategory.Buildings,
                                                                           StoreData.StoreCategory.People });
            
			// Store 表示 Badge 설정
            StoreBadge.SetBadge(buildable);
			
			this.storeUIManager.UpdateBadge (storeList);
		}
		/// <summary>
		/// The badge count is the number of new battle log entries.
		/// </summary>
		private void UpdateBattleLogBadge()
		{
			var newEntryCount = userDataManager.GetNewBattleLogEntries().Count;

			BattleLogBadge.SetBadge(newEntryCount);
		}

		/// <summary>
		/// Scenes without the destroy button simply ignore edit-mode changes.
		/// </summary>
		private void EditModeChangeEvent(bool isEdit) {
			if (DestroyBuildingButton == null) {
				return;
			}
			if (isEdit) {
				DestroyBuildingButton.SetActive(true);
			} else {
				DestroyBuildingButton.SetActive(false);
			}
		}

		/// <summary>
		/// Shows the overlay and hides the main HUD buttons; a null onClick adds nothing to the
		/// callback chain.
		/// </summary>
		public void DisplayShadowBackground(Action onClick = null)
		{
			ShadowBackgroundObject.SetActive(true);
			HUDButtonList.SetActive(false);
			PeopleManagementButton.SetActive(false);
			PlayerInfoButton.SetActive(false);

			onShadowBackgroundClick += onClick;
		}

		/// <summary>
		/// Restores the hidden buttons and drops every accumulated click callback.
		/// </summary>
		public void HideShadowBackground()
		{
			ShadowBackgroundObject.SetActive(false);
			HUDButtonList.SetActive(true);
			PeopleManagementButton.SetActive(true);
			PlayerInfoButton.SetActive(true);
			onShadowBackgroundClick = null;
		}

		/// <summary>
		/// Runs every handler added since the last hide; does nothing if there are none.
		/// </summary>
		public void OnShadowBackgroundClick()
		{
			if (onShadowBackgroundClick != null)
			{
				onShadowBackgroundClick();
			}
		}

		public void OnOpenStorePeopleTap()
		{
			this.storeUIManager.OpenStoreUI (StoreData.StoreCategory.People);
		}

		/// <summary>
		/// Opens the people category, then starts the store's worker focus.
		/// </summary>
		public void OnOpenGoThroughWorkerOnTap()
		{
			this.storeUIManager.OpenStoreUI (StoreData.StoreCategory.People);
			this.storeUIManager.FocusOnWorkerWithCoroutine ();
		}

		public void OnOpenStoreTreasureTap() {
			this.storeUIManager.OpenStoreUI (StoreData.StoreCategory.Treasure);
		}

		public void OnOpenStoreShieldTap()
		{
			this.storeUIManager.OpenStoreUI(StoreData.StoreCategory.Shield);
		}

		private void UnhideTownName()
		{
			this.NameDisplay.SetActive(true);
		}

		/// <summary>
		/// Building upgrades, truck upgrades and obstacle removals change what is buildable, so
		/// they refresh the store badge and the whole display. Truck upgrades and reinforces can
		/// change truck state, so they re-evaluate the refill buttons.
		/// </summary>
		private void OnTimerStarted(TimerEvent timerEvent)
		{
			if (timerEvent.Type == TimerEvent.EventType.BuildingUpgrade || timerEvent.Type == TimerEvent.EventType.CargoTruckUpgrade || timerEvent.Type == TimerEvent.EventType.ObjectRemoval)
			{
				this.UpdateStoreNewItemsBadge();
				this.RefreshDisplay(this.userData);
			}
			if (timerEvent.Type == TimerEvent.EventType.CargoTruckUpgrade || timerEvent.Type == TimerEvent.EventType.CargoTruckReinforce)
			{
				this.ShowRefillButtonIfNeeded();
			}
		}

		/// <summary>
		/// Same checks as OnTimerStarted, but a cancel refreshes only the store badge and not the
		/// full display.
		/// </summary>
		private void OnTimerCanceled(TimerEvent timerEvent)
		{
			if (timerEvent.Type == TimerEvent.EventType.BuildingUpgrade || timerEvent.Type == TimerEvent.EventType.CargoTruckUpgrade || timerEvent.Type == TimerEvent.EventType.ObjectRemoval)
			{
				this.UpdateStoreNewItemsBadge();
			}
			if (timerEvent.Type == TimerEvent.EventType.CargoTruckUpgrade || timerEvent.Type == TimerEvent.EventType.CargoTruckReinforce)
			{
				this.ShowRefillButtonIfNeeded();
			}
		}

		/// <summary>
		/// On completion only building and truck upgrades refresh the store badge; obstacle removal
		/// is not among them.
		/// </summary>
		private void OnTimerCompleted(TimerEvent timerEvent)
		{
			if (timerEvent.Type == TimerEvent.EventType.BuildingUpgrade || timerEvent.Type == TimerEvent.EventType.CargoTruckUpgrade)
			{
				this.UpdateStoreNewItemsBadge();
			}
			if (timerEvent.Type == TimerEvent.EventType.CargoTruckUpgrade || timerEvent.Type == TimerEvent.EventType.CargoTruckReinforce)
			{
				this.ShowRefillButtonIfNeeded();
			}
		}

		private void OnConnectFacebookUI(bool succeed)
		{
		}

        /// <summary>
        /// Called before opening a full UI such as player info: runs the external callback, then
        /// resets the home-site focus.
        /// </summary>
        public void OnOpenUI()
        {
            if (OnEnterUICallback != null)
            {
                OnEnterUICallback();
            }

            this.homeSiteManager.ResetHomeSiteFocus();
        }

		/// <summary>
		/// The world-map badge reads the ad info on user data, so it is re-evaluated after every ad
		/// reward.
		/// </summary>
		private void OnReceivedAdReward(AdRewardType type) {
			this.CheckWorldMapBadgeState();
		}

		public Transform GetResourceBarUI(Currency currency) {
			Transform resultResourceBar = null;
			switch (currency) {
				case Currency.Gas:
					resultResourceBar = this.GasIconTransform; break;
				case Currency.Supply:
					resultResourceBar = this.SupplyIconTransform; break;
				case Currency.Diamond:
					resultResourceBar = this.DiamondIconTransform; break;
			}
			return resultResourceBar;
		}

		/// <summary>
		/// Change the resource amount and update resource bar
		/// </summary>
		/// <param name="currency">Currency.</param>
		/// <param name="amount">Amount.</param>
		/// <param name="sliderAnimationTime">Slider animation time.</param>
		public void ChangeResourceAmount(Currency currency, int amount, float sliderAnimationTime) {
			// For gas and supply, the rise is capped at the room left below the maximum, measured
			// from the slider's RealAmount. For example, max 1000, real 900 and amount 250 give
			// 100. A result of zero or less changes nothing, so this never lowers a bar. Only the
			// display sliders are touched here.
			float maxAmount = this.currencyManager.GetCurrencyMax(this.userData, currency);
			float amountToChange = amount;
			switch (currency) {
				case Currency.Gas:
					amountToChange = Math.Min(amount, maxAmount - this.GasAmountDisplaySlider.RealAmount);
					if (amountToChange > 0) {
						this.GasAmountDisplaySlider.TimeToAnimating = sliderAnimationTime; // start resource bar animation for that time
						GasAmountDisplaySlider.Amount = GasAmountDisplaySlider.RealAmount + amountToChange;
					}
					break;
				case Currency.Supply:
					amountToChange = Math.Min(amount, maxAmount - this.SupplyAmountSlider.RealAmount);
					if (amountToChange > 0) {
						this.SupplyAmountSlider.TimeToAnimating = sliderAnimationTime;
						this.SupplyAmountSlider.Amount = this.SupplyAmountSlider.RealAmount + amountToChange;
					}
					break;
				case Currency.Diamond:
					#region Diamond 는 증가량의 무제한이므로 일단 아래 동작은 amount + previousDiamondValue 가 예상치
					// Diamonds have no cap, so the new display value is the shown value plus
					// amount: 120 plus 30 shows 150, with the same rise animation as in
					// RefreshDisplay.
					float tempgold = this.previousDiamondValue + amount;
					if (tempgold > previousDiamondValue && !Mathf.Approximately(previousDiamondValue, -1f)) {
						DiamondAnimator.SetTrigger(AnimatorTriggerDiamondName);
					}
					this.DiamondAmountDisplayText.text = tempgold.ToString("n0");

					previousDiamondValue = tempgold;
					#endregion
					break;
			}
		}
		#endregion
	}
}
