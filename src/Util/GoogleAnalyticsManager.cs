/*
 * Turns game events into analytics calls on the GoogleAnalyticsV4 component. Each public PushFor
 * method gathers values from user, combat or static data and formats them into category, action,
 * label and value. It then usually hands off to a private overload that makes one or more LogEvent
 * calls, most of them keyed by the player's headquarters level from GetHQLevel. Three pieces of
 * state persist between calls: a scout counter that AddScoutCount fills and PushForPvPCombatStart
 * drains, per-unit damage totals that SumDamageValue fills and PushForPvPDamageResult drains, and
 * a stage-index table that SetStageIndexData must fill before any PvE method reads it. Services
 * are fetched from the dependency context on every access rather than kept in fields.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Network;
using Obbenor.Game.World;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Obbenor.Game.Util
{
    /// <summary>
    /// Unity component that publishes itself as the static Instance in Start. The googleAnalytics
    /// reference must be assigned before Start runs, because Start and every PushFor method call
    /// through it.
    /// </summary>
    public class GoogleAnalyticsManager : MonoBehaviour
    {
        public GoogleAnalyticsV4 googleAnalytics;

        /// <summary>
        /// Assigned only in Start, so it stays null until the first Start of this component runs; a
        /// later instance's Start overwrites it.
        /// </summary>
        public static GoogleAnalyticsManager Instance;

        /// <summary>
        /// Scouts counted since the last PvP combat start: AddScoutCount increments it, and
        /// PushForPvPCombatStart reports it and then resets it to 0.
        /// </summary>
        private int pvpScoutCount;

        /// <summary>
        /// Damage totals by unit kind for attacking units in the current non-replay combat.
        /// SumDamageValue adds to them, and PushForPvPDamageResult empties them after reporting.
        /// </summary>
        private Dictionary<string, float> attackerDamange = new Dictionary<string, float>();

        /// <summary>
        /// Same as attackerDamange, but for defending structures only.
        /// </summary>
        private Dictionary<string, float> defenderDamange = new Dictionary<string, float>();

        /// <summary>
        /// Maps a PvE stage name to its number, parsed once by SetStageIndexData. The PvE methods
        /// index this directly, so a stage that was never registered throws KeyNotFoundException
        /// there.
        /// </summary>
        private Dictionary<string, int> stageIndexData = new Dictionary<string, int>();

        /// <summary>
        /// Every service property below calls GetInstance on this context each time it is read;
        /// none of the results are kept in fields.
        /// </summary>
        private static Context context
        {
            get
            {
                return UnityContext.Instance;
            }
        }
        private ILoggerHandler logger
        {
            get
            {
                return context.GetInstance<ILoggerHandler>(true);
            }
        }
        private BootstrapManager bootstrapManager
        {
            get
            {
                return context.GetInstance<BootstrapManager>(true);
            }
        }
        private IStaticDataModel staticData
        {
            get
            {
                return context.GetInstance<IStaticDataModel>(true);
            }
        }
        private NetworkManager networkManager
        {
            get
            {
                return context.GetInstance<NetworkManager>(true);
            }
        }
        private UserDataManager userDataManager
        {
            get
            {
                return context.GetInstance<UserDataManager>(true);
            }
        }
        /// <summary>
        /// The local player's data, used by PushForUIClick when the caller passes a null model.
        /// </summary>
        private UserDataModel userData
        {
            get
            {
                return userDataManager.GetLocalUserData();
            }
        }
        private CombatModel combatModel
        {
            get
            {
                return context.GetInstance<CombatModel>(true);
            }
        }
        private LockManager lockManager
        {
            get
            {
                return context.GetInstance<LockManager>(true);
            }
        }
        private UserRefugeeManager userRefugeeManager
        {
            get
            {
                return context.GetInstance<UserRefugeeManager>(true);
            }
        }
        private CargoTruckManager cargoTruckManager
        {
            get
            {
                return context.GetInstance<CargoTruckManager>(true);
            }
        }

        /// <summary>
        /// Publishes Instance before starting the session; code that reads Instance before this
        /// runs sees null.
        /// </summary>
        private void Start()
        {
            Instance = this;
            googleAnalytics.StartSession();
        }

        private void Initialize()
        {
            googleAnalytics.StartSession();
        }

        /// <summary>
        /// Sends the user id as the action, with an empty label and a value of zero.
        /// </summary>
        public void PushForSignUpComplete(string facebookUserId)
        {
            googleAnalytics.LogEvent(EventName.SignUpComplete, facebookUserId, string.Empty, 0);
        }
        /// <summary>
        /// Assumes the purchase has already been credited: diamondBefore subtracts the pack's
        /// HardCurrencyAmount from the current Diamond balance. For example, 500 diamonds now with
        /// a 100-diamond pack gives 400. The pack is found in static data by itemName.
        /// </summary>
        public void PushForPurchase(UserDataModel userDataModel, string itemName, string productId, float unitPrice, string currencyCode, string receipt, bool isFirstIAP)
        {
            PaidHardCurrencyData paidHardCurrencyData = staticData.GetFirstDataComponent<PaidHardCurrencyData>(itemName, false);
            string hQLevel = GetHQLevel(userDataModel);
            int diamondBefore = userDataModel.Diamond - paidHardCurrencyData.HardCurrencyAmount;
            int diamondAfter = userDataModel.Diamond;
            int gas = userDataModel.Gas;
            int supply = userDataModel.Supply;
            int workerCount = userRefugeeManager.GetRefugeeCount(userDataModel, PeopleAbilityCategory.Workshop);
            int quarantineCount = userRefugeeManager.GetRefugeeCount(userDataModel, PeopleAbilityCategory.Quarantine);
            int residenceCount = GetResidenceCount(userDataModel);
            // Remaining shield time, clamped at zero so that an expired shield reports zero
            // instead of a negative span.
            TimeSpan shieldTimeLeft = userDataModel.Shield.ExpirationTime - GlobalManager.Instance.GetTime();
            int trophy = userDataModel.Trophy;
            if (shieldTimeLeft < TimeSpan.Zero)
            {
                shieldTimeLeft = TimeSpan.Zero;
            }
            PushForPurchase(userDataModel, itemName, productId, unitPrice, currencyCode, receipt, hQLevel, diamondBefore, diamondAfter, gas, supply, workerCount, quarantineCount, residenceCount, shieldTimeLeft, trophy, isFirstIAP);
        }
        /// <summary>
        /// Records one transaction and one item of quantity 1 at unitPrice, with zero tax and
        /// shipping. It then sends five InAppPurchase events: item name, price, HQ level,
        /// first-or-repeat category, and diamonds after.
        /// </summary>
        private void PushForPurchase(UserDataModel userDataModel, string itemName, string productId, float unitPrice, string currencyCode, string receipt, string hqLevel, int diamondBefore, int diamondAfter, int currentGas, int currentSupply, int currentWorkerCount, int currentQSCount, int CurrentResidenceCount, TimeSpan currentShieldTime, int currentTrophy, bool isFirstIAP)
        {
            string purchaseItemName = "Purchase Item Name";
            string purchasePrice = "Purchase Price";
            string diamondAfterLabel = "Diamond After";
            // The same string is the logged item's category and also a standalone event action, so
            // first and repeat purchases can be told apart in both reports.
            string purchaseCategory = "Not First InApp Purchase";
            if (isFirstIAP)
            {
                purchaseCategory = "First InApp Purchase";
            }
            string transactionId = "TRANS001";
            string transactionAffiliation = "Shop";
            string itemCode = "none";
            googleAnalytics.LogTransaction(transactionId, transactionAffiliation, (double)unitPrice, 0.0, 0.0);
            googleAnalytics.LogItem(transactionId, purchaseItemName, itemCode, purchaseCategory, (double)unitPrice, 1L);
            // Renders through ColonFormat as "Purchase Item Name: <itemName>". The price on the
            // next line uses float ToString under the current culture, so 0.99 gives "Purchase
            // Price: 0.99" where the decimal separator is a dot.
            googleAnalytics.LogEvent(EventName.InAppPurchase, string.Format(GoogleAnalyticsManager.ColonFormat, purchaseItemName, itemName), string.Empty, 0);
            googleAnalytics.LogEvent(EventName.InAppPurchase, string.Format(GoogleAnalyticsManager.ColonFormat, purchasePrice, unitPrice), string.Empty, 0);
            googleAnalytics.LogEvent(EventName.InAppPurchase, hqLevel, string.Empty, 0);
            googleAnalytics.LogEvent(EventName.InAppPurchase, purchaseCategory, string.Empty, 0);
            googleAnalytics.LogEvent(EventName.InAppPurchase, string.Format(GoogleAnalyticsManager.ColonFormat, diamondAfterLabel, diamondAfter.ToString()), string.Empty, 0);
        }
        /// <summary>
        /// The action joins item name and product id with a space; the label pairs currency code
        /// and price, e.g. "USD - 0.99".
        /// </summary>
        public void PushForCheckoutInitiated(string itemName, string productId, string currencyCode, float unitPrice)
        {
            string eventAction = string.Format(DefaultStageFormat, itemName, productId);
            string eventLabels = string.Format(GoogleAnalyticsManager.SubCategoryFormat, currencyCode, unitPrice.ToString());
            googleAnalytics.LogEvent(EventName.CheckoutInitiated, eventAction, eventLabels, 0);
        }
        /// <summary>
        /// The score goes through GetToStringNumber with no offset, so 5 becomes "05" and 120 stays
        /// "120".
        /// </summary>
        public void PushForAchievementUnlocked(string missionTitle, int missionScore)
        {
            googleAnalytics.LogEvent(EventName.AchievementUnlocked, missionTitle, GetToStringNumber(GoogleAnalyticsManager.DefaultNumberFormat, missionScore, 0), 0);
        }
        /// <summary>
        /// Each element becomes its own ContentView event, in array order; an empty array sends
        /// nothing.
        /// </summary>
        public void PushForContentview(params string[] contentDepth)
        {
            for (int i = 0; i < contentDepth.Length; i++)
            {
                googleAnalytics.LogEvent(EventName.ContentView, contentDepth[i], string.Empty, 0);
            }
        }
        public void PushForLevelAchieved(int level)
        {
            googleAnalytics.LogEvent(EventName.LevelAchived, level.ToString(), string.Empty, 0);
        }
        public void PushForOnVirtureGoodPurchased(int quantity)
        {
            googleAnalytics.LogEvent(EventName.VirtualGoodPurchase, quantity.ToString(), string.Empty, 0);
        }
        /// <summary>
        /// The sequence is numbered from one and the step is shown as given: sequence 0, step 3
        /// gives "Sequence 01 - Step 03". The duration is sent as the label in tenths of a second,
        /// not as the numeric value: 2.5 seconds is 2500 ms / 100 = 25.
        /// </summary>
        public void PushForTutorialStep(int tutorialSequence, int tutorialStep, TimeSpan duration)
        {
            string eventLabels = string.Format(GoogleAnalyticsManager.SubCategoryFormat, GetToStringNumber(TutorialSequenceFormat, tutorialSequence, 1), GetToStringNumber(TutorialStepFormat, tutorialStep));
            float durationInTenths = (float)duration.TotalMilliseconds / 100f;
            googleAnalytics.LogEvent(EventName.Tutorial, eventLabels, durationInTenths.ToString(), 0);
        }
        public void PushForTutorialComplete()
        {
            // Uses the TutorialComplete constant as the action under the Tutorial category, so
            // completion is reported next to the step events.
            googleAnalytics.LogEvent(EventName.Tutorial, EventName.TutorialComplete, string.Empty, 0);
        }
        /// <summary>
        /// Takes the attacker's HQ level and the stage name from the combat model; the stage must
        /// already be registered through SetStageIndexData.
        /// </summary>
        public void PushForPveCombatResult(CombatModel combatModel, int starCount, bool isWin)
        {
            PushForPveCombatResult(GetHQLevel(combatModel.AttackerData), combatModel.PveStageName, starCount, isWin);
        }
        /// <summary>
        /// The stage's full name is its two-digit index, a space, then the stage name: index 3 for
        /// "S3" gives "03 S3". Three events follow: the result and the star count, each under the
        /// HQ level, then the star count under the stage itself.
        /// </summary>
        private void PushForPveCombatResult(string hqLevel, string stageName, int starCount, bool isWin)
        {
            string starText = "Star";
            string stageFullName = string.Format(DefaultStageFormat, stageIndexData[stageName].ToString(GoogleAnalyticsManager.DefaultLevelNumberFormat), stageName);
            string starCountLabel = string.Format(GoogleAnalyticsManager.ColonFormat, starText, starCount.ToString());
            string combatResult;
            if (isWin)
            {
                combatResult = "Win";
            }
            else
            {
                combatResult = "Lose";
            }
            string stageResultLabel = string.Format(GoogleAnalyticsManager.SubCategoryFormat, stageFullName, combatResult);
            string stageStarCountLabel = string.Format(GoogleAnalyticsManager.SubCategoryFormat, stageFullName, starCountLabel);
            googleAnalytics.LogEvent(EventName.PvECombatResult, hqLevel, stageResultLabel, 0);
            googleAnalytics.LogEvent(EventName.PvECombatResult, hqLevel, stageStarCountLabel, 0);
            googleAnalytics.LogEvent(EventName.PvECombatResult, stageFullName, starCountLabel, 0);
        }
        /// <summary>
        /// Counts the attacker's cargo trucks per passenger type. It then sends a pair of events
        /// for each type, with the type's display name, its current level and the truck count.
        /// </summary>
        public void PushForZombieCorpsCountForCombatStart(CombatModel combatModel)
        {
            string hQLevel = GetHQLevel(combatModel.AttackerData);
            string stageName = combatModel.PveStageName;
            List<CargoTruckUserData> cargoTrucks = combatModel.AttackerData.CargoTrucks;
            IDictionaryEnumerator enumerator = GetZombiesCount(cargoTrucks).GetEnumerator();
            while (enumerator.MoveNext())
            {
                // Both the display name and the level are looked up from the raw passenger type
                // string.
                string zombieName = GetEntityName(enumerator.Entry.Key.ToString());
                int zombieCount = int.Parse(enumerator.Entry.Value.ToString());
                string zombieLevel = GetEntityLevel(enumerator.Entry.Key.ToString());
                PushForZombieCorpsCountForCombatStart(hQLevel, stageName, zombieName, zombieLevel, zombieCount);
            }
        }
        /// <summary>
        /// Sends the same label twice, once keyed by the stage and once by the HQ level; four
        /// trucks of a level-2 kind give "&lt;kind&gt; Lv 02 - 4".
        /// </summary>
        private void PushForZombieCorpsCountForCombatStart(string hqLevel, string stageName, string zombieKind, string zombieLevel, int zombieCount)
        {
            string eventAction = string.Format(DefaultStageFormat, stageIndexData[stageName].ToString(GoogleAnalyticsManager.DefaultLevelNumberFormat), stageName);
            string zombieKindLevel = string.Format(DefaultStageFormat, zombieKind, zombieLevel);
            string eventLabels = string.Format(GoogleAnalyticsManager.SubCategoryFormat, zombieKindLevel, zombieCount.ToString());
            googleAnalytics.LogEvent(EventName.ZombieCorpsCountForCombatStart, eventAction, eventLabels, 0);
            googleAnalytics.LogEvent(EventName.ZombieCorpsCountForCombatStart, hqLevel, eventLabels, 0);
        }
        /// <summary>
        /// Counts deployed units per ZombieType and reads each type's level from the full name.
        /// Only after that does GetName strip the "Lv&lt;n&gt;" part for display, because the level
        /// lookup needs the unstripped name.
        /// </summary>
        public void PushForNumberOfUsedZombiesData(CombatModel combatModel, List<DeployedUnitRecord> deployedUnityList)
        {
            string hQLevel = GetHQLevel(combatModel.AttackerData);
            IDictionaryEnumerator enumerator = GetZombiesCount(deployedUnityList).GetEnumerator();
            while (enumerator.MoveNext())
            {
                string zombieKind = enumerator.Entry.Key.ToString();
                int zombieCount = int.Parse(enumerator.Entry.Value.ToString());
                string zombieLevel = GetEntityLevel(enumerator.Entry.Key.ToString());
                zombieKind = GetName(zombieKind);
                PushForNumberOfUsedZombiesData(hQLevel, zombieKind, zombieLevel, zombieCount);
            }
        }
        /// <summary>
        /// In both events the count is sent as the numeric event value, not inside a label.
        /// </summary>
        private void PushForNumberOfUsedZombiesData(string hqLevel, string zombieKind, string zombieLevel, int zombieCount)
        {
            googleAnalytics.LogEvent(EventName.NumberOfUsedZombieWhenPvECombat, zombieKind, zombieLevel, zombieCount);
            googleAnalytics.LogEvent(EventName.NumberOfUsedZombieWhenPvECombat, hqLevel, zombieKind, zombieCount);
        }
        /// <summary>
        /// isBanish takes precedence over isAccept; when both are false the event is reported as a
        /// rejection.
        /// </summary>
        public void PushForRefugeeStatus(UserDataModel userDataModel, int count, bool isAccept, bool isBanish = false)
        {
            PushForRefugeeStatus(GetHQLevel(userDataModel), count, isAccept, isBanish);
        }
        private void PushForRefugeeStatus(string hqLevel, int amount, bool isAccept, bool isBanish)
        {
            string amountText = "Amount";
            string eventLabels = string.Format(GoogleAnalyticsManager.SubCategoryFormat, amountText, amount.ToString());
            if (isBanish)
            {
                googleAnalytics.LogEvent(EventName.RefugeeBanish, hqLevel, eventLabels, 0);
                return;
            }
            if (isAccept)
            {
                googleAnalytics.LogEvent(EventName.RefugeeAccept, hqLevel, amountText, 0);
                return;
            }
            googleAnalytics.LogEvent(EventName.RefugeeReject, hqLevel, amountText, 0);
        }
        /// <summary>
        /// Builds per-category capacity and assignment figures with GetRefugeeAssignedData and
        /// sends one event for every PeopleAbilityCategory value, including categories with zero
        /// capacity.
        /// </summary>
        public void PushForDayAssignedStatus(UserDataModel userDataModel)
        {
            string hQLevel = GetHQLevel(userDataModel);
            IDictionaryEnumerator enumerator = GetRefugeeAssignedData(userDataModel).GetEnumerator();
            while (enumerator.MoveNext())
            {
                string jobClass = enumerator.Entry.Key.ToString();
                RefugeeAssignedData refugeeAssignedData = enumerator.Entry.Value as RefugeeAssignedData;
                PushForDayAssignedStatus(hQLevel, jobClass, refugeeAssignedData.Capacity, refugeeAssignedData.CapacityRate, refugeeAssignedData.PeopleInTown, refugeeAssignedData.PeopleInTownRate, refugeeAssignedData.PeopleAssigned, refugeeAssignedData.PeopleAssignedRate);
            }
        }
        /// <summary>
        /// Sends the category as the label and the capacity as the numeric value under the HQ
        /// level.
        /// </summary>
        private void PushForDayAssignedStatus(string hqLevel, string jobClass, int capacity, float capacityRate, int peopleInTown, float peopleInTownRate, int peopleAssigned, float peopleAssignedRate)
        {
            googleAnalytics.LogEvent(EventName.DayAssignedStatus, hqLevel, jobClass, capacity);
        }
        /// <summary>
        /// Maps the currency to a fixed name. A Currency value outside these four cases leaves the
        /// name empty, so the label then starts with a space before the source.
        /// </summary>
        public void PushForResourceStatus(UserDataModel userDataModel, Currency resourceKind, int resourceAmount, string source, bool isGain = false)
        {
            string resourceKindName = string.Empty;
            switch (resourceKind)
            {
                case Currency.Diamond:
                    resourceKindName = "Diamond";
                    break;
                case Currency.Gas:
                    resourceKindName = "Gas";
                    break;
                case Currency.Supply:
                    resourceKindName = "Supply";
                    break;
                case Currency.ZChemical:
                    resourceKindName = "ZChemical";
                    break;
            }
            PushForResourceStatus(GetHQLevel(userDataModel), resourceKindName, resourceAmount, source, isGain);
        }
        /// <summary>
        /// The label reads "&lt;kind&gt; &lt;source&gt; - &lt;amount&gt;", e.g. "Gas &lt;source&gt;
        /// - 200"; isGain selects ResourceGain instead of ResourceUsed.
        /// </summary>
        private void PushForResourceStatus(string hqLevel, string resourceKind, int resourceAmount, string source, bool isGain)
        {
            string resourceKindSource = string.Format(DefaultStageFormat, resourceKind, source);
            string eventLabels = string.Format(GoogleAnalyticsManager.SubCategoryFormat, resourceKindSource, resourceAmount.ToString());
            if (isGain)
            {
                googleAnalytics.LogEvent(EventName.ResourceGain, hqLevel, eventLabels, 0);
                return;
            }
            googleAnalytics.LogEvent(EventName.ResourceUsed, hqLevel, eventLabels, 0);
        }
        /// <summary>
        /// Groups the player's buildings by display name and sends two events per group: the summed
        /// levels and the building count.
        /// </summary>
        public void PushForDayBuildingInfo(UserDataModel userDataModel)
        {
            string hQLevel = GetHQLevel(userDataModel);
            IDictionaryEnumerator enumerator = GetBuildingInfo(userDataModel.Buildings).GetEnumerator();
            while (enumerator.MoveNext())
            {
                string buildingKind = enumerator.Entry.Key.ToString();
                BuildingInfoData buildingInfoData = enumerator.Entry.Value as BuildingInfoData;
                PushForDayBulidingInfo(hQLevel, buildingKind, buildingInfoData.TotalLevel, buildingInfoData.TotalAmount);
            }
        }
        /// <summary>
        /// The category gets a suffix, "DayBuildingInfo - Level" or "DayBuildingInfo - Amount".
        /// Each label pairs the kind with its number, so two buildings at levels 2 and 3 send
        /// "&lt;kind&gt; - 5" and "&lt;kind&gt; - 2".
        /// </summary>
        private void PushForDayBulidingInfo(string hqLevel, string buildingKind, int totalLevel, int totalAmount)
        {
            string levelText = "Level";
            string amountText = "Amount";
            string levelLabel = string.Format(GoogleAnalyticsManager.SubCategoryFormat, buildingKind, totalLevel);
            string amountLabel = string.Format(GoogleAnalyticsManager.SubCategoryFormat, buildingKind, totalAmount);
            googleAnalytics.LogEvent(string.Format(GoogleAnalyticsManager.SubCategoryFormat, EventName.DayBuildingInfo, levelText), hqLevel, levelLabel, 0);
            googleAnalytics.LogEvent(string.Format(GoogleAnalyticsManager.SubCategoryFormat, EventName.DayBuildingInfo, amountText), hqLevel, amountLabel, 0);
        }
        public void PushForDiamondSpent(UserDataModel userDataModel, string source, int amount)
        {
            string hQLevel = GetHQLevel(userDataModel);
            PushForDiamondSpent(hQLevel, source, amount);
        }
        /// <summary>
        /// Builds the source with string.Format, so sourceFormat must not reference more
        /// placeholders than sourceParameters supplies, or a FormatException is thrown.
        /// </summary>
        public void PushForDiamondSpent(UserDataModel userDataModel, int amount, string sourceFormat, params string[] sourceParameters)
        {
            string hQLevel = GetHQLevel(userDataModel);
            string source = string.Format(sourceFormat, sourceParameters);
            PushForDiamondSpent(hQLevel, source, amount);
        }
        /// <summary>
        /// The label reads "&lt;source&gt; - &lt;amount&gt;" under the HQ level action.
        /// </summary>
        private void PushForDiamondSpent(string hqLevel, string source, int amount)
        {
            string label = string.Format(GoogleAnalyticsManager.SubCategoryFormat, source, amount.ToString());
            googleAnalytics.LogEvent(EventName.DiamondSpent, hqLevel, label, 0);
        }
        /// <summary>
        /// Reads level, ability category and grade from the refugee data and sends them as two
        /// labels: "&lt;status&gt; - &lt;level&gt;" and "&lt;category&gt; - &lt;grade&gt;".
        /// </summary>
        public void PushForPeopleManagementStatus(UserDataModel userDataModel, string status, RefugeeData refugeeData)
        {
            string hQLevel = GetHQLevel(userDataModel);
            PushForPeopleManagementStatus(hQLevel, status, refugeeData.Level, refugeeData.AbilityCategory.ToString(), refugeeData.Grade.ToString());
        }
        private void PushForPeopleManagementStatus(string hqLevel, string status, int level, string jobClass, string grade)
        {
            string statusLevelLabel = string.Format(GoogleAnalyticsManager.SubCategoryFormat, status, level.ToString());
            string jobGradeLabel = string.Format(GoogleAnalyticsManager.SubCategoryFormat, jobClass, grade);
            googleAnalytics.LogEvent(EventName.PeopleManagementStatus, hqLevel, statusLevelLabel, 0);
            googleAnalytics.LogEvent(EventName.PeopleManagementStatus, hqLevel, jobGradeLabel, 0);
        }
        /// <summary>
        /// Reports the scouts counted since the last combat start and then resets the counter, so
        /// the AddScoutCount calls for an attack must come before this call. A revenge attack also
        /// sends a RevengeCombatStart event.
        /// </summary>
        public void PushForPvPCombatStart(CombatModel combatModel)
        {
            string hQLevel = GetHQLevel(combatModel.AttackerData);
            string defenderHQLevel = GetHQLevel(combatModel.DefenderData);
            PushForPvPCombatStart(hQLevel, defenderHQLevel, pvpScoutCount);
            if (combatModel.AttackIsRevenge)
            {
                PushForRevengeCombatStart(hQLevel, defenderHQLevel);
            }
            pvpScoutCount = 0;
        }
        private void PushForPvPCombatStart(string hqLevel, string defenderHQLevel, int scoutCount)
        {
            string label = string.Format(GoogleAnalyticsManager.SubCategoryFormat, defenderHQLevel, scoutCount.ToString());
            googleAnalytics.LogEvent(EventName.PvPCombatStart, hqLevel, label, 0);
        }
        private void PushForRevengeCombatStart(string hqLevel, string defenderHQLevel)
        {
            googleAnalytics.LogEvent(EventName.RevengeCombatStart, hqLevel, defenderHQLevel, 0);
        }
        /// <summary>
        /// Timeout overrides leave, and leave overrides win or loss: isWin true with isTimeout true
        /// gives "Time Out". Revenge attacks repeat the same three events under the revenge
        /// category.
        /// </summary>
        public void PushForPvPCombatComplete(CombatModel combatModel, int starCount, bool isWin, bool isLeave, bool isTimeout)
        {
            string hQLevel = GetHQLevel(combatModel.AttackerData);
            string defenderHQLevel = GetHQLevel(combatModel.DefenderData);
            int levelGap = GetPvPLevelGap(combatModel);
            string endCombatStatus = string.Empty;
            if (isWin)
            {
                endCombatStatus = "Win";
            }
            else
            {
                endCombatStatus = "Loss";
            }
            if (isLeave)
            {
                endCombatStatus = "Leave Battle";
            }
            if (isTimeout)
            {
                endCombatStatus = "Time Out";
            }
            PushForPvPCombatComplete(hQLevel, defenderHQLevel, levelGap, endCombatStatus, starCount);
            if (combatModel.AttackIsRevenge)
            {
                PushForRevengeCombatComplete(hQLevel, defenderHQLevel, levelGap, endCombatStatus, starCount);
            }
        }
        /// <summary>
        /// Sends three events under the HQ level: the defender level with the gap, e.g. "HQ Level
        /// 07 - LevelGap: 2", then the end status, then "Star: &lt;n&gt;".
        /// </summary>
        private void PushForPvPCombatComplete(string hqLevel, string defenderHQLevel, int levelGap, string endCombatStatus, int starCount)
        {
            string levelGapText = "LevelGap";
            string starText = "Star";
            string label = string.Format(GoogleAnalyticsManager.SubCategoryFormat, defenderHQLevel, string.Format(GoogleAnalyticsManager.ColonFormat, levelGapText, levelGap.ToString()));
            googleAnalytics.LogEvent(EventName.PvPCombatComplete, hqLevel, label, 0);
            googleAnalytics.LogEvent(EventName.PvPCombatComplete, hqLevel, endCombatStatus, 0);
            googleAnalytics.LogEvent(EventName.PvPCombatComplete, hqLevel, string.Format(GoogleAnalyticsManager.ColonFormat, starText, starCount.ToString()), 0);
        }
        /// <summary>
        /// Mirrors PushForPvPCombatComplete under the RevengeCombatComplete category.
        /// </summary>
        private void PushForRevengeCombatComplete(string hqLevel, string defenderHQLevel, int levelGap, string endCombatStatus, int starCount)
        {
            string levelGapText = "LevelGap";
            string starText = "Star";
            string label = string.Format(GoogleAnalyticsManager.SubCategoryFormat, defenderHQLevel, string.Format(GoogleAnalyticsManager.ColonFormat, levelGapText, levelGap.ToString()));
            googleAnalytics.LogEvent(EventName.RevengeCombatComplete, hqLevel, label, 0);
            googleAnalytics.LogEvent(EventName.RevengeCombatComplete, hqLevel, endCombatStatus, 0);
            googleAnalytics.LogEvent(EventName.RevengeCombatComplete, hqLevel, string.Format(GoogleAnalyticsManager.ColonFormat, starText, starCount.ToString()), 0);
        }
        /// <summary>
        /// Emits every accumulated damage total: attacker kinds under the attacker HQ level,
        /// defender kinds under the defender HQ level, each repeated as revenge events for revenge
        /// attacks. It then clears both tables so the next combat starts from zero. Damage must be
        /// added through SumDamageValue before this call.
        /// </summary>
        public void PushForPvPDamageResult(CombatModel combatModel, int starCount)
        {
            string attackerHQLevel = GetHQLevel(combatModel.AttackerData);
            string defenderHQLevel = GetHQLevel(combatModel.DefenderData);
            // Both enumerators are taken before the loops run; adding to either table while they
            // are in use would invalidate them.
            IDictionaryEnumerator attackerEnumerator = attackerDamange.GetEnumerator();
            IDictionaryEnumerator defenderEnumerator = defenderDamange.GetEnumerator();
            while (attackerEnumerator.MoveNext())
            {
                string unitKind = attackerEnumerator.Entry.Key.ToString();
                float damage = (float)attackerEnumerator.Entry.Value;
                PushForPvPDamageResult(attackerHQLevel, unitKind, damage, starCount);
                if (combatModel.AttackIsRevenge)
                {
                    PushForRevengeDamageResult(attackerHQLevel, unitKind, damage, starCount);
                }
            }
            while (defenderEnumerator.MoveNext())
            {
                string unitKind = defenderEnumerator.Entry.Key.ToString();
                float damage = (float)defenderEnumerator.Entry.Value;
                PushForPvPDamageResult(defenderHQLevel, unitKind, damage, starCount);
                if (combatModel.AttackIsRevenge)
                {
                    PushForRevengeDamageResult(defenderHQLevel, unitKind, damage, starCount);
                }
            }
            attackerDamange.Clear();
            defenderDamange.Clear();
        }
        /// <summary>
        /// Sends two labels per kind: "&lt;kind&gt; - &lt;damage&gt;" with float formatting, and
        /// "&lt;kind&gt; - &lt;stars&gt;".
        /// </summary>
        private void PushForPvPDamageResult(string hqLevel, string unitKind, float damage, int starCount)
        {
            string damageLabel = string.Format(GoogleAnalyticsManager.SubCategoryFormat, unitKind, damage.ToString());
            string starCountLabel = string.Format(GoogleAnalyticsManager.SubCategoryFormat, unitKind, starCount.ToString());
            googleAnalytics.LogEvent(EventName.PvPDamageResult, hqLevel, damageLabel, 0);
            googleAnalytics.LogEvent(EventName.PvPDamageResult, hqLevel, starCountLabel, 0);
        }

        private void PushForRevengeDamageResult(string hqLevel, string unitKind, float damage, int starCount)
        {
            string damageLabel = string.Format(GoogleAnalyticsManager.SubCategoryFormat, unitKind, damage.ToString());
            string starCountLabel = string.Format(GoogleAnalyticsManager.SubCategoryFormat, unitKind, starCount.ToString());
            googleAnalytics.LogEvent(EventName.RevengeDamageResult, hqLevel, damageLabel, 0);
            googleAnalytics.LogEvent(EventName.RevengeDamageResult, hqLevel, starCountLabel, 0);
        }


        /// <summary>
        /// Sends the ad event type's enum name once on its own and once under the HQ level, each
        /// with the user action as the label.
        /// </summary>
        public void PushForAdPerformance(UserDataModel userDataModel, AdEventType type, string adUserAction)
        {
            string hQLevel = GetHQLevel(userDataModel);
            PushForAdPerformance(hQLevel, type.ToString(), adUserAction);
        }
        private void PushForAdPerformance(string hqLevel, string adEventType, string adUserAction)
        {
            googleAnalytics.LogEvent(EventName.AdPerformance, adEventType, adUserAction, 0);
            googleAnalytics.LogEvent(EventName.AdPerformance, hqLevel, adUserAction, 0);
        }
        public void PushForScout(UserDataModel userDataModel, string scoutCategory)
        {
            string hQLevel = GetHQLevel(userDataModel);
            PushForScout(hQLevel, scoutCategory);
        }
        private void PushForScout(string hqLevel, string ScoutCategory)
        {
            googleAnalytics.LogEvent(EventName.Scout, hqLevel, ScoutCategory, 0);
        }
        /// <summary>
        /// Unlike PushForResourceStatus, uses the enum's own name. It sends three events under
        /// "ResourceSpent - Gain" or "ResourceSpent - Use": amount by kind, location by kind, and
        /// "&lt;kind&gt; - &lt;location&gt;" by HQ level.
        /// </summary>
        public void PushForResourceSpent(UserDataModel userDataModel, Currency resourceKind, int resourceAmount, string resourceLocation, bool isGain = false)
        {
            string hQLevel = GetHQLevel(userDataModel);
            PushForResourceSpent(hQLevel, resourceKind.ToString(), resourceAmount, resourceLocation, isGain);
        }
        private void PushForResourceSpent(string hqLevel, string resourceKind, int resourceAmount, string resourceLocation, bool isGain)
        {
            string gainText = "Gain";
            string useText = "Use";
            string label = string.Format(GoogleAnalyticsManager.SubCategoryFormat, resourceKind, resourceLocation);
            if (isGain)
            {
                googleAnalytics.LogEvent(string.Format(GoogleAnalyticsManager.SubCategoryFormat, EventName.ResourceSpent, gainText), resourceKind, resourceAmount.ToString(), 0);
                googleAnalytics.LogEvent(string.Format(GoogleAnalyticsManager.SubCategoryFormat, EventName.ResourceSpent, gainText), resourceKind, resourceLocation, 0);
                googleAnalytics.LogEvent(string.Format(GoogleAnalyticsManager.SubCategoryFormat, EventName.ResourceSpent, gainText), hqLevel, label, 0);
                return;
            }
            googleAnalytics.LogEvent(string.Format(GoogleAnalyticsManager.SubCategoryFormat, EventName.ResourceSpent, useText), resourceKind, resourceAmount.ToString(), 0);
            googleAnalytics.LogEvent(string.Format(GoogleAnalyticsManager.SubCategoryFormat, EventName.ResourceSpent, useText), resourceKind, resourceLocation, 0);
            googleAnalytics.LogEvent(string.Format(GoogleAnalyticsManager.SubCategoryFormat, EventName.ResourceSpent, useText), hqLevel, label, 0);
        }
        /// <summary>
        /// Chooses between attack log and defense log by an exact, case-sensitive comparison of the
        /// player's name with attackerName; a null Name throws here.
        /// </summary>
        public void PushForReplay(UserDataModel userDataModel, string attackerName, bool isStart)
        {
            string hQLevel = GetHQLevel(userDataModel);
            string logType = userDataModel.Name.Equals(attackerName) ? "Attack Log" : "Defense Log";
            PushForReplay(hQLevel, logType, isStart);
        }
        /// <summary>
        /// The label reads "&lt;log type&gt; - Start" or "&lt;log type&gt; - Stop".
        /// </summary>
        private void PushForReplay(string hqLevel, string logType, bool isStart)
        {
            string replayState = "Stop";
            if (isStart)
            {
                replayState = "Start";
            }
            string label = string.Format(GoogleAnalyticsManager.SubCategoryFormat, logType, replayState);
            googleAnalytics.LogEvent(EventName.Replay, hqLevel, label, 0);
        }
        /// <summary>
        /// Builds the stage label the same way as PushForPveCombatResult, so the stage must already
        /// be in stageIndexData.
        /// </summary>
        public void PushForPvEReward(CombatModel combatModel, string rewardType, int rewardAmount)
        {
            string hQLevel = GetHQLevel(combatModel.AttackerData);
            string stageNumber = string.Format(DefaultStageFormat, stageIndexData[combatModel.PveStageName].ToString(GoogleAnalyticsManager.DefaultLevelNumberFormat), combatModel.PveStageName);
            PushForPvEReward(hQLevel, stageNumber, rewardType, rewardAmount);
        }
        /// <summary>
        /// Sends two events under the HQ level: the stage, then "&lt;reward type&gt; -
        /// &lt;amount&gt;".
        /// </summary>
        private void PushForPvEReward(string hqLevel, string stageNumber, string type, int amount)
        {
            string label = string.Format(GoogleAnalyticsManager.SubCategoryFormat, type, amount.ToString());
            googleAnalytics.LogEvent(EventName.PvEReward, hqLevel, stageNumber, 0);
            googleAnalytics.LogEvent(EventName.PvEReward, hqLevel, label, 0);
        }
        public void PushForRating(UserDataModel userDataModel, string userAction, string openTrigger)
        {
            string hQLevel = GetHQLevel(userDataModel);
            PushForRating(hQLevel, userAction, openTrigger);
        }
        private void PushForRating(string hqLevel, string userAction, string openTrigger)
        {
            string label = string.Format(GoogleAnalyticsManager.SubCategoryFormat, userAction, openTrigger);
            googleAnalytics.LogEvent(EventName.Rating, hqLevel, label, 0);
        }
        /// <summary>
        /// A null or empty path sends nothing, and a null user model falls back to the local user.
        /// Parts are joined with "-" through their ToString, so ("Shop", "Buy", 3) gives
        /// "Shop-Buy-3"; a null part adds nothing except its dash.
        /// </summary>
        public void PushForUIClick(UserDataModel userDataModel, params object[] path)
        {
            if (path != null && path.Length > 0)
            {
                if (userDataModel == null)
                {
                    userDataModel = userData;
                }
                string hQLevel = GetHQLevel(userDataModel);
                StringBuilder stringBuilder = new StringBuilder();
                for (int i = 0; i < path.Length; i++)
                {
                    stringBuilder.Append(path[i]);
                    if (i < path.Length - 1)
                    {
                        stringBuilder.Append("-");
                    }
                }
                PushForUIClick(hQLevel, stringBuilder.ToString());
            }
        }
        private void PushForUIClick(string hqLevel, string uiPath)
        {
            googleAnalytics.LogEvent(EventName.UIClick, hqLevel, uiPath, 0);
        }
        /// <summary>
        /// Sends nothing unless at least one user action is given. With no format, only the first
        /// action is used; otherwise all the actions fill the format's placeholders.
        /// </summary>
        public void PushForAdRewardPerformance(UserDataModel userDataModel, AdRewardType type, string format, params string[] userAction)
        {
            if (userAction != null && userAction.Length > 0)
            {
                string hQLevel = GetHQLevel(userDataModel);
                string adRewardTypeName = GetAdRewardTypeName(type);
                string actionName = string.Empty;
                if (string.IsNullOrEmpty(format))
                {
                    actionName = userAction[0];
                }
                else
                {
                    actionName = string.Format(format, userAction);
                }
                PushForAdRewardPerformance(hQLevel, adRewardTypeName, actionName);
            }
        }
        /// <summary>
        /// Sends the action twice, keyed once by the HQ level and once by the reward type name.
        /// </summary>
        private void PushForAdRewardPerformance(string hqLevel, string rewardType, string userAction)
        {
            googleAnalytics.LogEvent(EventName.AdRewardPerformance, hqLevel, userAction, 0);
            googleAnalytics.LogEvent(EventName.AdRewardPerformance, rewardType, userAction, 0);
        }
        /// <summary>
        /// Both numbers are shown counting from one: sequence 0, step 2 at checkpoint "A" give the
        /// action "A - Sequence 01" and the label "Step 03".
        /// </summary>
        public void PushForTutorialCheckpoint(int tutorialSequence, int tutorialStep, string checkpoint)
        {
            string eventLabels = string.Format(GoogleAnalyticsManager.SubCategoryFormat, checkpoint, GetToStringNumber(TutorialSequenceFormat, tutorialSequence, 1));
            googleAnalytics.LogEvent(EventName.TutorialCheckPoint, eventLabels, GetToStringNumber(TutorialStepFormat, tutorialStep, 1), 0);
        }
        /// <summary>
        /// After a pair of events for each deployed zombie type, a final event records the combat
        /// result under the same category.
        /// </summary>
        public void PushForNumberOfUsedZombieWhenPvPCombatComplete(CombatModel combatModel, List<DeployedUnitRecord> deployedUnityList, bool isWin)
        {
            string hQLevel = GetHQLevel(combatModel.AttackerData);
            IDictionaryEnumerator enumerator = GetZombiesCount(deployedUnityList).GetEnumerator();
            while (enumerator.MoveNext())
            {
                string zombieKind = enumerator.Entry.Key.ToString();
                int zombieCount = int.Parse(enumerator.Entry.Value.ToString());
                string zombieLevel = GetEntityLevel(enumerator.Entry.Key.ToString());
                zombieKind = GetName(zombieKind);
                PushForNumberOfUsedZombieWhenPvPCombatComplete(hQLevel, zombieKind, zombieLevel, zombieCount);
            }
            string combatResult = "Lose";
            if (isWin)
            {
                combatResult = "Win";
            }
            googleAnalytics.LogEvent(EventName.WhenPvPCombatCompleteNumberOfUsedZombie, hQLevel, combatResult, 0);
        }
        private void PushForNumberOfUsedZombieWhenPvPCombatComplete(string hqLevel, string zombieKind, string zombieLevel, int zombieAmount)
        {
            googleAnalytics.LogEvent(EventName.WhenPvPCombatCompleteNumberOfUsedZombie, zombieKind, zombieLevel, zombieAmount);
            googleAnalytics.LogEvent(EventName.WhenPvPCombatCompleteNumberOfUsedZombie, hqLevel, zombieKind, zombieAmount);
        }
        /// <summary>
        /// Counts only WarTruckAction inputs, grouped by their Argument; the level and the stripped
        /// name come from that argument in the same way as for zombie types.
        /// </summary>
        public void PushForNumberOfUsedAbilitiesWhenPvPCombatComplete(CombatModel combatModel, List<CombatInputEvent> combatInputs, bool isWin)
        {
            string hQLevel = GetHQLevel(combatModel.AttackerData);
            IDictionaryEnumerator enumerator = GetAbilitesCount(combatInputs).GetEnumerator();
            while (enumerator.MoveNext())
            {
                string abilityKind = enumerator.Entry.Key.ToString();
                int abilityAmount = int.Parse(enumerator.Entry.Value.ToString());
                string abilityLevel = GetEntityLevel(enumerator.Entry.Key.ToString());
                abilityKind = GetName(abilityKind);
                PushForNumberOfUsedAbilitiesWhenPvPCombatComplete(hQLevel, abilityKind, abilityLevel, abilityAmount);
            }
            string combatResult = "Lose";
            if (isWin)
            {
                combatResult = "Win";
            }
            googleAnalytics.LogEvent(EventName.WhenPvPCombatCompleteNumberOfUsedAbility, hQLevel, combatResult, 0);
        }
        private void PushForNumberOfUsedAbilitiesWhenPvPCombatComplete(string hqLevel, string abilityKind, string abilityLevel, int abilityAmount)
        {
            googleAnalytics.LogEvent(EventName.WhenPvPCombatCompleteNumberOfUsedAbility, abilityKind, abilityLevel, abilityAmount);
            googleAnalytics.LogEvent(EventName.WhenPvPCombatCompleteNumberOfUsedAbility, hqLevel, abilityKind, abilityAmount);
        }
        public void PushForNumberOfRefugeePackagePurchased(UserDataModel userDataModel, string itemName)
        {
            string hQLevel = GetHQLevel(userDataModel);
            PushForNumberOfRefugeePackagePurchased(hQLevel, itemName);
        }
        private void PushForNumberOfRefugeePackagePurchased(string hqLevel, string productKind)
        {
            googleAnalytics.LogEvent(EventName.NumberOfRefugeePackagePurchased, hqLevel, productKind, 0);
        }
        public void PushForNewsPopupImpression(UserDataModel userDataModel, string newsPopupTrackingID)
        {
            string hQLevel = GetHQLevel(userDataModel);
            PushForNewsPopupImpression(hQLevel, newsPopupTrackingID);
        }
        private void PushForNewsPopupImpression(string hqLevel, string newsPopupTrackingID)
        {
            googleAnalytics.LogEvent(EventName.NewsPopupImpression, hqLevel, newsPopupTrackingID, 0);
        }
        /// <summary>
        /// Sends two events: the tracking id under the HQ level, then the user action under the
        /// tracking id.
        /// </summary>
        public void PushForNewsPopup(UserDataModel userDataModel, string newsPopupTrackingID, string newsPopupAction)
        {
            string hQLevel = GetHQLevel(userDataModel);
            PushForNewsPopup(hQLevel, newsPopupTrackingID, newsPopupAction);
        }
        private void PushForNewsPopup(string hqLevel, string newsPopupTrackingID, string newsPopupAction)
        {
            googleAnalytics.LogEvent(EventName.NewsPopup, hqLevel, newsPopupTrackingID, 0);
            googleAnalytics.LogEvent(EventName.NewsPopup, newsPopupTrackingID, newsPopupAction, 0);
        }
        /// <summary>
        /// The private overload takes the map first and the HQ level second, but still sends the HQ
        /// level as the action and the map as the label.
        /// </summary>
        public void PushForPVERetry(UserDataModel userDataModel, string pveMapName)
        {
            string hQLevel = GetHQLevel(userDataModel);
            PushForPVERetry(pveMapName, hQLevel);
        }
        private void PushForPVERetry(string pveMap, string hqLevel)
        {
            googleAnalytics.LogEvent(EventName.PvERetry, hqLevel, pveMap, 0);
        }
        /// <summary>
        /// Reads the current diamond balance from the model to use as the final event's value.
        /// </summary>
        public void PushForGuideMissionComplete(UserDataModel userDataModel, int mainQuestID, int missionQuestID, bool wasActiveMission)
        {
            string hQLevel = GetHQLevel(userDataModel);
            PushForGuideMissionComplete(mainQuestID, missionQuestID, hQLevel, wasActiveMission, userDataModel.Diamond);
        }
        /// <summary>
        /// Sends four events: the main quest id, the mission id and the active flag as action and
        /// label pairs, then "Diamonds" under the HQ level with the balance as the numeric value.
        /// </summary>
        private void PushForGuideMissionComplete(int mainQuestId, int missionId, string hqLevel, bool wasActiveMission, long diamonds)
        {
            string mainQuestIdText = "MainQuestID";
            string missionQuestIdText = "MissionQuestID";
            string wasActiveMissionText = "WasActiveMission";
            string diamondsText = "Diamonds";
            string wasActiveMissionValue = "true";
            if (!wasActiveMission)
            {
                wasActiveMissionValue = "false";
            }
            googleAnalytics.LogEvent(EventName.GuideMissionComplete, mainQuestIdText, mainQuestId.ToString(), 0);
            googleAnalytics.LogEvent(EventName.GuideMissionComplete, missionQuestIdText, missionId.ToString(), 0);
            googleAnalytics.LogEvent(EventName.GuideMissionComplete, wasActiveMissionText, wasActiveMissionValue, 0);
            googleAnalytics.LogEvent(EventName.GuideMissionComplete, hqLevel, diamondsText, diamonds);
        }
        public void PushForGuideMissionBubbleClick(UserDataModel userDataModel)
        {
            string hQLevel = GetHQLevel(userDataModel);
            PushForGuideMissionBubbleClick(hQLevel);
        }
        private void PushForGuideMissionBubbleClick(string hqLevel)
        {
            googleAnalytics.LogEvent(EventName.GuideMissionBubbleClick, hqLevel, string.Empty, 0);
        }
        public void PushForRewardMissionBubbleClick(UserDataModel userDataModel)
        {
            string hQLevel = GetHQLevel(userDataModel);
            PushForRewardMissionBubbleClick(hQLevel);
        }
        private void PushForRewardMissionBubbleClick(string hqLevel)
        {
            googleAnalytics.LogEvent(EventName.RewardMissionBubbleClick, hqLevel, string.Empty, 0);
        }
        /// <summary>
        /// Nothing here checks that this really is the first click; the caller decides when to send
        /// it.
        /// </summary>
        public void PushForGuideMissionBubbleFirstClick()
        {
            googleAnalytics.LogEvent(EventName.GuideMissionBubbleFirstClick, string.Empty, string.Empty, 0);
        }
        public void PushForRewardMissionBubbleFirstClick()
        {
            googleAnalytics.LogEvent(EventName.RewardMissionBubbleFirstClick, string.Empty, string.Empty, 0);
        }
        public void PushForGuideMissionBubbleFirstDisplay()
        {
            googleAnalytics.LogEvent(EventName.GuideMissionBubbleFirstDisplay, string.Empty, string.Empty, 0);
        }
        public void PushForRewardMissionBubbleFirstDisplay()
        {
            googleAnalytics.LogEvent(EventName.RewardMissionBubbleFirstDisaplay, string.Empty, string.Empty, 0);
        }
        /// <summary>
        /// Sends the player's Name as the action instead of the HQ level.
        /// </summary>
        public void PushForSurvivorBonusReceive(UserDataModel userDataModel)
        {
            string name = userDataModel.Name;
            PushForSurvivorBonusReceive(name);
        }
        private void PushForSurvivorBonusReceive(string siteName)
        {
            googleAnalytics.LogEvent(EventName.SurvivorBonusReceive, siteName, string.Empty, 0);
        }
        public void PushForAutoAssignUsed(UserDataModel userDataModel)
        {
            string name = userDataModel.Name;
            PushForAutoAssignUsed(name);
        }
        private void PushForAutoAssignUsed(string siteName)
        {
            googleAnalytics.LogEvent(EventName.AutoAssignUsed, siteName, string.Empty, 0);
        }
        /// <summary>
        /// A null model sends nothing; otherwise the player's name is sent as the label under the
        /// HQ level.
        /// </summary>
        public void PushForPvPAttackWon(UserDataModel userDataModel)
        {
            if (userDataModel != null)
            {
                string deviceToken = userDataModel.DeviceToken;
                string name = userDataModel.Name;
                string hQLevel = GetHQLevel(userDataModel);
                PushForPvPAttackWon(deviceToken, name, hQLevel);
            }
        }
        private void PushForPvPAttackWon(string deviceID, string siteName, string hqLevel)
        {
            googleAnalytics.LogEvent(EventName.PvPAttackWon, hqLevel, siteName, 0);
        }
        public void PushForPvPAttackLost(UserDataModel userDataModel)
        {
            if (userDataModel != null)
            {
                string deviceToken = userDataModel.DeviceToken;
                string name = userDataModel.Name;
                string hQLevel = GetHQLevel(userDataModel);
                PushForPvPAttackLost(deviceToken, name, hQLevel);
            }
        }
        private void PushForPvPAttackLost(string deviceID, string siteName, string hqLevel)
        {
            googleAnalytics.LogEvent(EventName.PvPAttackLost, hqLevel, siteName, 0);
        }
        /// <summary>
        /// Sends a pair of events for each entry, in list order.
        /// </summary>
        public void PushForZombieReinforced(UserDataModel userDataModel, List<string> zombieUnit)
        {
            string hQLevel = GetHQLevel(userDataModel);
            for (int i = 0; i < zombieUnit.Count; i++)
            {
                PushForZombieReinforced(hQLevel, zombieUnit[i]);
            }
        }
        /// <summary>
        /// Reads the level from the last character only: "&lt;name&gt;Lv4" gives 4 and the label
        /// "Lv 4", without padding. A last character that is not a digit makes int.Parse throw.
        /// Both events carry a value of 1.
        /// </summary>
        private void PushForZombieReinforced(string hqLevel, string zombieUnit)
        {
            int zombieLevel = int.Parse(zombieUnit[zombieUnit.Length - 1].ToString());
            string eventLabels = string.Format(GoogleAnalyticsManager.DefaultLevelFormat, zombieLevel);
            zombieUnit = GetName(zombieUnit);
            googleAnalytics.LogEvent(EventName.ZombieReinforce, zombieUnit, eventLabels, 1L);
            googleAnalytics.LogEvent(EventName.ZombieReinforce, hqLevel, zombieUnit, 1L);
        }
        /// <summary>
        /// Call once per scout, before the attack whose start event should include it.
        /// </summary>
        public void AddScoutCount()
        {
            pvpScoutCount++;
        }
        /// <summary>
        /// Keeps only the first registration for a stage name; later calls with a different object
        /// name leave the stored index unchanged.
        /// </summary>
        public void SetStageIndexData(string stageName, string objectName)
        {
            if (!stageIndexData.ContainsKey(stageName))
            {
                stageIndexData.Add(stageName, GetStageIndex(objectName));
            }
        }
        /// <summary>
        /// Parses from the first digit to the end of the string, e.g. "Stage12" gives 12. If
        /// anything non-numeric follows that digit, TryParse fails and the result is 0.
        /// </summary>
        private int GetStageIndex(string data)
        {
            int index = Array.FindIndex(data.ToCharArray(), (char character) => character >= '0' && character <= '9');
            int result = 0;
            int.TryParse(data.Substring(index), out result);
            return result;
        }
        /// <summary>
        /// Adds addNumber before padding to two digits, then fills the format: ("Step {0}", 2, 1)
        /// gives "Step 03".
        /// </summary>
        private string GetToStringNumber(string format, int index, int addNumber = 0)
        {
            return string.Format(format, (index + addNumber).ToString(GoogleAnalyticsManager.DefaultLevelNumberFormat));
        }
        /// <summary>
        /// Counts buildings whose ObjectName is exactly "LivingSpace"; when none match, FindAll
        /// returns an empty list and the result is 0.
        /// </summary>
        private int GetResidenceCount(UserDataModel userDataModel)
        {
            int result = 0;
            List<StructureUserData> userResidences = userDataModel.Buildings.FindAll((StructureUserData structureUserData) => structureUserData.ObjectName.Equals("LivingSpace"));
            if (userResidences != null && userResidences.Count > 0)
            {
                result = userResidences.Count;
            }
            return result;
        }
        /// <summary>
        /// Uses the first building tagged Headquarters, so the list must contain one; level 7 gives
        /// "HQ Level 07".
        /// </summary>
        private string GetHQLevel(UserDataModel userDataModel)
        {
            StructureUserData headquarters = userDataModel.Buildings.Find((StructureUserData data) => data.HasTag(StructureTag.Headquarters));
            return string.Format(GoogleAnalyticsManager.HqLevelFormat, lockManager.GetEntityLevel(headquarters.ObjectName).ToString(GoogleAnalyticsManager.DefaultLevelNumberFormat));
        }
        /// <summary>
        /// Gets the level from lockManager and pads it, so level 2 gives "Lv 02".
        /// </summary>
        private string GetEntityLevel(string objectName)
        {
            return string.Format(GoogleAnalyticsManager.DefaultLevelFormat, lockManager.GetEntityLevel(objectName).ToString(GoogleAnalyticsManager.DefaultLevelNumberFormat));
        }
        /// <summary>
        /// Removes every "Lv&lt;level&gt;" occurrence, using the level looked up for the same name:
        /// "FooLv3" at level 3 gives "Foo". If the name holds a different number, nothing is
        /// removed.
        /// </summary>
        private string GetName(string objectName)
        {
            string levelPrefix = "Lv";
            return objectName.Replace(levelPrefix + lockManager.GetEntityLevel(objectName).ToString(), string.Empty);
        }
        private string GetEntityName(string objectName)
        {
            DisplayNameData displayNameData = staticData.GetFirstDataComponent<DisplayNameData>(objectName, false);
            return displayNameData.EntityObjectName;
        }
        /// <summary>
        /// Defender HQ level minus attacker HQ level: attacker 5 and defender 7 give 2, and the
        /// result is negative when the attacker is higher.
        /// </summary>
        private int GetPvPLevelGap(CombatModel combatModel)
        {
            UserDataModel attackerData = combatModel.AttackerData;
            UserDataModel defenderData = combatModel.DefenderData;
            StructureUserData attackerHeadquarters = attackerData.Buildings.Find((StructureUserData data) => data.HasTag(StructureTag.Headquarters));
            StructureUserData defenderHeadquarters = defenderData.Buildings.Find((StructureUserData data) => data.HasTag(StructureTag.Headquarters));
            int attackerHQLevel = lockManager.GetEntityLevel(attackerHeadquarters.ObjectName);
            int defenderHQLevel = lockManager.GetEntityLevel(defenderHeadquarters.ObjectName);
            return defenderHQLevel - attackerHQLevel;
        }
        /// <summary>
        /// DoubleCombatReward gets a readable name; every other value uses its enum name.
        /// </summary>
        private string GetAdRewardTypeName(AdRewardType type)
        {
            string result = string.Empty;
            if (type != AdRewardType.DoubleCombatReward)
            {
                result = type.ToString();
            }
            else
            {
                result = "Double Reward at Combat";
            }
            return result;
        }
        /// <summary>
        /// Returns the share of the total as a fraction: 3 of 12 gives 0.25. A zero or negative
        /// total returns 0 instead of dividing.
        /// </summary>
        private float GetRate(int currentData, int totalData)
        {
            if (totalData <= 0)
            {
                return 0f;
            }
            float rate = currentData * 1f / totalData;
            return rate;
        }
        /// <summary>
        /// Works in two passes. The first sums capacity and assigned people per category across all
        /// assignments. The second builds a record for each PeopleAbilityCategory value with its
        /// town count, and only after every total is known fills in its shares of those totals.
        /// </summary>
        private Dictionary<string, RefugeeAssignedData> GetRefugeeAssignedData(UserDataModel userDataModel)
        {
            Dictionary<string, RefugeeAssignedData> assignedDataByCategory = new Dictionary<string, RefugeeAssignedData>();
            List<AssignmentUserData> assignments = userDataModel.Assignments;
            // The loops below cast 0 to count-1 to the enum, which assumes its values run
            // consecutively from 0.
            int categoryCount = Enum.GetNames(typeof(PeopleAbilityCategory)).Length;
            Dictionary<string, int> capacityByCategory = new Dictionary<string, int>();
            Dictionary<string, int> peopleAssignedByCategory = new Dictionary<string, int>();
            int totalCapacity = 0;
            int totalPeopleInTown = 0;
            int totalPeopleAssigned = 0;
            for (int i = 0; i < assignments.Count; i++)
            {
                // Finds the assignment's building by id; when none is found, the id is treated as
                // a cargo truck and that truck's TruckName is used instead.
                string assignedBuilding = userDataManager.GetBuildingNameFromId(assignments[i].Id, false, null);
                int existingTotal = 0;
                if (string.IsNullOrEmpty(assignedBuilding))
                {
                    assignedBuilding = cargoTruckManager.GetTruckFromId(userDataModel, assignments[i].Id).TruckName;
                }
                AssignmentData assignmentData = staticData.GetFirstDataComponent<AssignmentData>(assignedBuilding, false);
                // Assignments with no AssignmentData in static data are left out of every total.
                if (assignmentData == null)
                {
                    continue;
                }
                // Each assignment's capacity is SlotCount plus the number of ExtraSlots, so 4
                // slots with 2 extra add 6.
                if (capacityByCategory.TryGetValue(assignmentData.AssignmentCategory.ToString(), out existingTotal))
                {
                    capacityByCategory[assignmentData.AssignmentCategory.ToString()] = existingTotal + assignmentData.SlotCount + assignmentData.ExtraSlots.Count;
                }
                else
                {
                    capacityByCategory.Add(assignmentData.AssignmentCategory.ToString(), assignmentData.SlotCount + assignmentData.ExtraSlots.Count);
                }
                // Capacity has already been counted at this point, so an assignment without a
                // people list still adds capacity but no assigned people.
                if (assignments[i].AssignedPeople == null)
                {
                    continue;
                }
                if (peopleAssignedByCategory.TryGetValue(assignmentData.AssignmentCategory.ToString(), out existingTotal))
                {
                    peopleAssignedByCategory[assignmentData.AssignmentCategory.ToString()] = existingTotal + assignments[i].AssignedPeople.Count;
                }
                else
                {
                    peopleAssignedByCategory.Add(assignmentData.AssignmentCategory.ToString(), assignments[i].AssignedPeople.Count);
                }
            }
            // Every category gets an entry, so categories with no assignments report zero capacity
            // and zero assigned people.
            for (int j = 0; j < categoryCount; j++)
            {
                PeopleAbilityCategory peopleAbilityCategory = (PeopleAbilityCategory)j;
                RefugeeAssignedData refugeeAssignedData = new RefugeeAssignedData();
                if (capacityByCategory.ContainsKey(peopleAbilityCategory.ToString()))
                {
                    refugeeAssignedData.Capacity = capacityByCategory[peopleAbilityCategory.ToString()];
                }
                if (peopleAssignedByCategory.ContainsKey(peopleAbilityCategory.ToString()))
                {
                    refugeeAssignedData.PeopleAssigned = peopleAssignedByCategory[peopleAbilityCategory.ToString()];
                }
                refugeeAssignedData.PeopleInTown = userRefugeeManager.GetRefugeeCount(userDataModel, peopleAbilityCategory);
                totalCapacity += refugeeAssignedData.Capacity;
                totalPeopleInTown += refugeeAssignedData.PeopleInTown;
                totalPeopleAssigned += refugeeAssignedData.PeopleAssigned;
                assignedDataByCategory.Add(peopleAbilityCategory.ToString(), refugeeAssignedData);
            }
            // Runs after the first loop because the rates need the finished totals: capacities of
            // 6 and 4 give rates of 0.6 and 0.4.
            for (int k = 0; k < categoryCount; k++)
            {
                PeopleAbilityCategory peopleAbilityCategory = (PeopleAbilityCategory)k;
                RefugeeAssignedData refugeeAssignedData = assignedDataByCategory[peopleAbilityCategory.ToString()];
                refugeeAssignedData.CapacityRate = GetRate(refugeeAssignedData.Capacity, totalCapacity);
                refugeeAssignedData.PeopleInTownRate = GetRate(refugeeAssignedData.PeopleInTown, totalPeopleInTown);
                refugeeAssignedData.PeopleAssignedRate = GetRate(refugeeAssignedData.PeopleAssigned, totalPeopleAssigned);
                assignedDataByCategory[peopleAbilityCategory.ToString()] = refugeeAssignedData;
            }
            return assignedDataByCategory;
        }
        /// <summary>
        /// Keys by display name, so different object names that share a display name are merged:
        /// two buildings at levels 2 and 3 give an amount of 2 and a total level of 5.
        /// </summary>
        private Dictionary<string, BuildingInfoData> GetBuildingInfo(List<StructureUserData> structureList)
        {
            Dictionary<string, BuildingInfoData> buildingInfoByName = new Dictionary<string, BuildingInfoData>();
            for (int i = 0; i < structureList.Count; i++)
            {
                string entityName = GetEntityName(structureList[i].ObjectName);
                int entityLevel = lockManager.GetEntityLevel(structureList[i].ObjectName);
                BuildingInfoData buildingInfoData = null;
                if (buildingInfoByName.TryGetValue(entityName, out buildingInfoData))
                {
                    buildingInfoData.TotalAmount++;
                    buildingInfoData.TotalLevel += entityLevel;
                    buildingInfoByName[entityName] = buildingInfoData;
                }
                else
                {
                    buildingInfoData = new BuildingInfoData();
                    buildingInfoData.TotalAmount = 1;
                    buildingInfoData.TotalLevel = entityLevel;
                    buildingInfoByName.Add(entityName, buildingInfoData);
                }
            }
            return buildingInfoByName;
        }
        /// <summary>
        /// Counts WarTruckAction events by their Argument, so three uses of one argument give 3.
        /// </summary>
        private Dictionary<string, int> GetAbilitesCount(List<CombatInputEvent> abilityList)
        {
            Dictionary<string, int> abilityCounts = new Dictionary<string, int>();
            List<CombatInputEvent> warTruckActions = abilityList.FindAll((CombatInputEvent currentEvent) => currentEvent.EventAction == CombatInputEvent.InputAction.WarTruckAction);
            for (int i = 0; i < warTruckActions.Count; i++)
            {
                int count = 0;
                if (abilityCounts.TryGetValue(warTruckActions[i].Argument, out count))
                {
                    abilityCounts[warTruckActions[i].Argument] = ++count;
                }
                else
                {
                    abilityCounts.Add(warTruckActions[i].Argument, 1);
                }
            }
            return abilityCounts;
        }
        /// <summary>
        /// Counts trucks, not passengers. Each truck with a non-empty PassengerType and a
        /// PassengerCount above 0 adds 1 to its type, so trucks of one type carrying 5, 5 and 0
        /// passengers give 2.
        /// </summary>
        private Dictionary<string, int> GetZombiesCount(List<CargoTruckUserData> cargoTruckData)
        {
            Dictionary<string, int> zombieCounts = new Dictionary<string, int>();
            for (int i = 0; i < cargoTruckData.Count; i++)
            {
                int count = 0;
                if (!string.IsNullOrEmpty(cargoTruckData[i].PassengerType) && cargoTruckData[i].PassengerCount > 0)
                {
                    if (zombieCounts.TryGetValue(cargoTruckData[i].PassengerType, out count))
                    {
                        zombieCounts[cargoTruckData[i].PassengerType] = ++count;
                    }
                    else
                    {
                        zombieCounts.Add(cargoTruckData[i].PassengerType, 1);
                    }
                }
            }
            return zombieCounts;
        }

        /// <summary>
        /// Does nothing without a combat model or during a replay, so replays never add damage. The
        /// unit kind is the display name when static data has one; otherwise a name containing
        /// "normalZombie" in any case becomes "Normal Zombie", and any other name is used as it is.
        /// Attacking damage counts only for pawns with AttackZombieData or for normal zombies,
        /// defending damage only for structures; all other units are ignored.
        /// </summary>
        public void SumDamageValue(WorldObject unit, float damage)
        {
            if (combatModel == null || combatModel.IsReplay)
            {
                return;
            }
            // Looked up by the unit's raw name; a null result means static data has no display
            // name for it.
            DisplayNameData displayNameData = staticData.GetFirstDataComponent<DisplayNameData>(unit.Name, false);
            string unitKind = unit.Name;
            bool isAttacker = unit.Team == WorldObject.GameTeam.Attack;
            if (displayNameData == null)
            {
                if (unitKind.ToLower().Contains(NormalZombieContainWord.ToLower()))
                {
                    unitKind = NormalZombieCategory;
                }
            }
            else
            {
                unitKind = displayNameData.EntityObjectName;
            }
            if (isAttacker)
            {
                AttackZombieData attackZombieData = staticData.GetFirstDataComponent<AttackZombieData>(unit.Name, false);
                if ((unit.IsPawn() && attackZombieData != null) || unitKind.Contains(NormalZombieCategory))
                {
                    if (attackerDamange.ContainsKey(unitKind))
                    {
                        attackerDamange[unitKind] += damage;
                    }
                    else
                    {
                        attackerDamange.Add(unitKind, damage);
                    }
                }
            }
            else if (unit.IsStructure())
            {
                if (defenderDamange.ContainsKey(unitKind))
                {
                    defenderDamange[unitKind] += damage;
                }
                else
                {
                    defenderDamange.Add(unitKind, damage);
                }
            }
        }
        /// <summary>
        /// Adds one per deployment record, keyed by ZombieType.
        /// </summary>
        private Dictionary<string, int> GetZombiesCount(List<DeployedUnitRecord> unitList)
        {
            Dictionary<string, int> zombieCounts = new Dictionary<string, int>();
            for (int i = 0; i < unitList.Count; i++)
            {
                int count = 0;
                if (zombieCounts.TryGetValue(unitList[i].ZombieType, out count))
                {
                    zombieCounts[unitList[i].ZombieType] = ++count;
                }
                else
                {
                    zombieCounts.Add(unitList[i].ZombieType, 1);
                }
            }
            return zombieCounts;
        }
        /// <summary>
        /// Category strings sent to analytics. Reports show the string value, not the field name,
        /// and a few differ: VirtualGoodPurchase sends "VirtureGoodPurchase".
        /// </summary>
        private class EventName
        {
            public const string SignUpComplete = "SignUpComplete";
            public const string InAppPurchase = "InAppPurchase";
            public const string CheckoutInitiated = "CheckoutInitiated";
            public const string AchievementUnlocked = "AchievementUnlocked";
            public const string ContentView = "ContentView";
            public const string LevelAchived = "LevelAchived";
            public const string VirtualGoodPurchase = "VirtureGoodPurchase";
            public const string Tutorial = "Tutorial";
            public const string TutorialComplete = "TutorialComplete";
            public const string PvECombatResult = "PvECombatResult";
            public const string ZombieCorpsCountForCombatStart = "ZombieCorpsCountForCombatStart";
            public const string NumberOfUsedZombieWhenPvECombat = "NumberOfUsedZombieWhenPvECombat";
            public const string RefugeeBanish = "RefugeeBanish";
            public const string RefugeeAccept = "RefugeeAccept";
            public const string RefugeeReject = "RefugeeReject";
            public const string DayAssignedStatus = "DayAssignedStatus";
            public const string ResourceGain = "ResourceGain";
            public const string ResourceUsed = "ResourceUsed";
            public const string DayBuildingInfo = "DayBuildingInfo";
            public const string DiamondSpent = "DiamondSpent";
            public const string PeopleManagementStatus = "PeopleManagementStatus";
            public const string PvPCombatStart = "PvPCombatStart";
            public const string RevengeCombatStart = "RevengeCombatStart";
            public const string PvPCombatComplete = "PvPCombatComplete";
            public const string RevengeCombatComplete = "RevengeCombatComplete";
            public const string PvPDamageResult = "PvPDamageResult";
            public const string RevengeDamageResult = "RevengeDamageResult";
            public const string AdPerformance = "AdPerformance";
            public const string Scout = "Scout";
            public const string ResourceSpent = "ResourceSpent";
            public const string Replay = "Replay";
            public const string PvEReward = "PvEReward";
            public const string Rating = "Rating";
            public const string UIClick = "UIClick";
            public const string AdRewardPerformance = "AdRewardPerformance";
            public const string TutorialCheckPoint = "TutorialCheckPoint";
            public const string WhenPvPCombatCompleteNumberOfUsedZombie = "WhenPvPCombatCompleteNumberOfUsedZombie";
            public const string WhenPvPCombatCompleteNumberOfUsedAbility = "WhenPvPCombatCompleteNumberOfUsedAbility";
            public const string NumberOfRefugeePackagePurchased = "NumberOfRefugeePackagePurchased";
            public const string NewsPopupImpression = "NewsPopupImpression";
            public const string NewsPopup = "NewsPopup";
            public const string PvERetry = "PvERetry";
            public const string GuideMissionComplete = "GuideMissionComplete";
            public const string GuideMissionBubbleClick = "GuideMissionBubbleClick";
            public const string RewardMissionBubbleClick = "RewardMissionBubbleClick";
            public const string GuideMissionBubbleFirstClick = "GuideMissionBubbleFirstClick";
            public const string RewardMissionBubbleFirstClick = "RewardMissionBubbleFirstClick";
            public const string GuideMissionBubbleFirstDisplay = "GuideMissionBubbleFirstDisplay";
            public const string RewardMissionBubbleFirstDisaplay = "RewardMissionBubbleFirstDisplay";
            public const string SurvivorBonusReceive = "SurvivorBonusReceive";
            public const string AutoAssignUsed = "AutoAssignUsed";
            public const string PvPAttackWon = "PvPAttackWon";
            public const string PvPAttackLost = "PvPAttackLost";
            public const string ZombieReinforce = "ZombieReinforce";
        }
        /// <summary>
        /// Per display name: the number of buildings and the sum of their levels.
        /// </summary>
        private class BuildingInfoData
        {
            public int TotalAmount;
            public int TotalLevel;
        }

        /// <summary>
        /// Per-category figures; each rate field is a fraction of the total across all categories,
        /// computed by GetRate.
        /// </summary>
        private class RefugeeAssignedData
        {
            public int Capacity;
            public float CapacityRate;
            public int PeopleInTown;
            public float PeopleInTownRate;
            public int PeopleAssigned;
            public float PeopleAssignedRate;
        }

        private const int HundredMilliseconds = 100;

        /// <summary>
        /// The kind under which SumDamageValue groups units that have no display name and whose
        /// names contain NormalZombieContainWord.
        /// </summary>
        private const string NormalZombieCategory = "Normal Zombie";

        private const string NormalZombieContainWord = "normalZombie";

        private const string Empty = "";

        private const string HqLevelFormat = "HQ Level {0}";

        /// <summary>
        /// Pads to at least two digits: 7 gives "07" and 123 stays "123".
        /// </summary>
        private const string DefaultLevelNumberFormat = "00";

        private const string DefaultLevelFormat = "Lv {0}";

        private const string TutorialSequenceFormat = "Sequence {0}";

        private const string TutorialStepFormat = "Step {0}";

        /// <summary>
        /// Joins two parts with a single space, as in stage labels such as "03 S3".
        /// </summary>
        private const string DefaultStageFormat = "{0} {1}";

        /// <summary>
        /// Joins two parts with " - "; also used to add a suffix to event categories.
        /// </summary>
        private const string SubCategoryFormat = "{0} - {1}";

        private const string DefaultNumberFormat = "{0}";

        /// <summary>
        /// Renders as "name: value", e.g. "Star: 3".
        /// </summary>
        private const string ColonFormat = "{0}: {1}";
    }
}
