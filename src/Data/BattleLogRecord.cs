/*
 * Serializable record of one battle for the battle log: who fought, the score and trophies and
 * leagues of both sides, deployed units, destruction percentages, plundered gas and supply, and
 * replay and revenge flags.
 */
using System;
using System.Collections.Generic;

namespace Obbenor.Game.Data
{
    [Serializable]
    public class BattleLogRecord
    {
        public DateTime BattleTime;
        public string OpponentUserName;
        public string AttackerName;
        public int Score;
        public List<DeployedUnitRecord> DeployedUnits;
        public float BuildingsDestroyedPct;
        public float PeopleKilledPct;
        public List<string> KilledArrivedRefugee;
        public int GasPlundered;
        public int SupplyPlundered;
        public int TrophyReward;
        public int OpponentUserTrophy;
        public string OpponentUserLeague;
        public int AttackerTrophy;
        public string AttackerLeague;
        public bool ReplayAvailable;
        public string BattleLogId;
        public bool ReceivedDoubleReward;
        public bool AttackIsRevenge;
        public bool AttackHasBeenRevenged;

        /// <summary>
        /// Both lists start empty, so callers can add deployed units and killed refugees without
        /// null checks.
        /// </summary>
        public BattleLogRecord()
        {
            this.DeployedUnits = new List<DeployedUnitRecord>();
            this.KilledArrivedRefugee = new List<string>();
        }
    }
}
