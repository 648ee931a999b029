/*
 * Keeps the local user's achievement progress in step with static achievement definitions.
 * Initialize caches every definition by NumberID and adds a zeroed record for any definition the
 * user has no record for, then listens for finished timers. Game events call the Set methods,
 * which take the user's records of one achievement type and add to, or overwrite, AmountData for
 * each step from RewardedScore to AchievedScore whose type name matches; UpdateAchievementData
 * then advances AchievedScore while the definition's CheckAchieve passes. GetAchievementReward
 * asks the server for the next unclaimed step and, on success, credits the reward and advances
 * RewardedScore.
 */
using System.Collections.Generic;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using System;
using Obbenor.Game.Network;

namespace Obbenor.Game.Core
{
    public class AchievementManager : ISingleton
    {
        static Context context
        {
            get { return MainContext.Instance; }
        }
        private IStaticDataModel staticData
        {
            get { return context.GetInstance<IStaticDataModel>(true); }
        }
        private UserDataManager userDataManager
        {
            get
            {
                return context.GetInstance<UserDataManager>(true);
            }
        }
        /// <summary>
        /// Fetched from UserDataManager anew on every access, so all methods here work on whatever
        /// local user data it currently returns.
        /// </summary>
        private UserDataModel localUserData
        {
            get
            {
                return context.GetInstance<UserDataManager>(true).GetLocalUserData();
            }
        }
        private CurrencyManager currencyManager
        {
            get { return context.GetInstance<CurrencyManager>(true); }
        }
        private LockManager lockManager
        {
            get { return context.GetInstance<LockManager>(true); }
        }
        private ILoggerHandler logger
        {
            get { return context.GetInstance<ILoggerHandler>(true); }
        }

        /// <summary>
        /// achievement info cache data(static data.json)
        /// (check -> achievementElementResourcesDescription.json)
        /// raw data include -> type, amount, currencyType, name, title
        /// </summary>
        private Dictionary<int, Data.BaseAchievementData> cachedAchiemeventDataList = new Dictionary<int, Data.BaseAchievementData>();

        /// <summary>
        /// achievement info of user cachig data(userdata.json)
        /// raw data includes -> achievement step
        /// </summary>
        private Dictionary<AchievementType, List<AchievementRecord>> cachedTypeUserDataList = new Dictionary<AchievementType, List<AchievementRecord>>();

        /// <summary>
        /// Raised once per step gained, from UpdateAchievementData.
        /// </summary>
        public Action<BaseAchievementData, AchievementRecord> OnAchieved;
        /// <summary>
        /// Raised after every reward reply, successful or not.
        /// </summary>
        public Action<BaseAchievementData, AchievementRecord> OnGetReward;

        public void Initialize()
        {
            List<Data.BaseAchievementData> achievementDataList = this.staticData.GetAllDataComponents<Data.BaseAchievementData>();

            int count = achievementDataList.Count;
            for (int i = 0; i < count; ++i)
            {
                // cache achievement info (static.json)
                Data.BaseAchievementData achievementData = achievementDataList[i];
                // Definitions with a repeated NumberID keep the first one seen.
                if (!cachedAchiemeventDataList.ContainsKey(achievementData.NumberID))
                    cachedAchiemeventDataList.Add(achievementData.NumberID, achievementData);

                bool hasAchievementUserData = false;
                int userAchievementDataCount = localUserData.AchievementData.Count;
                // Scans all user records for each definition; the flag only records whether any
                // has the same NumberID.
                for (int j = 0; j < userAchievementDataCount; ++j)
                {
                    AchievementRecord userData = localUserData.AchievementData[j];
                    if (userData.NumberID == achievementData.NumberID)
                        hasAchievementUserData = true;
                }

                // create achievement info (user data.json)
                if (!hasAchievementUserData)
                {
                    AchievementRecord userData = CreateAchievementUserData(achievementData);
                    // New records start with zero scores, so the first reward request for them
                    // asks for step 1.
                    localUserData.AchievementData.Add(userData);
                }
            }

            // Bootstrap completion is reported before the timer subscription below is made.
            context.GetInstance<BootstrapManager>(true).NotifyBootstrapStepComplete();

            // Runs OnUpgradingBuildingComplete on every completed timer; that handler filters by
            // event type.
            context.GetInstance<TimerManager>(true).OnTimerCompleted += OnUpgradingBuildingComplete;
        }

