/*
 * Shows one person's detail panel with name, grade, level, category, health, damage, abilities and
 * a 3D model, plus buttons that depend on who owns the person and where the panel was opened from.
 * DisplayPeopleInfo and DisplayPurchasePeopleInfo fill the shared fields (peopleName, refugeeData,
 * userData, showMode, assignment data) that the click handlers read later, so a display call must
 * come before any click. Most action handlers end in ButtonClicked, which runs the caller's
 * OnUpdated callback and then ClosePopup. In Home mode, opening the panel increments the home
 * site's world input block and closing decrements it, each guarded by the panel's active state.
 * Services are fetched from the main context on every access.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;
using Obbenor.Game.Util;
using Obbenor.Game.World;
using Obbenor.Game.Unity;
using System.Linq;

namespace Obbenor.Game.UI
{
	public class PeopleInfoUIManager : UnitySingleton
	{
		/// <summary>
		/// Reward and Refugee_Pack hide the close button and turn on the light effect. Reward also
		/// shows RewardEffect and ignores close clicks. In both modes Accept only runs the callback
		/// and closes.
		/// </summary>
		public enum ShowMode
		{
			Default,
			Reward,
			Refugee_Pack
		}

		public GameObject PeopleInfoUIObject;
		public Transform PeopleModelSlot;

		public Text PeopleName;
		public UISpriteList RarityList;
		public Text PeopleRarity;
		public Text PeopleLevel;
		public UISpriteList CategoryIconList;
		public Text CategoryText;
		public Text LegendaryTargetText;
		public Text HealthText;
		public Text DamageText;
		public GameObject PeopleStateIconObject;
		public Text PeopleStateIconText;

		public ScrollRectContentResizer AbilityBackground;
		public PeopleInfoAbilityEntry[] PeopleAbilityList;

		public Button CloseButton;

		public Button AssignButton;
		public UIColorScaler AssignButtonColorScaler;
		public Button UnassignButton;
		public UIColorScaler UnassignButtonColorScaler;
		public UIColorScaler UnassignButtonInChangeColorScaler;
		public UIColorScaler RejectButtonColorScaler;
		public UIColorScaler AcceptButtonColorScaler;
		public GameObject PeopleButtonsObject;
		public GameObject RefugeeButtonsObject;
		public GameObject RewardRefugeeButtonsObject;
		public GameObject BanishButtonObject;
		public GameObject GoToBuildingButtonObject;
		public GameObject SignPostObject;
		public GameObject PurchaseButtonObject;
		public Text CostText;

		public GameObject TooltipFoldedObject;
		public GeneralTooptipUI TooltipText;

		public GameObject RewardEffect;
		public GameObject LightEffect;
		public GameObject RewardNoticeObject;
		public Text RewardNoticeText;

		private string peopleName;
		private RefugeeData refugeeData;
		/// <summary>
		/// When true, InitializeButtons shows the accept/reject set instead of assign/banish, and
		/// accept/reject call the refugee manager.
		/// </summary>
		private bool isNonHomeSiteRefugee;
		/// <summary>
		/// Model currently parented under PeopleModelSlot; it is destroyed before another model
		/// takes its place.
		/// </summary>
		private GameObject peopleModel;

		/// <summary>
		/// Assignment the person currently works in, or null when unassigned; nearly every button
		/// handler reads it.
		/// </summary>
		private AssignmentUserData peopleAssignmentUserData;
		/// <summary>
		/// Assignment of the building whose info popup is open; set only in InitializeButtons while
		/// that popup is open.
		/// </summary>
		private AssignmentUserData buildingAssignmentUserData;
		private AssignmentData assignmentData;
		private bool isAssigned;

		/// <summary>
		/// Refreshed on each display; paid people are refused banish, unassign and reject here.
		/// </summary>
		private bool isPaidPerson;

		private List<RefugeeAbilityData> abilityDataList = new List<RefugeeAbilityData>();

		private ShowMode showMode;

		private UserDataModel userData;

		#region const
		private const string PayToReviveDescription = "revive_refugee_for_diamonds";
		private const string DeployedDescription = "deployed";
		private const string AssignedDescription = "assigned";

		private const string CannotBanishRefugeeMessage = "cannot_banish_refugee";
		private const string CannotUnassignRefugeeMessage = "cannot_unassign_refugee";
		private const string CannotRejectRefugeeMessage = "cannot_reject_refugee";

		private const string BanishPeopleConfirmTitle = "banish_refugee_title";
		private const string BanishPeopleConfirmDescription = "banish_refugee_confirmation";

		private const string PurchasePeopleTitle = "purchase_people_title";

		private const float DisableColorScale = 0.3f;
		#endregion

		/// <summary>
		/// Replaced by every display call and invoked before the panel closes.
		/// </summary>
		public Action OnUpdated { get; set; }

		static Context context
		{
			get
			{
				return MainContext.Instance;
			}
		}

		ILoggerHandler logger
		{
			get
			{
				return context.GetInstance<ILoggerHandler>();
			}
		}

		UserDataManager userDataManager
		{
			get
			{
				return context.GetInstance<UserDataManager>();
			}
		}

		AssignmentManager assignmentManager
		{
			get
			{
				return context.GetInstance<AssignmentManager>();
			}
		}

		AssignmentBonusManager assignmentBonusManager
		{ 
			get
			{
				return context.GetInstance<AssignmentBonusManager>();
			}
		}

		UserRefugeeManager userRefugeeManager
		{
			get
			{
				return context.GetInstance<UserRefugeeManager>();
			}
		}

		AudioManager audioManager
		{
			get
			{
				return context.GetInstance<AudioManager>();
			}
		}

		BuildingInfoPopupManager buildingInfoPopup
		{
			get
			{
				return context.GetInstance<BuildingInfoPopupManager>();
			}
		}

		WorldEngine worldEngine
		{
			get
			{
				return context.GetInstance<WorldEngine>();
			}
		}

		SimulationManager simulationManager
		{
			get
			{
				return context.GetInstance<SimulationManager>();
			}
		}

		IStaticDataModel staticData
		{
			get
			{
				return context.GetInstance<IStaticDataModel>();
			}
		}

		CurrencyManager currencyManager
		{
			get
			{
				return context.GetInstance<CurrencyManager>();
			}
		}

		GlobalManager globalManager
		{
			get
			{
				return GlobalManager.Instance;
			}
		}

		HomeSiteManager homeSiteManager
		{
			get
			{
				return context.GetInstance<HomeSiteManager>();
			}
		}

		PeopleManagementManager peopleManagementManager
		{
			get
			{
				return context.GetInstance<PeopleManagementManager>();
			}
		}

		GameNotificationManager gameNotificationManager
		{
			get
			{
				return context.GetInstance<GameNotificationManager>();
			}
		}

		LocalizationManager localizationManager
		{
			get
			{
				return context.GetInstance<LocalizationManager>();
			}
		}

		LockManager lockManager
		{
			get
			{
				return context.GetInstance<LockManager>();
			}
		}

		/// <summary>
		/// Returns with nothing changed when peopleName is null or empty. Otherwise it stores the
		/// inputs, loads the refugee and its current assignment, fills the stat texts, and then
		/// sets up buttons, tooltip and abilities in that order. The button and ability steps both
		/// read the fields assigned above.
		/// </summary>
		public void DisplayPeopleInfo(UserDataModel userData, string peopleName, bool isNonHomeSiteRefugee,Action onUpdateCallback, ShowMode mode = ShowMode.Default, GameObject modelToUse =null)
		{
			if (string.IsNullOrEmpty (peopleName)) {
				return;
			}

			// Increments only when the panel is not already showing, so redisplaying while open
			// does not add a second block that one ClosePopup could not remove.
			if (!PeopleInfoUIObject.activeSelf && simulationManager.Mode == SimulationManager.SimMode.Home) {
				homeSiteManager.InputManager.BlockWorldInput++;
			}

			PeopleInfoUIObject.SetActive (true);
			showMode = mode;

			this.userData = userData;
			this.peopleName = peopleName;
			refugeeData = userRefugeeManager.GetRefugeeData (peopleName);
			this.isNonHomeSiteRefugee = isNonHomeSiteRefugee;
			OnUpdated = onUpdateCallback;
			peopleAssignmentUserData = assignmentManager.GetPersonsCurrentAssignment (userData, peopleName);

			InitializeModel (modelToUse);

			PeopleName.text = refugeeData.RefugeeName;
			string rarity = RefugeeUtil.GetGradeLocalizationData (refugeeData.Grade);
			// The label font size is passed for both size arguments.
			PeopleRarity.text = DataUtil.GetDisplayNameIncludingLevel (localizationManager.GetString (rarity), refugeeData.Level, PeopleRarity.fontSize, PeopleRarity.fontSize);
			PeopleLevel.text = refugeeData.Level.ToString ("n0");
			RarityList.ChangeImage ((int)refugeeData.Grade);
			CategoryText.text = userRefugeeManager.GetRefugeeCategoryText (refugeeData.AbilityCategory);
			// The sprite list is offset by one from the category value: category 1 selects image
			// 0.
			CategoryIconList.ChangeImage((int)refugeeData.AbilityCategory - 1);
			// Hidden here; InitializeAbilityInfo shows it again only when a legendary ability fits
			// in a slot.
			LegendaryTargetText.gameObject.SetActive (false);
			HealthText.text = refugeeData.Health.ToString ("n0");
			DamageText.text = refugeeData.Damage.ToString ("n0");

			isPaidPerson = userRefugeeManager.IsPaidPeople (refugeeData);

            CloseButton.gameObject.SetActive(showMode == ShowMode.Default);
            RewardEffect.SetActive(showMode == ShowMode.Reward);
            LightEffect.SetActive(showMode == ShowMode.Reward || showMode == ShowMode.Refugee_Pack);

			InitializeButtons ();
			InitializeTooltip ();
			InitializeAbilityInfo ();
		}

		/// <summary>
		/// With no model given, builds a copy of the person's in-world visual. Otherwise it adopts
		/// the given object itself, not a copy, so a later display will destroy it.
		/// </summary>
		private void InitializeModel(GameObject modelToUse)
		{
			if (modelToUse == null) {
				InstantiateModel (peopleName);
			} else {
				if (peopleModel != null) {
					Destroy (peopleModel);
				}

				peopleModel = modelToUse;
				SetModelUp();
			}
		}

		/// <summary>
		/// Only the local user's people get buttons; for another user's person nothing is activated
		/// here. Refugees not yet in the home site get accept/reject (Default mode) or the reward
		/// buttons. Home site people get assign/unassign, go-to-building and banish according to
		/// where the panel was opened.
		/// </summary>
		private void InitializeButtons()
		{
			bool isMine = userData.Name == userDataManager.GetLocalUserData ().Name;

			if (isMine && isNonHomeSiteRefugee) {
				if (showMode == ShowMode.Default) {
					ChangeAcceptButton ();
					RefugeeButtonsObject.SetActive (true);
				} else {
					RewardRefugeeButtonsObject.SetActive (true);
				}
			} else if (isMine){
				// Stays null when no building popup is open, and ChangeAssignButton then treats
				// any assignment as matching.
				string currentStructureId = null;
				// e.g. click refugee from infopopup
				if (buildingInfoPopup.IsOpened()) {
					currentStructureId = buildingInfoPopup.BuildingId;
					buildingAssignmentUserData = assignmentManager.GetAssignmentForObjectId(userData, currentStructureId);
					assignmentData = staticData.GetFirstDataComponent<AssignmentData>(buildingAssignmentUserData.AssignmentEntity, false);
				}

				ChangeAssignButton (currentStructureId);
				bool isSameCategory = assignmentData != null && assignmentData.AssignmentCategory == refugeeData.AbilityCategory;
				bool isAssignedPerson = peopleAssignmentUserData != null;
				bool isOpenPeopleMgm = peopleManagementManager.IsOpened();
				bool isBuildingAssignment = isSameCategory && buildingInfoPopup.IsOpened();

				PeopleStateIconObject.SetActive (peopleAssignmentUserData != null);
				// Example: a person working in building A, opened from A's popup, hides the
				// button; opened from B's popup or with no popup, it shows it.
				GoToBuildingButtonObject.SetActive (peopleAssignmentUserData != null && (string.IsNullOrEmpty (currentStructureId) || peopleAssignmentUserData.Id != currentStructureId));
				if (peopleAssignmentUserData != null) {
					PeopleStateIconText.text = "<color=#B6492D>"+localizationManager.GetString (AssignedDescription)+"</color>";
				}

				// && binds tighter than ||. From people management, buttons show when the person
				// is assigned or fits the open building's category. Otherwise they show whenever
				// the building popup is open.
				if (isOpenPeopleMgm && (isAssignedPerson || isBuildingAssignment) || !isOpenPeopleMgm && buildingInfoPopup.IsOpened()) {
					PeopleButtonsObject.SetActive (true);
				}

				BanishButtonObject.SetActive (!isPaidPerson);
				// The sign post shows if either of its two buttons does.
				SignPostObject.SetActive (GoToBuildingButtonObject.activeSelf||BanishButtonObject.activeSelf);
			}
		}

		/// <summary>
		/// Collapses the tooltip, then sets its text to the description whose Category matches the
		/// person's ability category. If several match, the last one wins; if none match, the
		/// previous text remains.
		/// </summary>
		private void InitializeTooltip()
		{
			// Tooltip
			RefugeeDescriptionData descriptionData = staticData.GetFirstDataComponent<RefugeeDescriptionData>(DataUtil.GetRefugeeDescriptiontName());
			OnCloseTooltip ();
			TooltipFoldedObject.SetActive(showMode == ShowMode.Default);
			if (descriptionData != null) {
				for (int i = 0; i < descriptionData.DescriptionDataList.Count; i++)
				{
					if (descriptionData.DescriptionDataList[i].Category == refugeeData.AbilityCategory)
					{
						TooltipText.SetText (localizationManager.GetString (descriptionData.DescriptionDataList [i].Description), true);
					}
				}
			}
		}

		private void InitializeAbilityInfo()
		{
			// アビリティ情報
			string workingStructureId = peopleAssignmentUserData != null ? lockManager.GetBaseEntityName (peopleAssignmentUserData.AssignmentEntity) : string.Empty;
			int abilityCount = 0;

			// Copied into a reused list so that sorting leaves refugeeData.AbilityList in its own
			// order.
			abilityDataList.Clear ();
			abilityDataList.AddRange (refugeeData.AbilityList);
			abilityDataList.Sort((RefugeeAbilityData data1, RefugeeAbilityData data2) =>
				{
					// Subtracting the enum values sorts the abilities by Type, ascending.
					return (int)data1.Type - (int)data2.Type;
				});

			for (int i = 0; i < abilityDataList.Count; i++) {
				// Values approximately zero count as no ability and take no slot.
				if (Mathf.Approximately (abilityDataList [i].Value, 0.0f)) {
					continue;
				}

				// Abilities beyond the slot count are dropped. Example: with 4 slots, 3 non-zero
				// normal and 2 legendary abilities, slots 0 to 2 get the normal ones, slot 3 the
				// first legendary, and the second is not shown.
				if (abilityCount < PeopleAbilityList.Length) {
					var refugeeAbilityType = abilityDataList [i].Type;
					var abilityValue = abilityDataList [i].Value;

					string bonusName = assignmentBonusManager.GetBonusNameDescription (refugeeAbilityType);
					string bonusValue = assignmentBonusManager.GetBonusValueDescription (refugeeAbilityType, abilityValue);

					PeopleAbilityList [abilityCount].SetActive (true);
					PeopleAbilityList [abilityCount].SetText (refugeeAbilityType, bonusName, bonusValue, true);
					abilityCount++;
				}
			}

			for (int i = 0; i < refugeeData.LegendaryAbilityList.Count; i++) {
				if (Mathf.Approximately (refugeeData.LegendaryAbilityList [i].Value, 0.0f)) {
					continue;
				}
				RefugeeLegendaryAbilityData legendaryAbility = refugeeData.LegendaryAbilityList [i];
				if (abilityCount < PeopleAbilityList.Length) {
					// isSameStructure sets both the bonus name and the entry's last SetText
					// argument, which normal abilities always pass as true.
					bool isSameStructure = refugeeData.LegendaryAbilityList [i].BuildingWhereActive == workingStructureId;
					// Overwritten for each legendary ability shown, so the target text belongs to
					// the last one that fit.
					LegendaryTargetText.text = assignmentBonusManager.GetLegendaryBonusTargetText (legendaryAbility, refugeeData.AbilityCategory, isSameStructure);
					LegendaryTargetText.gameObject.SetActive (true);

					var refugeeAbilityType = legendaryAbility.Type;
					string bonusName = assignmentBonusManager.GetLegendaryBonusName (refugeeAbilityType, refugeeData.AbilityCategory, isSameStructure);
					string bonusValue = assignmentBonusManager.GetLegendaryBonusValueText (legendaryAbility);

					PeopleAbilityList [abilityCount].SetActive (true);
					PeopleAbilityList [abilityCount].SetText (refugeeAbilityType, bonusName, bonusValue, isSameStructure);
					abilityCount++;
				}
			}

			// At least 1, so the background keeps a one-row size even when no ability shows.
			AbilityBackground.UpdateSize (Math.Max (1, abilityCount));

			// Continues from the current count to hide entries left over from a previous display.
			for (; abilityCount < PeopleAbilityList.Length; abilityCount++) {
				PeopleAbilityList [abilityCount].SetActive (false);
			}
		}


		/// <summary>
		/// Fills the same stats as DisplayPeopleInfo for a person offered for purchase, but uses a
		/// title in place of the name, copies the given model instead of adopting it, and shows
		/// only the close and purchase buttons. It leaves userData, isNonHomeSiteRefugee and
		/// peopleAssignmentUserData as they were.
		/// </summary>
		public void DisplayPurchasePeopleInfo(CurrencyAmount cost, string peopleName, GameObject modelToUse, Action onUpdateCallback)
		{
			if (string.IsNullOrEmpty (peopleName)) {
				return;
			}

			if (!PeopleInfoUIObject.activeSelf && simulationManager.Mode == SimulationManager.SimMode.Home) {
				homeSiteManager.InputManager.BlockWorldInput++;
			}

			PeopleInfoUIObject.SetActive (true);
			// Default mode keeps the close button working normally.
			showMode = ShowMode.Default;

			this.peopleName = peopleName;
			refugeeData = userRefugeeManager.GetRefugeeData (peopleName);
			OnUpdated = onUpdateCallback;

			// The old model is destroyed even when no new one is given, which leaves the slot
			// empty.
			if (peopleModel != null) {
				Destroy (peopleModel);
			}
			if (modelToUse != null) {
				peopleModel = Instantiate (modelToUse);
				SetModelUp();
			}

			PeopleName.text = localizationManager.GetString(PurchasePeopleTitle);
			string rarity = RefugeeUtil.GetGradeLocalizationData (refugeeData.Grade);
			PeopleRarity.text = DataUtil.GetDisplayNameIncludingLevel (localizationManager.GetString (rarity), refugeeData.Level, PeopleRarity.fontSize, PeopleRarity.fontSize);
			PeopleLevel.text = refugeeData.Level.ToString ("n0");
			RarityList.ChangeImage ((int)refugeeData.Grade);
			CategoryText.text = userRefugeeManager.GetRefugeeCategoryText (refugeeData.AbilityCategory);
			CategoryIconList.ChangeImage ((int)refugeeData.AbilityCategory - 1);
			LegendaryTargetText.gameObject.SetActive (false);
			HealthText.text = refugeeData.Health.ToString ("n0");
			DamageText.text = refugeeData.Damage.ToString ("n0");

			isPaidPerson = userRefugeeManager.IsPaidPeople (refugeeData);

			CloseButton.gameObject.SetActive (true);
			PurchaseButtonObject.SetActive (true);
			// Only the amount is shown; the rest of cost is not read.
			CostText.text = cost.Amount.ToString ("n0");

			InitializeTooltip ();
			InitializeAbilityInfo ();
		}

		/// <summary>
		/// Asks for confirmation first. On confirm, BanishRefugee's result decides between closing
		/// through ButtonClicked and showing an alert while the panel stays open.
		/// </summary>
		public void OnBanishButtonClick()
		{
            PlayClickSound();

            if (string.IsNullOrEmpty (peopleName)) {
				return;
			}

			globalManager.CreateAlertPopup().InitializeCancel (() => {
				bool isKilled = userRefugeeManager.BanishRefugee (userData, peopleName);
				if (isKilled) {
					ButtonClicked();
				}
				else {
					gameNotificationManager.ShowMessage (localizationManager.GetString(CannotBanishRefugeeMessage), GameNotificationManager.InGameMessageType.Alert);
				}
			}, null, 
				localizationManager.GetString(BanishPeopleConfirmDescription),
				null, localizationManager.GetString(BanishPeopleConfirmTitle));

		}

		/// <summary>
		/// Reward mode ignores close. In Refugee_Pack mode accept runs first and already closes the
		/// panel. The second ClosePopup then finds it inactive, so the input block is not
		/// decremented twice.
		/// </summary>
		public void OnCloseButtonClick()
		{
			if (showMode == ShowMode.Reward) {
				return;
			}
			if (showMode == ShowMode.Refugee_Pack) {
				OnAcceptButtonClick ();
			}

            PlayClickSound();
            ClosePopup();
		}

		/// <summary>
		/// Decrements only while the panel is active, matching the guarded increment on open. Every
		/// conditional sub-object is hidden so the next display starts with them off.
		/// </summary>
		public void ClosePopup()
		{
			if (PeopleInfoUIObject.activeSelf && simulationManager.Mode == SimulationManager.SimMode.Home) {
				homeSiteManager.InputManager.BlockWorldInput--;
			}

            PeopleInfoUIObject.SetActiveIfNot(false);
            PeopleButtonsObject.SetActiveIfNot(false);
            RefugeeButtonsObject.SetActiveIfNot(false);
            PeopleStateIconObject.SetActiveIfNot(false);
            BanishButtonObject.SetActiveIfNot(false);
            GoToBuildingButtonObject.SetActiveIfNot(false);
            SignPostObject.SetActiveIfNot(false);
            RewardEffect.SetActiveIfNot(false);
            LightEffect.SetActiveIfNot(false);
            RewardNoticeObject.SetActiveIfNot(false);
            RewardRefugeeButtonsObject.SetActiveIfNot(false);
            PurchaseButtonObject.SetActiveIfNot(false);
        }

		/// <summary>
		/// Resolves the name to a world object, then a physical object, then its visual. It logs
		/// and returns on the first two misses and returns silently when there is no visual. The
		/// old model is already destroyed by then, so any miss leaves the slot empty.
		/// </summary>
		private void InstantiateModel(string peopleName)
		{
			if (peopleModel != null) {
				Destroy (peopleModel);
			}

			WorldObject worldObject = worldEngine.GetWorldObjectFromId(peopleName);
			if (worldObject == null) {
				logger.LogWarning ("Failed to get the worldObject!! : " + peopleName);
				return;
			}

			PhysicalObject physicalObj = simulationManager.GetPhysicalObjectForWorldObject (worldObject);
			if (physicalObj == null) {
				logger.LogWarning ("Failed to get the physicalObject!! : " + peopleName);
				return;
			}

			if (physicalObj.VisualObject == null) {
				return;
			}

			peopleModel = Instantiate (physicalObj.VisualObject);
			SetModelUp ();
		}

		/// <summary>
		/// Needs peopleModel to be non-null. Parents it to the slot with zero position, identity
		/// rotation and unit scale, so the slot's transform alone decides placement.
		/// </summary>
		private void SetModelUp()
		{
			// Model
			Transform peopleTransform = peopleModel.transform;
			peopleTransform.SetParent (PeopleModelSlot);

			peopleTransform.localPosition = Vector3.zero;
			peopleTransform.localRotation = Quaternion.identity;
			peopleTransform.localScale = Vector3.one;

			// 人物だけ消していると微妙になるので色もいじっておく
			Renderer[] rendererList = peopleModel.GetComponentsInChildren<Renderer> ();
			for (int i = 0; i < rendererList.Length; i++) {
				// Only materials that have both properties are changed; their alpha is forced to 1
				// so the copy shows fully opaque.
				if (rendererList [i].material.HasProperty ("_Color") && rendererList [i].material.HasProperty ("_InvisibleAlpha")) {
					Color color = rendererList [i].material.color;
					color.a = 1.0f;
					rendererList [i].material.color = color;
				}
			}

			peopleModel.SetActive (true);
			peopleTransform.TranslateLayer ("UI_PeopleInfo",true);
		}

		/// <summary>
		/// isAssigned is true when the person works at structureId, or has any assignment when
		/// structureId is null, and exactly one of Assign and Unassign shows. Example: assigned to
		/// A with B's popup open, Assign shows, enabled only if CanAssign, and clicking it moves
		/// the person to B.
		/// </summary>
		private void ChangeAssignButton(string structureId)
		{
			// 対象の施設で働いてならAssignボタンを非表示にしておく
			isAssigned = peopleAssignmentUserData != null && (string.IsNullOrEmpty (structureId) || peopleAssignmentUserData.Id == structureId);
			AssignButton.gameObject.SetActive(!isAssigned);
			UnassignButton.gameObject.SetActive(isAssigned);

			// 対象の施設で週間可能か
			bool canAssign = CanAssign ();
			AssignButton.interactable = canAssign;
			// The scaler gets the disabled state, which is true when assignment is not possible.
			AssignButtonColorScaler.ChangeColor (!canAssign);

			if (isAssigned) {
				// Paid people see the unassign button colored as disabled; its click handler then
				// refuses them.
				UnassignButtonColorScaler.ChangeColor (isPaidPerson);
			}
		}

		/// <summary>
		/// At or above the refugee cap, accept is colored as disabled, and OnAcceptButtonClick
		/// reads that scaler state back as its cap check.
		/// </summary>
		private void ChangeAcceptButton()
		{
			// 上限かどうか
			bool isMax = userData.Refugees.Count >= userRefugeeManager.GetRefugeeMax (userData);
			AcceptButtonColorScaler.ChangeColor (isMax);

			RejectButtonColorScaler.ChangeColor (isPaidPerson);
		}

		/// <summary>
		/// Removes the person from any current assignment first, then assigns them to the open
		/// building's assignment and refreshes that popup. It is reached through the Assign button,
		/// which CanAssign enables.
		/// </summary>
		public void OnAssignButtonClick()
		{
			PlayClickSound ();

			if (peopleAssignmentUserData != null) {
				// 現在の施設から取る
				assignmentManager.UnassignPersonFromAssignment (userData, peopleName, peopleAssignmentUserData);
			}
				
			// 対象施設の持ち主のユーザーから割当
			assignmentManager.AssignPersonToAssignment (userData, peopleName, buildingAssignmentUserData);
			buildingInfoPopup.RefreshUI ();

			ButtonClicked ();
		}

		/// <summary>
		/// Paid people get an alert and the panel stays open. Others are unassigned, the building
		/// popup is refreshed if open, and the panel closes.
		/// </summary>
		public void OnUnassginButtonClick()
		{
			PlayClickSound ();

            if (isPaidPerson) {
				gameNotificationManager.ShowMessage (localizationManager.GetString(CannotUnassignRefugeeMessage), GameNotificationManager.InGameMessageType.Alert);
			} else {
				assignmentManager.UnassignPersonFromAssignment (userData, peopleName, peopleAssignmentUserData);
				if (buildingInfoPopup.IsOpened()) {
					buildingInfoPopup.RefreshUI ();
				}

				ButtonClicked ();
			}
		}

		/// <summary>
		/// Needs an open building popup, at least one free slot and a matching category. IsOpened
		/// is tested first, so the slot and category checks, which use fields set only while the
		/// popup is open, are skipped otherwise.
		/// </summary>
		private bool CanAssign()
		{
			bool assignable = buildingInfoPopup.IsOpened() 
				&& assignmentManager.GetUnassignedSlots (buildingAssignmentUserData) > 0
				&& assignmentManager.CompareAbilityCategory(assignmentData, peopleName);
			return assignable;
		}

		/// <summary>
		/// In Reward or Refugee_Pack mode it only runs the callback and closes. In Default mode
		/// below the cap, it accepts a refugee not yet in the home site at its station and plays
		/// the increase sound. At the cap it shows an alert and stays open.
		/// </summary>
		public void OnAcceptButtonClick()
		{
			if (showMode != ShowMode.Default) {
				PlayClickSound ();
				ButtonClicked ();
				return;
			}

			if (!AcceptButtonColorScaler.IsTurnedOn) {
				if (isNonHomeSiteRefugee) {
					string stationId = userRefugeeManager.GetStationIdForRefugee (userData, peopleName);
					userRefugeeManager.AcceptRefugee (userData, peopleName, stationId);
					// 増加したことを知らせる
					HomeSiteAudioManager homeSiteAudio = context.GetInstance<HomeSiteAudioManager> ();
					// The sound plays only when that audio manager is registered in the context.
					if (homeSiteAudio != null) {
						homeSiteAudio.PlaySoundEffect (AudioDataType.Increase_People, SceneAudioManager.SoundGroups.Default);
					}
				}

				ButtonClicked ();
			} else {
				gameNotificationManager.ShowMessage (localizationManager.GetString("maximum_population_size_warning"), GameNotificationManager.InGameMessageType.Alert);
			}
		}

		/// <summary>
		/// Paid people get an alert and the panel stays open. Otherwise, only refugees not yet in
		/// the home site are rejected through the refugee manager, and every case closes the panel.
		/// </summary>
		public void OnRejectButtonClick()
		{
			PlayClickSound ();

			if (isPaidPerson) {
				gameNotificationManager.ShowMessage (localizationManager.GetString(CannotRejectRefugeeMessage), GameNotificationManager.InGameMessageType.Alert);
			} else {
				if (isNonHomeSiteRefugee) {
					string stationId = userRefugeeManager.GetStationIdForRefugee (userData, peopleName);
					userRefugeeManager.RejectRefugee (userData, peopleName, stationId);
				}

				ButtonClicked ();
			}
		}

		/// <summary>
		/// Switches the building popup to its people management view, then closes this panel
		/// through ButtonClicked.
		/// </summary>
		public void OnChangeButtonClick()
		{
			buildingInfoPopup.BuildingAssignmentContent.ConnectPeopleManagementUI ();
			ButtonClicked ();
		}

		/// <summary>
		/// The callback runs before ClosePopup, so it sees the panel still open.
		/// </summary>
		private void ButtonClicked()
		{
			if (OnUpdated != null) {
				OnUpdated ();
			}

			ClosePopup ();
		}

		public void OnOpenTooltip()
		{
            PlayClickSound();

            TooltipFoldedObject.SetActive(false);
			TooltipText.SetActive (true);
			TooltipText.PlayAnimation ("Open");
		}

		/// <summary>
		/// Changes the tooltip only when it is open, but the click sound plays either way,
		/// including when InitializeTooltip calls this.
		/// </summary>
		public void OnCloseTooltip()
		{
            PlayClickSound();

			if (TooltipText.GetActive()) {
				TooltipText.SetActive (false);
				TooltipFoldedObject.SetActive(true);
			}
		}

		/// <summary>
		/// Closes first, then selects the building the person is assigned to. Assignments with
		/// structure data resolve through the world engine; others are looked up as cargo truck
		/// indicators by the same Id.
		/// </summary>
		public void OnGoToBuildingButtonClick()
		{
			PlayClickSound ();
			ClosePopup ();

			if (peopleAssignmentUserData == null) {
				return;
			}

			GameObject structureObj = null;
			StructureData structureData = staticData.GetFirstDataComponent<StructureData> (peopleAssignmentUserData.AssignmentEntity);
			if (structureData != null) {
				WorldObject targetStructure = worldEngine.GetWorldObjectFromId (peopleAssignmentUserData.Id); 
				PhysicalObject structure = simulationManager.GetPhysicalObjectForWorldObject (targetStructure);
				structureObj = structure.gameObject;
			} else {
				// 貨物車
				CargoTruckSpaceIndicator truck = homeSiteManager.GetCargoTruckIndicator (peopleAssignmentUserData.Id);
				if (truck != null) {
					structureObj = truck.gameObject;
				}
			}

			if (structureObj != null) {
				 homeSiteManager.SelectStructure (structureObj, true, false);
			}
		}

		/// <summary>
		/// Only runs the callback; the panel stays open unless the callback closes it.
		/// </summary>
		public void OnPurchaseButtonClick()
		{
            PlayClickSound();

            if (OnUpdated != null) {
				OnUpdated ();
			}
		}

        private void PlayClickSound()
        {
            audioManager.PlayOneShot(CustomAudioSource.Type.Effect, AudioDataType.Tap_Icon, 1.0f);
        }

		/// <summary>
		/// Shows the notice with the given text; ClosePopup hides it again.
		/// </summary>
		public void SetRewardNoticeText(string context)
		{
			RewardNoticeObject.SetActive (true);
			RewardNoticeText.text = context;
		}
	}
}
