/*
 * Serializable league membership with promotion and demotion flags, both cleared on construction.
 */
using System;

namespace Obbenor.Game.Data
{
    [Serializable]
    public class LeagueData
    {
        public string LeagueId;
        public bool PromotedYn;
        public bool DemotedYn;

        public LeagueData()
        {
            this.PromotedYn = false;
            this.DemotedYn = false;
        }
    }
}