        public AchievementRecord CreateAchievementUserData(Data.BaseAchievementData achievementData)
        {
            AchievementRecord achievementUserData = new AchievementRecord();
            AchievementType achievementType = achievementData.Type;

            achievementUserData.NumberID = achievementData.NumberID;
            achievementUserData.Type = achievementType;
            achievementUserData.RewardedScore = 0;
            achievementUserData.AchievedScore = 0;
            return achievementUserData;
        }

        /// <summary>
        /// Linear search by NumberID returning the first match; logs and returns null when none
        /// exists.
        /// </summary>
        public AchievementRecord GetAchievementUserData(UserDataModel userData, int numberID)
        {
            AchievementRecord result = null;

            int count = userData.AchievementData.Count;
            for (int j = 0; j < count; ++j)
            {
                AchievementRecord data = userData.AchievementData[j];
                if (data.NumberID == numberID)
                {
                    result = data;
                    break;
                }
            }
            if (result == null)
                logger.Log("cannot find a achievement user data " + numberID);

            return result;
        }

        /// <summary>
        /// Builds and caches the list of local records of one type on first request; later calls
        /// return that same list, so records added to user data afterwards are not seen through it.
        /// A type with no records is not cached and returns null, which the Set methods ignore.
        /// </summary>
        private List<AchievementRecord> GetAchievementUserData(AchievementType type)
        {
            List<AchievementRecord> result = null;
            if (cachedTypeUserDataList.TryGetValue(type, out result))
                return result;

            result = new List<AchievementRecord>();
            int count = localUserData.AchievementData.Count;
            for (int j = 0; j < count; ++j)
            {
                AchievementRecord userData = localUserData.AchievementData[j];
                if (userData.Type == type)
                {
                    result.Add(userData);
                }
            }

            if (result.Count == 0)
                return null;

            cachedTypeUserDataList.Add(type, result);
            return result;
        }

        /// <summary>
        /// For each record, visits steps RewardedScore through AchievedScore inclusive, stopping at
        /// the maximum step, and applies amount on each step whose definition type name equals
        /// typeName, or on every visited step when typeName is null. With overwriteCount the first
        /// applied step sets AmountData to amount and later steps add zero: AmountData 4 and amount
        /// 7 add 3, then 0. Any applied step leads to a single UpdateAchievementData call for that
        /// record.
        /// </summary>
        private void SetAchievementUserData(List<AchievementRecord> dataList, int amount, bool updateToServer = false, bool overwriteCount = false, object typeName = null)
        {
            if (dataList == null)
                return;

            int dataListCount = dataList.Count;
            for (int i = 0; i < dataListCount; ++i)
            {
                AchievementRecord userData = dataList[i];
                int rewardedScore = userData.RewardedScore;
                int achievedScore = userData.AchievedScore;

                BaseAchievementData achievementData;
                if (!cachedAchiemeventDataList.TryGetValue(userData.NumberID, out achievementData))
                {
                    logger.LogWarning("not exist a achievement data. Id : " + userData.NumberID);
                    continue;
                }

                bool changedUserData = false;
                for (int j = rewardedScore; j <= achievedScore; ++j)
                {
                    if (j >= AchievementUtil.GetMaxAchievementStep())
                    {
                        break;
                    }

                    // NOTE: 데이터의 어떤 값을 의미하는지 체크하는 용도, 예를 들면 성채 레벨, cargo truck, refugee 종류 등.
                    if (typeName != null && !object.Equals(achievementData.GetTypeName(j), typeName))
                        continue;

                    int addingAmount = overwriteCount ? amount - userData.AmountData : amount;
                    userData.AmountData += addingAmount;
                    changedUserData = true;

                    // Only positive increments reach the server, since UpdateAchievementToServer
                    // drops zero and negative ones.
                    if (updateToServer)
                        UpdateAchievementToServer(achievementData.EntityName, addingAmount);
                }

                if (changedUserData)
                {
                    UpdateAchievementData(achievementData, userData);
                }
            }
        }

