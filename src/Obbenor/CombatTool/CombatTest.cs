using System;
using System.Collections.Generic;

namespace Obbenor.CombatTool
{
    /// <summary>
    /// One combat test set-up: a row of defence buildings against a group of zombies starting
    /// StartRange below it. Each run adds a result.
    /// </summary>
    [Serializable]
    public class CombatTest
    {
        public string DefenceBuildingName;
        public int DefenceBuildingCount;
        public string AttackZombieName;
        public int AttackZombieCount;
        public float StartRange;
        public int HqLevel;
        /// <summary>
        /// A negative count means MaxAssigneeCount is used.
        /// </summary>
        public int AssignedRefugeeCount;
        public int MaxAssigneeCount;
        public List<CombatTestResult> Results = new List<CombatTestResult>();
    }
}
