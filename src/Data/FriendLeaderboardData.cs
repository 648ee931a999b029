/*
 * Leaderboard entry for a friend, adding profile URL and silhouette fields and reporting itself as
 * a friend ranking through the overridden virtual.
 */
using System;
using Newtonsoft.Json;

namespace Obbenor.Game.Data
{
    [Serializable]
    public class FriendLeaderboardData : LeaderboardUserData
    {
        public string ProfileUrl;
        public bool Silhouette;

        /// <summary>
        /// Copies Ranking, Name, Trophy, LastRanking and Id; Fluctuation, LeagueId, ProfileUrl and
        /// Silhouette keep their defaults.
        /// </summary>
        public FriendLeaderboardData(LeaderboardUserData leaderboardUserData)
        {
            this.Ranking = leaderboardUserData.Ranking;
            this.Name = leaderboardUserData.Name;
            this.Trophy = leaderboardUserData.Trophy;
            this.LastRanking = leaderboardUserData.LastRanking;
            this.Id = leaderboardUserData.Id;
        }
        public override bool IsFriendRanking()
        {
            return true;
        }
    }
}
