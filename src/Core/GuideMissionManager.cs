/*
 * Tracks the local player's progress on guide missions, which are defined in static data and
 * grouped under a main id, and claims their rewards. Initialize subscribes handlers to assignment,
 * refugee, purchase and timer events. Those handlers, and the public PvP, PvE and purchase update
 * methods, pass each unrewarded user mission that has a static definition through
 * UpdateGuideMissionUserData. ChangeGuideMissionUserData then clamps the new values, sends the
 * change to the server and raises OnGuideMissionFulfilled when a target is first reached.
 * CompleteGuideMission asks the server for the reward, and its response handler credits currency,
 * marks the mission rewarded and raises OnGuideMissionCompleted. Static definitions and user
 * records are indexed by id and by main id on first lookup.
 */
using System;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using Obbenor.Game.Network;

namespace Obbenor.Game.Core
{
    public class GuideMissionManager : ISingleton
    {
        /// <summary>
        /// Each dependency below is looked up through the context on every access; none of them is
        /// stored in a field.
        /// </summary>
        private Context context { get { return MainContext.Instance; } }
        private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(); } }
        private TimerManager timerManager { get { return context.GetInstance<TimerManager>(); } }
        private PurchaseManager purchaseManager { get { return context.GetInstance<PurchaseManager>(); } }
        /// <summary>
        /// The local user's model, whose GuideMissionData list holds the per-mission progress
        /// records this class reads and mutates.
        /// </summary>
        private UserDataModel userData { get { return context.GetInstance<UserDataManager>().GetLocalUserData(); } }
        private UserDataManager userDataManager { get { return context.GetInstance<UserDataManager>(); } }
        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(); } }
        private LockManager lockManager { get { return context.GetInstance<LockManager>(); } }
        private CampaignManager campaignManager { get { return context.GetInstance<CampaignManager>(); } }
        private CurrencyManager currencyManager { get { return context.GetInstance<CurrencyManager>(); } }
        private UserRefugeeManager userRefugeeManager { get { return context.GetInstance<UserRefugeeManager>(); } }
        private AssignmentManager assignmentManager { get { return context.GetInstance<AssignmentManager>(); } }
        private UserSiteManager userSiteManager { get { return context.GetInstance<UserSiteManager>(); } }

        /// <summary>
        /// Raised with the static definition after the server confirms a reward and the local
        /// record has been marked rewarded.
        /// </summary>
        public Action<GuideMissionData> OnGuideMissionCompleted;
        /// <summary>
        /// Raised with the mission id when ConditionValue moves from below its target to at or
        /// above it, so it fires once per crossing, not on every update.
        /// </summary>
        public Action<int> OnGuideMissionFulfilled;
        
        /// <summary>
        /// Stays null until InitializeGuideMissionData runs, and acts as the flag that the two
        /// static-data dictionaries below have been filled.
        /// </summary>
        private GuideMissionDataComponent guideMissionDataComponent = null;
        private System.Collections.Generic.Dictionary<int, GuideMissionData> guideMissionListById = new System.Collections.Generic.Dictionary<int, GuideMissionData>();
        private System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<GuideMissionData>> guideMissionListByMainId = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<GuideMissionData>>();

        /// <summary>
        /// Built from userData.GuideMissionData on the first GetGuideMissionUserData call and never
        /// rebuilt afterwards. It holds the same record objects as that list, so changes made
        /// through either one are visible in both.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, GuideMissionUserData> guideMissionUserDataListById = null;
        /// <summary>
        /// Built lazily by GetGuideMissionUserDataList; each list keeps the order of
        /// userData.GuideMissionData.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<GuideMissionUserData>> guideMissionUserDataListByMainId = null;

        /// <summary>
        /// Cache for IsAllGuideMissionCompleted. Once it becomes true it is never recomputed.
        /// </summary>
        private bool allCompleted = false;
        /// <summary>
        /// Cleared after each confirmed reward so that the next IsAllGuideMissionCompleted call
        /// rescans the user records.
        /// </summary>
        private bool refreshedAllCompletionCheck = false;

        public bool isGMBubbleFirstClick = true;
        public bool isRMBubbleFirstDisplay = true;
        public bool isRMBubbleFirstClick = true;

        /// <summary>
        /// Must run before the handlers can receive events. It subscribes them, sorts the user
        /// records, and only then reports the bootstrap step as complete.
        /// </summary>
        public void Initialize()
        {
            assignmentManager.OnAssignment += UpdateAssignSurvivorGuideMission;
            assignmentManager.OnAutoAssign += UpdateAssignSurvivorGuideMission;
            userRefugeeManager.OnAccept += UpdateAcceptSurvivorGuideMission;
            purchaseManager.OnProductPurchased += UpdateBuyProductGuideMission;
            timerManager.OnTimerCompleted += UpdateTimerEventMission;

            // Sorts the records by ascending Id, using subtraction as the comparer. For example,
            // ids 7 and 3 give 4, so 3 comes first. Every later scan and the per-main-id lists
            // follow this order.
            userData.GuideMissionData.Sort((item1, item2) => { return item1.Id - item2.Id; });

            context.GetInstance<BootstrapManager>().NotifyBootstrapStepComplete();
        }

      
        /// <summary>
        /// Returns the stored progress toward the target. GetGuideMissionUserData substitutes a new
        /// default record for an unknown id, so the value then comes from that record.
        /// </summary>
        public int GetGuideMissionRequirementProgress(int id)
        {
            GuideMissionUserData guideMissionUserData = GetGuideMissionUserData(id);

            if (guideMissionUserData == null)
            {
                return -1;
            }

            return guideMissionUserData.ConditionValue;
        }

        /// <summary>
        /// Returns the target count from the static definition, or -1 when no definition exists for
        /// the id.
        /// </summary>
        public int GetGuideMissionRequirement(int id)
        {
            GuideMissionData guideMissionData = GetGuideMissionData(id);

            if (guideMissionData == null)
            {
                return -1;
            }

            return guideMissionData.Condition.Number;
        }

        /// <summary>
        /// True when the mission is fulfilled but not yet rewarded. For example, with a target of
        /// 3, a ConditionValue of 3 gives true and 2 gives false; a rewarded mission always gives
        /// false.
        /// </summary>
        public bool CheckGuideMissionState(int id)
        {
            GuideMissionUserData guideMissionUserData = GetGuideMissionUserData(id);
            GuideMissionData guideMissionData = GetGuideMissionData(id);

            return (!guideMissionUserData.ReceivedRewardsYn
                && !(guideMissionUserData.ConditionValue < guideMissionData.Condition.Number));
        }

        /// <summary>
        /// True when every sibling under the same main id with a smaller Id has been rewarded. For
        /// siblings 101, 102 and 103, asking about 103 while 102 is unrewarded gives false. The
        /// lowest id in a group always gives true.
        /// </summary>
        public bool CheckPreviousGuideMissionCompleted(int id)
        {
            GuideMissionUserData guideMissionUserData = GetGuideMissionUserData(id);
            System.Collections.Generic.List<GuideMissionUserData> subGuideMissionUserDataList = GetGuideMissionUserDataList(guideMissionUserData.MainId);

            bool previousCompleted = true;
            for (int i = 0; i < subGuideMissionUserDataList.Count; i++)
            {
                GuideMissionUserData userData = subGuideMissionUserDataList[i];
                if (userData.Id < guideMissionUserData.Id
                    && !userData.ReceivedRewardsYn)
                {
                    previousCompleted = false;
                    break;
                }
            }

            return previousCompleted;
        }

        #region Check GuideMission Progress
        /// <summary>
        /// Counts owned structures, or cargo trucks if the name is not a structure, that share
        /// buildingName's base entity at its level or higher. A name that is neither gives 0. For
        /// example, if buildingName is a level-2 entry and the player owns levels 1, 2 and 3 of
        /// that base, the result is 2.
        /// </summary>
        private int GetNumberOfSpecificBuilding(string buildingName)
        {
            int number = 0;

            StructureData structureData = staticData.GetFirstDataComponent<StructureData>(buildingName, false);
            CargoTruckData cargoTruckData = staticData.GetFirstDataComponent<CargoTruckData>(buildingName, false);

            StaticLevelData targetStaticLevelData = lockManager.GetEntityLevelData(buildingName);

            if (structureData != null)
            {
                System.Collections.Generic.List<StructureUserData> buildingList = userData.Buildings.FindAll(building => CompareStaticLevelData(targetStaticLevelData, building.ObjectName));
                number = buildingList.Count;
            }
            else if (cargoTruckData != null)
            {
                System.Collections.Generic.List<CargoTruckUserData> cargoTruckList = userData.CargoTrucks.FindAll(cargoTruck => CompareStaticLevelData(targetStaticLevelData, cargoTruck.TruckName));
                number = cargoTruckList.Count;
            }

            return number;
        }

        /// <summary>
        /// True when the owned count reaches number; a number of 0 or less is always met.
        /// </summary>
        private bool HasNumberOfSpecificBuilding(int number, string buildingName)
        {
            bool hasBuilding = false;

            if (GetNumberOfSpecificBuilding(buildingName) >= number)
            {
                hasBuilding = true;
            }

            return hasBuilding;
        }

        /// <summary>
        /// True when the user owns an ability with the condition's base entity at its level or
        /// higher.
        /// </summary>
        private bool CheckResearchAbility(GuideMissionData guideMissionData)
        {
            StaticLevelData targetStaticLevelData = lockManager.GetEntityLevelData(guideMissionData.Condition.Name);
            string data = userData.Abilities.Find(item => CompareStaticLevelData(targetStaticLevelData, item));

            return !String.IsNullOrEmpty(data);
        }

        /// <summary>
        /// Same test as CheckResearchAbility, applied to the user's zombie list.
        /// </summary>
        private bool CheckResearchZombie(GuideMissionData guideMissionData)
        {
            StaticLevelData targetStaticLevelData = lockManager.GetEntityLevelData(guideMissionData.Condition.Name);
            string data = userData.Zombies.Find(item => CompareStaticLevelData(targetStaticLevelData, item));

            return !String.IsNullOrEmpty(data);
        }

        /// <summary>
        /// Matches on the same base entity name with a level at least the target's. Against a
        /// level-3 target, level 5 of that base matches and level 2 does not.
        /// </summary>
        private bool CompareStaticLevelData(StaticLevelData targetStaticLevelData, string checkDataName)
        {
            StaticLevelData checkStaticLevelData = lockManager.GetEntityLevelData(checkDataName);
            return (checkStaticLevelData.BaseEntityName == targetStaticLevelData.BaseEntityName
                    && checkStaticLevelData.Level >= targetStaticLevelData.Level);
        }
        #endregion

        /// <summary>
        /// Sends the reward request only for a fulfilled, unrewarded mission; otherwise it does
        /// nothing. No local state changes until the response arrives.
        /// </summary>
        public void CompleteGuideMission(int id)
        {
            if (CheckGuideMissionState(id))
            {
                GetGuideMissionReward request = new GetGuideMissionReward(id, OnResponseCompleteGuideMission);
                request.Send();
            }
        }

        /// <summary>
        /// Does nothing when result is false. On success it credits the rewards, computes the
        /// tracking flag, marks the mission rewarded, pushes tracking events, resets the completion
        /// cache and raises OnGuideMissionCompleted, in that order.
        /// </summary>
        private void OnResponseCompleteGuideMission(int id, bool result)
        {
            if (result)
            {
                GuideMissionData guideMissionData = GetGuideMissionData(id);

                if (guideMissionData == null)
                {
                    return;
                }

                // Each reward entry is credited separately, so a definition with two currencies
                // makes two Receive calls.
                for (int i = 0; i < guideMissionData.Reward.Count; i++)
                {
                    CurrencyAmount currencyAmount = guideMissionData.Reward[i];
                    currencyManager.Receive(userData, currencyAmount.Currency, currencyAmount.Amount, false);
                }

                GuideMissionUserData guideMissionUserData = GetGuideMissionUserData(id);
                bool isMainCompleted = false;
                System.Collections.Generic.List<int> unlockedMainMissionIds = new System.Collections.Generic.List<int>();
                // This scan only produces isMainCompleted for the tracking calls. It runs before
                // ReceivedRewardsYn is set, so the mission being rewarded still counts as
                // unrewarded here.
                for (int i=0; i<userData.GuideMissionData.Count; i++)
                {
                    GuideMissionUserData lastMissionUserData = userData.GuideMissionData[i];
                    if(lastMissionUserData.ReceivedRewardsYn || unlockedMainMissionIds.Contains(lastMissionUserData.MainId))
                    {
                        continue;
                    }

                    if(userSiteManager.GetHqLevel() < guideMissionData.HQLevel)
                    {
                        continue;
                    }

                    if(i == id)
                    {
                        isMainCompleted = true;
                    }
                    unlockedMainMissionIds.Add(guideMissionUserData.MainId);
                }

                // From here on UpdateGuideMissionUserData skips this record and
                // CheckGuideMissionState returns false for it.
                guideMissionUserData.ReceivedRewardsYn = true;

                TrackingEventListener.Instance.PushForGuideMissionComplete(userData, guideMissionData.MainId.ToString(), guideMissionData.Id.ToString(), isMainCompleted.ToString());
                GoogleAnalyticsManager.Instance.PushForGuideMissionComplete(userData, guideMissionData.MainId, guideMissionData.Id, isMainCompleted);

                // Forces the next IsAllGuideMissionCompleted call to rescan the records.
                refreshedAllCompletionCheck = false;

                if (OnGuideMissionCompleted != null)
                {
                    OnGuideMissionCompleted(guideMissionData);
                }
            }
        }

        #region Update GuideMission Progress
        /// <summary>
        /// Handles only the upgrade, removal and cargo-truck-upgrade timer types; any other
        /// completed timer leaves missions unchanged.
        /// </summary>
        private void UpdateTimerEventMission(TimerEvent timerEvent)
        {
            switch (timerEvent.Type)
            {
                case TimerEvent.EventType.BuildingUpgrade:
                case TimerEvent.EventType.AbilityUpgrade:
                case TimerEvent.EventType.ZombieUpgrade:
                case TimerEvent.EventType.ObjectRemoval:
                case TimerEvent.EventType.CargoTruckUpgrade:
                    UpdateGuideMissionUserData((guideMissionUserData, guideMissionData) =>
                    {
                        // For upgrade and research missions, an event targeting Dependency.Name
                        // adds one to the dependency count. An event targeting Condition.Name adds
                        // one to the condition only if the dependency was already met before this
                        // event.
                        if (guideMissionData.MissionType == GuideMissionType.BuildingUpgrade
                            || guideMissionData.MissionType == GuideMissionType.ResearchAbility
                            || guideMissionData.MissionType == GuideMissionType.ResearchZombie)
                        {
                            int increasedCondition = 0;
                            int increasedDependency = 0;

                            if (timerEvent.TargetOfEvent == guideMissionData.Dependency.Name)
                            {
                                increasedDependency += 1;
                            }

                            if (timerEvent.TargetOfEvent == guideMissionData.Condition.Name)
                            {
                                // Uses DependencyValue from before this event's increment. For
                                // example, with a dependency target of 1 and a stored value of 0,
                                // an event matching both names raises the dependency to 1 but the
                                // condition stays unchanged.
                                if (guideMissionUserData.DependencyValue >= guideMissionData.Dependency.Number)
                                    increasedCondition += 1;
                            }
                            
                            ChangeGuideMissionUserData(guideMissionUserData, guideMissionData, increasedCondition, increasedDependency);
                        }

                        // Obstacle-removal missions count one per ObjectRemoval event, whatever
                        // object was removed.
                        if (timerEvent.Type == TimerEvent.EventType.ObjectRemoval && guideMissionData.MissionType == GuideMissionType.RemoveObstable)
                        {
                            ChangeGuideMissionUserData(guideMissionUserData, guideMissionData, 1, 0);
                        }

                    });
                    break;
            }
        }

        /// <summary>
        /// Battles with a score of zero or below return at once. Otherwise WinPvP adds one, the
        /// ability and zombie variants count matching uses, and HaveTrophy tracks the trophy total.
        /// </summary>
        public void UpdatePvPGuideMission(BattleLogRecord battleLog, ReplayData replayData)
        {
            if (battleLog.Score <= 0)
            {
                return;
            }
            
            UpdateGuideMissionUserData((guideMissionUserData, guideMissionData) =>
            {
                if (guideMissionData.MissionType == GuideMissionType.WinPvP
                    && battleLog.Score > 0)
                {
                    ChangeGuideMissionUserData(guideMissionUserData, guideMissionData, 1, 0);
                }
                else if (guideMissionData.MissionType == GuideMissionType.WinPvPWithAbility)
                {
                    StaticLevelData targetStaticLevelData = lockManager.GetEntityLevelData(guideMissionData.Condition.Name);

                    int increasedCondition = 0;
                    // Each WarTruckAction input whose argument matches the condition counts
                    // separately, so three uses in one battle add 3, limited by the target.
                    for (int i = 0; i < replayData.CombatInputs.Count; i++)
                    {
                        if (replayData.CombatInputs[i].EventAction == CombatInputEvent.InputAction.WarTruckAction
                            && CompareStaticLevelData(targetStaticLevelData, replayData.CombatInputs[i].Argument))
                        {
                            increasedCondition += 1;
                        }
                    }
                    ChangeGuideMissionUserData(guideMissionUserData, guideMissionData, increasedCondition, 0);
                }
                else if (guideMissionData.MissionType == GuideMissionType.WinPvPWithZombie)
                {
                    StaticLevelData targetStaticLevelData = lockManager.GetEntityLevelData(guideMissionData.Condition.Name);

                    int increasedCondition = 0;
                    // Each DeployedUnits entry that matches adds one.
                    for (int i = 0; i < battleLog.DeployedUnits.Count; i++)
                    {
                        if (CompareStaticLevelData(targetStaticLevelData, battleLog.DeployedUnits[i].ZombieType))
                        {
                            increasedCondition += 1;
                        }
                    }
                    ChangeGuideMissionUserData(guideMissionUserData, guideMissionData, increasedCondition, 0);
                }
                else if (guideMissionData.MissionType == GuideMissionType.HaveTrophy)
                {
                    // Raises progress up to the current trophy count and never lowers it. For
                    // example, 450 trophies against a stored 300 gives +150, which is then clamped
                    // to the target.
                    int increasedCondition = 0;
                    if (userData.Trophy > guideMissionUserData.ConditionValue)
                    {
                        increasedCondition = userData.Trophy - guideMissionUserData.ConditionValue;
                    }

                    ChangeGuideMissionUserData(guideMissionUserData, guideMissionData, increasedCondition, 0);
                }
            });
        }

        /// <summary>
        /// Only WinPvE missions whose condition names this stage are updated, and progress is
        /// raised up to the stage's highest recorded score.
        /// </summary>
        public void UpdatePvEGuideMission(string pveStageName)
        {
            UpdateGuideMissionUserData((guideMissionUserData, guideMissionData) =>
            {
                if (guideMissionData.MissionType == GuideMissionType.WinPvE
                    && pveStageName == guideMissionData.Condition.Name)
                {
                    CompletionRecord completion = campaignManager.GetCompletionForStage(userData, pveStageName);
                    int increasedCondition = 0;
                    // For example, a highest score of 3 against a stored 1 gives +2; an equal or
                    // lower score gives 0.
                    if (completion.HighestScore > guideMissionUserData.ConditionValue)
                    {
                        increasedCondition = completion.HighestScore - guideMissionUserData.ConditionValue;
                    }

                    ChangeGuideMissionUserData(guideMissionUserData, guideMissionData, increasedCondition, 0);
                }
            });
        }
        
        /// <summary>
        /// Each accept event adds the size of acceptedRefugees to every AcceptSurvivor mission. A
        /// list of two entries adds 2 per event.
        /// </summary>
        private void UpdateAcceptSurvivorGuideMission(string refugeeName, System.Collections.Generic.List<string> acceptedRefugees)
        {
            UpdateGuideMissionUserData((guideMissionUserData, guideMissionData) =>
            {
                if (guideMissionData.MissionType == GuideMissionType.AcceptSurvivor)
                {
                    ChangeGuideMissionUserData(guideMissionUserData, guideMissionData, acceptedRefugees.Count, 0);
                }
            });
        }
        private void UpdateAssignSurvivorGuideMission(UserDataModel userData, string refugeeName, string unassignRefugeeId, AssignmentUserData assignmentUserData)
        {
            // Assignment events carry a user model, and only events whose Name matches the local
            // user update missions.
            if (this.userData.Name == userData.Name)
            {
                UpdateGuideMissionUserData((guideMissionUserData, guideMissionData) =>
                {
                    if (guideMissionData.MissionType == GuideMissionType.AssignSurvivor)
                    {
                        int assignedPeopleCount = assignmentManager.GetAssignedPoepleCount(userData);
                        // Moves progress to the current assigned count, so the delta can be
                        // negative. For example, a stored 4 with 3 now assigned gives -1.
                        // ChangeGuideMissionUserData clamps the value at 0 and sends the -1 to the
                        // server.
                        int increasedCondition = assignedPeopleCount - guideMissionUserData.ConditionValue;
                        ChangeGuideMissionUserData(guideMissionUserData, guideMissionData, increasedCondition, 0);
                    }
                });
            }
        }

        /// <summary>
        /// Adds one to each BuyProduct mission whose condition names the purchased product id.
        /// </summary>
        public void UpdateBuyProductGuideMission(string productId)
        {
            UpdateGuideMissionUserData((guideMissionUserData, guideMissionData) =>
            {
                if (guideMissionData.MissionType == GuideMissionType.BuyProduct
                    && guideMissionData.Condition.Name == productId)
                {
                    ChangeGuideMissionUserData(guideMissionUserData, guideMissionData, 1, 0);
                }
            });
        }

        /// <summary>
        /// Visits the user records in list order, skipping rewarded records and those without a
        /// static definition. The callback decides whether and by how much to change each record.
        /// </summary>
        private void UpdateGuideMissionUserData(Action<GuideMissionUserData, GuideMissionData> updateCallback)
        {
            for (int i = 0; i < userData.GuideMissionData.Count; i++)
            {
                GuideMissionUserData guideMissionUserData = userData.GuideMissionData[i];
                if (guideMissionUserData.ReceivedRewardsYn)
                {
                    continue;
                }

                GuideMissionData guideMissionData = GetGuideMissionData(guideMissionUserData.Id);
                if (guideMissionData == null)
                {
                    continue;
                }

                updateCallback(guideMissionUserData, guideMissionData);
            }
        }

        /// <summary>
        /// Clamps both counters into the range from 0 to their targets. It then recomputes each
        /// delta as the change actually applied and sends a request only when something changed.
        /// For example, with a target of 5, a stored 4 plus 3 becomes 5 and sends +1.
        /// </summary>
        private void ChangeGuideMissionUserData(GuideMissionUserData guideMissionUserData, GuideMissionData guideMissionData, int increasedCondition, int increasedDependency)
        {
            int prevCondition = guideMissionUserData.ConditionValue;
            int prevDependency = guideMissionUserData.DependencyValue;
            guideMissionUserData.ConditionValue = Math.Min(guideMissionUserData.ConditionValue + increasedCondition, guideMissionData.Condition.Number);
            guideMissionUserData.ConditionValue = Math.Max(guideMissionUserData.ConditionValue, 0);
            guideMissionUserData.DependencyValue = Math.Min(guideMissionUserData.DependencyValue + increasedDependency, guideMissionData.Dependency.Number);
            guideMissionUserData.DependencyValue = Math.Max(guideMissionUserData.DependencyValue, 0);
            increasedCondition = guideMissionUserData.ConditionValue - prevCondition;
            increasedDependency = guideMissionUserData.DependencyValue - prevDependency;

            if (increasedCondition != 0 || increasedDependency != 0)
            {
                UpdateGuideMissionProgress request = new UpdateGuideMissionProgress(guideMissionUserData.Id, increasedDependency, increasedCondition);
                request.Send();
            }

            // In the example above, the move from 4 to 5 raises the event. A later +1 leaves the
            // value at 5, sends nothing and raises nothing.
            if (OnGuideMissionFulfilled != null
                && prevCondition < guideMissionData.Condition.Number
                && guideMissionUserData.ConditionValue >= guideMissionData.Condition.Number)
            {
                OnGuideMissionFulfilled(guideMissionUserData.Id);
            }
        }
        #endregion

        /// <summary>
        /// Loads the static component first, so it can be called before any other lookup.
        /// </summary>
        public int GetMaxSlotNumber()
        {
            InitializeGuideMissionData();

            return guideMissionDataComponent.MaxMissionSlot;
        }

        /// <summary>
        /// Returns null when no static definition has this id.
        /// </summary>
        public GuideMissionData GetGuideMissionData(int id)
        {
            InitializeGuideMissionData();
            
            GuideMissionData data = null;
            guideMissionListById.TryGetValue(id, out data);
            return data;
        }

        /// <summary>
        /// Returns the cached list itself for a known main id. For an unknown one it returns a new
        /// empty list that is not stored, so adding to it registers nothing.
        /// </summary>
        public System.Collections.Generic.List<GuideMissionData> GetGuideMissionDataList(int mainId)
        {
            InitializeGuideMissionData();

            System.Collections.Generic.List<GuideMissionData> guideMssions = null;
            if(!guideMissionListByMainId.TryGetValue(mainId, out guideMssions))
            {
                guideMssions = new System.Collections.Generic.List<GuideMissionData>();
            }
            return guideMssions;
        }
        

        /// <summary>
        /// Fills the id index on the first call; Dictionary.Add throws if two user records share an
        /// Id. An unknown id gets a new default record that is not added to the user data.
        /// </summary>
        public GuideMissionUserData GetGuideMissionUserData(int id)
        {
            if (guideMissionUserDataListById == null)
            {
                guideMissionUserDataListById = new System.Collections.Generic.Dictionary<int, GuideMissionUserData>();

                for (int i = 0; i < userData.GuideMissionData.Count; i++)
                {
                    guideMissionUserDataListById.Add(userData.GuideMissionData[i].Id, userData.GuideMissionData[i]);
                }
            }
            
            GuideMissionUserData data = null;
            if(!guideMissionUserDataListById.TryGetValue(id, out data))
            {
                data = new GuideMissionUserData();
            }
            return data;
        }

        /// <summary>
        /// Groups the user records by main id on the first call. An unknown main id gets a new
        /// empty list that is not stored.
        /// </summary>
        public System.Collections.Generic.List<GuideMissionUserData> GetGuideMissionUserDataList(int mainId)
        {
            if (guideMissionUserDataListByMainId == null)
            {
                guideMissionUserDataListByMainId = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<GuideMissionUserData>>();

                for (int i = 0; i < userData.GuideMissionData.Count; i++)
                {
                    System.Collections.Generic.List<GuideMissionUserData> guideMissions = null;
                    if (!guideMissionUserDataListByMainId.TryGetValue(userData.GuideMissionData[i].MainId, out guideMissions))
                    {
                        guideMissions = new System.Collections.Generic.List<GuideMissionUserData>();
                        guideMissionUserDataListByMainId.Add(userData.GuideMissionData[i].MainId, guideMissions);
                    }

                    guideMissions.Add(userData.GuideMissionData[i]);
                }
            }

            System.Collections.Generic.List<GuideMissionUserData> guideMssions = null;
            if (!guideMissionUserDataListByMainId.TryGetValue(mainId, out guideMssions))
            {
                guideMssions = new System.Collections.Generic.List<GuideMissionUserData>();
            }
            return guideMssions;
        }

        /// <summary>
        /// Loads the static component once and fills both indexes. Every later call returns
        /// immediately because the component is no longer null.
        /// </summary>
        private void InitializeGuideMissionData()
        {
            if (guideMissionDataComponent == null)
            {
                guideMissionDataComponent = staticData.GetFirstDataComponent<GuideMissionDataComponent>(DataUtil.GetGuideMissionDataName(), true);

                for(int i=0; i<guideMissionDataComponent.GuideMissionList.Count; i++)
                {
                    GuideMissionData data = guideMissionDataComponent.GuideMissionList[i];
                    // For a duplicate Id the first definition stays in the id index and the
                    // duplicate is only logged, but it is still appended to its main-id list
                    // below.
                    if(!guideMissionListById.ContainsKey(data.Id))
                    {
                        guideMissionListById.Add(data.Id, data);
                    }
                    else
                    {
                        logger.Log("Found Duplication Id! " + data.Id);
                    }

                    System.Collections.Generic.List<GuideMissionData> guideMissions = null;
                    if (!guideMissionListByMainId.TryGetValue(data.MainId, out guideMissions))
                    {
                        guideMissions = new System.Collections.Generic.List<GuideMissionData>();
                        guideMissionListByMainId.Add(data.MainId, guideMissions);
                    }

                    guideMissions.Add(data);
                }
            }
        }

        /// <summary>
        /// True when every other user record under the same main id is rewarded; the mission itself
        /// is ignored. For example, with 101 rewarded and 102 being checked, the result is true.
        /// </summary>
        public bool IsLastSubGuideMission(GuideMissionData guideMissionData)
        {
            System.Collections.Generic.List<GuideMissionUserData> subGuideMissionUserDataList = GetGuideMissionUserDataList(guideMissionData.MainId);

            bool hasUncompletedSubMission = false;
            for (int i = 0; i < subGuideMissionUserDataList.Count; i++)
            {
                GuideMissionUserData subGuideMissionData = subGuideMissionUserDataList[i];
                if (guideMissionData.Id != subGuideMissionData.Id && !subGuideMissionData.ReceivedRewardsYn)
                {
                    hasUncompletedSubMission = true;
                    break;
                }
            }

            return !hasUncompletedSubMission;
        }

        /// <summary>
        /// Rescans only when no reward has been confirmed since the last scan and the missions were
        /// not already all complete. An empty record list counts as all completed.
        /// </summary>
        public bool IsAllGuideMissionCompleted()
        {
            if (!refreshedAllCompletionCheck && !allCompleted)
            {
                bool hasIncompletedMission = false;
                for (int i = 0; i < userData.GuideMissionData.Count; i++)
                {
                    if (!userData.GuideMissionData[i].ReceivedRewardsYn)
                    {
                        hasIncompletedMission = true;
                        break;
                    }
                }

                allCompleted = !hasIncompletedMission;

                refreshedAllCompletionCheck = true;
            }

            return allCompleted;
        }
    }
}