        /// <summary>
        /// Like SetAchievementUserData but sets AmountData to amountAction's value for each visited
        /// step's type name, so the last visited step's value is what remains. The record counts as
        /// changed whenever at least one step is visited, even if amountAction is null.
        /// </summary>
        private void RefreshAchievementUserData(List<AchievementRecord> dataList, Func<object, int> amountAction)
        {
            if (dataList == null)
                return;

            int dataListCount = dataList.Count;
            for (int i = 0; i < dataListCount; ++i)
            {
                AchievementRecord userData = dataList[i];
                int rewardedScore = userData.RewardedScore;
                int achievedScore = userData.AchievedScore;

                BaseAchievementData achievementData;
                if (!cachedAchiemeventDataList.TryGetValue(userData.NumberID, out achievementData))
                {
                    logger.LogWarning("not exist a achievement data. Id : " + userData.NumberID);
                    continue;
                }

                bool changedUserData = false;
                for (int j = rewardedScore; j <= achievedScore; ++j)
                {
                    if (j >= AchievementUtil.GetMaxAchievementStep())
                    {
                        break;
                    }

                    if (amountAction != null)
                    {
                        userData.AmountData = amountAction(achievementData.GetTypeName(j));
                    }
                    changedUserData = true;
                }

                if (changedUserData)
                {
                    UpdateAchievementData(achievementData, userData);
                }
            }
        }

        public void SetBuildingLevel(string buildingName)
        {
            List<AchievementRecord> achievementUserData = GetAchievementUserData(AchievementType.UpgradeBuilding);

            // A level-specific building name is reduced to its base entity name; an unknown name
            // is used as given.
            UpgradableComponent building = staticData.GetFirstDataComponent<UpgradableComponent>(buildingName, false);

            string entityTypeName = buildingName;
            if (building != null)
                entityTypeName = building.EntityLevel.BaseEntityName;
			
            // Overwrites rather than adds, so AmountData becomes the highest level of that
            // building type, sent to the server as the difference.
            SetAchievementUserData(achievementUserData, GetBuildingLevel(entityTypeName), true, true, entityTypeName);
        }

        public void RefreshBuildingLevel()
        {
            List<AchievementRecord> achievementUserData = GetAchievementUserData(AchievementType.UpgradeBuilding);
            // Recomputes each building record from user data instead of adding, using each step's
            // type name as the building name.
            RefreshAchievementUserData(achievementUserData, GetBuildingLevel);
        }

        private int GetBuildingLevel(object typeName)
        {
            // Type names for building steps must be strings; the cast fails on any other non-null
            // type.
            string entityTypeName = (string)typeName;

            return lockManager.GetBiggestBuildingLevelFromUserData(localUserData, entityTypeName);
        }

        public void SetWinBattle(int winAmount)
        {
            List<AchievementRecord> achievementUserData = GetAchievementUserData(AchievementType.WinBattle);
            SetAchievementUserData(achievementUserData, winAmount, true);
        }
		public void SetDefenceHomeSite(int defenceAmount)
		{
            List<AchievementRecord> achievementUserData = GetAchievementUserData(AchievementType.DefenceHomeSite);
			// Defence progress is kept locally and not sent to the server.
			SetAchievementUserData(achievementUserData, defenceAmount, false);
		}
        public void SetKillEnemy(int killAmount)
        {
            List<AchievementRecord> achievementUserData = GetAchievementUserData(AchievementType.KillEnemy);
            SetAchievementUserData(achievementUserData, killAmount, true);
        }
        public void SetShootZombiesHomeSite(int shootAmount)
        {
            List<AchievementRecord> achievementUserData = GetAchievementUserData(AchievementType.ThrowZombies);
            SetAchievementUserData(achievementUserData, shootAmount, true);
        }
        public void SetRefugeeGrade(int refugeeGrade, int refugeeAmount = 1)
        {
            List<AchievementRecord> achievementUserData = GetAchievementUserData(AchievementType.RefugeeGrade);
            // The grade is matched against each step's type name, and refugeeAmount is added for
            // matching steps.
            SetAchievementUserData(achievementUserData, refugeeAmount, true, false, refugeeGrade);
        }
        public void SetPveStar(int starAmount)
        {
            List<AchievementRecord> achievementUserData = GetAchievementUserData(AchievementType.PveStar);
            SetAchievementUserData(achievementUserData, starAmount, true);
        }
        public void SetDestroyBuilding(string buildingName, int destroyAmount)
        {
            List<AchievementRecord> achievementUserData = GetAchievementUserData(AchievementType.DestroyBuilding);
            UpgradableComponent building = staticData.GetFirstDataComponent<UpgradableComponent>(buildingName, false);

            string entityTypeName = buildingName;
            if (building != null)
                entityTypeName = building.EntityLevel.BaseEntityName;
			
            SetAchievementUserData(achievementUserData, destroyAmount, true, false, entityTypeName);
        }

