/*
 * Loads and caches campaign (PvE) stage layouts and static stage data, and keeps the local user's
 * per-stage completion records. GetStageData fetches an enemy base from a JSON map file, drops
 * buildings that have no StructureData, caches it by stage name and hands it to the callback.
 * RegisterResult and ForceRegisterResult update the matching CompletionRecord in the local user
 * data, then send an EndPveCombatCommand. The query methods read a CompletionRecord found by stage
 * name, or a StageDataComponent resolved once through GetStageDataComponent and then served from
 * its cache.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.Assets;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Network;
using Obbenor.Game.Util;

namespace Obbenor.Game.Core
{
    public class CampaignManager : ISingleton
    {
        public const int MaxStars = 5;
        /// <summary>
        /// Each service property below looks its instance up in MainContext on every access rather
        /// than holding a reference.
        /// </summary>
        private static Context context { get { return MainContext.Instance; } }

        private UserDataManager userDataManager { get { return context.GetInstance<UserDataManager>(); } }

        private CurrencyManager currencyManager { get { return context.GetInstance<CurrencyManager>(); } }

        private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(); } }

        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(); } }

        private UserRefugeeManager userRefugeeManager { get { return context.GetInstance<UserRefugeeManager>(); } }

        /// <summary>
        /// Lazily created cache of static stage components keyed by stage name. Only lookups that
        /// succeed are stored.
        /// </summary>
        private Dictionary<string, StageDataComponent> campaignStageComponents;

        /// <summary>
        /// Loaded enemy stage layouts keyed by stage name, filled by GetStageData. It stays null
        /// until the first call with a non-empty name.
        /// </summary>
        public Dictionary<string, UserDataModel> CampaignStages { get; private set; }

        private const string MissionFilePathFormat = "{0}/{1}.json";

        private AssetLoader assetLoader { get { return context.GetInstance<AssetLoader>(); } }

        private AchievementManager achievementManager { get { return context.GetInstance<AchievementManager>(); } }

        private UserDataModel localUserData { get { return context.GetInstance<UserDataManager>().GetLocalUserData(); } }

        /// <summary>
        /// A null or empty name returns without calling the callback. A cached stage calls the
        /// callback at once with the cached instance. Otherwise the callback runs only after the
        /// load completes and the result is cached.
        /// </summary>
        public void GetStageData(string stageName, Action<UserDataModel> callback)
        {
            if (string.IsNullOrEmpty(stageName))
            {
                return;
            }

            if (CampaignStages == null)
            {
                CampaignStages = new Dictionary<string, UserDataModel>();
            }

            if (!CampaignStages.ContainsKey(stageName))
            {
                // For stageName "A" this builds "Assets/Resources/Data/Maps/A.json".
                string missionFilePath = string.Format(MissionFilePathFormat, "Assets/Resources/Data/Maps", stageName);
                AssetUtil.LoadAndDeserialiseUserData(
                    missionFilePath,
                    assetLoader,
                    stageUserData =>
                    {
                        userDataManager.PostProcessUserData(stageUserData);
                        // RemoveAt shifts the later buildings down one slot, so i is stepped back
                        // to check the element that moved into the freed slot. With [A, X, B] and
                        // X unknown, X is removed at i = 1, i drops to 0, the loop increments it
                        // back to 1, and B is then checked.
                        for (var i = 0; i < stageUserData.Buildings.Count; ++i)
                        {
                            var building = stageUserData.Buildings[i];
                            if (staticData.GetFirstDataComponent<StructureData>(building.ObjectName) == null)
                            {
                                logger.LogWarning("Removing unknown building from enemy user data: " + building.ObjectName);
                                stageUserData.Buildings.RemoveAt(i--);
                                continue;
                            }
                        }

                        // When two loads for the same stage overlap, the later one replaces the
                        // cached entry.
                        CampaignStages[stageName] = stageUserData;
                        // A null callback is allowed; the stage is still loaded and cached.
                        if (callback != null)
                        {
                            callback(stageUserData);
                        }
                    });
            }
            else
            {
                if (callback != null)
                {
                    callback(CampaignStages[stageName]);
                }
            }
        }

        /// <summary>
        /// Creates the completion record on the first result for a stage. The previous best score
        /// must be read before HighestScore is overwritten, so the order of steps here matters.
        /// </summary>
        public void RegisterResult(string stageName, bool userQuit, int score,
            List<StoragePlunderedRecord> destroyedBuildings, List<DeployedUnitRecord> deployedUnits, bool receivedRewardRefugee)
        {
            var completion = GetCompletionForStage(localUserData, stageName);
            if (completion == null)
            {
                completion = new CompletionRecord {StageName = stageName};
                localUserData.Completions.Add(completion);
            }

            // The achievement gets only the improvement over the previous best, floored at zero.
            // With a previous best of 3, a score of 5 gives 2 and a score of 2 gives 0.
            var achievementScore = score - completion.HighestScore;
            achievementScore = achievementScore < 0 ? 0 : achievementScore;
            achievementManager.SetPveStar(achievementScore);
            completion.HighestScore = Math.Max(completion.HighestScore, score);

            // Merges this run's plunder into the stored records by BuildingId by adding
            // SupplyTaken and GasTaken. Unmatched records are appended. Because the stored list is
            // searched again for each input, a later input with the same BuildingId is summed into
            // the record added earlier.
            for (var i = 0; i < destroyedBuildings.Count; ++i)
            {
                var found = false;
                for (var j = 0; j < completion.StoragePlunderedRecords.Count; ++j)
                {
                    if (completion.StoragePlunderedRecords[j].BuildingId == destroyedBuildings[i].BuildingId)
                    {
                        found = true;
                        completion.StoragePlunderedRecords[j].SupplyTaken += destroyedBuildings[i].SupplyTaken;
                        completion.StoragePlunderedRecords[j].GasTaken += destroyedBuildings[i].GasTaken;
                        break;
                    }
                }

                if (!found)
                {
                    completion.StoragePlunderedRecords.Add(destroyedBuildings[i]);
                }
            }

            // The refugee is granted locally before the command is sent, and HasReceivedRefugee is
            // set, so later checks through HasReceivedRefugeeFromStage return true.
            if (receivedRewardRefugee)
            {
                completion.HasReceivedRefugee = true;
                GetRefugeeReward(stageName);
            }

            // The server command receives the raw inputs for this run, not the merged totals.
            EndPveCombatCommand command = new EndPveCombatCommand(stageName, userQuit, score, destroyedBuildings, deployedUnits);
            command.Send();
        }

        /// <summary>
        /// Unlike RegisterResult, this overwrites HighestScore even when the new score is lower. It
        /// leaves the plunder records, achievements and refugee flag unchanged, and sends no
        /// deployed units.
        /// </summary>
        public void ForceRegisterResult(string stageName, int score, List<StoragePlunderedRecord> destroyedBuildings)
        {
            var completion = GetCompletionForStage(localUserData, stageName);
            if (completion == null)
            {
                completion = new CompletionRecord {StageName = stageName};
                localUserData.Completions.Add(completion);
            }

            completion.HighestScore = score;

            var command = new EndPveCombatCommand(stageName, false, score, destroyedBuildings, null);
            command.Send();
        }

        /// <summary>
        /// Removes every completion record from the local user, which resets the highest scores and
        /// plunder totals read by the query methods below.
        /// </summary>
        public void FlushCompletionsRecord()
        {
            localUserData.Completions.RemoveRange(0, localUserData.Completions.Count);
        }

        public void StartPveCombat(string stageName)
        {
            StartPveCombatCommand command = new StartPveCombatCommand(stageName);
            command.Send();
        }

        private void GetRefugeeReward(string stageName)
        {
            userRefugeeManager.AddRefugeeInAnyStation(localUserData, GetStageRewardRefugeeId(stageName), null, true);
        }

        public StageDataComponent GetStageDataComponent(string stageName)
        {
            if (campaignStageComponents == null)
            {
                campaignStageComponents = new Dictionary<string, StageDataComponent>();
            }

            // A missing stage logs an error and returns null without caching, so every later call
            // for that name repeats the static data lookup.
            if (!campaignStageComponents.ContainsKey(stageName))
            {
                var stageDataComponent = staticData.GetFirstDataComponent<StageDataComponent>(stageName);
                if (stageDataComponent == null)
                {
                    logger.LogError("Can not find a stage data : " + stageName);
                    return null;
                }

                campaignStageComponents.Add(stageName, stageDataComponent);
            }

            return campaignStageComponents[stageName];
        }

        public int GetHighestScoreForStage(UserDataModel userData, string stageName)
        {
            var completion = GetCompletionForStage(userData, stageName);
            if (completion != null)
            {
                return completion.HighestScore;
            }
            return 0;
        }

        public bool HasReceivedRefugeeFromStage(UserDataModel userData, string stageName)
        {
            var completion = GetCompletionForStage(userData, stageName);
            if (completion != null)
            {
                return completion.HasReceivedRefugee;
            }
            return false;
        }

        /// <summary>
        /// Returns 0 when the user has no record for the stage.
        /// </summary>
        public int GetSupplyTakenForStage(UserDataModel userData, string stageName, bool checkBuildingType, bool isGenerationBuilding = false)
        {
            var completion = GetCompletionForStage(userData, stageName);
            return completion != null ? GetTotalSupplyOrGasTaken(completion, true, checkBuildingType, isGenerationBuilding) : 0;
        }

        public int GetGasTakenForStage(UserDataModel userData, string stageName, bool checkBuildingType,
            bool isGenerationBuilding = false)
        {
            var completion = GetCompletionForStage(userData, stageName);
            return completion != null ? GetTotalSupplyOrGasTaken(completion, false, checkBuildingType, isGenerationBuilding) : 0;
        }

        /// <summary>
        /// With checkBuildingType false, all records are summed. Otherwise only records whose
        /// IsGenerateBuilding equals isGenerationBuilding are summed. For records (generation,
        /// supply 10) and (storage, supply 4): unchecked gives 14, checked with true gives 10, and
        /// checked with false gives 4.
        /// </summary>
        private int GetTotalSupplyOrGasTaken(CompletionRecord completion, bool supply, bool checkBuildingType, bool isGenerationBuilding)
        {
            var amount = 0;
            for (var i = 0; i < completion.StoragePlunderedRecords.Count; ++i)
            {
                if (!checkBuildingType || isGenerationBuilding == completion.StoragePlunderedRecords[i].IsGenerateBuilding)
                {
                    amount += supply ? completion.StoragePlunderedRecords[i].SupplyTaken : completion.StoragePlunderedRecords[i].GasTaken;
                }
            }

            return amount;
        }

        /// <summary>
        /// Linear search that returns the first record whose StageName matches exactly, or null.
        /// </summary>
        public CompletionRecord GetCompletionForStage(UserDataModel userData, string stageName)
        {
            for (var i = 0; i < userData.Completions.Count; ++i)
            {
                if (userData.Completions[i].StageName == stageName)
                {
                    return userData.Completions[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the record's own list, so changes to the result change the stored user data.
        /// Returns null when the stage has no record.
        /// </summary>
        public List<StoragePlunderedRecord> GetBuildingDestructionRecord(UserDataModel userData, string stageName)
        {
            var completion = GetCompletionForStage(userData, stageName);
            var result = completion != null ? completion.StoragePlunderedRecords : null;
            return result;
        }

        /// <summary>
        /// Expects stageName to resolve to a stage component, because the result is read without a
        /// null check. The total is the stage's storage amount plus every production entry of the
        /// matching currency. With TotalStorageGas 100 and gas production entries of 20 and 5, the
        /// result for gas is 125.
        /// </summary>
        public int GetStageResource(string stageName, bool isGas)
        {
            var stage = GetStageDataComponent(stageName);
            var resource = isGas ? stage.TotalStorageGas : stage.TotalStorageSupply;
            var currencyChecker = isGas ? Currency.Gas : Currency.Supply;
            for (var i = 0; i < stage.ProductionResource.Count; ++i)
            {
                if (currencyChecker == stage.ProductionResource[i].ResourceKind)
                {
                    resource += stage.ProductionResource[i].ResourceAmount;
                }
            }
            return resource;
        }

        public string GetStageRewardRefugeeId(string stageName)
        {
            var stage = GetStageDataComponent(stageName);
            return stage.RewardRefugeeName;
        }

        /// <summary>
        /// Gives the reward count label shown for a stage's refugee: one when available or
        /// received, zero otherwise.
        /// </summary>
        public static string GetRewardRefugeeStatusText(bool isAvailableOrReceived)
        {
            return isAvailableOrReceived ? "x1" : "x0";
        }
    }
}
