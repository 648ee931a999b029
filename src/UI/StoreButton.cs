/*
 * Drives one store list entry in Unity. DisplayItem resets the entry's shared widgets, then
 * branches on the store item's type to fill in building, person, pack, resource, shield or event
 * details, and finally sets up the buy button and greys out the entry when its requirement is
 * unmet. 3D models are either taken from the store UI manager's cache or loaded asynchronously,
 * then parented to a world or screen slot and registered back into that cache; load callbacks
 * check that the button still shows the same item. A click either forwards to the owner's callback
 * or shows an alert explaining why the item can't be taken. While the tooltip text is open it is
 * moved to a shared parent, and it is moved back under the item name when closed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
	/// <summary>
	/// The class to control each button in Store.
	/// </summary>
	public class StoreButton : MonoBehaviour
	{
		#region <Public Fields>

		/// <summary>
		/// Its world position is projected through the UI camera in OnButtonMoved to decide whether
		/// the entry is inside the store's visible rectangle.
		/// </summary>
		public RectTransform ButtonTransform;
		public Text ItemName;
		/// <summary>
		/// Prefab-based diamond images are placed here; building, truck and person models go under
		/// ModelSlotForWorld.
		/// </summary>
		public Transform ModelSlotForScreen;
		public Transform ModelSlotForWorld;
		public Image ItemImage;
		public Image ItemBackground;
		/// <summary>
		/// Shown while the tooltip text is closed and hidden while it is open; also hidden when the
		/// item has no description to show.
		/// </summary>
		public GameObject TooltipFoldedObject;
		/// <summary>
		/// Reparented to the store UI manager's tooltip parent while open and returned under
		/// ItemName on close.
		/// </summary>
		public GeneralTooptipUI TooltipText;
		/// <summary>
		/// Switched on at the end of DisplayItem when the requirement is unmet, which greys the
		/// entry.
		/// </summary>
		public UIColorScaler ItemColorScaler;

		// Reference
		public GameObject PayResourceButtonObject;
		/// <summary>
		/// Indexed by the integer value of the cost's currency, so its sprites must follow the
		/// order of the Currency enum.
		/// </summary>
		public UISpriteList ButtonImageList;
		public Image PayResourceButtonImage;
		public Text PayResourceButtonText;
		/// <summary>
		/// Applied to the resource pay button for non-diamond costs; DiamondButtonColor is used for
		/// diamond costs.
		/// </summary>
		public Color GeneralButtonColor;
		public Color DiamondButtonColor;
		/// <summary>
		/// Shown instead of PayResourceButtonObject for hard currency and event items.
		/// </summary>
		public GameObject PayMoneyButtonObject;
		public Text PayMoneyText;
		/// <summary>
		/// Both pay buttons are given the list's ScrollRect in Initialize.
		/// </summary>
		public ButtonInScroll PayResourceButton;
		public ButtonInScroll PayMoneyButton;

		// Reference for building
		public GameObject BuildingTypeUIObject;
		public GameObject PeopleTypeUIObject;
		public GameObject ResouceTypeUIObject;
		public GameObject PackageTypeUIObject;

		[Header("Building")]
		public GameObject BuildTimeObject;
		public Text BuildTimeText;
		public GameObject DisableMessageObject;
		public Text DisableMessageText;
		public GameObject BuildingCountObject;
		public Text BuildingCountText;

		// Reference for people 
		[Header("People")]
		public UISpriteList PeopleCategoryIcon;
		public Text PeopleCategoryText;

		// Reference for package
		[Header("Package")]
		public Image AvailableRangeIcon1;
		public Text AvailableRangeText1;
		public Image AvailableRangeIcon2;
		public Text AvailableRangeText2;
		/// <summary>
		/// Shown only for the two pack entity names checked in SetHeadQuarterText.
		/// </summary>
		public Text HeadQuarterSubText;

		// Reference for resource
		[Header("Resource")]
		public Text PaidResourceAmountText;
		public Image PromotionImage;
		public Text PromotionRateText;
		/// <summary>
		/// Shown only when the in-app purchase amount for diamonds exceeds the base amount.
		/// </summary>
		public GameObject firstPurchaseBadge;
		public Text firstPurchaseBonusMultiplierText;
		#endregion

		#region <Private Fields>

		/// <summary>
		/// The model currently shown by this entry. It is registered in the store UI manager's
		/// cache after loading, and this class only deactivates it, never destroys it.
		/// </summary>
		private GameObject itemModelObject = null;
		/// <summary>
		/// Stored by DisplayItem and invoked by OnButtonClick only when the requirement is met.
		/// </summary>
		private System.Action<StoreButton> onClick = null;

		// Building
		private const string BuildingCountFormat = "{0}/{1}";
		/// <summary>
		/// Localization key whose text is formatted with the abbreviated requirement name.
		/// </summary>
		private const string DisableMessageFormat = "requires_stuff";

		// Notification
		private const string DisableNotificationMessageFormat = "store_need_stuff_to_buy";
		private const string OverMaxBuildingCountMessageFormat = "store_max_building_count";
		private const string NeedHighLevelHQBuildingMessage = "store_need_stuff_to_build";
		private const string FullResouceStorageMessageFormat = "store_exchange_amount_max_storage";

		/// <summary>
		/// Localization keys for the amount texts and button labels; several are formatted with
		/// amounts.
		/// </summary>
		private const string InstantTimeFormat = "instant";
		private const string PaidSupplyResourceFormat = "paid_supply";
		private const string PaidGasResourceFormat = "paid_gas";
		private const string PaidZChemicalResourceFormat = "paid_zchemical";
		public const string PaidDiamondResourceFormat = "paid_diamonds";
		private const string PaidDiamondWithBonusResourceFormat = "paid_diamonds_with_bonus";
		private const string GetFreeButtonFormat = "button_get_free_store";

		// Promotion 
		private const string PromotionBonusAmountFormat = "{0:n0} (+{1:n0})";
		/// <summary>
		/// A bonus rate of 20 is shown as "20%".
		/// </summary>
		private const string PromotionBonusRateFormat = "{0}%";

		/// <summary>
		/// Currency label followed directly by the store's price string.
		/// </summary>
		private const string IAPCostFormat = "{0}{1}";

		/// <summary>
		/// Set by DisplayPeople and read by SetButton and InitializeModelObject for person items;
		/// it keeps its last value when other item types are shown.
		/// </summary>
		private Obbenor.Game.Data.PaidPersonData personItemData = null;

		#endregion

		#region <Properties>

		/// <summary>
		/// Every property below resolves its service from the context on each access; nothing is
		/// kept between calls.
		/// </summary>
		private static Obbenor.Game.IOC.Context context
		{
			get { return Obbenor.Game.IOC.MainContext.Instance; }
		}

		private Obbenor.Game.Data.IStaticDataModel staticData
		{
			get { return context.GetInstance<Obbenor.Game.Data.IStaticDataModel>(); }
		}

		private Obbenor.Game.Data.UserDataModel userData
		{
			get { return context.GetInstance<Obbenor.Game.Core.UserDataManager>().GetLocalUserData(); }
		}

		private Obbenor.Game.Core.UserDataManager userDataManager
		{
			get { return context.GetInstance<Obbenor.Game.Core.UserDataManager>(); }
		}

		private Obbenor.Game.Util.ILoggerHandler logger
		{
			get { return context.GetInstance<Obbenor.Game.Util.ILoggerHandler>(); }
		}

		private Obbenor.Game.Core.LockManager lockManager
		{
			get { return context.GetInstance<Obbenor.Game.Core.LockManager>(); }
		}

		private Obbenor.Game.Core.CurrencyManager currencyManager
		{
			get { return context.GetInstance<Obbenor.Game.Core.CurrencyManager>(); }
		}

		private Obbenor.Game.Core.UserRefugeeManager userRefugeeManager
		{
			get { return context.GetInstance<Obbenor.Game.Core.UserRefugeeManager>(); }
		}

		private Obbenor.Game.Unity.GameNotificationManager gameNotificationManager
		{
			get { return context.GetInstance<Obbenor.Game.Unity.GameNotificationManager>(); }
		}

		private UISpriteLoader uiSpriteLoader
		{
			get { return context.GetInstance<UISpriteLoader>(); }
		}

		private Obbenor.Game.Assets.AssetLoader assetLoader
		{
			get { return context.GetInstance<Obbenor.Game.Assets.AssetLoader>(); }
		}

		private Obbenor.Game.UI.StoreUIManager storeUIManager
		{
			get { return context.GetInstance<Obbenor.Game.UI.StoreUIManager>(); }
		}

		private Obbenor.Game.Unity.HomeSiteManager homeSiteManager
		{
			get { return context.GetInstance<Obbenor.Game.Unity.HomeSiteManager>(); }
		}

		private Obbenor.Game.Core.LocalizationManager localizationManager
		{
			get { return context.GetInstance<Obbenor.Game.Core.LocalizationManager>(); }
		}

		private Obbenor.Game.Unity.HomeSiteAudioManager homeSiteAudioManager
		{
			get { return context.GetInstance<Obbenor.Game.Unity.HomeSiteAudioManager>(); }
		}

		private Obbenor.Game.Core.PurchaseManager purchaseManager
		{
			get { return context.GetInstance<Obbenor.Game.Core.PurchaseManager>(); }
		}

		/// <summary>
		/// Set by DisplayItem; the asynchronous load callbacks compare it with the item captured at
		/// request time.
		/// </summary>
		public Obbenor.Game.Core.StoreItem StoreItem { get; private set; }
		#endregion

		#region <Public Method>

		/// <summary>
		/// Needs to run before the entry is used inside a scroll view so that drags starting on
		/// either pay button still scroll the list.
		/// </summary>
		public void Initialize(ScrollRect scrollRect)
		{
			// Prepare for extra buttons out of screen so that it can scroll.
			PayResourceButton.Scroll = scrollRect;
			PayMoneyButton.Scroll = scrollRect;
		}

		/// <summary>
		/// Step order matters: CleanUpPreviousItem reads the old StoreItem before it is replaced,
		/// DisableObject releases the old model, and SetButton runs after the type branch because a
		/// person's cost comes from personItemData, which DisplayPeople sets.
		/// </summary>
		public void DisplayItem(Obbenor.Game.Core.StoreItem storeItem, System.Action<StoreButton> onClick)
		{
			CleanUpPreviousItem();

			StoreItem = storeItem;
			this.onClick = onClick;
			DisableObject();

			// Disable existing UI
			BuildingTypeUIObject.SetActive(false);
			PeopleTypeUIObject.SetActive(false);
			ResouceTypeUIObject.SetActive(false);
			PackageTypeUIObject.SetActive(false);
			HeadQuarterSubText.gameObject.SetActive(false);
			PromotionImage.gameObject.SetActive(false);
			firstPurchaseBadge.SetActive(false);
			OnCloseTooltip();

			// Returns the scaler to its normal state so a reused button does not keep the previous
			// item's grey tint before the final ChangeColor call.
			if (ItemColorScaler.IsTurnedOn)
			{
				ItemColorScaler.ChangeColor(false);
			}

			ItemBackground.color = storeItem.RequirementMetAndNotBuilt ? Util.UiUtil.SufficientResourceTextColor : Util.UiUtil.InsufficientResourceTextColor;
			// Resets the pay button tint because SetButton switches it to the diamond color for
			// diamond costs.
			PayResourceButtonImage.color = GeneralButtonColor;

			var dispalyName = staticData.GetFirstDataComponent<Data.DisplayNameData>(storeItem.EntityName);
			if (dispalyName != null)
			{
				ItemName.text = Util.DataUtil.GetDisplayNameWithLine(dispalyName);
			}

			// Renames the GameObject after the entity name of the shown item.
			name = storeItem.EntityName;

			// Runs before the type branch; DisplayBuilding later forces TooltipFoldedObject active
			// regardless of the description setting.
			DisplayDescription();

			switch (storeItem.ItemType)
			{
				case Core.StoreItem.StoreItemType.Building:
				case Core.StoreItem.StoreItemType.CargoTruck:
					DisplayBuilding();
					break;
				case Core.StoreItem.StoreItemType.Person:
					DisplayPeople();
					break;
				case Core.StoreItem.StoreItemType.RefugeePack:
					DisplayRefugeePack();
					break;
				case Core.StoreItem.StoreItemType.Resources:
				case Core.StoreItem.StoreItemType.HardCurrency:
					DisplayResource();
					break;
				case Core.StoreItem.StoreItemType.Shield:
					DisplayShield();
					break;
				case Core.StoreItem.StoreItemType.Event:
					DisplayEventItem();
					break;
				// Other item types get only the name, description and buy button.
				default:
					break;
			}

			SetButton(); // set buy button

			ItemColorScaler.ChangeColor(!storeItem.RequirementMetAndNotBuilt);
		}

		/// <summary>
		/// A model is released only while it is still parented under one of this button's slots; a
		/// model that has since been parented elsewhere is left active and still referenced.
		/// </summary>
		public void DisableObject()
		{
			// Disable model object
			if (itemModelObject != null)
			{
				if (itemModelObject.transform.parent == ModelSlotForWorld || itemModelObject.transform.parent == ModelSlotForScreen)
				{
					itemModelObject.SetActive(false);
					itemModelObject = null;
				}
			}

			// Disable item image
			if (ItemImage.gameObject.activeSelf)
			{
				ItemImage.gameObject.SetActive(false);
			}

			OnCloseTooltip();
		}

		/// <summary>
		/// When the requirement is unmet the callback is not called and an explanation is shown
		/// instead.
		/// </summary>
		public void OnButtonClick()
		{
			if (StoreItem.RequirementMetAndNotBuilt == false)
			{
				ShowNotificationMessage();
			}
			else if (onClick != null)
			{
				onClick(this);
			}
		}

		#endregion

		#region <Private Method>

		/// <summary>
		/// Pack sprites are cleared so that a later item's sprite is assigned and resized from a
		/// clean image.
		/// </summary>
		private void CleanUpPreviousItem()
		{
			// Since we use a fixed refugee image for all, unassign image so that we can assign and resize it to normal 
			if (StoreItem != null && StoreItem.ItemType == Core.StoreItem.StoreItemType.RefugeePack)
			{
				ItemImage.sprite = null;
			}
		}

		/// <summary>
		/// Serves both structures and cargo trucks: missing structure data means the entity is a
		/// truck. Each prefers its UI prefab and falls back to the in-game prefab.
		/// </summary>
		private void DisplayBuilding()
		{
			var cargoTruckData = staticData.GetFirstDataComponent<Data.CargoTruckData>(StoreItem.EntityName);
			var structureData = staticData.GetFirstDataComponent<Data.StructureData>(StoreItem.EntityName);

			var upgrableComponent = lockManager.GetCachedUpgradableComponent(StoreItem.EntityName);
			// Seconds become a TimeSpan, e.g. 90 seconds is 1 minute 30 seconds; zero seconds
			// shows the instant text instead.
			var requiredTimeSpan = new System.TimeSpan(0, 0, upgrableComponent.RequiredTimeSeconds);

			var canBuildMore = StoreItem.RequirementMetAndNotBuilt;

			BuildingTypeUIObject.SetActive(true);
			BuildTimeObject.SetActive(true);
			DisableMessageObject.SetActive(false);
			BuildingCountObject.SetActive(true);
			TooltipFoldedObject.SetActive(true);

			// Display building count
			BuildingCountText.text = string.Format(BuildingCountFormat, StoreItem.ExisitingCount, StoreItem.MaxCount);
			if (requiredTimeSpan.TotalSeconds > 0)
			{
				BuildTimeText.text = Util.UiUtil.GetTimeStringWithStringBuilder(requiredTimeSpan);
			}
			else
			{
				BuildTimeText.text = localizationManager.GetString(InstantTimeFormat);
			}

			// Display requirement message.
			if (canBuildMore == false)
			{
				if (StoreItem.MaxCount == 0 || StoreItem.ExisitingCount < StoreItem.MaxCount)
				{
					var abbreviateName = Util.DataUtil.GetAbbreviationNameIncludingLevel(StoreItem.Requirement, DisableMessageText.fontSize, DisableMessageText.fontSize);
					DisableMessageText.text = string.Format(localizationManager.GetString(DisableMessageFormat), abbreviateName);
					DisableMessageObject.SetActive(true);
					BuildingCountObject.SetActive(false);
				}
			}

			// A cache hit is reparented and refreshed at once; a miss is loaded asynchronously and
			// set up in LoadItemModel's callback.
			itemModelObject = storeUIManager.GetCachedModelObject(StoreItem.EntityName);

			if (itemModelObject == null)
			{
				Assets.AssetLink assetLink = null;
				if (structureData == null)
				{
					assetLink = !cargoTruckData.UIPrefab.IsNull() ? cargoTruckData.UIPrefab : cargoTruckData.TruckPrefab;
				}
				else
				{
					assetLink = !structureData.UIPrefab.IsNull() ? structureData.UIPrefab : structureData.Prefab;
				}
				LoadItemModel(assetLink, StoreItem.EntityName, ModelSlotForWorld);
			}
			else
			{
				SetModelParent(ModelSlotForWorld);
				UpdateModelObjectTransform();
				UpdateAvailableItemModelState();
			}
		}

		/// <summary>
		/// The purchase manager's value indexes PaidPersonDataList directly, so it must stay below
		/// the list's length.
		/// </summary>
		private void DisplayPeople()
		{
			var paidPersonListData = staticData.GetFirstDataComponent<Data.PaidPersonListData>(StoreItem.EntityName);
			var personDataIndex = purchaseManager.GetPaidPersonCount(paidPersonListData);
			personItemData = paidPersonListData.PaidPersonDataList[personDataIndex];

			var refugeeData = userRefugeeManager.GetRefugeeData(personItemData.RefugeeDataName, false);

			// Set name, icon, category
			PeopleTypeUIObject.SetActive(true);
			PeopleCategoryIcon.ChangeImage((int)refugeeData.AbilityCategory - 1);
			PeopleCategoryText.text = userRefugeeManager.GetRefugeeCategoryText(refugeeData.AbilityCategory);

			ItemName.text = localizationManager.GetString(refugeeData.RefugeeName);

			// Load model.
			itemModelObject = storeUIManager.GetCachedModelObject(personItemData.RefugeeDataName);

			if (itemModelObject == null)
			{
				var refugeeDataList = staticData.GetFirstDataComponent<Data.RefugeeDataListComponent>(Util.DataUtil.GetRefugeeDataListName());
				string pawnEntityName = null;

				// A custom pawn entity can be assigned per refugee id; if several match, the last
				// one wins.
				for (int i = 0; i < refugeeDataList.customRefugeeEntities.Count; ++i)
				{
					if (refugeeDataList.customRefugeeEntities[i].RefugeeId == personItemData.RefugeeDataName)
					{
						pawnEntityName = refugeeDataList.customRefugeeEntities[i].EntityName;
					}
				}

				// Without a custom entity, the default male or female pawn is chosen from the
				// refugee's gender.
				if (string.IsNullOrEmpty(pawnEntityName))
				{
					pawnEntityName = refugeeData.Gender == Data.GenderEnum.MALE ? refugeeDataList.MalePawnEntityName : refugeeDataList.FemalePawnEntityName;
				}

				var pawnData = staticData.GetFirstDataComponent<Obbenor.Game.Data.PawnData>(pawnEntityName);
				LoadItemModel(pawnData.Prefab, personItemData.RefugeeDataName, ModelSlotForWorld);
			}
			else
			{
				SetModelParent(ModelSlotForWorld);
				UpdateModelObjectTransform();
				UpdateAvailableItemModelState();
			}
		}

		/// <summary>
		/// Packs show a portrait image, an optional HQ level line and the grade range they can
		/// give.
		/// </summary>
		private void DisplayRefugeePack()
		{
			LoadItemImage();
			PackageTypeUIObject.SetActive(true);
			SetHeadQuarterText();
			SetAvailableRangeIcons();
		}

		/// <summary>
		/// The amount comes either from paid resource data, converted at the current moment, or
		/// from hard currency data with a fixed diamond amount; an active promotion adds its bonus
		/// to both.
		/// </summary>
		private void DisplayResource()
		{
			var paidResourceData = staticData.GetFirstDataComponent<Data.PaidResourcesData>(StoreItem.EntityName);
			var paidHardCurrencyData = staticData.GetFirstDataComponent<Data.PaidHardCurrencyData>(StoreItem.EntityName);

			// For Promotion
			var promotionData = staticData.GetFirstDataComponent<Data.PromotionData>(StoreItem.EntityName);
			int bonusAmount = 0;
			// The promotion counts only strictly between its start and end times, compared in UTC.
			if (promotionData != null)
			{
				var currentTime = System.DateTime.UtcNow;
				if (currentTime > promotionData.GetStartTime() && currentTime < promotionData.GetEndTime())
				{
					bonusAmount = promotionData.BonusDiamond;
					PromotionRateText.text = string.Format(PromotionBonusRateFormat, promotionData.BonusRate);
					PromotionImage.gameObject.SetActive(true);
				}
				else
				{
					bonusAmount = 0;
				}
			}

			Core.Currency resourceType;
			int suppliedAmount = 0;
			if (paidResourceData != null)
			{
				resourceType = paidResourceData.ResourceType;
				// Since we can exceed the storage amount by staying on the store page. We calculate this in real-time
				suppliedAmount = currencyManager.GetHardCurrencyExchangeAmount(userData, paidResourceData) + bonusAmount;
			}
			else
			{
				resourceType = Core.Currency.Diamond;
				suppliedAmount = paidHardCurrencyData.HardCurrencyAmount + bonusAmount;
			}

			ResouceTypeUIObject.SetActive(true);
			switch (resourceType)
			{
				case Core.Currency.Supply:
					PaidResourceAmountText.text = string.Format(localizationManager.GetString(PaidSupplyResourceFormat), suppliedAmount);
					LoadItemImage();
					break;
				case Core.Currency.Gas:
					PaidResourceAmountText.text = string.Format(localizationManager.GetString(PaidGasResourceFormat), suppliedAmount);
					LoadItemImage();
					break;
				case Core.Currency.ZChemical:
					PaidResourceAmountText.text = string.Format(localizationManager.GetString(PaidZChemicalResourceFormat), suppliedAmount);
					LoadItemImage();
					break;
				case Core.Currency.Diamond:
					// The bonus is the in-app purchase amount minus the base amount, e.g. 200
					// against a base of 100 gives a bonus of 100 and shows the badge; equal
					// amounts give no badge.
					int bonusDiamondForIAP = Core.PurchaseManager.GetHardCurrencyAmountForIAP(staticData, userData.HasMadeCashPurchase, StoreItem.EntityName) - paidHardCurrencyData.HardCurrencyAmount;
					if (bonusDiamondForIAP > 0)
					{
						firstPurchaseBadge.SetActive(true);
						PaidResourceAmountText.text = string.Format(localizationManager.GetString(PaidDiamondWithBonusResourceFormat), suppliedAmount, bonusDiamondForIAP);
					}
					else
					{
						PaidResourceAmountText.text = string.Format(localizationManager.GetString(PaidDiamondResourceFormat), suppliedAmount);
					}
					LoadItemImagePrefab();
					break;
				default:
					break;
			}

			// The promotion bonus is appended after the currency-specific text, so it follows that
			// text whatever currency was chosen.
			if (bonusAmount > 0)
			{
				PaidResourceAmountText.text = string.Format(PromotionBonusAmountFormat, PaidResourceAmountText.text, bonusAmount);
			}
		}

		/// <summary>
		/// Shields show only their portrait image.
		/// </summary>
		private void DisplayShield()
		{
			LoadItemImage();
		}


		/// <summary>
		/// Only the like-event type fills in amount text; the portrait image is loaded for every
		/// event type.
		/// </summary>
		private void DisplayEventItem()
		{
			var paidEventData = staticData.GetFirstDataComponent<Data.PaidEventData>(StoreItem.EntityName);


			switch (paidEventData.Type)
			{
				case Data.PaidEventData.EventType.FacebookLike:
					DisplayEvent_Facebook(paidEventData);
					break;
				default:
					break;
			}
			LoadItemImage();
		}

		/// <summary>
		/// Only diamond rewards are shown here; other currencies leave the amount text as it was.
		/// </summary>
		private void DisplayEvent_Facebook(Data.PaidEventData paidEventData)
		{
			ResouceTypeUIObject.SetActive(true);
			var resourceType = paidEventData.ResourceType;
			switch (resourceType)
			{
				case Core.Currency.Diamond:
					PaidResourceAmountText.text = string.Format(localizationManager.GetString(PaidDiamondResourceFormat), paidEventData.Amount);
					LoadItemImagePrefab();
					break;
			}
		}

		/// <summary>
		/// Hard currency and event items use the money button; all other types use the resource
		/// button with an in-game cost.
		/// </summary>
		private void SetButton()
		{
			bool isHardCurrency = StoreItem.ItemType == Core.StoreItem.StoreItemType.HardCurrency;
			bool isEvent = StoreItem.ItemType == Core.StoreItem.StoreItemType.Event;
			// Enable button
			PayResourceButtonObject.SetActive(!isHardCurrency && !isEvent);
			PayMoneyButtonObject.SetActive(isHardCurrency || isEvent);

			// Set cost
			if (!isHardCurrency && !isEvent)
			{
				var cost = StoreItem.Cost;

				// A person's cost comes from the paid person entry chosen in DisplayPeople rather
				// than from the store item.
				if (StoreItem.ItemType == Core.StoreItem.StoreItemType.Person)
				{
					cost = personItemData.Cost;
				}

				ButtonImageList.gameObject.SetActive(true);
				ButtonImageList.ChangeImage((int)cost.Currency);

				// Amount with group separators, e.g. 12500 is "12,500" in an en-US culture.
				PayResourceButtonText.text = cost.Amount.ToString("n0");

				// Non-diamond costs are colored by whether the user can afford them; diamond costs
				// always use the sufficient color.
				if (cost.Currency != Core.Currency.Diamond)
				{
					PayResourceButtonImage.color = GeneralButtonColor;
					PayResourceButtonText.color = currencyManager.CanAfford(userData, cost) ? Util.UiUtil.SufficientResourceTextColor : Util.UiUtil.InsufficientResourceTextColor;
				}
				else
				{
					PayResourceButtonImage.color = DiamondButtonColor;
					PayResourceButtonText.color = Util.UiUtil.SufficientResourceTextColor;
				}
			}
			else if (isEvent)
			{
				PayMoneyText.text = localizationManager.GetString(GetFreeButtonFormat);
			}
			else
			{
				var data = staticData.GetFirstDataComponent<Data.PaidHardCurrencyData>(StoreItem.EntityName);
				var currencyCode = Util.IAPManager.Instance.GetCurrencyCode();
				var currencySymbol = Util.IAPManager.Instance.GetCurrencySymbol();
				// When the platform gives no distinct symbol, the symbol is dropped so the code is
				// not shown twice, e.g. "USD $" followed by the price, but "CHF " when both are
				// "CHF".
				if (currencySymbol == currencyCode)
				{
					currencySymbol = string.Empty;
				}
				var currencyText = currencyCode + " " + currencySymbol;
				PayMoneyText.text = string.Format(IAPCostFormat, currencyText, Util.IAPManager.Instance.GetPrice(data.ProductId));
			}
		}

		/// <summary>
		/// The folded tooltip marker is shown only for items with description data that asks for
		/// it.
		/// </summary>
		private void DisplayDescription()
		{
			var desText = staticData.GetFirstDataComponent<Obbenor.Game.Data.DescriptionData>(StoreItem.EntityName);
			if (desText != null)
			{
				TooltipFoldedObject.SetActive(desText.ShowDescription);

				if (desText.ShowDescription)
				{
					TooltipText.SetText(localizationManager.GetString(desText.Description));
				}
			}
			else
			{
				TooltipFoldedObject.SetActive(false);
			}
		}

		/// <summary>
		/// The store UI manager is told first, then the text is reparented under the manager's
		/// tooltip parent and its open animation is played.
		/// </summary>
		public void OnOpenTooltip()
		{
			storeUIManager.OnOpenTooltip();

			TooltipFoldedObject.SetActive(false);

			TooltipText.SetActive(true);
			TooltipText.SetParent(storeUIManager.TooltipUIParent);
			TooltipText.PlayAnimation("Open");
		}

		/// <summary>
		/// Guarded by the text being active, so repeated calls do nothing; the text goes back under
		/// ItemName so it moves with this entry again.
		/// </summary>
		public void OnCloseTooltip()
		{
			if (TooltipText.GetActive())
			{
				TooltipText.SetActive(false);
				TooltipText.SetParent(ItemName.transform);
				TooltipFoldedObject.SetActive(true);
			}
		}

		public void OnPlayButtonSound()
		{
			homeSiteAudioManager.PlayGeneralButtonSound();
		}

		/// <summary>
		/// At the store cap, the absolute cap from the lock manager decides the message. For
		/// example 3 built with store max 3 and absolute max 5 names the structure needed for more;
		/// 5 built with absolute max 5 says the maximum is reached.
		/// </summary>
		private void ShowNotificationMessage()
		{
			switch (StoreItem.ItemType)
			{
				case Core.StoreItem.StoreItemType.Building:
				case Core.StoreItem.StoreItemType.CargoTruck:
					if (StoreItem.MaxCount > 0 && StoreItem.ExisitingCount >= StoreItem.MaxCount)
					{
						var maxBuildingCount = lockManager.GetMaxBuildingCount(StoreItem.EntityName);

						if (StoreItem.ExisitingCount >= maxBuildingCount)
						{
							gameNotificationManager.ShowMessage(localizationManager.GetString(OverMaxBuildingCountMessageFormat), Unity.GameNotificationManager.InGameMessageType.Alert, 0.0f);
						}
						else
						{
							var cargoTruckData = staticData.GetFirstDataComponent<Data.CargoTruckData>(StoreItem.EntityName);
							string stuffName = null;

							if (cargoTruckData == null)
							{
								stuffName = lockManager.GetBuildingRequireStructure(userData, StoreItem.EntityName);
							}
							else
							{
								stuffName = lockManager.GetCargoTruckRequireStructure(userData, StoreItem.EntityName);
							}

							var requirementDisplayName = Util.DataUtil.GetEntireDisplayName(stuffName);

							gameNotificationManager.ShowMessage(string.Format(localizationManager.GetString(NeedHighLevelHQBuildingMessage), requirementDisplayName), Unity.GameNotificationManager.InGameMessageType.Alert, 0.0f);
						}
					}
					else if (StoreItem.RequirementMetAndNotBuilt == false)
					{
						// Falls back to the raw requirement name when it has no display name data.
						var displayName = StoreItem.Requirement;
						var displayNameData = staticData.GetFirstDataComponent<Data.DisplayNameData>(StoreItem.Requirement);

						if (displayNameData != null)
						{
							displayName = Util.DataUtil.GetEntireDisplayName(displayNameData);
						}

						gameNotificationManager.ShowMessage(string.Format(localizationManager.GetString(DisableNotificationMessageFormat), displayName), Unity.GameNotificationManager.InGameMessageType.Alert, 0.0f);
					}
					break;
				// Resource items are blocked only by a full storage message; other item types show
				// nothing.
				case Core.StoreItem.StoreItemType.Resources:
					gameNotificationManager.ShowMessage(localizationManager.GetString(FullResouceStorageMessageFormat), Unity.GameNotificationManager.InGameMessageType.Alert, 0.0f);
					break;
			}
		}

		/// <summary>
		/// The item is captured so a late callback for an earlier item does not overwrite the
		/// current one; without portrait data the image is hidden.
		/// </summary>
		private void LoadItemImage()
		{
			var portraitData = staticData.GetFirstDataComponent<Data.PortraitDataComponent>(StoreItem.EntityName);
			if (portraitData != null && portraitData.PortraitAsset.IsNull() == false)
			{
				var requestedItem = StoreItem;
				uiSpriteLoader.LoadSpriteAsset(portraitData.PortraitAsset, (Sprite loadedSprite) =>
				{
					// The callback may run after this button is destroyed or has moved on to another
					// item; the Unity null check on "this" and the item check skip it then.
					if (loadedSprite != null && this != null && StoreItem == requestedItem)
					{
						ItemImage.gameObject.SetActive(true);
						ItemImage.sprite = loadedSprite;
						ItemImage.SetNativeSize();
					}
				});
			}
			else
			{
				ItemImage.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Only the two named packs show the player's HQ level line.
		/// </summary>
		private void SetHeadQuarterText()
		{
			var itemEntityName = StoreItem.EntityName;
			if (itemEntityName == "BronzePack" || itemEntityName == "SilverPack")
			{
				HeadQuarterSubText.gameObject.SetActive(true);
				HeadQuarterSubText.text = localizationManager.GetString("headquarters") + " " + string.Format(localizationManager.GetString("level_format"), Util.DataUtil.GetHqLevel(userData));
			}
			else
			{
				HeadQuarterSubText.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Zero grades hide the pack section, one or two fill the icon slots, and more than two
		/// only log an error, leaving the slots as they were.
		/// </summary>
		private void SetAvailableRangeIcons()
		{
			var itemName = StoreItem.EntityName;
			var rangeDatas = staticData.GetAllDataComponents<Data.SurvivorRangeByHqLevelData>();
			var availableRangeIcons = GetAvailableRangeForHQLevel(rangeDatas.Find(item => item.EntityName == itemName));
			if (availableRangeIcons.Count == 0)
			{
				PackageTypeUIObject.SetActive(false);
				return;
			}
			else if (availableRangeIcons.Count == 1)
			{
				SetAvailableRangeUI(false);
				// The grade's integer value indexes the popup's grade icon list.
				AvailableRangeIcon1.sprite = storeUIManager.SurvivorPackPopup.GradeIconList[(int)availableRangeIcons[0]];
				AvailableRangeText1.text = localizationManager.GetString(Util.RefugeeUtil.GetGradeLocalizationData(availableRangeIcons[0]));
			}
			else if (availableRangeIcons.Count == 2)
			{
				SetAvailableRangeUI(true);
				AvailableRangeIcon1.sprite = storeUIManager.SurvivorPackPopup.GradeIconList[(int)availableRangeIcons[0]];
				AvailableRangeText1.text = localizationManager.GetString(Util.RefugeeUtil.GetGradeLocalizationData(availableRangeIcons[0]));
				AvailableRangeIcon2.sprite = storeUIManager.SurvivorPackPopup.GradeIconList[(int)availableRangeIcons[1]];
				AvailableRangeText2.text = localizationManager.GetString(Util.RefugeeUtil.GetGradeLocalizationData(availableRangeIcons[1]));
			}
			else
			{
				logger.LogError("Available Range which is ensured by data exceeds what current UI can handle");
			}
		}

		/// <summary>
		/// Resets both slots and their parents to the one-grade layout, then enables the second
		/// slot when isTwo is true.
		/// </summary>
		private void SetAvailableRangeUI(bool isTwo)
		{
			AvailableRangeIcon1.gameObject.SetActive(true);
			AvailableRangeText1.gameObject.SetActive(true);
			AvailableRangeIcon2.gameObject.SetActive(false);
			AvailableRangeText2.gameObject.SetActive(false);

			AvailableRangeText1.transform.parent.gameObject.SetActive(true);
			AvailableRangeText2.transform.parent.gameObject.SetActive(false);
			if (isTwo)
			{
				AvailableRangeIcon2.gameObject.SetActive(true);
				AvailableRangeText2.gameObject.SetActive(true);
				AvailableRangeText2.transform.parent.gameObject.SetActive(true);
			}

		}

		/// <summary>
		/// The HQ level is 1-based, so level 3 reads index 2 of the min and max lists. Matching
		/// data must exist for the entity name, since the lists are read without a null check.
		/// </summary>
		private System.Collections.Generic.List<Data.GradeEnum> GetAvailableRangeForHQLevel(Data.SurvivorRangeByHqLevelData data)
		{
			System.Collections.Generic.List<Data.GradeEnum> availableRanges = new System.Collections.Generic.List<Data.GradeEnum>();

			var levelHQ = Util.DataUtil.GetHqLevel(userData);
			var minGrade = data.minByHQLevel[levelHQ - 1].grade;
			var maxGrade = data.maxByHQLevel[levelHQ - 1].grade;
			availableRanges.Add(minGrade);
			if (minGrade != maxGrade)
			{
				availableRanges.Add(maxGrade);
			}
			return availableRanges;
		}

		/// <summary>
		/// The portrait asset is instantiated as a model in the screen slot and cached under the
		/// portrait's entity name.
		/// </summary>
		private void LoadItemImagePrefab()
		{
			var portraitData = staticData.GetFirstDataComponent<Data.PortraitDataComponent>(StoreItem.EntityName);

			itemModelObject = storeUIManager.GetCachedModelObject(portraitData.EntityName);

			if (itemModelObject == null)
			{
				LoadItemModel(portraitData.PortraitAsset, portraitData.EntityName, ModelSlotForScreen);
			}
			else
			{
				SetModelParent(ModelSlotForScreen);
			}
		}

		/// <summary>
		/// The image is hidden before loading; a null link loads nothing and leaves the model
		/// unset. The callback parents the model before setting a unit local scale so that the
		/// scale is relative to the slot.
		/// </summary>
		private void LoadItemModel(Assets.AssetLink assetLink, string cachingKeyName, Transform parent)
		{
			ItemImage.gameObject.SetActive(false);
			if (assetLink.IsNull() == false)
			{
				var requestedItem = StoreItem;
				assetLoader.Load(assetLink, (Object loadedAsset) =>
				{
					// The load finishes later, so this button may be gone by then; the Unity null
					// check on "this" skips the instantiation in that case, as does the button
					// having moved on to another item meanwhile.
					if (loadedAsset != null && this != null && StoreItem == requestedItem)
					{
						var loadedPrefab = loadedAsset as GameObject;

						itemModelObject = GameObject.Instantiate(loadedPrefab);
						SetModelParent(parent);
						itemModelObject.transform.localScale = Vector3.one;

						InitializeModelObject();
						UpdateModelObjectTransform();
						storeUIManager.CachingModelObject(cachingKeyName, itemModelObject);
					}
				});
			}
		}

		/// <summary>
		/// Type-specific setup runs only for freshly instantiated models; cached models keep the
		/// setup from their first load.
		/// </summary>
		private void InitializeModelObject()
		{
			// Special
			if (StoreItem.ItemType == Core.StoreItem.StoreItemType.Person)
			{
				var refugeeData = userRefugeeManager.GetRefugeeData(personItemData.RefugeeDataName, false);

				var bodyRandomizer = itemModelObject.GetComponent<Unity.BodyRandomizer>();
				if (bodyRandomizer != null)
				{
					var gender = (Unity.BodyRandomizer.CharacterClass)refugeeData.Grade;
					var isMale = refugeeData.Race == Data.CharacterRace.A;
					bodyRandomizer.SetUpBody(refugeeData.Level, gender, isMale ? Unity.BodyRandomizer.CharacterRace.White : Unity.BodyRandomizer.CharacterRace.Black, refugeeData.BodyPartNumber);
				}

				itemModelObject.transform.localPosition = storeUIManager.PeopleModelPosition;
				itemModelObject.transform.localRotation = Quaternion.identity;
				itemModelObject.transform.localScale = storeUIManager.PeopleModelScale;

				// HARDCODED one of the animated geometry is ready when it is initialized.
				if (refugeeData.AbilityCategory == Data.PeopleAbilityCategory.Workshop)
				{
					var itemToggle = itemModelObject.GetComponent<Unity.GeometryToggle>();
					if (itemToggle != null)
					{
						if (itemToggle.ObjectToToggle.activeSelf == false)
						{
							itemToggle.ToggleGeometry();
						}
					}
				}
			}
			else if (StoreItem.ItemType == Core.StoreItem.StoreItemType.Building)
			{
				itemModelObject.transform.localRotation = Quaternion.Euler(storeUIManager.BuildingModelRotation);
			}
			else if (StoreItem.ItemType == Core.StoreItem.StoreItemType.CargoTruck)
			{
				itemModelObject.transform.localRotation = Quaternion.Euler(storeUIManager.CargoModelRotation);
			}

			// Requires itemModelObject to be set, as it is for every caller.
			UpdateAvailableItemModelState();
		}

		/// <summary>
		/// Moves the whole model hierarchy to the enabled or disabled model layer according to the
		/// item's requirement.
		/// </summary>
		private void UpdateAvailableItemModelState()
		{
			if (StoreItem.RequirementMetAndNotBuilt)
			{
				Util.MonobehaviourUtil.TranslateLayer(itemModelObject.transform, "UI_EnableModel");
			}
			else
			{
				Util.MonobehaviourUtil.TranslateLayer(itemModelObject.transform, "UI_DisableModel");
			}
		}

		/// <summary>
		/// SetParent keeps the world position by default, so the local position is then zeroed to
		/// snap the model onto the slot.
		/// </summary>
		private void SetModelParent(Transform parent)
		{
			itemModelObject.transform.SetParent(parent);
			itemModelObject.transform.localPosition = Vector3.zero;
		}

		/// <summary>
		/// Delegates to OnButtonMoved.
		/// </summary>
		public void UpdateModelObjectTransform()
		{
			OnButtonMoved();
		}

		/// <summary>
		/// Acts only while the model is active and the button's screen position falls inside the
		/// store's limit rectangle: buildings and trucks get their shop animation bool set, people
		/// are placed back at the configured position. Nothing is undone when the button leaves the
		/// rectangle.
		/// </summary>
		public void OnButtonMoved()
		{
			if (itemModelObject != null && ButtonTransform != null)
			{
				var screenLimitRect = storeUIManager.LimitScreenOutRect;
				var screenPosition = homeSiteManager.UICamera.WorldToScreenPoint(ButtonTransform.position);
				var contains = screenLimitRect.Contains(screenPosition);

				if (itemModelObject.activeSelf && contains)
				{
					if (StoreItem.ItemType == Core.StoreItem.StoreItemType.Building || StoreItem.ItemType == Core.StoreItem.StoreItemType.CargoTruck)
					{
						var animator = itemModelObject.GetComponent<Animator>();
						if (animator != null)
						{
							// Turned off so models whose controller lacks the shop parameter do
							// not log warnings.
							animator.logWarnings = false;
							animator.SetBool(Util.UiUtil.GetShopAnimationTriggerName(), true);
						}
					}
					else if (StoreItem.ItemType == Core.StoreItem.StoreItemType.Person)
					{
						itemModelObject.transform.localPosition = storeUIManager.PeopleModelPosition;
					}
				}
			}
		}

		/// <summary>
		/// Returns an open tooltip under this entry; otherwise the text would stay under the shared
		/// tooltip parent.
		/// </summary>
		public void OnWillDestroy()
		{
			OnCloseTooltip();
		}

		/// <summary>
		/// Returns null until a model has been found or loaded, and after DisableObject released
		/// it.
		/// </summary>
		public GameObject GetModelObject()
		{
			return itemModelObject;
		}

		#endregion
	}
}
