/*
 * Runs the home-site store panel: it opens the panel on a category tab, builds one button per
 * store item for that tab, routes each button's click to a purchase handler chosen by item type,
 * and tears everything down on close. Opening goes through the tab toggles: OpenStoreUI switches a
 * toggle on, its handler calls OnTabClick, which calls RequestStoreList, which fetches and sorts
 * the list from purchaseManager and then calls DisplayStoreUI. Much of the state is shared across
 * these steps: lastTap, the pooled storeButtonList, displayingItemList (in the same order as the
 * visible buttons) and cachedModelList. OpenStoreUI and CloseStore must pair up, because each
 * adjusts the world-input block counter and the enter-UI callback only when the panel's active
 * state actually changes. Purchase handlers hand PaymentContent objects and callbacks to
 * purchaseManager and usually end by refreshing the current tab.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Tutorial;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class StoreUIManager : UnitySingleton
    {
        /// <summary>
        /// Localization keys passed to localizationManager.GetString; the strings for
        /// PurchaseDiamondMessage and RequiresStuff are used as format strings, with the diamond
        /// amount or the requirement name as the argument.
        /// </summary>
        private const string PurchaseDiamondMessage = "receive_diamonds";
        private const string PurchaseDiamondIncompleteMessage = "store_diamond_purchase_incomplete";
        private const string RequiresStuff = "requires_stuff";

        public CanvasScaler ReferenceCanvasScaler;
        public GameObject StoreUIObject;
        public GameObject StoreElementPrefab;

        public SurvivorPackagePopup SurvivorPackPopup;

        public Vector3 BuildingModelRotation;
        public Vector3 CargoModelRotation;
        public Vector3 PeopleModelScale;
        public Vector3 PeopleModelPosition;

        // Item List Grid & Contentsize
        public ScrollRect ItemScrollRect;
        public ScrollRectContentResizer ItemScrollResizer;
        public RectTransform ItemListTransform;
        public ScrollRect ItemListScrollRect;

        // Store Tap Button
        public Toggle[] StoreTapList;
        // Badge
        public BadgeUI[] StoreBadgeList;

        // For Editor
        public EditorStoreManager EditorStoreUI;

        public RectTransform TooltipUIParent;

        public GameObject IapShade;
        public GameObject CollectingRewardPrefab;
        public GameObject InputBlocker;

        /// <summary>
        /// The UI camera's pixel rect grown by half its width and half its height on every side, so
        /// it is twice as wide and twice as tall. It is set only in Awake.
        /// </summary>
        public Rect LimitScreenOutRect { get; private set; }

        /// <summary>
        /// Replaced on every RequestStoreList. While it is null, or lacks the requested category,
        /// DisplayStoreUI returns early outside edit mode and leaves the buttons unchanged.
        /// </summary>
        private Dictionary<StoreData.StoreCategory, List<StoreItem>> storeCategoryList;
        /// <summary>
        /// Button pool reused across tab changes: entries past the visible count are hidden, not
        /// destroyed. CloseStore empties the pool and destroys every entry, so the next open
        /// creates fresh buttons.
        /// </summary>
        public List<StoreButton> storeButtonList = new List<StoreButton>();
        // Item info reserved when displaying item list - to avoid on click access problem when store item icon changed
        private List<StoreItem> displayingItemList = new List<StoreItem>();
        /// <summary>
        /// Models keyed by name; the first object registered under a name is kept. CloseStore
        /// destroys all of them.
        /// </summary>
        private Dictionary<string, GameObject> cachedModelList = new Dictionary<string, GameObject>();
        /// <summary>
        /// None means no tab is loaded. OpenStoreUI resets it to None; RequestStoreList sets it to
        /// the tab shown, and it survives CloseStore, so OpenStoreUI() can reopen the last tab.
        /// </summary>
        private StoreData.StoreCategory lastTap = StoreData.StoreCategory.None;

        protected override void Awake()
        {
            base.Awake();

            // Copies the pixel rect, then moves min and max outward by half the camera size.
            // Example: a 1920x1080 rect at the origin becomes min (-960,-540) and max (2880,1620).
            LimitScreenOutRect = homeSiteManager.UICamera.pixelRect;
            Rect rect = new Rect(LimitScreenOutRect);
            rect.min += new Vector2(-(homeSiteManager.UICamera.pixelWidth / 2f), -(homeSiteManager.UICamera.pixelHeight / 2f));
            rect.max += new Vector2((homeSiteManager.UICamera.pixelWidth / 2f), (homeSiteManager.UICamera.pixelHeight / 2f));
            LimitScreenOutRect = rect;
        }

        // Use this for initialization
        public void Start()
        {
            // New buildings spawn through SpawnNewStructure for as long as this object lives;
            // OnDestroy removes the same handler.
            userSiteManager.OnBuildingAdded += SpawnNewStructure;
        }

        protected override void OnDestroy()
        {
            userSiteManager.OnBuildingAdded -= SpawnNewStructure;

            base.OnDestroy();
        }

        #region Open & Close

        public bool IsOpened()
        {
            return StoreUIObject.activeSelf;
        }

        public void OpenStoreUI()
        {
            // Until this tutorial flag is set or skipped, the store always opens on Defence. After
            // that it reopens the last tab shown, or Buildings if no tab has been loaded yet.
            if (!tutorialManager.HasTutorialFlagOrSkipped("Second_TUTORIAL_DONE"))
            {
                OpenStoreFromHomeSite(StoreData.StoreCategory.Defence);
            }
            else
            {
                OpenStoreFromHomeSite(lastTap != StoreData.StoreCategory.None ? lastTap : StoreData.StoreCategory.Buildings);
            }
        }

        public void OpenStorePeoplePage()
        {
            OpenStoreFromHomeSite(StoreData.StoreCategory.People);
        }

        /// <summary>
        /// In edit mode the editor store is shown instead and the category is ignored.
        /// </summary>
        private void OpenStoreFromHomeSite(StoreData.StoreCategory category)
        {
            if (simulationManager.IsEditMode)
            {
                EditorStoreUI.DisplayStore();
            }
            else
            {
                OpenStoreUI(category);
            }
        }

        public void OpenStoreUI(StoreData.StoreCategory category)
        {
            // Runs on every call, including when the panel is already open.
            homeSiteUiManager.OnOpenUI();

            // The input block and CloseStore subscription are added only when the panel goes from
            // closed to open, so repeated calls while open don't stack them. CloseStore removes
            // both only when it actually closes.
            if (!StoreUIObject.activeSelf)
            {
                ++homeSiteManager.InputManager.BlockWorldInput;
                homeSiteUiManager.OnEnterUICallback += CloseStore;
            }

            // Clearing lastTap makes OnTabClick's "different category" check pass, so the list
            // reloads even if the requested tab was the last one shown.
            lastTap = StoreData.StoreCategory.None;
            StoreUIObject.SetActive(true);
            homeSiteUiManager.DisplayShadowBackground(CloseStore);

            // StoreTapList is indexed by the category's integer value. A Unity Toggle raises
            // onValueChanged only when isOn changes, so a toggle that is already on gets the event
            // raised by hand to load the list.
            int categoryIndex = (int)category;
            if (!StoreTapList[categoryIndex].isOn)
            {
                StoreTapList[categoryIndex].isOn = true;
            }
            else
            {
                StoreTapList[categoryIndex].onValueChanged.Invoke(true);
            }

            TrackingEventListener.Instance.PushForContentview(new[] { "Shop" });
            GoogleAnalyticsManager.Instance.PushForContentview(new[] { "Shop" });

            // Tutorial triggers fire after the panel and list are in place.
            tutorialManager.OnTrigger(TutorialManager.TutorialTrigger.OpenedStore);
        }

        #endregion

        #region Tap

        public void OnBuildingsTapClick(bool toggle)
        {
            OnTabClick(StoreData.StoreCategory.Buildings, toggle);
        }

        public void OnDefenseTapClick(bool toggle)
        {
            OnTabClick(StoreData.StoreCategory.Defence, toggle);
        }

        public void OnAttackTapClick(bool toggle)
        {
            OnTabClick(StoreData.StoreCategory.Attack, toggle);
        }

        public void OnPeopleTapClick(bool toggle)
        {
            OnTabClick(StoreData.StoreCategory.People, toggle);
        }

        public void OnTreasureTapClick(bool toggle)
        {
            OnTabClick(StoreData.StoreCategory.Treasure, toggle);
        }

        public void OnShieldTapClick(bool toggle)
        {
            OnTabClick(StoreData.StoreCategory.Shield, toggle);
        }

        /// <summary>
        /// Toggles also fire with false for the tab being switched off; that event is ignored, and
        /// so is re-selecting the tab already loaded.
        /// </summary>
        private void OnTabClick(StoreData.StoreCategory category, bool toggle)
        {
            if (toggle && lastTap != category)
            {
                RequestStoreList(category);
                homeSiteAudioManager.PlayGeneralButtonSound();
            }
        }

        #endregion

        private void RequestStoreList(StoreData.StoreCategory category)
        {
            // Compared before lastTap is overwritten. Tab clicks always pass a new category and
            // reset the scroll; RefreshUI passes the current one and keeps the scroll position.
            bool sameCategory = category == lastTap;
            lastTap = category;

            displayingItemList.Clear();
            storeCategoryList = purchaseManager.RequestStoreList();

            purchaseManager.SortingStoreItems(storeCategoryList);
            DisplayStoreUI(category, !sameCategory);
        }

        private void RefreshUI()
        {
            RequestStoreList(lastTap);
        }

        /// <summary>
        /// Items come from GetAllStoreItems in edit mode, whatever the category. Otherwise they
        /// come from the category's entry in storeCategoryList.
        /// </summary>
        private void DisplayStoreUI(StoreData.StoreCategory category, bool resetScrollPosition = true)
        {
            List<StoreItem> items = null;
            bool isEditMode = simulationManager.IsEditMode;
            if (!isEditMode && (storeCategoryList == null || !storeCategoryList.TryGetValue(category, out items)))
            {
                return;
            }

            if (isEditMode)
            {
                items = purchaseManager.GetAllStoreItems();
            }

            if (resetScrollPosition)
            {
                ItemListScrollRect.horizontalNormalizedPosition = 0.0f;
            }

            displayingItemList.Clear();

            int displayCount = 0;
            for (int i = 0; i < items.Count; i++)
            {
                StoreItem item = items[i];

                // True when the item is not available and has no requirement text. Example: a
                // Building with an empty Requirement and MaxCount 0 is skipped; with MaxCount 1 it
                // is shown as an inactive button.
                bool isRequirementButNoCount =
                    !item.RequirementMetAndNotBuilt && string.IsNullOrEmpty(item.Requirement);
                if (isRequirementButNoCount &&
                    item.ItemType != StoreItem.StoreItemType.Resources &&
                    item.MaxCount == 0)
                {
                    continue;
                }

                if (item.EditorModeOnly && !isEditMode)
                {
                    continue;
                }

                // A resource item is hidden when the player's maximum for its currency is zero or
                // less. If no PaidResourcesData exists for it, the item stays.
                if (item.ItemType == StoreItem.StoreItemType.Resources)
                {
                    PaidResourcesData paidResourcesData = staticData.GetFirstDataComponent<PaidResourcesData>(item.EntityName);
                    if (paidResourcesData != null)
                    {
                        int resourcesMax = currencyManager.GetCurrencyMax(userData, paidResourcesData.ResourceType);
                        if (resourcesMax <= 0)
                        {
                            continue;
                        }
                    }
                }

                // In edit mode every button is active. Otherwise a button is active only if its
                // requirement is met, it isn't built, and it isn't editor-only. Item types without
                // a case in the switch leave the click handler null.
                bool IsActiveButton = (item.RequirementMetAndNotBuilt && !item.EditorModeOnly) || isEditMode;
                System.Action<StoreButton> storeItemClick = null;
                if (IsActiveButton)
                {
                    switch (item.ItemType)
                    {
                        case StoreItem.StoreItemType.Building:
                            storeItemClick = StartPurchasePreview;
                            break;
                        case StoreItem.StoreItemType.CargoTruck:
                            storeItemClick = PurchaseCargoTruck;
                            break;
                        case StoreItem.StoreItemType.Person:
                            storeItemClick = PurchasePerson;
                            break;
                        case StoreItem.StoreItemType.RefugeePack:
                            storeItemClick = PurchaseRefugeePack;
                            break;
                        case StoreItem.StoreItemType.Shield:
                            storeItemClick = PurchaseShield;
                            break;
                        case StoreItem.StoreItemType.Resources:
                            storeItemClick = PurchaseResources;
                            break;
                        case StoreItem.StoreItemType.HardCurrency:
                            storeItemClick = PurchaseHardCurrencyProduction;
                            break;
                        case StoreItem.StoreItemType.Event:
                            storeItemClick = PurchaseEventItem;
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // The requirement name is captured when the list is drawn, so the alert shows
                    // that name even if the button's item changes later.
                    string requirementName = item.Requirement;
                    storeItemClick = (itemButton) =>
                    {
                        StoreItem itemInButton = itemButton.StoreItem;

                        gameNotificationManager.ShowMessage(
                            string.Format(localizationManager.GetString(RequiresStuff), requirementName),
                            GameNotificationManager.InGameMessageType.Alert, 0.0f);
                    };
                }

                string itemNameForUI = item.Requirement;
                if (isEditMode && !string.IsNullOrEmpty(itemNameForUI))
                {
                    // Keeps the first and last characters, e.g. "Barracks" becomes "Bs" and "A"
                    // becomes "AA"; empty or null names are left as they are.
                    itemNameForUI = itemNameForUI.Substring(0, 1) + itemNameForUI.Substring(itemNameForUI.Length - 1, 1);
                }

                StoreButton button = null;
                // The pool grows only when more items are visible than buttons exist. A new button
                // is parked at twice the camera width on x, past the one-width spot
                // CreateStoreButton gave it; reused buttons are just reactivated.
                if (displayCount >= storeButtonList.Count)
                {
                    GameObject itemGameobject = CreateStoreButton();
                    itemGameobject.transform.localPosition = new Vector3(homeSiteManager.UICamera.pixelWidth * 2.0f, 0.0f, 0.0f);
                    button = itemGameobject.GetComponent<StoreButton>();
                    storeButtonList.Add(button);
                }
                else
                {
                    button = storeButtonList[displayCount];
                    button.gameObject.SetActive(true);
                }
                // Runs for new and reused buttons alike, before the item and click handler are
                // assigned.
                button.Initialize(ItemScrollRect);
                button.DisplayItem(item, storeItemClick);
                displayingItemList.Add(item);
                ++displayCount;
            }

            // Surplus buttons are cleared and hidden but stay in the pool for the next tab.
            for (int i = displayCount; i < storeButtonList.Count; ++i)
            {
                storeButtonList[i].DisableObject();
                storeButtonList[i].gameObject.SetActive(false);
            }

            // The scroll content is sized from the visible count, not the pool size.
            ItemScrollResizer.UpdateSize(displayCount);
        }

        /// <summary>
        /// SetParent keeps the world transform by default, so the local position and scale are set
        /// afterwards to place the button in list space at unit scale.
        /// </summary>
        private GameObject CreateStoreButton()
        {
            GameObject itemGameobject = GameObject.Instantiate(StoreElementPrefab);
            itemGameobject.transform.SetParent(ItemListTransform);
            itemGameobject.transform.localPosition = new Vector3(homeSiteManager.UICamera.pixelWidth, 0.0f, 0.0f);
            itemGameobject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            return itemGameobject;
        }

        /// <summary>
        /// Scale is reset after reparenting because SetParent keeps the world scale by default.
        /// </summary>
        private void SetButtonParent(Transform buttonTM, Transform parent)
        {
            buttonTM.SetParent(parent);
            buttonTM.localScale = Vector3.one;
        }

        private IEnumerator FocusOnWorkerCoroutine()
        {
            // FocusOnWorker runs one frame after the coroutine starts, not within the caller's
            // frame.
            yield return null;

            FocusOnWorker();
        }

        public void FocusOnWorkerWithCoroutine()
        {
            StartCoroutine(FocusOnWorkerCoroutine());
        }

        /// <summary>
        /// Only acts on the People tab. The target is the first displayed item whose
        /// PaidPersonListData has the Workshop ability category; if none matches, index 0 is used.
        /// </summary>
        private void FocusOnWorker()
        {
            if (lastTap == StoreData.StoreCategory.People)
            {
                int itemIndex = 0;

                for (int i = 0; i < displayingItemList.Count; i++)
                {
                    string itemDataName = displayingItemList[i].EntityName;
                    PaidPersonListData personData =
                        staticData.GetFirstDataComponent<PaidPersonListData>(itemDataName);
                    if (personData != null && personData.PersonAbilityCategory == PeopleAbilityCategory.Workshop)
                    {
                        itemIndex = i;
                        break;
                    }
                }

                // Asks for the position 1.5 slots before the item, then divides by the scrollable
                // width (content width minus reference width). Example: x 300 with content 2420
                // and reference 1920 gives 300/500 = 0.6.
                Vector2 itemPosition = ItemScrollResizer.GetPosition(itemIndex - 1.5f);
                Vector2 scrollSize = ItemScrollResizer.GetContentSize(displayingItemList.Count);
                float normalizedPosition = itemPosition.x / (scrollSize.x - ReferenceCanvasScaler.referenceResolution.x);
                ItemListScrollRect.horizontalNormalizedPosition = normalizedPosition;
            }
        }

        public void GoToItem(StoreData.StoreCategory category, string itemName)
        {
            StartCoroutine(GoToItemCoroutine(category, itemName));
        }

        /// <summary>
        /// OpenStoreUI fills displayingItemList synchronously through the toggle handler; the
        /// scroll is set a frame later. An item name not found in the list scrolls as for index 0.
        /// </summary>
        private IEnumerator GoToItemCoroutine(StoreData.StoreCategory category, string itemName)
        {
            OpenStoreUI(category);

            yield return null;

            int itemIndex = 0;

            for (int i = 0; i < displayingItemList.Count; i++)
            {
                string itemDataName = displayingItemList[i].EntityName;
                if (itemName == itemDataName)
                {
                    itemIndex = i;
                    break;
                }
            }

            Vector2 itemPosition = ItemScrollResizer.GetPosition(itemIndex - 1.5f);
            Vector2 scrollSize = ItemScrollResizer.GetContentSize(displayingItemList.Count);
            float normalizedPosition = itemPosition.x / (scrollSize.x - ReferenceCanvasScaler.referenceResolution.x);
            ItemListScrollRect.horizontalNormalizedPosition = normalizedPosition;
        }

        /// <summary>
        /// Items that cost anything other than diamonds go straight to placement preview and close
        /// the store. Diamond-cost items get a confirmation popup only if tagged Accommodation;
        /// other diamond-cost buildings get only the button sound here.
        /// </summary>
        private void StartPurchasePreview(StoreButton storeButton)
        {
            StoreItem storeItem = storeButton.StoreItem;

            if (storeItem.Cost.Currency != Currency.Diamond)
            {
                homeSiteManager.TryStartStorePreview(storeItem.EntityName);
                CloseStore();
            }
            else
            {
                StructureData structureData = staticData.GetFirstDataComponent<StructureData>(storeItem.EntityName);
                ResourceStorageData resourceStorageData = staticData.GetFirstDataComponent<ResourceStorageData>(storeItem.EntityName);
                if (structureData.HasTag(StructureTag.Accommodation))
                {
                    // The popup shows the diamond cost and the building's people capacity.
                    // Confirming starts the preview and closes the store.
                    globalManager.CreateAlertPopup().InitializePurchaseResidence(() =>
                    {
                        homeSiteManager.TryStartStorePreview(storeItem.EntityName);
                        CloseStore();
                    },
                    localizationManager.GetString("purchase_residence_title"),
                    localizationManager.GetString("purchase_residence"),
                    storeItem.Cost.Amount,
                    resourceStorageData.PeopleStorage);
                }
            }

            homeSiteAudioManager.PlayGeneralButtonSound();
        }

        private void PurchaseCargoTruck(StoreButton storeButton)
        {
            StoreItem item = storeButton.StoreItem;

            System.Action onSuccessCallback = () =>
            {
                homeSiteManager.ResetCargoTrucks();
                CloseStore();
            };

            // purchaseManager receives TryStartConstructionTask as the check step and the truck
            // reset plus store close as the success step; it decides when each is called.
            PaymentContent context = new PaymentContent();
            context.OnSucessCallback = onSuccessCallback;
            context.OnCheckProcess = homeSiteManager.TryStartConstructionTask;
            purchaseManager.PurchaseCargoTruck(item.EntityName, context);
            homeSiteAudioManager.PlayGeneralButtonSound();
        }

        private void PurchasePerson(StoreButton storeButton)
        {
            StoreItem item = storeButton.StoreItem;

            PaidPersonListData paidPersonListData = staticData.GetFirstDataComponent<PaidPersonListData>(item.EntityName);
            int paidPersonCount = purchaseManager.GetPaidPersonCount(paidPersonListData);
            // The price tier is picked by how many paid persons were already bought. Example: with
            // 2 bought, the third entry's cost and refugee data are used.
            PaidPersonData paidPersonData = paidPersonListData.PaidPersonDataList[paidPersonCount];
            CurrencyAmount costInfo = paidPersonData.Cost;

            // On success the delegate runs RefreshUI first and then closes the people popup, in
            // the order they were added.
            System.Action onSucceedPayment = () =>
            {
                PaymentContent context = new PaymentContent();
                context.OnSucessCallback = RefreshUI;
                context.OnSucessCallback += peopleInfoUIManager.ClosePopup;
                purchaseManager.PurchasePerson(paidPersonListData.EntityName, context, tutorialManager.IsTutorialActive());
            };

            // During a tutorial the info popup is skipped and the purchase starts at once.
            if (!tutorialManager.IsTutorialActive())
            {
                peopleInfoUIManager.DisplayPurchasePeopleInfo(costInfo, paidPersonData.RefugeeDataName, storeButton.GetModelObject(), onSucceedPayment);
            }
            else
            {
                onSucceedPayment();
            }

            homeSiteAudioManager.PlayGeneralButtonSound();
        }

        private void PurchaseRefugeePack(StoreButton storeButton)
        {
            StoreItem storeItem = storeButton.StoreItem;
            CurrencyAmount cost = storeItem.Cost;

            System.Action onSucceedPayment = () =>
            {
                // OnSuccessPayment raises the input block and loading indicator. The pack's
                // succeeded or failed callback must then run to undo both.
                PaymentContent context = new PaymentContent(
                    userData,
                    cost,
                    OnSuccessPayment,
                    null,
                    null);

                purchaseManager.PurchaseRefugeePack(
                    storeItem.EntityName,
                    context,
                    OnPurchaseRefugeePackSucceeded,
                    OnPurchaseRefugeePackFailed);
            };

            if (!tutorialManager.IsTutorialActive())
            {
                // Outside the tutorial, only these three entity names get a confirmation popup.
                // Any other pack name shows nothing and buys nothing.
                switch (storeItem.EntityName)
                {
                    case "BronzePack":
                        SurvivorPackPopup.InitializeSurvivalPack(onSucceedPayment, cost);
                        break;
                    case "SilverPack":
                        SurvivorPackPopup.InitializeElitePack(onSucceedPayment, cost);
                        break;
                    case "GoldPack":
                        SurvivorPackPopup.InitializeLegendaryPack(onSucceedPayment, cost);
                        break;
                }
            }
            else
            {
                onSucceedPayment();
            }

            homeSiteAudioManager.PlayGeneralButtonSound();
        }

        /// <summary>
        /// Each call adds one world-input block. OnPurchaseRefugeePackSucceeded or
        /// OnPurchaseRefugeePackFailed removes exactly one.
        /// </summary>
        private void OnSuccessPayment()
        {
            EnableInputBlocker();

            globalManager.GetLoadingIndicator().Show(0.5f);

            ++homeSiteManager.InputManager.BlockWorldInput;
        }

        private void OnPurchaseRefugeePackSucceeded(List<string> refugeeIDs)
        {
            // Undoes OnSuccessPayment's blocker, indicator and input block before CloseStore
            // releases the store's own input block. The purchased IDs are then passed on.
            DisableInputBlocker();

            globalManager.GetLoadingIndicator().Hide();

            --homeSiteManager.InputManager.BlockWorldInput;

            CloseStore();

            refugeePackUI.OnRefugeePackPurchaseSuccessful(refugeeIDs);
        }

        /// <summary>
        /// Releases only what OnSuccessPayment acquired; the store stays open.
        /// </summary>
        private void OnPurchaseRefugeePackFailed(string itemName)
        {
            DisableInputBlocker();

            globalManager.GetLoadingIndicator().Hide();

            --homeSiteManager.InputManager.BlockWorldInput;
        }

        private void PurchaseShield(StoreButton storeButton)
        {
            StoreItem storeItem = storeButton.StoreItem;
            PaidShieldData paidShieldData = staticData.GetFirstDataComponent<PaidShieldData>(storeItem.EntityName);

            // The localized message is formatted with the item's display name in upper case. The
            // popup shows the diamond cost and the shield hours.
            string message = string.Format(
                localizationManager.GetString("purchase_shield"),
                storeItem.EntityName.GetDisplayNameWithLine().ToUpper());
            string title = localizationManager.GetString("purchase_shield_title");

            globalManager.CreateAlertPopup().InitializePurchaseShield(() =>
            {
                purchaseManager.PurchaseShield(storeItem.EntityName, RefreshUI);
            },
            title,
            message,
            storeItem.Cost.Amount,
            paidShieldData.ShieldTimeHours);

            homeSiteAudioManager.PlayGeneralButtonSound();
        }

        private void PurchaseResources(StoreButton storeButton)
        {
            StoreItem storeItem = storeButton.StoreItem;
            PaidResourcesData paidResourcesData = staticData.GetFirstDataComponent<PaidResourcesData>(storeItem.EntityName);
            // Any resource type other than Supply uses the gas title.
            string title = (paidResourcesData.ResourceType == Currency.Supply) ? "purchase_resources_supply_title" : "purchase_resources_gas_title";

            PromotionData promotionData = staticData.GetFirstDataComponent<PromotionData>(storeItem.EntityName);

            // The bonus applies only while the current UTC time lies strictly between the
            // promotion's start and end; with no promotion data it stays 0.
            int meetTheContionsDiamond = 0;
            if (promotionData != null)
            {
                var nowUTC = System.DateTime.UtcNow;
                if (nowUTC > promotionData.GetStartTime() && nowUTC < promotionData.GetEndTime())
                {
                    meetTheContionsDiamond = promotionData.BonusDiamond;
                }
                else
                {
                    meetTheContionsDiamond = 0;
                }
            }

            CurrencyAmount pileOfCurrencyInfo = new CurrencyAmount();
            if (paidResourcesData != null)
            {
                pileOfCurrencyInfo.Currency = paidResourcesData.ResourceType;
                // The displayed amount is the exchange amount plus the bonus. Example: 5000 plus a
                // bonus of 20 shows 5020.
                pileOfCurrencyInfo.Amount = currencyManager.GetHardCurrencyExchangeAmount(userData, paidResourcesData) + meetTheContionsDiamond;
            }

            globalManager.CreateAlertPopup().InitializeFillCurrency(
                () =>
                {
                    purchaseManager.PurchaseResources(storeItem.EntityName, () =>
                    {
                        RefreshUI();
                    });
                },
                localizationManager.GetString(title),
                localizationManager.GetString("purchase_resources"),
                pileOfCurrencyInfo,
                storeItem.Cost.Amount);

            homeSiteAudioManager.PlayGeneralButtonSound();
        }

        private void PurchaseHardCurrencyProduction(StoreButton storeButton)
        {
            StoreItem storeItem = storeButton.StoreItem;

            // The shade stays up until the purchase callback runs, whether or not the purchase
            // completed.
            IapShade.SetActive(true);

            // Read before the purchase, so the reward amount is computed from the player's status
            // before this purchase even if the purchase changes it.
            bool hasMadeCashPurchaseBefore = userData.HasMadeCashPurchase;

            purchaseManager.PurchaseHardCurrency(storeItem.EntityName, (bool completed) =>
            {
                IapShade.SetActive(false);
                if (completed)
                {
                    int amount = PurchaseManager.GetHardCurrencyAmountForIAP(staticData, hasMadeCashPurchaseBefore, storeItem.EntityName);
                    CurrencyAmount reward = new CurrencyAmount(Currency.Diamond, amount);

                    gameNotificationManager.ShowMessage(
                        string.Format(localizationManager.GetString(PurchaseDiamondMessage), amount),
                        GameNotificationManager.InGameMessageType.Notice, 1.0f);

                    GameObject collectingGameobject = GameObject.Instantiate(CollectingRewardPrefab);
                    PopupTextUI popup = collectingGameobject.GetComponent<PopupTextUI>();
                    // "n0" formats with group separators and no decimals, e.g. 1200 becomes
                    // "1,200" in an English culture.
                    popup.Initialize(reward.Amount.ToString("n0"));

                    HomeSiteUICollectingEffectManager collecting = collectingGameobject.GetComponent<HomeSiteUICollectingEffectManager>();
                    // The effect starts at the button's price text and flies to the diamond
                    // resource bar. On arrival it plays the sounds and animates the bar by the
                    // amount over the collecting time.
                    collecting.SetToUIPosition(storeButton.PayMoneyText.transform.position);
                    collecting.StartEffect(
                        homeSiteUiManager.GetResourceBarUI(reward.Currency),
                        (float collectingTime) =>
                        {
                            homeSiteAudioManager.PlayCollectingSound(reward.Currency);
                            homeSiteAudioManager.PlayIncreaseResourcesSound(reward.Currency);
                            homeSiteUiManager.ChangeResourceAmount(reward.Currency, reward.Amount, collectingTime);
                        });

                    RefreshUI();
                }
                else
                {
                    gameNotificationManager.ShowMessage(
                        localizationManager.GetString(PurchaseDiamondIncompleteMessage),
                        GameNotificationManager.InGameMessageType.Alert, 1.0f);
                }
            });

            homeSiteAudioManager.PlayGeneralButtonSound();
        }

        /// <summary>
        /// Shows the like popup only for FacebookLike events the user hasn't done yet. Every other
        /// case, except missing event data, plays only the button sound.
        /// </summary>
        private void PurchaseEventItem(StoreButton storeButton)
        {
            StoreItem storeItem = storeButton.StoreItem;
            PaidEventData paidEventData = staticData.GetFirstDataComponent<PaidEventData>(storeItem.EntityName);

            if (paidEventData == null)
                return;

            if (paidEventData.Type == PaidEventData.EventType.FacebookLike && userData.FacebookLike == false)
            {
                GameObject popupObject = GameObject.Instantiate(homePrefabModel.FacebookConfirmPopup);
                FacebookLikePopup popup = popupObject.GetComponent<FacebookLikePopup>();
                popup.DisplayPopup(paidEventData, RefreshUI);
            }

            homeSiteAudioManager.PlayGeneralButtonSound();
        }

        /// <summary>
        /// Does nothing when the panel is already closed, which keeps the input-block counter and
        /// the callback subscription matched with OpenStoreUI.
        /// </summary>
        public void CloseStore()
        {
            if (StoreUIObject.activeSelf)
            {
                --homeSiteManager.InputManager.BlockWorldInput;
                homeSiteUiManager.OnEnterUICallback -= CloseStore;
                StoreUIObject.SetActive(false);
                homeSiteUiManager.HideShadowBackground();

                ClearCachedModelObjectList();

                // Every pooled button is destroyed. Its sprite is unloaded first unless the button
                // has no image or holds a refugee pack.
                while (storeButtonList.Count > 0)
                {
                    StoreButton button = storeButtonList[0];
                    storeButtonList.RemoveAt(0);

                    if (button.ItemImage != null
                        && button.StoreItem.ItemType != StoreItem.StoreItemType.RefugeePack)
                    {
                        Resources.UnloadAsset(button.ItemImage.sprite);
                    }

                    button.OnWillDestroy();

                    Destroy(button.gameObject);
                }

                // Runs after all buttons and cached models are destroyed, so their assets can be
                // freed.
                Resources.UnloadUnusedAssets();
            }
        }

        /// <summary>
        /// Handler for UserSiteManager.OnBuildingAdded. It spawns the structure at the center of
        /// its grid footprint, except for quarantine stations.
        /// </summary>
        private void SpawnNewStructure(StructureUserData newStructure)
        {
            StructureData structureData = staticData.GetFirstDataComponent<StructureData>(newStructure.ObjectName);
            if (!structureData.HasTag(StructureTag.QuarantineStation))
            {
                Obbenor.Game.World.Vec2 spawnPosition =
                    worldEngine.World.NavGrid.GetCenterOfArea(
                        newStructure.GridPosX, newStructure.GridPosY, structureData.GridSizeX, structureData.GridSizeY);

                IOC.MainContext.Instance.GetInstance<World.WorldEngine>().SpawnManager.SpawnStructure(
                    newStructure.ObjectName, newStructure.Id, spawnPosition, null);
            }
        }

        /// <summary>
        /// Sorts in place by entity name using string.Compare, which is culture-sensitive.
        /// </summary>
        private void SortingStoreItemsInEditMode(List<StoreItem> storeList)
        {
            storeList.Sort(
                delegate(StoreItem item1, StoreItem item2)
                {
                    return string.Compare(item1.EntityName, item2.EntityName);
                });
        }

        /// <summary>
        /// Badge slots map 0 Buildings, 1 Defence, 2 Attack, 3 People; Treasure and Shield get no
        /// badge here.
        /// </summary>
        public void UpdateBadge(Dictionary<StoreData.StoreCategory, List<StoreItem>> storeList)
        {
            int attackBadge = purchaseManager.GetBuildableStrctureCount(storeList, StoreData.StoreCategory.Attack);
            StoreBadgeList[2].SetBadge(attackBadge);

            int defenseBadge = purchaseManager.GetBuildableStrctureCount(storeList, StoreData.StoreCategory.Defence);
            StoreBadgeList[1].SetBadge(defenseBadge);

            int buildingBadge = purchaseManager.GetBuildableStrctureCount(storeList, StoreData.StoreCategory.Buildings);
            StoreBadgeList[0].SetBadge(buildingBadge);

            int peopleBadge = purchaseManager.GetBuildableStrctureCount(storeList, StoreData.StoreCategory.People);
            StoreBadgeList[3].SetBadge(peopleBadge);
        }

        public void CachingModelObject(string name, GameObject modelObject)
        {
            // A duplicate name is ignored; the object registered first stays cached.
            if (!cachedModelList.ContainsKey(name))
                cachedModelList.Add(name, modelObject);
        }

        /// <summary>
        /// The cached object is reactivated before it is returned. Null means nothing is cached
        /// under that name.
        /// </summary>
        public GameObject GetCachedModelObject(string name)
        {
            if (cachedModelList.ContainsKey(name))
            {
                cachedModelList[name].SetActive(true);
                return cachedModelList[name];
            }

            return null;
        }

        /// <summary>
        /// Destroys every cached model and then empties the dictionary, so later lookups return
        /// null until models are cached again.
        /// </summary>
        private void ClearCachedModelObjectList()
        {
            Dictionary<string, GameObject>.Enumerator enumerator = cachedModelList.GetEnumerator();
            while (enumerator.MoveNext())
            {
                GameObject gameObject = enumerator.Current.Value;
                Destroy(gameObject);
            }

            cachedModelList.Clear();
        }

        /// <summary>
        /// Only visible buttons are told they moved; hidden pooled buttons are skipped.
        /// </summary>
        public void OnScroll(Vector2 position)
        {
            for (int i = 0; i < storeButtonList.Count; ++i)
            {
                if (storeButtonList[i].gameObject.activeSelf)
                {
                    storeButtonList[i].OnButtonMoved();
                }
            }
        }

        /// <summary>
        /// Sends OnCloseTooltip to every visible button.
        /// </summary>
        public void OnOpenTooltip()
        {
            for (int i = 0; i < storeButtonList.Count; ++i)
            {
                if (storeButtonList[i].gameObject.activeSelf)
                {
                    storeButtonList[i].OnCloseTooltip();
                }
            }
        }

        /// <summary>
        /// Runs on every pooled button, hidden ones included.
        /// </summary>
        public void UpdateStoreModelTransform()
        {
            for (int i = 0; i < storeButtonList.Count; ++i)
            {
                storeButtonList[i].UpdateModelObjectTransform();
            }
        }

        /// <summary>
        /// Raised and lowered by the refugee pack purchase flow.
        /// </summary>
        public void EnableInputBlocker()
        {
            InputBlocker.SetActive(true);
        }

        public void DisableInputBlocker()
        {
            InputBlocker.SetActive(false);
        }

        /// <summary>
        /// Each service is looked up in the IOC context on every access, not stored; globalManager
        /// comes from GlobalManager.Instance instead.
        /// </summary>
        private static IOC.Context context { get { return IOC.MainContext.Instance; } }
        private Util.ILoggerHandler logger { get { return context.GetInstance<Util.ILoggerHandler>(); } }
        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(); } }
        /// <summary>
        /// Looks up the local user's data on each access through UserDataManager.
        /// </summary>
        private UserDataModel userData { get { return context.GetInstance<Core.UserDataManager>().GetLocalUserData(); } }
        private Core.UserDataManager userDataManager { get { return context.GetInstance<Core.UserDataManager>(); } }
        private Core.PurchaseManager purchaseManager { get { return context.GetInstance<Core.PurchaseManager>(); } }

        private HomeSiteManager homeSiteManager { get { return context.GetInstance<HomeSiteManager>(); } }
        private HomeSiteUiManager homeSiteUiManager { get { return context.GetInstance<Unity.HomeSiteUiManager>(); } }
        private HomeSiteAudioManager homeSiteAudioManager { get { return context.GetInstance<Unity.HomeSiteAudioManager>(); } }
        private Core.UserSiteManager userSiteManager { get { return context.GetInstance<Core.UserSiteManager>(); } }
        private GameNotificationManager gameNotificationManager { get { return context.GetInstance<Unity.GameNotificationManager>(); } }
        private Core.UserRefugeeManager userRefugeeManager { get { return context.GetInstance<Core.UserRefugeeManager>(); } }

        private World.WorldEngine worldEngine { get { return context.GetInstance<World.WorldEngine>(); } }
        private World.IWorldEventHandler worldEventHandler { get { return context.GetInstance<World.IWorldEventHandler>(); } }

        private SimulationManager simulationManager { get { return context.GetInstance<SimulationManager>(); } }
        private Core.CurrencyManager currencyManager { get { return context.GetInstance<Core.CurrencyManager>(); } }

        private BuildingInfoPopupManager buildingInfoPopupManager { get { return context.GetInstance<BuildingInfoPopupManager>(); } }
        private Core.GlobalManager globalManager { get { return Core.GlobalManager.Instance; } }
        private PeopleManagementManager peopleManagementManager { get { return context.GetInstance<PeopleManagementManager>(); } }
        private Core.LocalizationManager localizationManager { get { return context.GetInstance<Core.LocalizationManager>(); } }
        private TutorialManager tutorialManager { get { return context.GetInstance<TutorialManager>(); } }
        private HomePrefabModel homePrefabModel { get { return context.GetInstance<HomePrefabModel>(); } }
        private RefugeePackUI refugeePackUI { get { return context.GetInstance<RefugeePackUI>(); } }
        private PeopleInfoUIManager peopleInfoUIManager { get { return context.GetInstance<PeopleInfoUIManager>(); } }
    }
}
