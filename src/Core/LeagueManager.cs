using System;
using System.Collections.Generic;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;

namespace Obbenor.Game.Core
{
    /// <summary>
    /// Leagues by trophy count, from the static league data, and their bonus rewards. A player
    /// keeps a league from its demotion limit up to its MaxRange; outside that span the player
    /// moves to the highest league whose MinRange the trophies reach, or to no league (unranked)
    /// below the lowest one.
    /// </summary>
    public class LeagueManager : ISingleton
    {
        private Context context { get { return MainContext.Instance; } }
        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(); } }
        private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(); } }
        private UserDataManager userDataManager { get { return context.GetInstance<UserDataManager>(); } }
        private CurrencyManager currencyManager { get { return context.GetInstance<CurrencyManager>(); } }
        private AchievementManager achievementManager { get { return context.GetInstance<AchievementManager>(); } }
        private GlobalManager globalManager { get { return GlobalManager.Instance; } }

        /// <summary>
        /// Receives the id of the league the local user was promoted to.
        /// </summary>
        public Action<string> OnPromoted;

        /// <summary>
        /// Every league, lowest MinRange first.
        /// </summary>
        public List<LeagueDataComponent> GetLeagueDataList()
        {
            List<LeagueDataComponent> leagueDataList = staticData.GetAllDataComponents<LeagueDataComponent>();
            leagueDataList.Sort((LeagueDataComponent league1, LeagueDataComponent league2) => league1.MinRange - league2.MinRange);

            return leagueDataList;
        }

        /// <summary>
        /// Null for an empty or unknown id, which stands for unranked.
        /// </summary>
        public LeagueDataComponent GetLeagueData(string leagueId)
        {
            if (string.IsNullOrEmpty(leagueId))
            {
                return null;
            }

            return staticData.GetAllDataComponents<LeagueDataComponent>().Find(league => league.LeagueId == leagueId);
        }

        public LeagueDataComponent GetLocalUserLeagueData(bool errorOnFail)
        {
            string leagueId = userDataManager.GetLocalUserData().LeagueData.LeagueId;
            LeagueDataComponent leagueData = GetLeagueData(leagueId);

            if (leagueData == null && errorOnFail)
            {
                logger.LogError("Could not find league data for league: " + leagueId);
            }

            return leagueData;
        }

        /// <summary>
        /// The league's gas and supply rewards; both 0 for unranked.
        /// </summary>
        public void GetLeagueBonusReward(LeagueDataComponent leagueData, out int gas, out int supply)
        {
            gas = 0;
            supply = 0;

            if (leagueData == null || leagueData.Rewards == null)
            {
                return;
            }

            for (int i = 0; i < leagueData.Rewards.Count; i++)
            {
                if (leagueData.Rewards[i].Currency == Currency.Gas)
                {
                    gas += leagueData.Rewards[i].Amount;
                }
                else if (leagueData.Rewards[i].Currency == Currency.Supply)
                {
                    supply += leagueData.Rewards[i].Amount;
                }
            }
        }

        /// <summary>
        /// The bonus of a battle won with the given stars: the local user's league rewards times
        /// the bonus rate for that star count, truncated.
        /// </summary>
        public void GetLeagueBonusReward(int score, out int gas, out int supply)
        {
            GetLeagueBonusReward(GetLocalUserLeagueData(false), out gas, out supply);

            float rate = GetBonusRateByStar(score);
            gas = (int)(gas * rate);
            supply = (int)(supply * rate);
        }

        public void ReceiveBonusCombatReward(int score)
        {
            int gas;
            int supply;
            GetLeagueBonusReward(score, out gas, out supply);

            UserDataModel userData = userDataManager.GetLocalUserData();
            if (gas > 0)
            {
                currencyManager.Receive(userData, Currency.Gas, gas);
            }

            if (supply > 0)
            {
                currencyManager.Receive(userData, Currency.Supply, supply);
            }
        }

        /// <summary>
        /// Moves the local user to the league of their trophies. A change is noted for the league
        /// popup; a promotion also advances the league achievement and is announced by OnPromoted.
        /// </summary>
        public void UpdateLocalUserLeague()
        {
            UserDataModel userData = userDataManager.GetLocalUserData();
            LeagueDataComponent currentLeague = GetLeagueData(userData.LeagueData.LeagueId);
            LeagueDataComponent newLeague = GetLeagueForTrophy(userData.Trophy, currentLeague);

            if (newLeague == currentLeague)
            {
                return;
            }

            bool promoted = newLeague != null && (currentLeague == null || newLeague.MinRange > currentLeague.MinRange);
            userData.LeagueData.LeagueId = newLeague != null ? newLeague.LeagueId : null;

            IngameInformation ingameInformation = globalManager.GetIngameInformation();
            ingameInformation.LeagueChanged = true;
            ingameInformation.LeaguePromoted = promoted;

            if (promoted)
            {
                achievementManager.SetLeagueInfo(newLeague.LeagueLevel);

                if (OnPromoted != null)
                {
                    OnPromoted(newLeague.LeagueId);
                }
            }
        }

        private LeagueDataComponent GetLeagueForTrophy(int trophy, LeagueDataComponent currentLeague)
        {
            if (currentLeague != null && trophy >= currentLeague.DemotionLimit && trophy <= currentLeague.MaxRange)
            {
                return currentLeague;
            }

            LeagueDataComponent trophyLeague = null;
            List<LeagueDataComponent> leagueDataList = GetLeagueDataList();
            for (int i = 0; i < leagueDataList.Count; i++)
            {
                if (trophy >= leagueDataList[i].MinRange)
                {
                    trophyLeague = leagueDataList[i];
                }
            }

            return trophyLeague;
        }

        /// <summary>
        /// 0 when the league info lists no rate for the star count.
        /// </summary>
        private float GetBonusRateByStar(int score)
        {
            List<LeagueInfoData> leagueInfoList = staticData.GetAllDataComponents<LeagueInfoData>();
            if (leagueInfoList.Count == 0 || leagueInfoList[0].BonusRateByStar == null)
            {
                return 0f;
            }

            List<float> bonusRates = leagueInfoList[0].BonusRateByStar;

            return score >= 0 && score < bonusRates.Count ? bonusRates[score] : 0f;
        }
    }
}
