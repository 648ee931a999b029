/*
 * Holds whether the base is under attack or being scouted, when to poll next and when the battle
 * ends, all set once through the constructor.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace Obbenor.Game.Data
{
    public class UnderAttackData
    {
        public bool IsUnderAttacked;
        public bool IsScouting;
        public System.DateTime NextPollingTime;
        public System.DateTime BattleEndTime;

        public UnderAttackData(bool isUnderAttacked, bool isScouting, System.DateTime nextPollingTime, System.DateTime battleEndTime)
        {
            this.IsUnderAttacked = isUnderAttacked;
            this.IsScouting = isScouting;
            this.NextPollingTime = nextPollingTime;
            this.BattleEndTime = battleEndTime;
        }

    }
}
