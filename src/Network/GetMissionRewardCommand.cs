/*
 * Requests a mission reward and reports the name of the rewarded refugee. The payload carries only
 * the session. When HandleResponse gets a non-null response, the name it passes on comes from a
 * Response built locally by CreateDummyResponse, not from the server's fields. That method reads
 * the active mission, its scout and the reward tables from static data. It rolls a grade weighted
 * by four percentages, then picks a random refugee with the mission's reward category, that grade
 * and the scout's level. A fixed default name is returned when no choice is made.
 */
using System.Collections.Generic;
using System;
using Obbenor.Game.Data;
using Obbenor.Game.Core;

namespace Obbenor.Game.Network
{
    public class GetMissionRewardCommand : ServerCommand<CommandPayload, GetMissionRewardCommand.Response>
    {
        private const string CommandUrl = "/sirm/v1.0/mission/getreward";

        private System.Action<string> callback;

        public GetMissionRewardCommand(System.Action<string> callback)
        {
            commandUrl = CommandUrl;
            payload = new SessionCommandPayload(networkManager);

            this.callback = callback;
        }

        IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(true); } }
        UserRefugeeManager userRefugeeManager { get { return context.GetInstance<UserRefugeeManager>(true); } }

        protected override void HandleResponse(Response response)
        {
            // The local response is built before the null check, so the random roll and its
            // logging happen even when the server response is null.
            Response dummyResponse = CreateDummyResponse();

            if (response != null)
            {
                callback(dummyResponse.RewardPerson);
            }
        }

        private Response CreateDummyResponse()
        {
            IStaticDataModel staticData = context.GetInstance<IStaticDataModel>(true);
            // The list must hold at least one MissionRewardsDataComponent, or indexing it throws.
            MissionRewardsDataComponent missionRewardsData = staticData.GetAllDataComponents<MissionRewardsDataComponent>()[0];

            // The active mission, the mission's static data and the scout's data are all used
            // below without null checks, so an active mission with a known scout is required.
            MissionUserData missionUserData = userDataManager.GetLocalUserData().ActiveMission;
            MissionDataComponent missionData = staticData.GetFirstDataComponent<MissionDataComponent>(missionUserData.MissionEntity);
            RefugeeData scoutData = userRefugeeManager.GetRefugeeData(missionUserData.ScoutName);

            // This default is what comes back whenever a check below fails or no candidate
            // matches.
            string resultRewardPerson = "Jeff";

            // Both the scout's level and the mission's required refugee level must be at least 3.
            // If either is lower, an error is logged and the default is kept.
            if (scoutData.Level < 3 || missionData.RequireRefugeeLevel < 3)
            {
                logger.LogError("No mission reward data for scouts of level " + scoutData.Level);
            }
            else if (missionData.RewardCategory == PeopleAbilityCategory.None)
            {
                logger.LogError("Mission has no reward category");
            }
            else
            {
                // Walks the reward table from category to mission type (chosen by required level)
                // to scout level to scout grade, to reach the four grade chances.
                MissionScoutGrade missionReward = missionRewardsData.GetCategory(missionData.RewardCategory)
                                                                    .GetMissionType(missionData.RequireRefugeeLevel)
                                                                    .GetScoutLevel(scoutData.Level)
                                                                    .GetScoutGrade(scoutData.Grade);

                // The percentages are scaled to fractions, so a chance of 25 becomes 0.25.
                float[] rewardRates = new float[] { missionReward.JuniorChance / 100f,
                                                    missionReward.SeniorChance / 100f,
                                                    missionReward.EliteChance / 100f,
                                                    missionReward.HeroChance / 100f};

                System.Random rand = new System.Random();
                // Weighted pick: each rate is subtracted from a uniform value in [0, 1) until the
                // value drops to zero or below, stopping at index 3 at most. Example: rates 0.5,
                // 0.3, 0.15, 0.05 and a roll of 0.7 give 0.7 - 0.5 = 0.2 (still positive) and then
                // 0.2 - 0.3 = -0.1, so the pick stops at index 1. If the rates add up to less than
                // the roll, the pick ends at index 3.
                float chance = (float)rand.NextDouble();
                int chosenIndex = -1;
                do
                {
                    chance -= rewardRates[++chosenIndex];
                } while(chosenIndex < 3 && chance > 0);
                // The index from 0 to 3 is cast directly to GradeEnum, so the order of rewardRates
                // must follow GradeEnum's numeric values.
                GradeEnum chosenGrade = (GradeEnum)chosenIndex;

                List<RefugeeData> refugeeList = userRefugeeManager.GetAllRefugeeData();
                // A candidate must match all three: the mission's reward category, the rolled
                // grade, and exactly the scout's level.
                List<RefugeeData> rewardCandidates = refugeeList.FindAll((refugeeData) => refugeeData.AbilityCategory == missionData.RewardCategory
                                                                                            && refugeeData.Grade == chosenGrade
                                                                                            && refugeeData.Level == scoutData.Level);
                if (rewardCandidates.Count > 0)
                {
                    // Next(count) returns 0 to count - 1, which gives a uniform pick among the
                    // matching refugees from the same Random instance.
                    resultRewardPerson = rewardCandidates[rand.Next(rewardCandidates.Count)].DataName;
                    logger.Log("Mission reward: " + resultRewardPerson);
                }
                else
                {
                    logger.LogWarning(string.Format("Could not find matching refugee with category {0} and grade {1}", missionData.RewardCategory, chosenGrade));
                }
            }

            return new Response() { RewardPerson = resultRewardPerson };
        }

        public class Response : CommandResponse
        {
            public string RewardPerson;
        }
    }
}
