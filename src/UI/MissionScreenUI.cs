/*
 * Drives the detail panel for one mission and switches it between three states: ready (pick a
 * scout, then pay to start or to complete at once), in progress (countdown slider with a paid
 * skip), and reward (collect the result). DisplayScreenUI loads the mission's static data into
 * missionData and picks a state from the user's active mission. RefreshUI makes the same choice
 * again after a deploy, recall or payment, and both first call InitData to hide every state. While
 * a mission runs, missionEvent holds its timer, and Update moves the slider each frame until the
 * mission manager reports the event finished.
 */
using System;
using Obbenor.Game.Assets;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
	public class MissionScreenUI : MonoBehaviour
	{
		public GameObject MissionScreenObject;
		
		public Text MissionNameText;
		public Slider MissionProgressSlider;
		public Text SliderText;
		public Image MissionImage;
		public PeopleAssignmentEntry ScoutSlot;
		public Text RequireLevelText;
		public Text MissionStoryText;
		
		public Animator RewardTooltipAnimator;
		public GameObject RewardTooltipFoldedObject;

		public UISpriteList AbilityCategoryIconList;
		public Text AbilityCategoryText;
		/// <summary>
		/// Indexed directly by each grade's integer value, so it needs an entry for every grade
		/// value any mission lists.
		/// </summary>
		public GameObject[] GettableGradeIconList;
		
		public GameObject RewardStateObject;
		
		public GameObject ProgressStateObject;
		
		public GameObject ReadyStateObject;
		public Text InstantCostText;
		public Text MissionCostText;
		public UISpriteList MissionCostIconList;
		public UIColorScaler InstantButtonColorScaler;
		public Button InstantCompleteButton;
		public UIColorScaler MissionButtonScaler;
		public Button MissionStartButton;
		public ResizingUIByText MissionTimeText;
		public Text SkipAmountText;
		
		public Button GerRewardButton;
		
		public MissionScoutDragHandler MissionScoutDragHandler;

		#region DescriptionContext

		/// <summary>
		/// Localization keys. The name and level texts are format strings: the first takes the
		/// localized mission name as {0}, the second the required refugee level.
		/// </summary>
		private const string MissionNameDescription = "mission_name_description";
		private const string RequireLevelDescription = "mission_requires_level";
		private const string CompleteDescription = "mission_completed";
		private const string NoSpaceForRewardMessage = "mission_quarantine_station_full";
		private const string NoPersonDeployedMessage = "mission_no_one_deployed";
		
		#endregion
		
		/// <summary>
		/// Set by DisplayScreenUI. RefreshUI, the cost updates and every click handler read it
		/// without a null check, so DisplayScreenUI must have found a mission first.
		/// </summary>
		private MissionDataComponent missionData;
		/// <summary>
		/// Non-null only while the in-progress state is showing; Update uses it as the signal to
		/// tick the slider.
		/// </summary>
		private TimerEvent missionEvent;

		#region Properties

		/// <summary>
		/// Every service property below resolves its instance from this context on each access
		/// instead of caching it.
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

		private UserDataModel userData
		{
			get { return context.GetInstance<UserDataManager>().GetLocalUserData(); }
		}

		private MissionManager missionManager
		{
			get { return context.GetInstance<MissionManager>(); }
		}

		private TimerManager timerManager
		{
			get { return context.GetInstance<TimerManager>(); }
		}

		private AssetLoader assetLoader
		{
			get { return context.GetInstance<AssetLoader>(); }
		}

		private CurrencyManager currencyManager
		{
			get { return context.GetInstance<CurrencyManager>(); }
		}

		private PeopleManagementManager peopleManagementManager
		{
			get { return context.GetInstance<PeopleManagementManager>(); }
		}

		private GlobalManager globalManager
		{
			get { return GlobalManager.Instance; }
		}

		private UserRefugeeManager userRefugeeManager
		{
			get { return context.GetInstance<UserRefugeeManager>(); }
		}

		private ILoggerHandler logger
		{
			get { return context.GetInstance<ILoggerHandler>(); }
		}

		private MissionUIManager missionUIManager
		{
			get { return context.GetInstance<MissionUIManager>(); }
		}

		private GameNotificationManager gameNotificationManager
		{
			get { return context.GetInstance<GameNotificationManager>(); }
		}

		private UISpriteLoader uiSpriteLoader
		{
			get { return context.GetInstance<UISpriteLoader>(); }
		}

		private HomeSiteManager homeSiteManager
		{
			get { return context.GetInstance<HomeSiteManager>(); }
		}

		private LocalizationManager localizationManager
		{
			get { return context.GetInstance<LocalizationManager>(); }
		}

		#endregion
		
		private void Start()
		{
			// The drag handler is given this screen and the slot. Clicking an empty slot opens the
			// people list, and any change to the slot refreshes that list.
			MissionScoutDragHandler.InitializeDragEvent(this, ScoutSlot);
			ScoutSlot.OnEmptySlotClickCallback = OpenPeopleManagementUI;
			ScoutSlot.OnUpdatedCallback = peopleManagementManager.RefreshPeopleList;
		}

		private void Update()
		{
			if (missionEvent != null)
			{
				// The value is the seconds elapsed since the timer started, measured against the
				// total duration set as maxValue in UpdateMissionProgressState; for example, a 600
				// s mission started 150 s ago reads 150 of 600.
				MissionProgressSlider.value = (float) (GlobalManager.Instance.GetTime() - missionEvent.StartTime).TotalSeconds;

				// Once the event is finished the panel switches to the reward state and the slider
				// is pinned full at 1 of 1. Clearing missionEvent then stops this block from
				// running on later frames.
				if (missionManager.CheckMissionEvent())
				{
					RewardStateObject.SetActive(true);
					ProgressStateObject.SetActive(false);
					MissionProgressSlider.maxValue = 1;
					MissionProgressSlider.value = 1;
					SliderText.text = localizationManager.GetString(CompleteDescription);
					missionEvent = null;
				}
				else
				{
					// Still running, so the remaining-time and skip-cost texts are redrawn every
					// frame.
					UpdateMissionProgressText();
				}
			}
		}

		public void DisplayScreenUI(string missionName)
		{
			missionData = staticData.GetFirstDataComponent<MissionDataComponent>(missionName);
			// An unknown mission name returns silently and leaves the panel as it was.
			if (missionData == null)
				return;

			MissionScreenObject.SetActive(true);

			InitData();
			LoadAbilityImage();

			MissionNameText.text = string.Format(localizationManager.GetString(MissionNameDescription), localizationManager.GetString(missionData.MissionName));
			MissionStoryText.text = localizationManager.GetString(missionData.Description);
			AbilityCategoryText.text = missionData.RewardCategory.ToString();

			AbilityCategoryIconList.ChangeImage((int) missionData.RewardCategory - 1);

			// Every grade icon is hidden first so that icons from a previously shown mission do
			// not remain.
			for (int index = 0; index < GettableGradeIconList.Length; ++index)
			{
				GettableGradeIconList[index].gameObject.SetActive(false);
			}

			// For example, grades {1, 3} turn on the icons at index 1 and 3 only.
			for (int index = 0; index < missionData.GettableGrades.Length; ++index)
			{
				var gettableGrade = (int) missionData.GettableGrades[index];
				GettableGradeIconList[gettableGrade].SetActive(true);
			}

			// The progress or reward view appears only when the user's active mission is this
			// mission; in every other case the ready view is shown.
			if (userData.ActiveMission != null && userData.ActiveMission.MissionEntity == missionData.EntityName)
			{
				UpdateMissionProgressState();
			}
			else
			{
				// The empty slot accepts clicks only while no mission at all is active.
				ScoutSlot.SlotButtonClickable = userData.ActiveMission == null;
				// Opening the panel clears the slot, whereas RefreshUI keeps the chosen scout by
				// calling RefreshDisplay.
				ScoutSlot.DisplayEmptySlot();
				RequireLevelText.text = string.Format(localizationManager.GetString(RequireLevelDescription), missionData.RequireRefugeeLevel);

				ReadyStateObject.SetActive(true);
				UpdateStartMissionCost();
			}
		}

		/// <summary>
		/// Besides hiding all three state objects and the slider, this clears missionEvent so
		/// Update stops ticking, and folds the reward tooltip back.
		/// </summary>
		private void InitData()
		{
			RewardStateObject.SetActive(false);
			ProgressStateObject.SetActive(false);
			ReadyStateObject.SetActive(false);
			MissionProgressSlider.gameObject.SetActive(false);
			missionEvent = null;
			OnCloseRewardTooltip();
		}

		/// <summary>
		/// Repeats the state choice from DisplayScreenUI without reloading texts or the
		/// illustration, and keeps the scout currently in the slot.
		/// </summary>
		public void RefreshUI()
		{
			InitData();

			if (userData.ActiveMission != null && userData.ActiveMission.MissionEntity == missionData.EntityName)
			{
				UpdateMissionProgressState();
			}
			else
			{
				ScoutSlot.SlotButtonClickable = userData.ActiveMission == null;
				ScoutSlot.RefreshDisplay();
				RequireLevelText.text = string.Format(localizationManager.GetString(RequireLevelDescription), missionData.RequireRefugeeLevel);

				ReadyStateObject.SetActive(true);
				UpdateStartMissionCost();
			}
		}

		public void CloseUI()
		{
			MissionScreenObject.SetActive(false);
		}

		public bool IsOpened()
		{
			return MissionScreenObject.activeSelf;
		}

		private void LoadAbilityImage()
		{
			if (missionData != null && !missionData.MissionIllustration.IsNull())
            {
				// The sprite loads asynchronously and is applied only when it arrives non-null, so
				// a failed load leaves the previous illustration in place.
				uiSpriteLoader.LoadSpriteAsset(missionData.MissionIllustration, (loadedSprite) => {
					if (loadedSprite != null)
                    {
						MissionImage.sprite = loadedSprite;
					}
				});
			}
		}

		public void OnOpenRewardTooltip()
		{
			RewardTooltipFoldedObject.SetActive(false);
			// The animator's object is enabled before the trigger is set, so the animator is
			// active when it receives Open.
			RewardTooltipAnimator.gameObject.SetActive(true);
			RewardTooltipAnimator.SetTrigger("Open");
		}

		public void OnCloseRewardTooltip()
		{
			// Closing plays no animation; it only swaps the two objects back.
			RewardTooltipAnimator.gameObject.SetActive(false);
			RewardTooltipFoldedObject.SetActive(true);
		}

		private void UpdateGetRewardStateButtonsState()
		{
			RewardStateObject.SetActive(true);

		}
		
		/// <summary>
		/// Start is allowed only with no active mission, a scout in the slot, a scout level at
		/// least the mission's required level, and more people than the minimum, as the manager
		/// requires.
		/// </summary>
		private bool CheckReadyButtonsState()
		{
			return userData.ActiveMission == null && !ScoutSlot.IsEmptyEntry() && ScoutSlot.RefugeeData.Level >= missionData.RequireRefugeeLevel
				&& userData.Refugees.Count > DataUtil.GetMinimumRefugeesAmount();
		}

		/// <summary>
		/// Fills in the ready-state prices and duration. The start cost comes from the mission's
		/// CostData, and the instant-complete price is derived by the currency manager from that
		/// cost and the mission's UserActionComponent.
		/// </summary>
		private void UpdateStartMissionCost()
		{
			var missionPriceData = staticData.GetFirstDataComponent<CostData>(missionData.EntityName);

			var missionPriceAmount = new CurrencyAmount(missionPriceData);
			// The "n0" format gives group separators and no decimals, for example 12500 becomes
			// "12,500" in an English culture.
			MissionCostText.text = missionPriceData.Amount.ToString("n0");
			MissionCostIconList.ChangeImage((int) missionPriceAmount.Currency);

			var userActionComponent = staticData.GetFirstDataComponent<UserActionComponent>(missionData.EntityName);
			var instantCompleteData = currencyManager.GetInstantCompleteAmountWithResource(missionPriceAmount, userActionComponent);
			InstantCostText.text = instantCompleteData.Amount.ToString("n0");

			// The displayed duration is the base action time scaled by one minus the reduction;
			// for example, 3600 s with a reduction of 0.25 gives 0.75 and shows 2700 s.
			float reduceScale = 1 - missionManager.GetReduceMissionTimeValue();
			TimeSpan time = TimeSpan.FromSeconds(timerManager.GetUserActionTime(missionData.EntityName).TotalSeconds * reduceScale);
			
			MissionTimeText.SetText(UiUtil.GetTimeStringWithStringBuilder(time));
		}

		/// <summary>
		/// Expects ActiveMission to be non-null, as both callers check beforehand. The slot shows
		/// the scout recorded on the active mission rather than whoever was dragged in.
		/// </summary>
		private void UpdateMissionProgressState()
		{
			ScoutSlot.DisplayAssignmentEntry(userData, userData.ActiveMission.ScoutName);

			// An already finished mission goes straight to the reward state with the button
			// enabled. missionEvent stays null here, so Update does no ticking.
			if (missionManager.CheckMissionEvent())
			{
				RewardStateObject.SetActive(true);
				MissionProgressSlider.maxValue = 1;
				MissionProgressSlider.value = 1;
				SliderText.text = localizationManager.GetString(CompleteDescription);
				GerRewardButton.interactable = true;
			}
			else
			{
				ProgressStateObject.SetActive(true);
				missionEvent = timerManager.GetMissionTimer(userData);
				// maxValue is the timer's full length in seconds, which matches the
				// elapsed-seconds value that Update writes.
				MissionProgressSlider.maxValue = (float) (missionEvent.ExpirationTime - missionEvent.StartTime).TotalSeconds;
				MissionProgressSlider.value = (float) (GlobalManager.Instance.GetTime() - missionEvent.StartTime).TotalSeconds;
				UpdateMissionProgressText();
			}
			
			// The slider is shown in both branches.
			MissionProgressSlider.gameObject.SetActive(true);
		}

		private void UpdateMissionProgressText()
		{
			// Remaining time is expiration minus now. The skip cost is requested for the whole
			// seconds only, so 59.9 s is priced as 59.
			TimeSpan timeInterval = missionEvent.ExpirationTime - GlobalManager.Instance.GetTime();
			
			SliderText.text = UiUtil.GetTimeStringWithStringBuilder(timeInterval);
			SkipAmountText.text = timerManager.GetInstantCompleteCost((int) timeInterval.TotalSeconds).Amount.ToString();
		}
		
		/// <summary>
		/// Each open adds exactly one CloseCallback subscription, which ClosedPeopleManagementUI
		/// removes again. SortingCallback is assigned rather than added, so it replaces any earlier
		/// sorter.
		/// </summary>
		private void OpenPeopleManagementUI()
		{
			MissionScoutDragHandler.ConnectWithPeopleManagementUI();
			var peopleManagementManager = this.peopleManagementManager;
			peopleManagementManager.CloseCallback += ClosedPeopleManagementUI;
			peopleManagementManager.SortingCallback = SortingPeopleList;
			peopleManagementManager.DisplayPeopleManagementManager(null, true);
		}

		private void ClosedPeopleManagementUI()
		{
			MissionScoutDragHandler.DisconnectWithPeopleManagementUI();
			var peopleManagementManager = this.peopleManagementManager;
			peopleManagementManager.CloseCallback -= ClosedPeopleManagementUI;
		}

		private void SortingPeopleList()
		{
			// Sorts the list and then greys out entries with the filter below.
			peopleManagementManager.SortByAssigned(false);
			peopleManagementManager.CheckPeopleListCondition(CheckPeopleListCondition);
        }

		/// <summary>
		/// A person is selectable only if their level meets the mission's requirement, they are not
		/// assigned elsewhere, and they are not already on a mission; the checks run in that order.
		/// </summary>
		private bool CheckPeopleListCondition(PeopleAssignmentEntry listItem)
		{
			bool enableEntry = true;
			
			if (listItem.RefugeeData.Level < missionData.RequireRefugeeLevel)
			{
				enableEntry = false;
			}
			else if (listItem.IsAssigned())
			{
				enableEntry = false;
			}
			else if (missionManager.IsPersonProgressingMission(userData, listItem.PeopleName))
			{
				enableEntry = false;
			}

			return enableEntry;
		}

		public void DeployPeople(string peopleName)
		{
			// RefreshUI keeps this slot contents and recomputes the ready state and the start
			// button's conditions.
			ScoutSlot.DisplayAssignmentEntry(userData, peopleName);
			RefreshUI();
		}

		public void RecallPeople()
		{
			ScoutSlot.DisplayEmptySlot();
			RefreshUI();
		}

		/// <summary>
		/// Pays the mission's start cost. Before charging, CheckReadyStateOnPayment checks the
		/// ready conditions again. On success the mission starts with the slotted scout and the
		/// whole mission UI closes; a failed check is reported by FailedStartMissionPayment.
		/// </summary>
		public void OnStartMissionClick()
		{
			var missionPriceData = staticData.GetFirstDataComponent<CostData>(missionData.EntityName);
			var missionPriceAmount = new CurrencyAmount(missionPriceData);

			Action successPayment = () => {
				missionManager.StartMission(missionData.EntityName, ScoutSlot.RefugeeData.DataName, null, true);
				missionUIManager.CloseAllUI();
			};

			var paymentData = new PaymentContent(userData, missionPriceAmount, successPayment, CheckReadyStateOnPayment, FailedStartMissionPayment);
			paymentData.StartPayment();
		}

		/// <summary>
		/// After the confirmation popup, pays the instant-complete price. On success it starts the
		/// mission with the slotted scout, completes its timer at once, and then refreshes this
		/// panel and the mission list.
		/// </summary>
		public void OnInstantCompleteMissionClick()
		{
			var userActionComponent = staticData.GetFirstDataComponent<UserActionComponent>(missionData.EntityName);
			var costData = staticData.GetFirstDataComponent<CostData>(missionData.EntityName);

			var missionPriceAmount = new CurrencyAmount(costData);
			var instantCompleteAmount = currencyManager.GetInstantCompleteAmountWithResource(missionPriceAmount, userActionComponent);

			Action completedPayment = () => {
				missionManager.StartMission(missionData.EntityName, ScoutSlot.RefugeeData.DataName, null, true);
				// This local shadows the missionEvent field and leaves the field unchanged;
				// RefreshUI reads the mission state again.
				var missionEvent = timerManager.GetMissionTimer(userData);
				if (missionEvent != null)
				{
					timerManager.InstantComplete(userData, missionEvent, true);
				}

				RefreshUI();
				missionUIManager.RefreshMissionUI();
			};

			var paymentData = new PaymentContent(userData, instantCompleteAmount, completedPayment, CheckReadyStateOnPayment, FailedStartMissionPayment);

			globalManager.CreateAlertPopup().InitializePayment(() => {
				paymentData.StartPayment();
			}, null, localizationManager.GetString("instant_complete"), instantCompleteAmount);
		}

		public void OnSkipMissionClick()
		{
			// The skip price is based on the whole seconds remaining on the running timer.
			var instantCompleteAmount = timerManager.GetInstantCompleteCost((int)(missionEvent.ExpirationTime - GlobalManager.Instance.GetTime()).TotalSeconds);

			// A zero price returns without showing a confirmation popup.
			if (instantCompleteAmount.Amount == 0)
            {
				return;
            }

			Action successPayment = () => {
				RefreshUI();
				missionUIManager.RefreshMissionUI();
			};

			globalManager.CreateAlertPopup().InitializePayment(() => {
				PaymentContent paymentContent = new PaymentContent();
				paymentContent.OnSucessCallback = successPayment;
				// Here the payment is handled by the timer manager through a PaymentContent whose
				// success callback refreshes this panel and the mission list.
				timerManager.InstantComplete(userData, missionEvent, false, paymentContent);
			}, null, localizationManager.GetString("instant_complete"), instantCompleteAmount);
		}

		public void OnGetRewardClick()
		{
			// Does nothing unless the mission event has finished. The button stays disabled until
			// one of the two completion callbacks turns it back on.
			if (missionManager.CheckMissionEvent())
			{
				StartGettingReward();
				missionManager.CompleteMission(CompletedGettingReward, FailedGettingReward);
			}
		}

		/// <summary>
		/// Adapts the ready check to the payment check signature; the payment content argument is
		/// not used.
		/// </summary>
		private bool CheckReadyStateOnPayment(PaymentContent paymentContent)
		{
			return CheckReadyButtonsState();
		}

		private void FailedStartMissionPayment(PaymentErrorType errorType)
		{
			// Only a failed check shows a message (the nobody-deployed alert); other error types
			// stay silent.
			if (errorType == PaymentErrorType.FailCheckProcess)
			{
				gameNotificationManager.ShowMessage(localizationManager.GetString(NoPersonDeployedMessage), GameNotificationManager.InGameMessageType.Alert);
			}
		}

		private void StartGettingReward()
		{
			GerRewardButton.interactable = false;
		}

		private void CompletedGettingReward()
		{
			GerRewardButton.interactable = true;
			// Empties the slot, and RefreshUI then moves the panel back to the ready state.
			RecallPeople();
			missionUIManager.RefreshMissionUI();
		}
		
		private void FailedGettingReward()
		{
			GerRewardButton.interactable = true;
			// Shows the no-space-for-reward alert; the mission stays finished, so the reward can
			// be collected again later.
			gameNotificationManager.ShowMessage(localizationManager.GetString(NoSpaceForRewardMessage), GameNotificationManager.InGameMessageType.Alert);
			missionUIManager.RefreshMissionUI();
		}

		public string GetDeployedScoutName()
		{
			// Returns an empty string, never null, when no refugee is in the slot.
			string scoutName = string.Empty;
			if (ScoutSlot.RefugeeData != null)
			{
				scoutName = ScoutSlot.RefugeeData.DataName;
			}

			return scoutName;
		}
	}
}
