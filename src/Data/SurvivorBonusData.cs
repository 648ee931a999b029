/*
 * Static data for a survivor bonus: required stars, a cooldown in seconds, and reward tables. Each
 * table holds a list of currency amounts tied to an HQ level and a league id.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Obbenor.Game.Data
{
    public class SurvivorBonusData : StaticDataComponent
    {
        [Serializable]
        public class RewardTable {
            public int HQLevel;
            public string LeagueId;
            public List<CurrencyAmount> RewardList;

            /// <summary>
            /// Makes sure RewardList is never null for a table built without JSON.
            /// </summary>
            public RewardTable() {
                this.RewardList = new List<CurrencyAmount>();
            }
        }

        public int RequireStars;
        public int CooldownSeconds;

        public List<RewardTable> BonusRewardTable;
    }
}
