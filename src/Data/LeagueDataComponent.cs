/*
 * Describes one league tier: its names and id, its league and sub-league levels, a MinRange to
 * MaxRange span, a demotion limit and currency rewards.
 */
namespace Obbenor.Game.Data
{
    using System.Collections.Generic;
    using UnityEngine;

    public class LeagueDataComponent : StaticDataComponent
    {
        public string DisplayName;
        public string LeagueId;
        public int LeagueLevel;
        public string LeagueName;
        public int SubLeagueLevel;
        public int MinRange;
        public int MaxRange;
        public int DemotionLimit;
        public List<CurrencyAmount> Rewards;
    }
}
