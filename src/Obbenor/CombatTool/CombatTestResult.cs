using System;

namespace Obbenor.CombatTool
{
    /// <summary>
    /// The outcome of one combat test run. The survivor totals are for the zombies when they won
    /// and for the structures otherwise.
    /// </summary>
    [Serializable]
    public class CombatTestResult
    {
        public int StartZombieCount;
        public float TimeTakenSecs;
        public bool ZombiesWon;
        public int SurvivingEntityCount;
        public float SurvivorMaxTotalHp;
        public float SurvivorFinalTotalHp;
    }
}
