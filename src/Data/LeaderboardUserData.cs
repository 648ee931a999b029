/*
 * Serializable leaderboard row with ranking, change, name, trophies, league and id.
 */
using System;
using Newtonsoft.Json;

namespace Obbenor.Game.Data
{
    [Serializable]
    public class LeaderboardUserData
    {
        public int Ranking;
        public int Fluctuation;
        public string Name;
        public int Trophy;
        public string LeagueId;
        public int LastRanking;
        public string Id;

        /// <summary>
        /// Returns false here; FriendLeaderboardData overrides it to return true.
        /// </summary>
        public virtual bool IsFriendRanking()
        {
            return false;
        }
    }
}