        public void SetBanishRefugee(int vanishAmount = 1)
        {
            List<AchievementRecord> achievementUserData = GetAchievementUserData(AchievementType.BanishRefugees);
            SetAchievementUserData(achievementUserData, vanishAmount, true);
        }

        public void SetClashTruck(int clashAmount)
        {
            List<AchievementRecord> achievementUserData = GetAchievementUserData(AchievementType.CrashCargoTruck);
            SetAchievementUserData(achievementUserData, clashAmount, true);
        }

        public void SetLeagueInfo(int league)
        {
			List<AchievementRecord> achievementUserData = GetAchievementUserData(AchievementType.JoinLeague);
            // Adds nothing but marks matching steps changed, so steps whose type name equals
            // league are rechecked by CheckAchieve.
            SetAchievementUserData(achievementUserData, 0, false, false, league);
        }

        public void SetBuildCargoTruck(int cargoTruckAmount)
        {
            List<AchievementRecord> achievementUserData = GetAchievementUserData(AchievementType.BuildCargoTruck);
            // Overwritten with the current truck count, the same value RefreshBuildCargoTruck
            // reads.
            SetAchievementUserData(achievementUserData, cargoTruckAmount, true, true);
        }

        public void RefreshBuildCargoTruck()
        {
            List<AchievementRecord> achievementUserData = GetAchievementUserData(AchievementType.BuildCargoTruck);
            // Every visited step gets the full truck count, whatever its type name.
            RefreshAchievementUserData(achievementUserData, GetCargoTruckCount);
        }

        private int GetCargoTruckCount(object typeName)
        {
            // The type name argument is ignored.
            return localUserData.CargoTrucks.Count;
        }

        public void SetPlunderResouces(Currency currencyType, int amount)
        {
            List<AchievementRecord> achievementUserData = GetAchievementUserData(AchievementType.PlunderResouces);
            // object.Equals compares type as well as value, so the currency is passed as a boxed
            // long; a boxed int of the same number from GetTypeName would not match it.
            SetAchievementUserData(achievementUserData, amount, true, false, (long)(int)currencyType);
        }

        public void SetCompleteMission(int completeAmount)
        {
            List<AchievementRecord> achievementUserData = GetAchievementUserData(AchievementType.CompleteMission);
            // Overwrites AmountData, so completeAmount is taken as a running total rather than an
            // increment.
            SetAchievementUserData(achievementUserData, completeAmount, true, true);
        }

        /// <summary>
        /// Building upgrades pass the timer's target as the building name; cargo truck upgrades
        /// resync the truck count.
        /// </summary>
        private void OnUpgradingBuildingComplete(TimerEvent timerEvent)
        {
            if (timerEvent.Type == TimerEvent.EventType.BuildingUpgrade)
            {
                SetBuildingLevel(timerEvent.TargetOfEvent);
            }
            else if (timerEvent.Type == TimerEvent.EventType.CargoTruckUpgrade)
            {
                SetBuildCargoTruck(localUserData.CargoTrucks.Count);
            }
        }

