/*
 * Drives the upgrade popup for a selected building or cargo truck. DisplayUpgradingUI must run
 * first. It stores the id, current name, next-level name and the next level's UpgradableComponent
 * in fields that the cost display and both button handlers read later. It then shows either the
 * cost and button panel or a caution listing the missing requirements. It also builds a pooled
 * list of the entities that the next level unlocks and places that list above the selected
 * object's name label. The instant button routes the upgrade through a payment step, and
 * OnCloseUpgradingUI hides every panel the display step may have turned on.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Obbenor.Game.Data;
using Obbenor.Game.Util;
using Obbenor.Game.Core;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;

namespace Obbenor.Game.UI
{
    public class BuildingUpgradingContent : MonoBehaviour
    {
        /// <summary>
        /// One row of the unlock list: an entity whose requirement list names the next level. Rows
        /// are grouped by EntityName, and at most one row is kept per BaseEntityName.
        /// </summary>
        public class UnlockEntity
        {
            public string EntityName;
            public string BaseEntityName;
            /// <summary>
            /// Starts at 1 for the first match and grows by one for each further match of the next
            /// level's name under the same EntityName.
            /// </summary>
            public int Count;
            /// <summary>
            /// New rows sort ahead of the others in the unlock list.
            /// </summary>
            public bool IsNew;
            /// <summary>
            /// Set only for entities that have neither StructureData nor CargoTruckData.
            /// </summary>
            public bool IsLevelUnlock;

            public UnlockEntity(string entityName, string baseEntityName)
            {
                EntityName = entityName;
                BaseEntityName = baseEntityName;
                Count = 1;
                IsNew = false;
                IsLevelUnlock = false;
            }
        }

        public Canvas UICanvas;
        public GameObject UIObject;
        public GameObject ShadowBackground;
        public GameObject UpgradeButtons;
        public GameObject CautionObject;
        public Text CautionText;
        public GeneralTooptipUI UpgradingTimeUI;
        public UISpriteList UpgradeCostIconList;
        public Text InstantUpgradeAmount;
        public Text UpgradeAmount;
        public UnlockContentBackgroundUI UnlockContentBackgroundUI;
        public RectTransform UnlockContentListTransform;
        public GameObject UnlockContentUIPrefab;

        /// <summary>
        /// Set by DisplayUpgradingUI and read by the cost display, the caution text and both button
        /// handlers. They keep their old values until the next display call.
        /// </summary>
        private string buildingId;
        private string buildingName;
        private string nextBuildingName;
        /// <summary>
        /// Chooses between the building and cargo truck versions of the name lookup, requirement
        /// check, unlock source and upgrade call.
        /// </summary>
        private bool isTruckUpgrade;
        private UpgradableComponent nextUpgradableComponent;

        private const string CautionDescription = "requires_stuff";
        private const float ViewportTooptipPositionRatio = 0.1f;
        /// <summary>
        /// Lowest viewport height for the unlock list's anchor. A name label below this height is
        /// raised to it before the fixed 0.05 offset is added.
        /// </summary>
        private const float TooltipLimitPosition = 0.65f;

        /// <summary>
        /// Pool of unlock row widgets. Rows are reused across openings and extras are hidden, not
        /// destroyed.
        /// </summary>
        private List<UnlockContentUI> unlockContentUIList = new List<UnlockContentUI>();

        /// <summary>
        /// Each service property below resolves its instance from the main context on every access
        /// instead of caching it.
        /// </summary>
        private static Context context
        {
            get { return MainContext.Instance; }
        }

        private ILoggerHandler logger
        {
            get { return context.GetInstance<ILoggerHandler>(); }
        }

        private IStaticDataModel staticData
        {
            get { return context.GetInstance<IStaticDataModel>(); }
        }

        private UserDataModel userData
        {
            get { return context.GetInstance<UserDataManager>().GetLocalUserData(); }
        }

        private UserDataManager userDataManager
        {
            get { return context.GetInstance<UserDataManager>(); }
        }

        private LockManager lockManager
        {
            get { return context.GetInstance<LockManager>(); }
        }

        private CurrencyManager currencyManager
        {
            get { return context.GetInstance<CurrencyManager>(); }
        }

        private TimerManager timerManager
        {
            get { return context.GetInstance<TimerManager>(); }
        }

        private HomeSiteManager homeSiteManager
        {
            get { return context.GetInstance<HomeSiteManager>(); }
        }

        private UserRefugeeManager userRefugeeManager
        {
            get { return context.GetInstance<UserRefugeeManager>(); }
        }

        private GlobalManager globalManager
        {
            get { return GlobalManager.Instance; }
        }

        private BuildingInfoPopupManager buildingInfoPopupManager
        {
            get { return context.GetInstance<BuildingInfoPopupManager>(); }
        }

        private UserSiteManager userSiteManager
        {
            get { return context.GetInstance<UserSiteManager>(); }
        }

        private LocalizationManager localizationManager
        {
            get { return context.GetInstance<LocalizationManager>(); }
        }

        private Tutorial.TutorialManager tutorialManager
        {
            get { return context.GetInstance<Tutorial.TutorialManager>(); }
        }

        public void DisplayUpgradingUI(string buildingId, bool isTruck)
        {
            // Multi-touch stays off while the popup is open, and OnCloseUpgradingUI turns it back
            // on.
            InputManager.EnableMultiTouch(false);

            UIObject.SetActive(true);
            ShadowBackground.SetActive(true);
            bool canUpgrade = false;

            this.buildingId = buildingId;
            isTruckUpgrade = isTruck;
            if (!isTruckUpgrade)
            {
                buildingName = userDataManager.GetBuildingNameFromId(buildingId);
            }
            else
            {
                buildingName = userDataManager.GetTruckNameFromId(buildingId);
            }
            nextBuildingName = lockManager.GetNextLevelEntityName(buildingName);
            nextUpgradableComponent = lockManager.GetCachedUpgradableComponent(nextBuildingName);

            // Exactly one of the cost panel and the caution panel is shown. The unlock list is
            // rebuilt before the positioning step so that its active state can be tested there.
            if (!isTruckUpgrade)
            {
                canUpgrade = lockManager.CanBuildBuilding(userData, nextBuildingName, false);
                UpdateUnlockEntityOfBuilding();
            }
            else
            {
                canUpgrade = lockManager.CanBuildCargoTruck(userData, nextBuildingName, false);
                UpdateUnlockEntityOfCargoTruck();
            }
            if (canUpgrade)
            {
                UpdateUpgradeCost();
            }
            else
            {
                UpdateCautionObject();
            }

            // Set only when a structure or cargo truck is selected and its indicator UI exists.
            // The anchor step below reads its position.
            Transform nameTextTransform = null;

            if (homeSiteManager.SelectedStructure != null)
            {
                BuildingBasicIndicatorUI indicatorUI = homeSiteManager.GetBuildingIndicator().BasicIndicator;
                if (indicatorUI != null)
                {
                    indicatorUI.OnCloseTooltip();
                    nameTextTransform = indicatorUI.BuildingNameText.transform;
                }
            }
            else if (homeSiteManager.SelectedCargoTruckData != null)
            {
                CargoTruckSpaceIndicator indicator = homeSiteManager.GetCargoTruckIndicator();
                if (indicator.IndicatorUI != null)
                {
                    indicator.IndicatorUI.OnCloseTooltip();
                    nameTextTransform = indicator.IndicatorUI.CargoNameText.transform;
                }
            }

            // The background is active only when UpdateUnlockEntity found entries, since closing
            // hides it. For example, a label at viewport y 0.4 is clamped to 0.65 and the list is
            // placed at 0.7, while a label at 0.8 places the list at 0.85.
            if (UnlockContentBackgroundUI.gameObject.activeSelf)
            {
                Vector3 nameToolTipViewportPos = homeSiteManager.WorldCamera.CameraComp.WorldToViewportPoint(nameTextTransform.position);
                if (nameToolTipViewportPos.y < TooltipLimitPosition)
                {
                    nameToolTipViewportPos.y = TooltipLimitPosition;
                }
                nameToolTipViewportPos.y += 0.05f;

                // The point comes from the world camera's viewport and is mapped through the UI
                // camera into screen space and then world space. Setting z to zero keeps the list
                // on the canvas plane.
                Vector3 tooltipScreenPos = homeSiteManager.UICamera.ViewportToScreenPoint(nameToolTipViewportPos);
                tooltipScreenPos = homeSiteManager.UICamera.ScreenToWorldPoint(tooltipScreenPos);
                tooltipScreenPos.z = 0;
                UnlockContentBackgroundUI.transform.position = tooltipScreenPos;
            }
        }

        /// <summary>
        /// Hides both the cost buttons and the caution panel, because the display step shows one or
        /// the other.
        /// </summary>
        public void OnCloseUpgradingUI()
        {
            InputManager.EnableMultiTouch(true);
            UIObject.SetActive(false);
            ShadowBackground.SetActive(false);
            UpgradeButtons.SetActive(false);
            CautionObject.SetActive(false);
            UnlockContentBackgroundUI.gameObject.SetActive(false);
        }

        // 현재 업글창이 열려있는지 체크
        public bool IsOpened()
        {
            return UIObject.activeSelf;
        }

        void UpdateCautionObject()
        {
            CautionObject.SetActive(true);

            // The missing requirement names are joined with commas, so two names give "A, B". The
            // joined string goes through the level-aware display formatter at the caution text's
            // font size before filling the localized template.
            List<string> lackOfReqeust = lockManager.GetLackOfRequirement(userData, nextBuildingName);
            string names = string.Join(", ", lackOfReqeust.ToArray());
            CautionText.text = string.Format(localizationManager.GetString(CautionDescription), DataUtil.GetDisplayNameIncludingLevel(names, CautionText.fontSize, CautionText.fontSize));
        }

        void UpdateUpgradeCost()
        {
            UpgradeButtons.SetActive(true);

            // The cost is read from the next level's CostData, not the current level's.
            CostData data = staticData.GetFirstDataComponent<CostData>(nextBuildingName);
            CurrencyAmount cost = new CurrencyAmount(data);

            // The cost type's integer value selects the icon sprite index.
            UpgradeCostIconList.ChangeImage((int)data.CostType);
            // The "n0" format gives group separators and no decimals, so 12500 shows as "12,500"
            // under an English culture.
            UpgradeAmount.text = data.Amount.ToString("n0");
            UpgradeAmount.color = currencyManager.CanAfford(userData, cost) ? UiUtil.SufficientResourceTextColor : UiUtil.InsufficientResourceTextColor;

            // The instant price is derived from the normal cost together with the next level's
            // upgradable component.
            CurrencyAmount instantCost = currencyManager.GetInstantCompleteAmountWithResource(cost, nextUpgradableComponent);
            InstantUpgradeAmount.text = instantCost.Amount.ToString("n0");

            // TimeSpan normalizes the seconds, so 3725 seconds displays as 1 hour, 2 minutes and 5
            // seconds.
            TimeSpan time = new TimeSpan(0, 0, nextUpgradableComponent.RequiredTimeSeconds);
            UpgradingTimeUI.SetText(UiUtil.GetTimeStringWithStringBuilder(time), true);
        }

        /// <summary>
        /// Recomputes the instant price the same way UpdateUpgradeCost does, so the amount charged
        /// matches the amount shown.
        /// </summary>
        public void OnInstantButtonClick()
        {
            CostData data = staticData.GetFirstDataComponent<CostData>(nextBuildingName);
            CurrencyAmount cost = new CurrencyAmount(data);
            CurrencyAmount instantCost = currencyManager.GetInstantCompleteAmountWithResource(cost, nextUpgradableComponent);

            // The upgrade itself is wrapped in this action and handed to PaymentContent together
            // with the instant price, instead of running here directly.
            Action processMainAction = delegate
            {
                TimerEvent timerEvent = null;

                if (!isTruckUpgrade)
                {
                    homeSiteManager.UpgradeBuildingInstant(buildingId, buildingName, nextBuildingName);
                    // The timer is looked up right after the upgrade call. If it is null, the
                    // completion steps are skipped and the popup still closes.
                    timerEvent = timerManager.GetBuildingUpgradeTimer(userData, buildingId);
                }
                else
                {
                    homeSiteManager.UpgradeCargoTruck(userData, buildingId, true, true, true);
                    timerEvent = timerManager.GetCargoTruckUpgradeTimer(userData, buildingId);
                }

                if (timerEvent != null)
                {
                    // A quarantine station is reported to the refugee manager before its timer is
                    // completed.
                    if (DataUtil.IsQuarantineStation(userData, timerEvent.BuildingOrTruckId))
                    {
                        userRefugeeManager.OnQuarantineStationUpgradeCompleteTimer(timerEvent.BuildingOrTruckId);
                    }

                    timerManager.InstantComplete(userData, timerEvent, true);
                }

                buildingInfoPopupManager.CloseUpgradeUI(false);
            };

            PaymentContent content = new PaymentContent(
            userData,
            instantCost,
            processMainAction);

            // Starts the payment, then records the diamond spend with both the tracking listener
            // and analytics. It runs after the alert popup's confirmation, or directly during a
            // tutorial.
            Action handleSuccess = delegate
            {
                content.StartPayment();

                TrackingEventListener.Instance.PushForDiamondSpent(userData, instantCost.Amount, "Upgrade - {0} ({1})", new string[] { "Instant", "Time And Resource" });
                TrackingEventListener.Instance.PushForResourceStatus(userData, Currency.Diamond, instantCost.Amount, "Building", false);
                GoogleAnalyticsManager.Instance.PushForDiamondSpent(userData, instantCost.Amount, "Upgrade - {0} ({1})", new string[] { "Instant", "Time And Resource" });
                GoogleAnalyticsManager.Instance.PushForResourceStatus(userData, Currency.Diamond, instantCost.Amount, "Building", false);
            };

            // During an active tutorial the confirmation popup is skipped and the payment starts
            // at once.
            if (!tutorialManager.IsTutorialActive())
            {
                globalManager.CreateAlertPopup().InitializePayment(handleSuccess, localizationManager.GetString("instant_complete_button_title"), localizationManager.GetString("instant_complete"), instantCost);
            }
            else
            {
                handleSuccess.Invoke();
            }
        }

        /// <summary>
        /// Buildings upgrade through the home site's current selection, while trucks use the id
        /// stored by DisplayUpgradingUI.
        /// </summary>
        public void OnUpgradeButtonClick()
        {
            if (!isTruckUpgrade)
            {
                homeSiteManager.UpgradeSelectedBuilding();
            }
            else
            {
                homeSiteManager.UpgradeCargoTruck(userData, buildingId, false, true, false);
            }
        }

        #region UnlockContent

        /// <summary>
        /// Every UpgradableComponent is converted to UserActionComponent so the shared scan can
        /// read its required structure names.
        /// </summary>
        void UpdateUnlockEntityOfBuilding()
        {
            List<UpgradableComponent> allUpgradableComponent = staticData.GetAllDataComponents<UpgradableComponent>();
            List<UserActionComponent> allActionComponent = allUpgradableComponent.ConvertAll(new Converter<UpgradableComponent, UserActionComponent>(upgradableComponent => { return upgradableComponent; }));

            UpdateUnlockEntity(allActionComponent);
        }

        /// <summary>
        /// Cargo truck upgrades scan the AttackZombieData entries instead of the upgradable
        /// components.
        /// </summary>
        void UpdateUnlockEntityOfCargoTruck()
        {
            List<AttackZombieData> allAttackZombieComponent = staticData.GetAllDataComponents<AttackZombieData>();
            List<UserActionComponent> allActionComponent = allAttackZombieComponent.ConvertAll(new Converter<AttackZombieData, UserActionComponent>(attackZombieComponent => { return attackZombieComponent; }));

            UpdateUnlockEntity(allActionComponent);
        }

        /// <summary>
        /// Finds every component whose requirement list names the next level and reduces the
        /// matches to one row per base entity. It then sorts the rows so new ones come first and
        /// shows them through the pooled row widgets.
        /// </summary>
        void UpdateUnlockEntity(List<UserActionComponent> allActionComponent)
        {
            List<UnlockEntity> unlockEntityList = new List<UnlockEntity>();

            int allActionComponentCount = allActionComponent.Count;
            for (int i = 0 ; i < allActionComponentCount; i++)
            {
                UserActionComponent actionComponent = allActionComponent[i];

                int length = actionComponent.RequiredStructureNames.Count;
                for (int j = 0; j < length; j++)
                {
                    string requiredBuildingName = actionComponent.RequiredStructureNames[j];

                    // Only requirements equal to the next level's name count; every other
                    // requirement is skipped.
                    if (requiredBuildingName != nextBuildingName)
                    {
                        continue;
                    }

                    // A repeated match for an entity already in the list only raises its count.
                    UnlockEntity unlockEntity = unlockEntityList.Find(item => item.EntityName == actionComponent.EntityName);
                    if (unlockEntity != null)
                    {
                        unlockEntity.Count++;
                    }
                    else
                    {
                        StructureData structureData = staticData.GetFirstDataComponent<StructureData>(actionComponent.EntityName);
                        CargoTruckData cargoTruckData = staticData.GetFirstDataComponent<CargoTruckData>(actionComponent.EntityName);
                        string baseEntityName = lockManager.GetBaseEntityName(actionComponent.EntityName);
                        // Entities with neither structure nor truck data are kept as level
                        // unlocks. Structures and trucks are kept only when they are their own
                        // base entity, so higher-level variants are dropped.
                        if ((structureData == null && cargoTruckData == null) || actionComponent.EntityName == baseEntityName)
                        {
                            unlockEntity = new UnlockEntity(actionComponent.EntityName, baseEntityName);
                            if (structureData != null || cargoTruckData != null)
                            {
                                // A structure or truck counts as new only when the user has none
                                // of it and the match is at index 0 of its requirements. A match
                                // at index 1 is never marked new.
                                unlockEntity.IsNew = userSiteManager.IsExistBuilding(userData, actionComponent.EntityName) == false ? true : false;
                                if (unlockEntity.IsNew == true && j > 0)
                                {
                                    unlockEntity.IsNew = false;
                                }
                            }
                            else
                            {
                                // A non-structure entity counts as new only when its level is 1.
                                unlockEntity.IsNew = lockManager.GetEntityLevel(actionComponent.EntityName) == 1 ? true : false;
                                unlockEntity.IsLevelUnlock = true;
                            }
                            // A row is added only if no earlier row shares its base entity name,
                            // so the first entity scanned for each base wins.
                            bool isExist = unlockEntityList.Find(item => item.BaseEntityName == unlockEntity.BaseEntityName) != null;
                            if (isExist == false)
                            {
                                unlockEntityList.Add(unlockEntity);
                            }
                        }
                    }
                }
            }

            // An empty result leaves the existing rows and the background untouched.
            if (unlockEntityList.Count > 0)
            {
                UnlockContentBackgroundUI.SetListSize(unlockEntityList.Count);

                // new comparer
                unlockEntityList.Sort((entity1, entity2)=> {
                    if (entity1.IsNew == entity2.IsNew)
                    {
                        return 0;
                    }
                    else if (entity1.IsNew)
                    {
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }
                });

                allActionComponentCount = unlockEntityList.Count;
                for (int i = 0; i < allActionComponentCount; i++)
                {
                    UnlockContentUI unlockContentUI = null;
                    // The pool grows only when there are more rows than existing widgets. Each new
                    // widget is parented to the list and reset to unit scale at the origin.
                    if (i >= unlockContentUIList.Count)
                    {
                        GameObject damageResultUIObject = Instantiate(UnlockContentUIPrefab);
                        damageResultUIObject.transform.SetParent(UnlockContentListTransform);
                        damageResultUIObject.transform.localScale = Vector3.one;
                        damageResultUIObject.transform.localPosition = Vector3.zero;
                        
                        unlockContentUI = damageResultUIObject.GetComponent<UnlockContentUI>();
                        unlockContentUIList.Add(unlockContentUI);
                    }
                    else
                    {
                        unlockContentUI = unlockContentUIList[i];
                        unlockContentUIList[i].gameObject.SetActive(true);
                    }
                    unlockContentUI.DisplayUI(unlockEntityList[i].EntityName, unlockEntityList[i].Count, unlockEntityList[i].IsNew, unlockEntityList[i].IsLevelUnlock);
                }

                // Widgets left over from an earlier, longer list are hidden.
                allActionComponentCount = unlockContentUIList.Count;
                for (int i = unlockEntityList.Count; i < allActionComponentCount; i++)
                {
                    unlockContentUIList[i].gameObject.SetActive(false);
                }

                UnlockContentBackgroundUI.gameObject.SetActive(true);
            }
        }

        #endregion
    }
}
