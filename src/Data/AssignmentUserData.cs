using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obbenor.Game.Data
{
    [Serializable]
    public class AssignmentUserData
    {
        public string Id;
        public string AssignmentEntity;
        public List<string> AssignedPeople;
        public int PaidSlotsCount;

        // Not saved so we don't need to re-serialize and re-compress the whole user data just to save a single stat change when Completed
        [JsonIgnore]
        public Dictionary<RefugeeAbilityType, float> CachedStatChanges;
        
        /// <summary>
        /// Newtonsoft uses this constructor, so CachedStatChanges is an empty dictionary after
        /// load, not null.
        /// </summary>
        public AssignmentUserData()
        {
            this.AssignedPeople = new List<string>();
            this.CachedStatChanges = new Dictionary<RefugeeAbilityType, float>();
        }
    }
}
