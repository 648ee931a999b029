/*
 * Serializable per-user ad state: a double combat reward flag, a last update time and a counter.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;


namespace Obbenor.Game.Data
{
    [Serializable]
    public class AdvertisementInfoUserData
    {
        public bool DoubleCombatRewardTicket;

        public DateTime LastUpdatedTime;

        public int ForceSuggestionCount;
    }
}
