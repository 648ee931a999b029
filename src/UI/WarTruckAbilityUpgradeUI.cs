/*
 * Runs the detail panel for installing or upgrading one war truck ability. DisplayUpgradeAbilityUI
 * works out the next available upgrade, fills the portrait, stat rows, description, cost and
 * research time, and stores structureId, nextAbilityName and the current ability's UI data for the
 * button handlers. So it must run before OnUpgradeClicked or OnInstantCompleteClicked. Both
 * handlers ask the timer manager for an armory upgrade event with payment content. That content
 * closes the garage UI on success and runs CheckCurrentUpgradeEvent first, which stops the request
 * while another ability upgrade is still running. Diamond spending is pushed to two tracking
 * listeners.
 */
using System;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Assets;
using Obbenor.Game.Unity;
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.Util;
using Obbenor.Game.IOC;

namespace Obbenor.Game.UI
{
    public class WarTruckAbilityUpgradeUI : MonoBehaviour
    {
        public GameObject AbilityUpgradeUI;
        public GameObject UpgradableAbilityObject, CapacityAbilityObject, RadiusAbilityObject, WalkSpeedAbilityObject, DPSAbilityObject, AutoCollectingAbilityObject;
        public GameObject NewAbilityEffect, UpgradeAbilityEffect;
        public Image AbilityImage;
        public ResizingUIByText DescriptionText;
        public Text AbilityName, UpgradableAbilityNameText, UpgradableAbilityText, CapacityAbilityText,
        RadiusAbilityText, WalkSpeedAbilityText, DPSAbilityText, AutoMovementSpeedText, InstantCompleteCostText, CostText;
        public GeneralTooptipUI IncreasedAbilityText, IncreasedCapacityText, IncreasedMovementSpeedText, UpgradingTimeText;
        public RectTransform AbilityInfoBackground;
        public UnityEngine.UI.VerticalLayoutGroup AbilityInfoLayoutGroup;
        public Text UpgradeButtonUnderText;
        /// <summary>
        /// Adds a plus sign, thousands separators and at most one decimal place: 1234.56 gives
        /// "+1,234.6" and 5 gives "+5".
        /// </summary>
        private const string IncreasedValueDescription = "+{0:#,##0.#}";
        /// <summary>
        /// Localization keys, resolved through localizationManager.GetString.
        /// </summary>
        private const string CompleteLastWorkshopTaskTitle = "force_complete_last_war_truck_research_title";
        private const string CompleteLastWorkshopTaskDescription = "force_complete_last_war_truck_research";
        private const string InstallDescription = "war_truck_weapon_install_description";
        private const string InstallButonText = "install";
        private const string UpgradeDescription = "war_truck_weapon_upgrade_description";
        private const string UpgradeButtonText = "upgrade";

        /// <summary>
        /// UI data of the ability being shown, not of its next level. SetUpgradeAbilityText uses it
        /// as the baseline for the increases.
        /// </summary>
        private WarTruckAbilityUIData warTruckAbilityUIData;
        private string structureId;
        /// <summary>
        /// Set before any early return and later read by both purchase handlers, which always act
        /// on the next upgrade.
        /// </summary>
        private string nextAbilityName;