        public void GetAchievementReward(int achievementId, Action<bool, int, BaseAchievementData> resultCallback = null)
        {
            BaseAchievementData achievementData;
            AchievementRecord achievementUserData = GetAchievementUserData(localUserData, achievementId);
            // Looks up the definition by the record's NumberID; an unknown definition logs a
            // warning and sends no request.
            if (!cachedAchiemeventDataList.TryGetValue(achievementUserData.NumberID, out achievementData))
            {
                logger.LogWarning("not exist a achievement data. Id : " + achievementUserData.NumberID);
                return;
            }

            // Captured before the request: the server is asked for step score + 1, and the reward
            // paid is the one for step score.
            int score = achievementUserData.RewardedScore;

            Action<bool> sendAchievementReqCompleteAction = (result) =>
            {
                // Only a successful reply credits the reward and advances RewardedScore;
                // resultCallback and OnGetReward run either way, receiving the step's reward
                // amount.
                if (result)
                {
                    TrackingEventListener.Instance.PushForResourceSpent(localUserData, Currency.Diamond, achievementData.GetReward(score), "Achievements", true);
                    GoogleAnalyticsManager.Instance.PushForResourceSpent(localUserData, Currency.Diamond, achievementData.GetReward(score), "Achievements", true);

                    currencyManager.Receive(localUserData, AchievementUtil.GetRewardType(), achievementData.GetReward(score), false, false);

                    // NOTE: Update 보상 수치, 아래 이벤트 리스너에서도 사용되기 때문에 보상을 받았다는 성공처리가 끝난 후 진행해야 한다.
                    achievementUserData.RewardedScore++;
                }

                if (resultCallback != null)
                    resultCallback(result, achievementData.GetReward(score), achievementData);

                if (OnGetReward != null)
                    OnGetReward(achievementData, achievementUserData);
            };

            // The request carries the achievement's entity name and the step being claimed; its
            // reply runs the lambda above.
            Obbenor.Game.Network.GetAchievementReward achievementRequest = new Obbenor.Game.Network.GetAchievementReward(achievementData.EntityName, score + 1, sendAchievementReqCompleteAction);
            achievementRequest.Send();

        }

        /// <summary>
        /// Advances AchievedScore one step at a time by recursing while CheckAchieve passes and the
        /// maximum step is not reached. OnAchieved fires after the recursive call, so listeners see
        /// the final score: with a maximum above 3, starting at 1 with checks passing for steps 1
        /// and 2 but not 3, tracking reports steps 1 and 2, AchievedScore ends at 3, and OnAchieved
        /// fires twice, both times seeing 3.
        /// </summary>
        private void UpdateAchievementData(BaseAchievementData achievementData, AchievementRecord achievementUserData)
        {
            if (achievementUserData.AchievedScore < AchievementUtil.GetMaxAchievementStep() && achievementData.CheckAchieve(achievementUserData, achievementUserData.AchievedScore))
            {
                int oldAchievementScore = achievementUserData.AchievedScore;

                achievementUserData.AchievedScore++;
                TrackingEventListener.Instance.PushForAchievementUnlocked(achievementData.Title, oldAchievementScore);
                GoogleAnalyticsManager.Instance.PushForAchievementUnlocked(achievementData.Title, oldAchievementScore);

                UpdateAchievementData(achievementData, achievementUserData);

                if (OnAchieved != null)
                    OnAchieved(achievementData, achievementUserData);
            }
        }

        /// <summary>
        /// True when any record has achieved steps not yet rewarded and a known definition; records
        /// without a definition are ignored.
        /// </summary>
        public bool IsThereNewAchievedData(UserDataModel userData)
        {
            bool result = false;
            for (int i = 0; i < userData.AchievementData.Count; ++i)
            {
                if (userData.AchievementData[i].RewardedScore < userData.AchievementData[i].AchievedScore && cachedAchiemeventDataList.ContainsKey(userData.AchievementData[i].NumberID))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        public void UpdateAchievementToServer(string entityName, int increasedAmount)
        {
            // An overwrite that lowers AmountData produces a negative increment, which is dropped
            // here.
            if (increasedAmount > 0)
            {
                RecordAchievementProgress request = new RecordAchievementProgress(entityName, increasedAmount);
                request.Send();
            }
        }
    }
}
