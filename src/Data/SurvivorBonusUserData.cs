/*
 * Serializable survivor bonus state: star count, next activation time, league status and HQ
 * status.
 */
using System;

namespace Obbenor.Game.Data
{
    [Serializable]
    public class SurvivorBonusUserData
    {
        public int CurrentStar;
        public DateTime NextActivatedTime;
        public string LeagueStatus;
        public int HQStatus;
    }
}