        private static Context context { get { return MainContext.Instance; } }
        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(true); } }
        private UserDataManager userDataManage { get { return context.GetInstance<UserDataManager>(true); } }
        private UserDataModel userData { get { return context.GetInstance<UserDataManager>(true).GetLocalUserData(); } }
        private TimerManager timerManager { get { return context.GetInstance<TimerManager>(true); } }
        private LockManager lockManager { get { return context.GetInstance<LockManager>(true); } }
        private AssetLoader assetLoader { get { return context.GetInstance<AssetLoader>(true); } }
        private CurrencyManager currencyManager { get { return context.GetInstance<CurrencyManager>(true); } }
        private GlobalManager globalManager { get { return GlobalManager.Instance; } }
        private WarTruckGarageUIManager warTruckGarageUIManager { get { return context.GetInstance<WarTruckGarageUIManager>(true); } }
        private UISpriteLoader uiSpriteLoader { get { return context.GetInstance<UISpriteLoader>(true); } }
        private AssignmentBonusManager assignmentBonusManager { get { return context.GetInstance<AssignmentBonusManager>(true); } }
        private HomeSiteManager homeSiteManager { get { return context.GetInstance<HomeSiteManager>(true); } }
        private LocalizationManager localizationManager { get { return context.GetInstance<LocalizationManager>(true); } }

        /// <summary>
        /// The caller passes the ability's own name, and the panel works out which upgrade comes
        /// next. The structure id is kept for the research time reduction that UpdateUpgradeCost
        /// uses.
        /// </summary>
        public void DisplayUpgradeAbilityUI(string structureId, string abilityName)
        {
            var upgradableComponent = lockManager.GetCachedUpgradableComponent(abilityName);
            nextAbilityName = lockManager.GetAvailableAbilityUpgrade(userData, upgradableComponent.EntityLevel.BaseEntityName);

            // When no upgrade remains, the panel is not opened and the fields stay as they were.
            if (string.IsNullOrEmpty(nextAbilityName))
            {
                return;
            }

            AbilityUpgradeUI.SetActive(true);
            // Hides the effects and stat rows so that rows from an earlier display do not linger.
            InitializeObjects();

            this.structureId = structureId;

            var abilityData = staticData.GetFirstDataComponent<WarTruckAbilityData>(abilityName);
            // If this ability has no WarTruckAbilityData, the panel stays active with only the
            // rows that InitializeObjects reset.
            if (abilityData == null)
            {
                return;
            }

            warTruckAbilityUIData = UiUtil.CreateWarTruckAbilityUIData(abilityData);
            // The level part is drawn at two-thirds of the name's font size using integer math. A
            // size of 30 gives 20, and 31 also gives 62 / 3 = 20.
            AbilityName.text = DataUtil.GetDisplayNameIncludingLevel(nextAbilityName, AbilityName.fontSize, AbilityName.fontSize * 2 / 3);

            LoadPortraitImage();

            // The same name means the ability is not installed yet, so its own stats are shown as
            // new with install texts. Otherwise the current stats are shown with their increases
            // to the next level.
            if (abilityName == nextAbilityName)
            {
                NewAbilityEffect.SetActive(true);
                SetNewAbilityText(abilityData);
                DescriptionText.SetText(localizationManager.GetString(InstallDescription));
                UpgradeButtonUnderText.text = localizationManager.GetString(InstallButonText);
            }
            else
            {
                IncreasedAbilityText.SetActive(true);
                UpgradeAbilityEffect.SetActive(true);
                SetUpgradeAbilityText();
                DescriptionText.SetText(localizationManager.GetString(UpgradeDescription));
                UpgradeButtonUnderText.text = localizationManager.GetString(UpgradeButtonText);
            }

            UpdateUpgradeCost(nextAbilityName);
        }

        /// <summary>
        /// AutoCollectingAbilityObject is not reset here, but both stat methods set it through
        /// TryToShowDataText.
        /// </summary>
        private void InitializeObjects()
        {
            NewAbilityEffect.SetActive(false);
            UpgradeAbilityEffect.SetActive(false);
            IncreasedAbilityText.SetActive(false);
            UpgradableAbilityObject.SetActive(false);
            CapacityAbilityObject.SetActive(false);
            RadiusAbilityObject.SetActive(false);
            WalkSpeedAbilityObject.SetActive(false);
            DPSAbilityObject.SetActive(false);
        }

        /// <summary>
        /// The image is hidden until a sprite arrives, so an old portrait does not show while
        /// loading. A failed load leaves it hidden.
        /// </summary>
        private void LoadPortraitImage()
        {
            AbilityImage.enabled = false;
            if (warTruckAbilityUIData.Data != null && !warTruckAbilityUIData.Data.AbilityImage.IsNull())
            {

                uiSpriteLoader.LoadSpriteAsset(warTruckAbilityUIData.Data.AbilityImage, (loadedSprite) =>
                {
                    if (loadedSprite != null)
                    {
                        AbilityImage.enabled = true;
                        AbilityImage.sprite = loadedSprite;
                    }
                });
            }
            else
            {
                AbilityImage.enabled = false;
            }
        }

        /// <summary>
        /// Each row is shown only when its string is non-empty. Rows whose string is empty are
        /// hidden, and the background is then resized to fit.
        /// </summary>
        private void SetNewAbilityText(WarTruckAbilityData newWarTruckAbilityData)
        {
            var upgradableDataToString = warTruckAbilityUIData.GetUpdatableDataToString();
            if (TryToShowDataText(UpgradableAbilityObject, UpgradableAbilityText, upgradableDataToString))
            {
                UpgradableAbilityNameText.text = localizationManager.GetString(warTruckAbilityUIData.GetUpdatableDataName());
            }

            var capacityDataToString = warTruckAbilityUIData.GetCapacityDataToString();
            TryToShowDataText(CapacityAbilityObject, CapacityAbilityText, capacityDataToString);

            var radiusDataToString = warTruckAbilityUIData.GetRadiusDataToString();
            TryToShowDataText(RadiusAbilityObject, RadiusAbilityText, radiusDataToString);

            // The walk speed and DPS rows show the first and second special ability strings.
            var specialDataToString = warTruckAbilityUIData.GetFirstSpecialAbilityDataToString();
            var additionalDataToString = warTruckAbilityUIData.GetSecondSpecialAbilityDataToString();
            TryToShowDataText(WalkSpeedAbilityObject, WalkSpeedAbilityText, specialDataToString);
            TryToShowDataText(DPSAbilityObject, DPSAbilityText, additionalDataToString);

            var subAbilityData = warTruckAbilityUIData.GetSubAbilityDataToString();
            TryToShowDataText(AutoCollectingAbilityObject, AutoMovementSpeedText, subAbilityData);

            UpdateAbilityInfoBackground();
        }

        /// <summary>
        /// Fills only the upgradable, capacity and sub-ability rows. The radius, walk speed and DPS
        /// rows stay hidden from InitializeObjects.
        /// </summary>
        private void SetUpgradeAbilityText()
        {
            var warTruckAbilityData = staticData.GetFirstDataComponent<WarTruckAbilityData>(nextAbilityName);
            var nextWarTruckUIData = UiUtil.CreateWarTruckAbilityUIData(warTruckAbilityData);
            // The increase is next-level value minus current value. A current value of 100 and a
            // next value of 120 shows "+20" beside the current 100.
            var upgradableDataIncreased = nextWarTruckUIData.GetUpdatableData() - warTruckAbilityUIData.GetUpdatableData();

            var upgradableDataToString = warTruckAbilityUIData.GetUpdatableDataToString();
            if (TryToShowDataText(UpgradableAbilityObject, UpgradableAbilityText, upgradableDataToString))
            {
                UpgradableAbilityNameText.text = localizationManager.GetString(warTruckAbilityUIData.GetUpdatableDataName());
                IncreasedAbilityText.SetText(string.Format(IncreasedValueDescription, upgradableDataIncreased), true);
            }

            var capacityDataToString = warTruckAbilityUIData.GetCapacityDataToString();
            if (TryToShowDataText(CapacityAbilityObject, CapacityAbilityText, capacityDataToString))
            {
                IncreasedCapacityText.SetText(string.Format(IncreasedValueDescription, nextWarTruckUIData.GetCapacityData() - warTruckAbilityUIData.GetCapacityData()), true);
            }

            var subAbilityData = warTruckAbilityUIData.GetSubAbilityDataToString();
            if (TryToShowDataText(AutoCollectingAbilityObject, AutoMovementSpeedText, subAbilityData))
            {
                // The same variable is reused for the sub-ability increase.
                upgradableDataIncreased = nextWarTruckUIData.GetSubAbilityData() - warTruckAbilityUIData.GetSubAbilityData();
                IncreasedMovementSpeedText.SetText(string.Format(IncreasedValueDescription, upgradableDataIncreased), true);
            }

            UpdateAbilityInfoBackground();
        }

        /// <summary>
        /// Sets the background height from the sizeDelta heights of the active rows in the layout
        /// group, rather than waiting for a layout pass.
        /// </summary>
        private void UpdateAbilityInfoBackground()
        {
            var rectTransform = (RectTransform)AbilityInfoLayoutGroup.transform;

            var childObjectHeightSpacing = AbilityInfoLayoutGroup.spacing;
            var childCount = rectTransform.childCount;
            float totalHeight = 0f;
            int activeObjectCount = 0;
            // Inactive children are skipped through activeSelf, and spacing is added only between
            // two active rows, never before the first.
            for (int i = 0; i < childCount; i++)
            {
                var childRect = (RectTransform)rectTransform.GetChild(i);

                if (childRect.gameObject.activeSelf == false)
                {
                    continue;
                }

                if (activeObjectCount > 0)
                {
                    totalHeight += childObjectHeightSpacing;
                }

                totalHeight += childRect.sizeDelta.y;
                activeObjectCount++;
            }

            //Padding
            totalHeight += rectTransform.anchoredPosition.y * 2f * -1f;

            // The step above counts the layout group's negative y offset once for the top and once
            // for the bottom. Rows of 30 and 40 with spacing 5 and an offset of -10 give 30 + 5 +
            // 40 + 20 = 95. An empty list with no offset gives 0, which the floor raises to 60.
            const float MinHeight = 60f;
            totalHeight = Mathf.Max(totalHeight, MinHeight);

            Vector2 sizeDelta = AbilityInfoBackground.sizeDelta;
            sizeDelta.y = totalHeight;
            AbilityInfoBackground.sizeDelta = sizeDelta;
        }

        /// <summary>
        /// Returns whether the row was shown. A null or empty string hides the row and leaves its
        /// text unchanged.
        /// </summary>
        private bool TryToShowDataText(GameObject textObject, Text text, string context)
        {
            bool success = false;
            if (!string.IsNullOrEmpty(context))
            {
                text.text = context;
                textObject.SetActive(true);
                success = true;
            }
            else
            {
                textObject.SetActive(false);
            }

            return success;
        }

        /// <summary>
        /// Shows cost, instant-complete price and research time for the next ability, not the one
        /// on display.
        /// </summary>
        private void UpdateUpgradeCost(string nextAbilityName)
        {
            var upgradableComponent = lockManager.GetCachedUpgradableComponent(nextAbilityName);

            var costData = staticData.GetFirstDataComponent<CostData>(nextAbilityName);
            var cost = new CurrencyAmount(costData);

            CostText.text = costData.Amount.ToString("n0");
            CostText.color = currencyManager.CanAfford(userData, cost) ? UiUtil.SufficientResourceTextColor : UiUtil.InsufficientResourceTextColor;

            // The reduction comes from the assignment bonus of the structure passed to
            // DisplayUpgradeAbilityUI. It also lowers the instant-complete price computed next.
            int researchTimeReductionSeconds = assignmentBonusManager.GetResearchTimeReductionSec(userData, structureId);
            var instantCost = currencyManager.GetInstantCompleteAmountWithResource(cost, upgradableComponent, researchTimeReductionSeconds);
            InstantCompleteCostText.text = instantCost.Amount.ToString("n0");

            // Seconds become a TimeSpan: 3725 seconds is 1 hour, 2 minutes and 5 seconds.
            TimeSpan timeSpan = new TimeSpan(0, 0, upgradableComponent.RequiredTimeSeconds);
            string upgradingTimeString = UiUtil.GetTimeStringWithStringBuilder(timeSpan);

            // The full time stays unchanged. A non-zero reduction is appended after it with a
            // minus sign inside a rich-text color tag, instead of being subtracted.
            if (researchTimeReductionSeconds == 0)
            {
                UpgradingTimeText.SetText(upgradingTimeString, true);
            }
            else
            {
                TimeSpan reductionTimeSpan = new TimeSpan(0, 0, researchTimeReductionSeconds);
                string upgradingReductionTimeString = UiUtil.GetTimeStringWithStringBuilder(reductionTimeSpan);
                UpgradingTimeText.SetText($"{upgradingTimeString}<color=#c99477>-{upgradingReductionTimeString}</color>", true);
            }
        }

        /// <summary>
        /// Recomputes the price rather than reusing the displayed one. Its time reduction uses the
        /// user's building tagged Armory instead of the stored structureId.
        /// </summary>
        public void OnInstantCompleteClicked()
        {
            var upgradableComponent = lockManager.GetCachedUpgradableComponent(nextAbilityName);

            var costData = staticData.GetFirstDataComponent<CostData>(nextAbilityName);
            var cost = new CurrencyAmount(costData);

            StructureUserData structureUserData = userData.Buildings.Find(building => building.HasTag(StructureTag.Armory));

            int researchTimeReductionSeconds = assignmentBonusManager.GetResearchTimeReductionSec(userData, structureUserData.Id);
            var instantCost = currencyManager.GetInstantCompleteAmountWithResource(cost, upgradableComponent, researchTimeReductionSeconds);

            var paymentContent = new PaymentContent(userData, instantCost);
            // On success the whole garage UI closes. OnCheckProcess lets the request be stopped
            // while another ability upgrade is running.
            paymentContent.OnSucessCallback = warTruckGarageUIManager.CloseAll;
            paymentContent.OnCheckProcess = CheckCurrentUpgradeEvent;
            // Nothing is requested until the user confirms the popup. The request then differs
            // from OnUpgradeClicked by the true flag and by payment content built from the instant
            // price.
            globalManager.CreateAlertPopup().InitializePayment(() =>
            {
                TrackingEventListener.Instance.PushForDiamondSpent(userData, instantCost.Amount, "War Truck - {0} ({1})", new string[] {"Instant", "Time And Resource"});
                GoogleAnalyticsManager.Instance.PushForDiamondSpent(userData, instantCost.Amount, "War Truck - {0} ({1})", new string[] { "Instant", "Time And Resource" });
                timerManager.RequestArmoryUpgradeEvent(userData, nextAbilityName, true, paymentContent);
            }, localizationManager.GetString("instant_complete_button_title"), localizationManager.GetString("instant_complete"), instantCost);
        }

        /// <summary>
        /// Starts from empty payment content. The exchange tracking hook records diamonds spent to
        /// buy missing resources.
        /// </summary>
        public void OnUpgradeClicked()
        {
            PaymentContent paymentContent = new PaymentContent();
            paymentContent.OnSucessCallback = warTruckGarageUIManager.CloseAll;
            paymentContent.OnCheckProcess = CheckCurrentUpgradeEvent;
            paymentContent.OnDiamondExchangeTracking = TrackingForExchangeResource;
            timerManager.RequestArmoryUpgradeEvent(userData, nextAbilityName, false, paymentContent);
        }

        /// <summary>
        /// Returns true to let the request go ahead when no ability-upgrade timer exists. Otherwise
        /// it offers a popup to pay for finishing the running upgrade and returns false to stop the
        /// current request.
        /// </summary>
        private bool CheckCurrentUpgradeEvent(PaymentContent paymentContent)
        {
            TimerEvent upgradeAbility = timerManager.GetAbilityUpgradeTimer(userData);
            if (upgradeAbility != null)
            {
                CurrencyAmount instantCompleteCost = timerManager.GetInstantCompleteCost(upgradeAbility);
                Action instantComplete = () =>
                {
                    // Cleared before the content is reused for InstantComplete, so that payment is
                    // not held back by this same check while the running timer still exists.
                    paymentContent.OnCheckProcess = null;
                    TrackingForAnotherTaskComplete(instantCompleteCost);
                    timerManager.InstantComplete(userData, upgradeAbility, false, paymentContent, true);
                };
                globalManager.CreateAlertPopup().InitializePayment(instantComplete
                , localizationManager.GetString(CompleteLastWorkshopTaskTitle), localizationManager.GetString(CompleteLastWorkshopTaskDescription),
                instantCompleteCost);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The exchange target's name becomes the second format argument of the tracked label.
        /// </summary>
        private void TrackingForExchangeResource(CurrencyAmount diamondAmount, Core.Currency exchangeTarget)
        {
            TrackingEventListener.Instance.PushForDiamondSpent(userData, diamondAmount.Amount, "War Truck - {0} ({1})", new string[] {"Resource Buying", exchangeTarget.ToString()});
            GoogleAnalyticsManager.Instance.PushForDiamondSpent(userData, diamondAmount.Amount, "War Truck - {0} ({1})", new string[] { "Resource Buying", exchangeTarget.ToString() });
        }

        private void TrackingForAnotherTaskComplete(CurrencyAmount diamondAmount)
        {
            TrackingEventListener.Instance.PushForDiamondSpent(userData, diamondAmount.Amount, "War Truck - {0}", new string[] { "Instant Finish when finishing another upgrade" });
            GoogleAnalyticsManager.Instance.PushForDiamondSpent(userData, diamondAmount.Amount, "War Truck - {0}", new string[] { "Instant Finish when finishing another upgrade" });
        }
    }
}
