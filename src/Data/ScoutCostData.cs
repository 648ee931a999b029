/*
 * Static data for scouting costs: one currency kind shared by an array of costs. Each cost carries
 * the name of the entity that is its condition.
 */
using Obbenor.Game.Core;
using System;
using UnityEngine;

namespace Obbenor.Game.Data
{
    public class ScoutCostData : StaticDataComponent
    {
        public Obbenor.Game.Core.Currency CostType;
        public ScoutCost[] ScoutDataList;
    }

    
    [Serializable]
    public class ScoutCost
    {
        public int Cost;
        public string ConditionEntityName;
    }
}
