/*
 * Records gameplay, purchase and UI analytics and hands each record to handlers that subscribe per
 * TrackingEventType. Callers register Action<object[]> handlers with AddTrackingEvent. Each public
 * PushFor method then gathers context, usually an "HQ Level NN" label plus counts or stage labels,
 * from the user data and from services resolved through the IOC main context. A private overload
 * passes that context to PushTrackingEvent as a positional array that ends with a version string.
 * State kept between calls includes the PvP scout counter, per-unit damage totals filled by
 * SumDamageValue, the stage index cache filled by SetStageIndexData (which must run before any PvE
 * push for that stage), and the PvE retry promotion flags.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

using UnityEngine;

using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.World;


namespace Obbenor.Game.Util
{
    /// <summary>
    /// The shared object is reached through Instance, which creates it on first use; all
    /// subscriptions and accumulated combat state live on that one object.
    /// </summary>
    public class TrackingEventListener
    {
        /// <summary>
        /// Label that SumDamageValue uses to merge units with no display data whose names contain
        /// normalZombieContainWord; both strings are compared lower-cased, so matching ignores
        /// case.
        /// </summary>
        const string  normalZombieCategory  = "Normal Zombie";
        const string  normalZombieContainWord  = "normalZombie";

        private static TrackingEventListener instance;
        /// <summary>
        /// Counts scouts since the last reset. AddScoutCount raises it, PushForPvPCombatStart sends
        /// it with OnPvPCombatStart and then sets it back to zero.
        /// </summary>
        private int pvpScoutCount;

        /// <summary>
        /// Per display-name totals built by GetBuildingInfo. TotalAmount is how many buildings
        /// share the name, and TotalLevel is the sum of their levels.
        /// </summary>
        private class BuildingInfoData
        {
            public int TotalAmount;
            public int TotalLevel;
        }

        /// <summary>
        /// Per PeopleAbilityCategory figures built by GetRefugeeAssignedData. Each Rate field is
        /// the share of the matching count in its total across all categories, from 0 to 1.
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

        /// <summary>
        /// The values serve as indexes into PromotedPVERetryTracking, so the array length of 3 must
        /// match the number of members here.
        /// </summary>
        public enum PromotedPVERetry
        {
            PressOK,
            StartPVE,
            PressRetry,
        }

        public const string AnalyticsStatus = "AnalyticsUse";

        /// <summary>
        /// Maps each event type to one multicast delegate that combines every subscribed handler.
        /// An entry can stay in the map with a null value after all its handlers are removed.
        /// </summary>
        Dictionary<TrackingEventType, Action<object[]>> trackingEvent = new Dictionary<TrackingEventType, Action<object[]>>();

        /// <summary>
        /// Divisor for tutorial durations, so they are sent in units of 100 ms. For example, 2.5 s
        /// is 2500 ms, which is sent as 25.
        /// </summary>
        private const int hundredMilliseconds = 100;

        /// <summary>
        /// Sentinel value: GetVersion replaces it with UnityEngine.Application.version, and any
        /// other string is sent as given.
        /// </summary>
        private const string defaultVersion = "0.0.0";
        /// <summary>
        /// Pads numbers to at least two digits: 3 becomes "03", 12 stays "12" and 123 stays "123".
        /// </summary>
        private const string defaultLevelNumberFormat = "00";
        private const string defaultLevelFormat = "Lv {0}";
        private const string tutorialStepFormat = "Step {0}";
        private const string tutorialSequenceFormat = "Sequence {0}";
        private const string hqLevelFormat = "HQ Level {0}";
        /// <summary>
        /// Joins a padded stage index with the stage name. For example, index 5 and name "Forest"
        /// give "05 Forest".
        /// </summary>
        private const string defaultStageForamt = "{0} {1}";

        /// <summary>
        /// Maps a stage name to the number parsed from its object name. Only SetStageIndexData
        /// fills it, and the PvE pushes index it directly, so an unregistered stage throws
        /// KeyNotFoundException.
        /// </summary>
        Dictionary<string, int> stageIndexData = new Dictionary<string, int>();
        /// <summary>
        /// Running damage totals per display name for the attacking side. SumDamageValue adds to
        /// it, and PushForPvPDamageResult or ClearDamageValueData empties it.
        /// </summary>
        Dictionary<string, float> attackerDamange = new Dictionary<string, float>();
        /// <summary>
        /// Running damage totals per display name for defending structures, kept the same way as
        /// attackerDamange.
        /// </summary>
        Dictionary<string, float> defenderDamange = new Dictionary<string, float>();

        bool[] PromotedPVERetryTracking = new bool[3];

        /// <summary>
        /// Once set to true, the StartPVE and Retry steps stop pushing. Nothing in this class sets
        /// it back to false.
        /// </summary>
        bool stopTrackingPromotion;

        /// <summary>
        /// Records whether the promotion's OK was pressed. A false value ends promotion tracking
        /// for later steps. This method never pushes an event, and it records the flag even after
        /// tracking has stopped.
        /// </summary>
        public void TrackUserCheckedPVEPromotion(bool setValue)
        {
            PromotedPVERetryTracking[(int)PromotedPVERetry.PressOK] = setValue;
            if (!setValue)
			{
                stopTrackingPromotion = true;
			}
        }
        /// <summary>
        /// Pushes OnPVERetryPromotion only while tracking is still active, OK was recorded as
        /// pressed and setValue is true. A false value stops further tracking. The flag is recorded
        /// in every case.
        /// </summary>
        public void TrackUserEnterPVEAfterPromotion(bool setValue)
        {
            PromotedPVERetryTracking[(int)PromotedPVERetry.StartPVE] = setValue;
            if (!stopTrackingPromotion)
            {
                if (!setValue)
                {
                    stopTrackingPromotion = true;
                }
                else if (PromotedPVERetryTracking[(int)PromotedPVERetry.PressOK] && setValue)
                {
                    PushTrackingEvent(TrackingEventType.OnPVERetryPromotion, "StartPVEMap", GetVersion(defaultVersion));
                }
            }
        }
        /// <summary>
        /// Same gate as TrackUserEnterPVEAfterPromotion, but for the Retry press. It pushes the
        /// same event with the same label when OK was pressed earlier.
        /// </summary>
        public void TrackUserUsedPVERetryAfterPromotion(bool setValue)
        {
            PromotedPVERetryTracking[(int)PromotedPVERetry.PressRetry] = setValue;
            if (!stopTrackingPromotion)
            {
                if (!setValue)
                {
                    stopTrackingPromotion = true;
                }
                else if (PromotedPVERetryTracking[(int)PromotedPVERetry.PressOK] && setValue)
                {
                    PushTrackingEvent(TrackingEventType.OnPVERetryPromotion, "StartPVEMap", GetVersion(defaultVersion));
                }
            }
        }

        public static TrackingEventListener Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TrackingEventListener();
                }

                return instance;
            }
        }

        /// <summary>
        /// Every service property below resolves from this context on each access. Nothing is
        /// cached, so each call sees the current registrations.
        /// </summary>
        private static Obbenor.Game.IOC.Context context
        {
            get
            {
                return Obbenor.Game.IOC.MainContext.Instance;
            }
        }

        private IStaticDataModel staticData
        {
            get
            {
                return context.GetInstance<IStaticDataModel>(true);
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

        private UserDataManager userDataManager
        {
            get
            {
                return context.GetInstance<UserDataManager>(true);
            }
        }

        private CombatModel combatModel
        {
            get
            {
                return context.GetInstance<CombatModel>(true);
            }
        }

        /// <summary>
        /// Local user's data; PushForUIClick falls back to it when the caller passes no user.
        /// </summary>
        private UserDataModel userData
        {
            get
            {
                return userDataManager.GetLocalUserData();
            }
        }

        public PurchaseManager purchaseManager
        {
            get
            {
                return context.GetInstance<PurchaseManager>(true);
            }
        }

        /// <summary>
        /// Drops every subscription, so handlers must be registered again after this call for any
        /// event to reach them.
        /// </summary>
        public void Initialize()
        {
            trackingEvent.Clear();
        }

        /// <summary>
        /// The first handler for a type is stored as it is, and later ones are combined with +=.
        /// Adding the same delegate twice makes it run twice per push.
        /// </summary>
        public void AddTrackingEvent(TrackingEventType trackingEventType, Action<object[]> eventAction)
        {
            if (!trackingEvent.ContainsKey(trackingEventType))
            {
                trackingEvent.Add(trackingEventType, eventAction);
            }
            else
            {
                trackingEvent[trackingEventType] += eventAction;
            }
        }

        /// <summary>
        /// Removing with -= takes out the last matching occurrence. Removing the only handler
        /// leaves a null value under the key, which PushTrackingEvent checks for.
        /// </summary>
        public void RemoveTrackingEvent(TrackingEventType trackingEventType, Action<object[]> eventAction)
        {
            if (!trackingEvent.ContainsKey(trackingEventType))
            {
                return;
            }

            trackingEvent[trackingEventType] -= eventAction;
        }

        /// <summary>
        /// Does nothing when the type has no handlers. All handlers receive the same array, and an
        /// exception from any handler propagates to the PushFor caller.
        /// </summary>
        public void PushTrackingEvent(TrackingEventType trackingEventType, params object[] parameters)
        {
            if (trackingEvent.ContainsKey(trackingEventType) &&  trackingEvent[trackingEventType] != null)
            {
                trackingEvent[trackingEventType].Invoke(parameters);
            }
        }

        /// <summary>
        /// Bản chất của OnSignUpComplete event là -> Action
        /// </summary>
        public void PushForSignUpComplete(string facebookUserId)
        {
            // The user id is the single positional parameter of the event.
            PushTrackingEvent(TrackingEventType.OnSignUpComplete, facebookUserId);
        }

        /// <summary>
        /// The user's diamonds are expected to already include the purchased pack. diamondBefore
        /// subtracts the pack's HardCurrencyAmount, so a balance of 1500 after a 500 pack gives
        /// 1000 before and 1500 after. itemName must have PaidHardCurrencyData.
        /// </summary>
        public void PushForPurchase(UserDataModel userDataModel, string itemName, string productId, float unitPrice, string currencyCode, string receipt, bool isFirstIAP)
        {
            PaidHardCurrencyData paidHardCurrencyData = staticData.GetFirstDataComponent<PaidHardCurrencyData>(itemName);
            string hqLevel = GetHQLevel(userDataModel);
            int diamondBefore = userDataModel.Diamond - paidHardCurrencyData.HardCurrencyAmount;
            int diamondAfter = userDataModel.Diamond;
            int currentGas = userDataModel.Gas;
            int currentSupply = userDataModel.Supply;
            int currentWorkerCount = userRefugeeManager.GetRefugeeCount(userDataModel, PeopleAbilityCategory.Workshop);
            int currentQSCount = userRefugeeManager.GetRefugeeCount(userDataModel, PeopleAbilityCategory.Quarantine);
            int currentResidenceCount = GetResidenceCount(userDataModel);
            // Remaining shield time is the expiration time minus the current global game time.
            TimeSpan currentShieldTime = userDataModel.Shield.ExpirationTime - GlobalManager.Instance.GetTime();
            int currentTrophy = userDataModel.Trophy;

            // An expired shield gives a negative span, which is clamped to zero so that only
            // remaining time is reported.
            if (currentShieldTime < default(TimeSpan))
            {
                currentShieldTime = TimeSpan.Zero;
            }

            PushForPurchase(userDataModel, itemName, productId, unitPrice, currencyCode, receipt, hqLevel, diamondBefore, diamondAfter, currentGas,
                currentSupply, currentWorkerCount, currentQSCount, currentResidenceCount, currentShieldTime, currentTrophy, isFirstIAP, defaultVersion);
        }

        private void PushForPurchase(UserDataModel userDataModel, string itemName, string productId, float unitPrice, string currencyCode, string receipt, 
            string hqLevel, int diamondBefore, int diamondAfter, int currentGas, int currentSupply, int currentWorkerCount, int currentQSCount, 
            int CurrentResidenceCount, TimeSpan currentShieldTime,int currentTrophy, bool isFirstIAP, string balancingVersion = defaultVersion)
        {
            // Handlers read values by position, so this order is part of the event format: item,
            // product, price, currency, receipt, HQ level, diamonds before and after, resources,
            // people counts, shield, trophy, first-IAP flag, version.
            PushTrackingEvent(TrackingEventType.OnInAppPurchase, itemName, productId, unitPrice, currencyCode, receipt, hqLevel, diamondBefore,
                diamondAfter, currentGas, currentSupply, currentWorkerCount, currentQSCount, CurrentResidenceCount, currentShieldTime, currentTrophy, isFirstIAP, GetVersion(balancingVersion));
        }

        public void PushForCheckoutInitiated(string itemName, string productId, string currencyCode, float unitPrice)
        {
            PushTrackingEvent(TrackingEventType.OnCheckoutInitiated, itemName, productId, unitPrice, currencyCode);
        }

        public void PushForAchievementUnlocked(string missionTitle, int missionScore)
        {
            PushTrackingEvent(TrackingEventType.OnAchievementUnlocked, missionTitle, missionScore);
        }

        public void PushForContentview(params string[] contentDepth)
        {
            // A string[] converts to object[], so it becomes the params array itself. Handlers
            // therefore receive each depth as a separate entry, not one nested array.
            PushTrackingEvent(TrackingEventType.OnContentView, contentDepth);
        }

        public void PushForLevelAchieved(int level)
        {
            PushTrackingEvent(TrackingEventType.OnLevelAchieved, level);
        }

        public void PushForOnVirtureGoodPurchased(int quantity)
        {
            PushTrackingEvent(TrackingEventType.OnVirtureGoodPurchased, quantity);
        }

        /// <summary>
        ///  tutorialStep = ex) Tutorial 01-02 -> 02
        /// </summary>
        public void PushForTutorialStep(int tutorialSequence, int tutorialStep, TimeSpan duration, string tutorialVersion = defaultVersion)
        {
            // Sequence and step are shifted by one and padded, so sequence 0 and step 1 are sent
            // as "Sequence 01" and "Step 02". The duration is sent in units of 100 ms.
            PushTrackingEvent(TrackingEventType.OnTutorialStep, GetToStringNumber(tutorialSequenceFormat, tutorialSequence, 1), GetToStringNumber(tutorialStepFormat, tutorialStep, 1), duration.TotalMilliseconds / hundredMilliseconds, GetVersion(tutorialVersion));
        }

        #region PvE
        public void PushForPveCombatResult(CombatModel combatModel, int starCount, bool isWin)
        {
            // The stage label needs PveStageName to have been registered through SetStageIndexData
            // beforehand.
            PushForPveCombatResult(GetHQLevel(combatModel.AttackerData), combatModel.PveStageName, starCount, isWin, defaultVersion);
        }

        private void PushForPveCombatResult(string hqLevel, string stageName, int starCount, bool isWin, string balancingVersion = defaultVersion)
        {
            string stageFullName = string.Format(defaultStageForamt, stageIndexData[stageName].ToString(defaultLevelNumberFormat), stageName);

            PushTrackingEvent(TrackingEventType.OnPveCombatResult, hqLevel, stageFullName, starCount, isWin, GetVersion(balancingVersion));
        }

        /// <summary>
        /// Sends one OnZombieCorpsCountForCombatStart record per passenger type loaded on the
        /// attacker's cargo trucks. The count is the number of trucks carrying that type.
        /// </summary>
        public void PushForZombieCorpsCountForCombatStart(CombatModel combatModel)
        {
            var hqLevel = GetHQLevel(combatModel.AttackerData);
            var stageName = combatModel.PveStageName;

            var zombiesCountMap = GetZombiesCount(combatModel.AttackerData.CargoTrucks);

            var iter = zombiesCountMap.GetEnumerator();

            while (iter.MoveNext())
            {
                var zombieKind = GetEntityName(iter.Current.Key.ToString());
                // The value is already an int; parsing its string form returns the same number.
                var zombieCount = int.Parse(iter.Current.Value.ToString());
                // The level is read by the raw object name through lockManager, while the kind is
                // the display name from static data.
                var zombieLevel = GetEntityLevel(iter.Current.Key.ToString());
                PushForZombieCorpsCountForCombatStart(hqLevel, stageName, zombieKind, zombieLevel, zombieCount, defaultVersion);
            }
        }

        private void PushForZombieCorpsCountForCombatStart(string hqLevel, string stageName, string zombieKind, string zombieLevel, int zombieCount, string balancingVersion = defaultVersion)
        {
            string stageFullName = string.Format(defaultStageForamt, stageIndexData[stageName].ToString(defaultLevelNumberFormat), stageName);
            PushTrackingEvent(TrackingEventType.OnZombieCorpsCountForCombatStart, hqLevel, stageFullName, zombieKind, zombieLevel, zombieCount, GetVersion(balancingVersion));
        }

        /// <summary>
        /// Sends one OnNumberOfUsedZombies record per ZombieType, counting one for each
        /// deployed-unit record. The star count and win flag are added to every record.
        /// </summary>
        public void PushForNumberOfUsedZombiesData(CombatModel combatModel , List<DeployedUnitRecord> deployedUnityList, bool isWin, int starCount)
        {
            var hqLevel = GetHQLevel(combatModel.AttackerData);
            var stageName = combatModel.PveStageName;

            var zombiesCountMap = GetZombiesCount(deployedUnityList);

            var iter = zombiesCountMap.GetEnumerator();

            while (iter.MoveNext())
            {
                var zombieKind = GetEntityName(iter.Current.Key.ToString());
                var zombieCount = int.Parse(iter.Current.Value.ToString());
                var zombieLevel = GetEntityLevel(iter.Current.Key.ToString());

                PushForNumberOfUsedZombiesData(hqLevel, stageName, zombieKind, zombieLevel, zombieCount, isWin, starCount);
            }
        }

        private void PushForNumberOfUsedZombiesData(string hqLevel, string stageName, string zombieKind, string zombieLevel, int zombieCount, bool isWin, int starCount, string balancingVersion = defaultVersion)
        {
            string stageFullName = string.Format(defaultStageForamt, stageIndexData[stageName].ToString(defaultLevelNumberFormat), stageName);
            PushTrackingEvent(TrackingEventType.OnNumberOfUsedZombies, hqLevel, stageFullName, zombieKind, zombieLevel, zombieCount, starCount, isWin, GetVersion(balancingVersion));
        }

        public void PushForRefugeeStatus(UserDataModel userDataModel, int count, bool isAccept, bool isBanish = false)
        {
            PushForRefugeeStatus(GetHQLevel(userDataModel), count, isAccept, isBanish, defaultVersion);
        }

        private void PushForRefugeeStatus(string hqLevel, int amount, bool isAccept, bool isBanish, string balancingVersion = defaultVersion)
        {
            // Banish takes precedence over accept. Only when both are false is the refugee counted
            // as rejected.
            if (isBanish)
            {
                PushTrackingEvent(TrackingEventType.OnRefugeeBanish, hqLevel, amount, GetVersion(balancingVersion));
            }
            else if (isAccept)
            {
                PushTrackingEvent(TrackingEventType.OnRefugeeAccept, hqLevel, amount, GetVersion(balancingVersion));
            }
            else
            {
                PushTrackingEvent(TrackingEventType.OnRefugeeReject, hqLevel, amount, GetVersion(balancingVersion));
            }
        }

        /// <summary>
        /// Sends one record for every PeopleAbilityCategory value, including categories with zero
        /// capacity and zero people.
        /// </summary>
        public void PushForDayAssignedStatus(UserDataModel userDataModel)
        {
            var hqLevel = GetHQLevel(userDataModel);

            var assignedDataMap = GetRefugeeAssignedData(userDataModel);
            var iter = assignedDataMap.GetEnumerator();

            while (iter.MoveNext())
            {
                string jobClass = iter.Current.Key.ToString();

                var assignedData = iter.Current.Value;

                PushForDayAssignedStatus(hqLevel, jobClass, assignedData.Capacity, assignedData.CapacityRate, assignedData.PeopleInTown, assignedData.PeopleInTownRate, assignedData.PeopleAssigned, assignedData.PeopleAssignedRate, defaultVersion);
            }
        }

        private void PushForDayAssignedStatus(string hqLevel, string jobClass, int capacity, float capacityRate, int peopleInTown, float peopleInTownRate, int peopleAssigned, float peopleAssignedRate, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnDayAssignedStatus, hqLevel, jobClass, capacity, capacityRate, peopleInTown, peopleInTownRate, peopleAssigned, peopleAssignedRate, GetVersion(balancingVersion));
        }

        public void PushForResourceStatus(UserDataModel userDataModel, Currency resourceKind, int resourceAmount, string source, bool isGain = false)
        {
            PushForResourceStatus(GetHQLevel(userDataModel), resourceKind, resourceAmount, source, isGain, defaultVersion);
        }

        private void PushForResourceStatus(string hqLevel, Currency resourceKind, int resourceAmount, string source, bool isGain, string balancingVersion = defaultVersion)
        {
            // The event type comes from isGain. resourceKind is passed as the enum value itself,
            // while PushForResourceSpent passes its name as a string.
            PushTrackingEvent(isGain ? TrackingEventType.OnResourceGain : TrackingEventType.OnResourceUsed, hqLevel, resourceKind, resourceAmount, source, GetVersion(balancingVersion));
        }

        public void PushForDayBuildingInfo(UserDataModel userDataModel)
        {
            var hqLevel = GetHQLevel(userDataModel);

            // Buildings are grouped by display name, so different object names that share a
            // display name are totalled together.
            var buildingInfoMap = GetBuildingInfo(userDataModel.Buildings);
            var iter = buildingInfoMap.GetEnumerator();

            while (iter.MoveNext())
            {
                string buildingKind = iter.Current.Key.ToString();

                var buildingData = iter.Current.Value;

                // The total level comes before the total amount in the pushed array.
                PushForDayBulidingInfo(hqLevel, buildingKind, buildingData.TotalLevel, buildingData.TotalAmount, defaultVersion);
            }
        }

        private void PushForDayBulidingInfo(string hqLevel, string buildingKind, int totalLevel, int totalAmount, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnDayBuildingInfo, hqLevel, buildingKind, totalLevel, totalAmount, GetVersion(balancingVersion));
        }

        public void PushForDiamondSpent(UserDataModel userDataModel, string source, int amount)
        {
            var hqLevel = GetHQLevel(userDataModel);
            PushForDiamondSpent(hqLevel, source, amount, defaultVersion);
        }

        public void PushForDiamondSpent(UserDataModel userDataModel, int amount, string sourceFormat, params string[] sourceParameters)
        {
            var hqLevel = GetHQLevel(userDataModel);
            // The source is built with string.Format, so the format string's placeholders must
            // match the number of parameters; for example "Speed {0}" with "Build" gives "Speed
            // Build".
            string source = string.Format(sourceFormat, sourceParameters);
            PushForDiamondSpent(hqLevel, source, amount, defaultVersion);
        }

        private void PushForDiamondSpent(string hqLevel, string source, int amount, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnDiamondSpent, hqLevel, source, amount, GetVersion(balancingVersion));
        }

        public void PushForPeopleManagementStatus(UserDataModel userDataModel, string status, RefugeeData refugeeData)
        {
            var hqLevel = GetHQLevel(userDataModel);
            // Category and grade are sent as their enum names; the level is sent as a number.
            PushForPeopleManagermentStatus(hqLevel, status, refugeeData.Level, refugeeData.AbilityCategory.ToString(), refugeeData.Grade.ToString(), defaultVersion);
        }

        private void PushForPeopleManagermentStatus(string hqLevel, string status, int level, string jobClass, string grade, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnPeopleManagementStatus, hqLevel, status, level, jobClass, grade, GetVersion(balancingVersion));
        }

        #endregion

        #region PvP
        public void PushForPvPCombatStart(CombatModel combatModel)
        {
            var hqLevel = GetHQLevel(combatModel.AttackerData);

            var defenderHQLevel = GetHQLevel(combatModel.DefenderData);

            // Sends the scouts counted since the last reset, then resets the count at the end, so
            // the scouts before this attack are reported once.
            PushForPvPCombatStart(hqLevel, defenderHQLevel, pvpScoutCount);

            // A revenge attack also sends OnRevengeCombatStart, in addition to the regular PvP
            // start event.
            if(combatModel.AttackIsRevenge)
            {
                PushForRevengeCombatStart(hqLevel, defenderHQLevel);
            }

            ResetScoutCount();
        }

        private void PushForPvPCombatStart(string hqLevel, string defenderHQLevel, int scoutCount, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnPvPCombatStart, hqLevel, defenderHQLevel, scoutCount, GetVersion(balancingVersion));
        }

        private void PushForRevengeCombatStart(string hqLevel, string defenderHQLevel, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnRevengeCombatStart, hqLevel, defenderHQLevel, GetVersion(balancingVersion));
        }

        public void PushForPvPCombatComplete(CombatModel combatModel, int starCount, bool isWin, bool isLeave, bool isTimeout)
        {
            var hqLevel = GetHQLevel(combatModel.AttackerData);
            var defenderHQLevel = GetHQLevel(combatModel.DefenderData);
            var levelGap = GetPvPLevelGap(combatModel);
            string endCombatStatus = string.Empty;

            // Later assignments overwrite earlier ones, so the order of precedence is Time Out,
            // then Leave Battle, then Win or Loss. For example, isWin and isTimeout both true
            // report "Time Out".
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

            PushForPvPCombatComplete(hqLevel, defenderHQLevel, levelGap, endCombatStatus, starCount);

            // Revenge attacks send the same completion data a second time under
            // OnRevengeCombatComplete.
            if (combatModel.AttackIsRevenge)
            {
                PushForRevengeCombatComplete(hqLevel, defenderHQLevel, levelGap, endCombatStatus, starCount);
            }
        }

        private void PushForPvPCombatComplete(string hqLevel, string defenderHQLevel, int levelGap, string endCombatStatus, int starCount, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnPvPCombatComplete, hqLevel, defenderHQLevel, levelGap, endCombatStatus, starCount, GetVersion(balancingVersion));
        }

        private void PushForRevengeCombatComplete(string hqLevel, string defenderHQLevel, int levelGap, string endCombatStatus, int starCount, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnRevengeCombatComplete, hqLevel, defenderHQLevel, levelGap, endCombatStatus, starCount, GetVersion(balancingVersion));
        }

        /// <summary>
        /// Attacker totals are reported with the attacker's HQ level, and defender structure totals
        /// with the defender's HQ level. The totals are then cleared, so each combat reports only
        /// its own damage.
        /// </summary>
        public void PushForPvPDamageResult(CombatModel combatModel, int starCount)
        {
            var hqLevel = GetHQLevel(combatModel.AttackerData);
            var defenderHQLevel = GetHQLevel(combatModel.DefenderData);

            var atkEnumerator = attackerDamange.GetEnumerator();
            var dfnEnumerator = defenderDamange.GetEnumerator();

            while(atkEnumerator.MoveNext())
            {
                var unitKind = atkEnumerator.Current.Key.ToString();
                // The value is already a float; the cast leaves it unchanged.
                var damage = (float)atkEnumerator.Current.Value;

                PushForPvPDamageResult(hqLevel, unitKind, damage, starCount);

                if (combatModel.AttackIsRevenge)
                {
                    PushForRevengeDamageResult(hqLevel, unitKind, damage, starCount);
                }
            }

            while (dfnEnumerator.MoveNext())
            {
                var unitKind = dfnEnumerator.Current.Key.ToString();
                var damage = (float)dfnEnumerator.Current.Value;
                PushForPvPDamageResult(defenderHQLevel, unitKind, damage, starCount);

                if (combatModel.AttackIsRevenge)
                {
                    PushForRevengeDamageResult(defenderHQLevel, unitKind, damage, starCount);
                }
            }

            // Clearing after the loops means a second call for the same combat pushes nothing.
            ClearDamageValueData();
        }

        private void PushForPvPDamageResult(string hqLevel, string unitKind, float damange, int starCount, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnPvPDamageResult, hqLevel, unitKind, damange, starCount, GetVersion(balancingVersion));
        }

        private void PushForRevengeDamageResult(string hqLevel, string unitKind, float damange, int starCount, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnRevengeDamageResult, hqLevel, unitKind, damange, starCount, GetVersion(balancingVersion));
        }

        public void PushForAdPerformance(UserDataModel userDataModel, AdEventType type, string adUserAction)
        {
            var hqLevel = GetHQLevel(userDataModel);

            PushForAdPerformance(hqLevel, type.ToString(), adUserAction, defaultVersion);
        }

        private void PushForAdPerformance(string hqLevel, string adEventType, string adUserAction, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnAdPerformance, hqLevel, adEventType, adUserAction, GetVersion(balancingVersion));
        }

        public void PushForScout(UserDataModel userDataModel, string scoutCategory)
        {
            var hqLevel = GetHQLevel(userDataModel);

            PushForScout(hqLevel, scoutCategory, defaultVersion);
        }

        private void PushForScout(string hqLevel, string ScoutCategory, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnScout, hqLevel, ScoutCategory, GetVersion(balancingVersion));
        }

        public void PushForResourceSpent(UserDataModel userDataModel, Currency resourceKind, int resourceAmount, string resourceLocation, bool isGain = false)
        {
            var hqLevel = GetHQLevel(userDataModel);
            PushForResourceSpent(hqLevel, resourceKind.ToString(), resourceAmount, resourceLocation, isGain, defaultVersion);
        }

        private void PushForResourceSpent(string hqLevel, string resourceKind, int resourceAmount, string resourceLocation, bool isGain, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnResourceSpent, hqLevel, resourceKind, resourceAmount, resourceLocation, isGain, GetVersion(balancingVersion));
        }

        public void PushForReplay(UserDataModel userDataModel, string attackerName, bool isStart)
        {
            var hqLevel = GetHQLevel(userDataModel);
            // The log type depends on whether the local user's name matches the attacker's name.
            // string.Equals is case-sensitive here.
            var logType = userDataModel.Name.Equals(attackerName) ? "Attack Log" : "Defense Log";

            PushForReplay(hqLevel, logType, isStart, defaultVersion);
        }

        private void PushForReplay(string hqLevel, string logType, bool isStart, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnReplay, hqLevel, logType, isStart, GetVersion(balancingVersion));
        }

        public void PushForPvEReward(CombatModel combatModel, string rewardType, int rewardAmount)
        {
            string hqLevel = GetHQLevel(combatModel.AttackerData);
            // Uses the same "NN Name" stage label as the other PvE events, so the stage must be
            // registered beforehand.
            var stageNumber = string.Format(defaultStageForamt, stageIndexData[combatModel.PveStageName].ToString(defaultLevelNumberFormat), combatModel.PveStageName);
            
            PushForPvEReward(hqLevel, stageNumber, rewardType, rewardAmount, defaultVersion);
        }

        private void PushForPvEReward(string hqLevel, string stageNumber, string type, int amount, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnPvEReward, hqLevel, stageNumber, type, amount, GetVersion(balancingVersion));
        }

        public void PushForRating(UserDataModel userDataModel, string userAction, string openTrigger)
        {
            var hqLevel = GetHQLevel(userDataModel);
            PushForRating(hqLevel, userAction, openTrigger, defaultVersion);
        }

        private void PushForRating(string hqLevel, string userAction, string openTrigger, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnRating, hqLevel, userAction, openTrigger, GetVersion(balancingVersion));
        }

        public void PushForUIClick(UserDataModel userDataModel, params object[] path)
        {
            // A null or empty path pushes nothing.
            if (path != null && path.Length > 0)
            {
                if (userDataModel == null)
                {
                    userDataModel = userData;
                }

                string hqLevel = GetHQLevel(userDataModel);
                StringBuilder stringBuilder = new StringBuilder();

                // Path parts are joined with "-" and none is added after the last part. For
                // example, ("Shop", "Gems", 3) becomes "Shop-Gems-3".
                for (int i = 0; i < path.Length; i++)
                {
                    stringBuilder.Append(path[i]);

                    if (i < path.Length - 1)
                    {
                        stringBuilder.Append("-");
                    }
                }

                PushForUIClick(hqLevel, stringBuilder.ToString(), defaultVersion);
            }
        }

        private void PushForUIClick(string hqLevel, string uiPath, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnUIClick, hqLevel, uiPath, GetVersion(balancingVersion));
        }

        public void PushForAdRewardPerformance(UserDataModel userDataModel, AdRewardType type, string format, params string[] userAction)
        {
            // At least one action is required. With an empty format, only the first action is sent
            // and the rest are ignored.
            if (userAction != null && userAction.Length > 0)
            {
                string hqLevel = GetHQLevel(userDataModel);
                string rewardType = GetAdRewardTypeName(type);
                string userActionString = string.Empty;

                if (string.IsNullOrEmpty(format))
                {
                    userActionString = userAction[0];
                }
                else
                {
                    // With a format, every action is passed to string.Format as an argument. For
                    // example, "{0}:{1}" with "Watch" and "Done" gives "Watch:Done".
                    userActionString = string.Format(format, userAction);
                }

                PushForAdRewardPerformance(hqLevel, rewardType, userActionString, defaultVersion);
            }
        }

        private void PushForAdRewardPerformance(string hqLevel, string rewardType, string userAction, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnAdRewardPerformance, hqLevel, rewardType, userAction, GetVersion(balancingVersion));
        }

        public void PushForTutorialCheckpoint(int tutorialSequence, int tutorialStep, string checkpoint, string tutorialVersion = defaultVersion)
        {
            // Sequence and step use the same plus-one padding as PushForTutorialStep.
            PushTrackingEvent(TrackingEventType.OnTutorialCheckpoint, GetToStringNumber(tutorialSequenceFormat, tutorialSequence, 1), GetToStringNumber(tutorialStepFormat, tutorialStep, 1), checkpoint, GetVersion(tutorialVersion));
        }

        /// <summary>
        /// Sends one OnNumberOfUsedZombieWhenPvPCombatComplete record per ZombieType in the
        /// deployed list, with the attacker's HQ level and the win flag.
        /// </summary>
        public void PushForNumberOfUsedZombieWhenPvPCombatComplete(CombatModel combatModel, List<DeployedUnitRecord> deployedUnityList, bool isWin)
        {
            var hqLevel = GetHQLevel(combatModel.AttackerData);

            var zombiesCountMap = GetZombiesCount(deployedUnityList);

            var iter = zombiesCountMap.GetEnumerator();

            while (iter.MoveNext())
            {
                var zombieKind = GetEntityName(iter.Current.Key.ToString());
                var zombieCount = int.Parse(iter.Current.Value.ToString());
                var zombieLevel = GetEntityLevel(iter.Current.Key.ToString());

                PushForNumberOfUsedZombieWhenPvPCombatComplete(hqLevel, zombieKind, zombieLevel, zombieCount, isWin);
            }
        }

        private void PushForNumberOfUsedZombieWhenPvPCombatComplete(string hqLevel, string zombieKind, string zombieLevel, int zmobieAmount, bool isWin, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnNumberOfUsedZombieWhenPvPCombatComplete, hqLevel, zombieKind, zombieLevel, zmobieAmount, isWin, GetVersion(balancingVersion));
        }

        /// <summary>
        /// Counts only WarTruckAction inputs, grouped by their Argument. The name and level are
        /// resolved the same way as for zombies.
        /// </summary>
        public void PushForNumberOfUsedAbilitiesWhenPvPCombatComplete(CombatModel combatModel, List<CombatInputEvent> combatInputs, bool isWin)
        {
            var hqLevel = GetHQLevel(combatModel.AttackerData);

            var zombiesCountMap = GetAbilitesCount(combatInputs);

            var iter = zombiesCountMap.GetEnumerator();

            while (iter.MoveNext())
            {
                var zombieKind = GetEntityName(iter.Current.Key.ToString());
                var zombieCount = int.Parse(iter.Current.Value.ToString());
                var zombieLevel = GetEntityLevel(iter.Current.Key.ToString());

                PushForNumberOfUsedAbilitiesWhenPvPCombatComplete(hqLevel, zombieKind, zombieLevel, zombieCount, isWin);
            }
        }

        private void PushForNumberOfUsedAbilitiesWhenPvPCombatComplete(string hqLevel, string abilityKind, string abilityLevel, int abilityAmount, bool isWin, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnNumberOfUsedAbilitiesWhenPvPCombatComplete, hqLevel, abilityKind, abilityLevel, abilityAmount, isWin, GetVersion(balancingVersion));
        }

        public void PushForNumberOfRefugeePackagePurchased(UserDataModel userDataModel, string itemName)
        {
            var hqLevel = GetHQLevel(userDataModel);
            PushForNumberOfRefugeePackagePurchased(hqLevel, itemName, defaultVersion);
        }

        private void PushForNumberOfRefugeePackagePurchased(string hqLevel, string productKind, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnNumberOfRefugeePackagePurchased, hqLevel, productKind, GetVersion(balancingVersion));
        }
        #endregion

        public void PushForNewsPopupImpression(UserDataModel userDataModel, string newsPopupTrackingID)
        {
            var hqLevel = GetHQLevel(userDataModel);
            PushForNewsPopupImpression(hqLevel, newsPopupTrackingID, defaultVersion);
        }

        private void PushForNewsPopupImpression(string hqLevel, string newsPopupTrackingID, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnNewsPopupImp, hqLevel, newsPopupTrackingID, GetVersion(balancingVersion));
        }

        public void PushForNewsPopup(UserDataModel userDataModel, string newsPopupTrackingID, string newsPopupAction)
        {
            var hqLevel = GetHQLevel(userDataModel);
            PushForNewsPopup(hqLevel, newsPopupTrackingID, newsPopupAction, defaultVersion);
        }

        private void PushForNewsPopup(string hqLevel, string newsPopupTrackingID, string newsPopupAction, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnNewsPopup, hqLevel, newsPopupTrackingID, newsPopupAction, GetVersion(balancingVersion));
        }

        public void PushForGuideMissionComplete(UserDataModel userDataModel, string mainQuestID, string missionQuestID,
            string wasActiveMission)
        {
            var hqLevel = GetHQLevel(userDataModel);
            var diamonds = userDataModel.Diamond.ToString();
            // Only the exact lowercase string "true" gives "Active". Any other value, including
            // "True" or null, gives "NotActive".
            if (wasActiveMission == "true")
            {
                wasActiveMission = "Active";
            } else
            {
                wasActiveMission = "NotActive";
            }

            PushForGuideMissionComplete(hqLevel, mainQuestID, missionQuestID, wasActiveMission, diamonds, defaultVersion);
        }

        private void PushForGuideMissionComplete(string hqLevel, string mainQuestID, string missionQuestID, string wasActiveMission, string diamonds, string balancingVersion = defaultVersion)
        {
            // Here the two quest IDs come before the HQ level in the array, unlike most events,
            // which start with the HQ level.
            PushTrackingEvent(TrackingEventType.OnGuideMissionComplete, mainQuestID, missionQuestID, hqLevel, wasActiveMission, diamonds, GetVersion(balancingVersion));
        }

        public void PushForGuideMissionBubbleClick(UserDataModel userDataModel)
        {
            var hqLevel = GetHQLevel(userDataModel);
            PushForGuideMissionBubbleClick(hqLevel, defaultVersion);
        }

        private void PushForGuideMissionBubbleClick(string hqLevel, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnGuideMissionBubbleClick, hqLevel, GetVersion(balancingVersion));
        }

        public void PushForRewardMissionBubbleClick(UserDataModel userDataModel)
        {
            var hqLevel = GetHQLevel(userDataModel);
            PushForRewardMissionBubbleClick(hqLevel, defaultVersion);
        }

        private void PushForRewardMissionBubbleClick(string hqLevel, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnRewardMissionBubbleClick, hqLevel, GetVersion(balancingVersion));
        }

        public void PushForGuideMissionBubbleFirstClick(UserDataModel userDataModel)
        {
            var hqLevel = GetHQLevel(userDataModel);
            PushForGuideMissionBubbleFirstClick(hqLevel, defaultVersion);
        }

        private void PushForGuideMissionBubbleFirstClick(string hqLevel, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnGuideMissionBubbleFirstClick, hqLevel, GetVersion(balancingVersion));
        }

        public void PushForRewardMissionBubbleFirstClick(UserDataModel userDataModel)
        {
            var hqLevel = GetHQLevel(userDataModel);
            PushForRewardMissionBubbleFirstClick(hqLevel, defaultVersion);
        }

        private void PushForRewardMissionBubbleFirstClick(string hqLevel, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnRewardMissionBubbleFirstClick, hqLevel, GetVersion(balancingVersion));
        }

        public void PushForGuideMissionBubbleFirstDisplay(UserDataModel userDataModel)
        {
            var hqLevel = GetHQLevel(userDataModel);
            PushForGuideMissionBubbleFirstDisplay(hqLevel, defaultVersion);
        }

        private void PushForGuideMissionBubbleFirstDisplay(string hqLevel, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnGuideMissionBubbleFirstDisplay, hqLevel, GetVersion(balancingVersion));
        }

        public void PushForRewardMissionBubbleFirstDisplay(UserDataModel userDataModel)
        {
            var hqLevel = GetHQLevel(userDataModel);
            PushForRewardMissionBubbleFirstDisplay(hqLevel, defaultVersion);
        }

        private void PushForRewardMissionBubbleFirstDisplay(string hqLevel, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnRewardMissionBubbleFirstDisplay, hqLevel, GetVersion(balancingVersion));
        }

        public void PushForSurvivorBonusReceive(UserDataModel userDataModel)
        {
            // This event identifies the user by device token and name, not by HQ level.
            string uniqueIdentifier = userDataModel.DeviceToken;
            string siteName = userDataModel.Name;
            PushForSurvivorBonusReceive(uniqueIdentifier, siteName, defaultVersion);
        }

        private void PushForSurvivorBonusReceive(string deviceId, string siteName, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnSurvivorBonusReceive, deviceId, siteName, GetVersion(balancingVersion));
        }

        public void PushForAutoAssignUsed(UserDataModel userDataModel)
        {
            string siteName = userDataModel.Name;
            PushForAutoAssignUsed(siteName, defaultVersion);
        }


        private void PushForAutoAssignUsed(string siteName, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnAutoAssignUsed, siteName, GetVersion(balancingVersion));
        }

        public void PushForPvPAttackWon(UserDataModel userDataModel)
        {
            // A null user pushes nothing instead of failing.
            if (userDataModel != null)
            {
                string siteName = userDataModel.Name;
                string hqLevel = GetHQLevel(userDataModel);
                PushForPvPAttackWon(siteName, hqLevel, defaultVersion);
            }
        }

        private void PushForPvPAttackWon(string siteName, string hqLevel, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnPvPAttackWon, siteName, hqLevel, GetVersion(balancingVersion));
        }

        public void PushForPvPAttackLost(UserDataModel userDataModel)
        {
            if (userDataModel != null)
            {
                string siteName = userDataModel.Name;
                string hqLevel = GetHQLevel(userDataModel);
                PushForPvPAttackLost(siteName, hqLevel, defaultVersion);
            }
        }

        private void PushForPvPAttackLost(string siteName, string hqLevel, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnPvPAttackLost, siteName, hqLevel, GetVersion(balancingVersion));
        }

        public void PushForZombieReinforced(UserDataModel userDataModel, List<string> zombieUnit)
        {
            string siteName = userDataModel.Name;
            string hqLevel = GetHQLevel(userDataModel);

            // Sends one event per list entry, so duplicate unit names give duplicate events.
            for (int i = 0; i < zombieUnit.Count; i++)
            {
                PushForZombieReinforced(hqLevel, zombieUnit[i], siteName, defaultVersion);
            }
        }

        private void PushForZombieReinforced(string hqLevel, string zombieUnit, string siteName, string balancingVersion = defaultVersion)
        {
            PushTrackingEvent(TrackingEventType.OnZombieReinforced, hqLevel, zombieUnit, siteName, GetVersion(balancingVersion));
        }

        public void PushForPVERetry(UserDataModel userDataModel, string pveMapName)
        {
            string hqLevel = GetHQLevel(userDataModel);
            PushForPVERetry(pveMapName, hqLevel, defaultVersion);
        }

        private void PushForPVERetry(string pveMap, string hqLevel, string balancingVersion = defaultVersion)
        {
            // The map name comes before the HQ level in this event's array.
            PushTrackingEvent(TrackingEventType.OnPVERetryButton, pveMap, hqLevel, GetVersion(balancingVersion));
        }

        /// <summary>
        /// Push했던 데이터 중에 tutorialsquence, step이 0 혹은 1부터 시작해야 하기때문에 addNumber필요
        /// foramtType: Lv 00
        /// </summary>
        #region Helper Function
        private string GetToStringNumber(string format, int index, int addNumber = 0)
        {
            // Adds the offset before padding. For example, index 4 with addNumber 1 gives "05", so
            // with tutorialSequenceFormat the result is "Sequence 05".
            return string.Format(format, (index + addNumber).ToString(defaultLevelNumberFormat));
        }

        private string GetHQLevel(UserDataModel userDataModel)
        {
            // Uses the first building tagged Headquarters. The user must own one, because hq is
            // dereferenced without a check. The output looks like "HQ Level 07".
            var hq = userDataModel.Buildings.Find(data => data.HasTag(StructureTag.Headquarters));
            return string.Format(hqLevelFormat, lockManager.GetEntityLevel(hq.ObjectName).ToString(defaultLevelNumberFormat));
        }

        private string GetEntityLevel(string objectName)
        {
            // Formats the level from lockManager as "Lv NN"; for example, level 3 gives "Lv 03".
            return string.Format(defaultLevelFormat,  lockManager.GetEntityLevel(objectName).ToString(defaultLevelNumberFormat));
        }

        private string GetEntityName(string objectName)
        {
            // The object must have DisplayNameData in static data, because the result is
            // dereferenced without a check.
            var individualData = staticData.GetFirstDataComponent<DisplayNameData>(objectName);
            return individualData.EntityObjectName;
        }

        /// <summary>
        /// Counts trucks, not passengers. Each truck with a non-empty passenger type and a positive
        /// PassengerCount adds one. For example, trucks A(5), A(2) and B(0) give {A: 2}.
        /// </summary>
        private Dictionary<string, int> GetZombiesCount(List<CargoTruckUserData> cargoTruckData)
        {
            Dictionary<string, int> countResult = new Dictionary<string, int>();

            for (int i = 0; i < cargoTruckData.Count; i++)
            {
                int count = 0;
                if (string.IsNullOrEmpty(cargoTruckData[i].PassengerType) || cargoTruckData[i].PassengerCount <= 0)
                {
                    continue;
                }

                if (countResult.TryGetValue(cargoTruckData[i].PassengerType, out count))
                {
                    countResult[cargoTruckData[i].PassengerType] = ++count;
                }
                else
                {
                    countResult.Add(cargoTruckData[i].PassengerType, 1);
                }
            }

            return countResult;
        }

        /// <summary>
        /// Every record counts once toward its ZombieType, with no filtering.
        /// </summary>
        private Dictionary<string, int> GetZombiesCount(List<DeployedUnitRecord> unitList)
        {
            Dictionary<string, int> countResult = new Dictionary<string, int>();

            for (int i = 0; i < unitList.Count; i++)
            {
                int count = 0;
                if (countResult.TryGetValue(unitList[i].ZombieType, out count))
                {
                    countResult[unitList[i].ZombieType] = ++count;
                }
                else
                {
                    countResult.Add(unitList[i].ZombieType, 1);
                }
            }

            return countResult;
        }

        private Dictionary<string, int> GetAbilitesCount(List<CombatInputEvent> abilityList)
        {
            Dictionary<string, int> countResult = new Dictionary<string, int>();

            // Only WarTruckAction events are kept; other inputs are dropped before counting.
            var convertedEvents = abilityList.FindAll((currentEvent) => currentEvent.EventAction == CombatInputEvent.InputAction.WarTruckAction);

            for (int i = 0; i < convertedEvents.Count; i++)
            {
                int count = 0;
                if (countResult.TryGetValue(convertedEvents[i].Argument, out count))
                {
                    countResult[convertedEvents[i].Argument] = ++count;
                }
                else
                {
                    countResult.Add(convertedEvents[i].Argument, 1);
                }
            }

            return countResult;
        }

        private Dictionary<string, BuildingInfoData> GetBuildingInfo(List<StructureUserData> structureList)
        {
            Dictionary<string, BuildingInfoData> buildingInfoResult = new Dictionary<string, BuildingInfoData>();

            for (int i = 0; i < structureList.Count; i++)
            {
                // Grouping uses the display name, while the level is still looked up by the
                // building's own object name.
                var name = GetEntityName(structureList[i].ObjectName);
                var level = lockManager.GetEntityLevel(structureList[i].ObjectName);

                BuildingInfoData buildingData = null;
                // Two buildings that share a display name, at levels 3 and 5, give TotalAmount 2
                // and TotalLevel 8.
                if (buildingInfoResult.TryGetValue(name, out buildingData))
                {
                    buildingData.TotalAmount++;
                    buildingData.TotalLevel += level;
                    buildingInfoResult[name] = buildingData;
                }
                else
                {
                    buildingData = new BuildingInfoData();
                    buildingData.TotalAmount = 1;
                    buildingData.TotalLevel = level;
                    buildingInfoResult.Add(name, buildingData);
                }
            }

            return buildingInfoResult;
        }

        /// <summary>
        /// Makes two passes. The first sums capacity and assigned people per assignment category
        /// from the user's assignments. The second builds an entry for every PeopleAbilityCategory
        /// and computes each share once the grand totals are known.
        /// </summary>
        private Dictionary<string, RefugeeAssignedData> GetRefugeeAssignedData(UserDataModel userDataModel)
        {
            Dictionary<string, RefugeeAssignedData> refugeeAssignedResult = new Dictionary<string, RefugeeAssignedData>();

            var assignedList = userDataModel.Assignments;
            // The loops below cast 0 to n-1 to the enum, so this relies on PeopleAbilityCategory
            // values running contiguously from zero.
            int abilityCategoryTypeLength = Enum.GetNames(typeof(PeopleAbilityCategory)).Length;

            Dictionary<string, int> capacityResult = new Dictionary<string, int>();
            Dictionary<string, int> peopleAssignedResult = new Dictionary<string, int>();

            int maxAllCapacity = 0;
            int townAllResidents = 0;
            int allResidents = 0;

            for (int i = 0; i < assignedList.Count; i++)
            {
                var buildingName = userDataManager.GetBuildingNameFromId(assignedList[i].Id);
                int dicValue = 0;

                // An id that matches no building is looked up as a cargo truck, whose TruckName
                // serves as the static data key.
                if(string.IsNullOrEmpty(buildingName))
                {
                    buildingName = cargoTruckManager.GetTruckFromId(userDataModel, assignedList[i].Id).TruckName;
                }

                AssignmentData assignmentData = staticData.GetFirstDataComponent<AssignmentData>(buildingName);

                // Assignments without AssignmentData add neither capacity nor people.
                if (assignmentData == null)
                {
                    continue;
                }

                if (capacityResult.TryGetValue(assignmentData.AssignmentCategory.ToString(), out dicValue))
                {
                    // Capacity counts base slots plus extra slots. For example, 4 slots and 2
                    // extra slots add 6 to the category.
                    capacityResult[assignmentData.AssignmentCategory.ToString()] = dicValue + assignmentData.SlotCount + assignmentData.ExtraSlots.Count;
                }
                else
                {
                    capacityResult.Add(assignmentData.AssignmentCategory.ToString(), assignmentData.SlotCount + assignmentData.ExtraSlots.Count);
                }

                // A null AssignedPeople adds capacity but no people.
                if (assignedList[i].AssignedPeople != null)
                {
                    if (peopleAssignedResult.TryGetValue(assignmentData.AssignmentCategory.ToString(), out dicValue))
                    {
                        peopleAssignedResult[assignmentData.AssignmentCategory.ToString()] = dicValue + assignedList[i].AssignedPeople.Count;
                    }
                    else
                    {
                        peopleAssignedResult.Add(assignmentData.AssignmentCategory.ToString(), assignedList[i].AssignedPeople.Count);
                    }
                }
            }

            for (int i = 0; i < abilityCategoryTypeLength; i++)
            {
                PeopleAbilityCategory currentType = (PeopleAbilityCategory)i;

                RefugeeAssignedData data = new RefugeeAssignedData();

                if (capacityResult.ContainsKey(currentType.ToString()))
                {
                    data.Capacity = capacityResult[currentType.ToString()];
                }

                if (peopleAssignedResult.ContainsKey(currentType.ToString()))
                {
                    data.PeopleAssigned = peopleAssignedResult[currentType.ToString()];
                }

                // People in town come from the refugee manager for each category, not from the
                // assignments.
                data.PeopleInTown = userRefugeeManager.GetRefugeeCount(userDataModel, currentType);

                maxAllCapacity += data.Capacity;
                townAllResidents += data.PeopleInTown;
                allResidents += data.PeopleAssigned;

                refugeeAssignedResult.Add(currentType.ToString(), data);
            }

            // Needs its own pass because the shares depend on totals that exist only after every
            // category has been summed.
            for (int i = 0; i < abilityCategoryTypeLength; i++)
            {
                PeopleAbilityCategory currentType = (PeopleAbilityCategory)i;
                var data = refugeeAssignedResult[currentType.ToString()];

                // For example, capacities of 6 and 4 give CapacityRate values of 0.6 and 0.4.
                data.CapacityRate = GetRate(data.Capacity, maxAllCapacity);
                data.PeopleInTownRate = GetRate(data.PeopleInTown, townAllResidents);
                data.PeopleAssignedRate = GetRate(data.PeopleAssigned, allResidents);

                refugeeAssignedResult[currentType.ToString()] = data;
            }

            return refugeeAssignedResult;
        }

        private float GetRate(int currentData, int totalData)
        {
            // A total of zero or less returns 0 instead of dividing.
            if(totalData <= 0)
            {
                return default(float);
            }

            // Float division: 3 of 12 gives 0.25.
            return currentData * (float)1 / totalData;
        }

        public void SetStageIndexData(string stageName , string objectName)
        {
            // The first registration for a stage name wins; later calls with other object names
            // are ignored.
            if(!stageIndexData.ContainsKey(stageName))
            {
                stageIndexData.Add(stageName, GetStageIndex(objectName));
            }
        }

        private int GetStageIndex(string data)
        {
            // Parses from the first digit to the end. "Stage12" gives 12, while "A3b" fails
            // TryParse and gives 0. The object name must contain a digit, because without one
            // FindIndex returns -1 and Substring throws.
            int digitIndex = Array.FindIndex(data.ToCharArray(), character => character >= '0' && character <= '9');
            int result = 0;
            int.TryParse(data.Substring(digitIndex), out result);
            return result;
        }

        private string GetVersion(string customVersion)
        {
            // Only the sentinel default is replaced, so an explicit version passed by a caller is
            // kept.
            if(defaultVersion.Equals(customVersion))
            {
                return UnityEngine.Application.version;
            }

            return customVersion;
        }

        private int GetPvPLevelGap(CombatModel combatModel)
        {
            UserDataModel attacker = combatModel.AttackerData;
            UserDataModel defencer = combatModel.DefenderData;

            var atkHQ = attacker.Buildings.Find(data => data.HasTag(StructureTag.Headquarters));
            var defHQ = defencer.Buildings.Find(data => data.HasTag(StructureTag.Headquarters));

            int atkHQLevel = lockManager.GetEntityLevel(atkHQ.ObjectName);
            int defHQLevel = lockManager.GetEntityLevel(defHQ.ObjectName);

            // The gap is the defender's level minus the attacker's. Defender 9 and attacker 7 give
            // 2, so a positive gap means the target's HQ is higher. Both users must own a
            // Headquarters building.
            return defHQLevel - atkHQLevel;
        }

        public void AddScoutCount()
        {
            ++pvpScoutCount;
        }

        public void ResetScoutCount()
        {
            pvpScoutCount = 0;
        }

        public void SumDamageValue(WorldObject unit, float damage)
        {
            // Nothing is accumulated when there is no combat model or when a replay is playing, so
            // replays do not add to live damage totals.
            if(combatModel == null || combatModel.IsReplay)
            {
                return;
            }

            var displayData = staticData.GetFirstDataComponent<DisplayNameData>(unit.Name);
            string dataName = unit.Name;
            bool isAttacker = unit.Team == WorldObject.GameTeam.Attack;

            // Naming order: the display name if static data has one; otherwise names containing
            // "normalZombie" in any case merge into normalZombieCategory; otherwise the raw unit
            // name.
            if (displayData == null)
            {
                if (dataName.ToLower().Contains(normalZombieContainWord.ToLower()))
                {
                    dataName = normalZombieCategory;
                }
            }
            else
            {
                dataName = displayData.EntityObjectName;
            }

            if (isAttacker)
            {
                var attackerData = staticData.GetFirstDataComponent<AttackZombieData>(unit.Name);

                // && binds tighter than ||. Damage is kept for pawns that have AttackZombieData,
                // or for any unit mapped to the normal zombie category.
                if (unit.IsPawn() && attackerData != null || dataName.Contains(normalZombieCategory))
                {
                    if (attackerDamange.ContainsKey(dataName))
                    {
                        attackerDamange[dataName] += damage;
                    }
                    else
                    {
                        attackerDamange.Add(dataName, damage);
                    }
                }
            }
            else
            {
                // On the defending side, only damage to structures is totalled.
                if (unit.IsStructure())
                {
                    if (defenderDamange.ContainsKey(dataName))
                    {
                        defenderDamange[dataName] += damage;
                    }
                    else
                    {
                        defenderDamange.Add(dataName, damage);
                    }
                }
            }
        }

        /// <summary>
        /// PushForPvPDamageResult also calls this. Call it directly before a combat whose totals
        /// were never pushed, so that old damage is not reported with the new combat.
        /// </summary>
        public void ClearDamageValueData()
        {
            attackerDamange.Clear();
            defenderDamange.Clear();
        }

        private string GetAdRewardTypeName(AdRewardType type)
        {
            string result = string.Empty;

            // Only DoubleCombatReward has a custom label; every other type is sent as its enum
            // name.
            switch (type)
            {
                case AdRewardType.DoubleCombatReward:
                    {
                        result = "Double Reward at Combat";
                        break;
                    }
                default:
                    {
                        result = type.ToString();
                        break;
                    }
            }

            return result;
        }

        private int GetResidenceCount(UserDataModel userDataModel)
        {
            int result = 0;
            // Counts buildings whose ObjectName is exactly "LivingSpace"; an empty result gives 0.
            var userResidences = userDataModel.Buildings.FindAll((structureUserData) => structureUserData.ObjectName.Equals("LivingSpace"));

            if (userResidences != null && userResidences.Count > 0)
            {
                result = userResidences.Count;
            }
            return result;
        } 
        #endregion
    }
}
