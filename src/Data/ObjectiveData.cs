using System;
using System.Collections.Generic;

using Obbenor.Game.World;
using Obbenor.Game.Data;

namespace Obbenor.Game.Data
{
    /// <summary>
    /// Map objective settings, saved and loaded through StaticDatabase.SaveMapData and
    /// DeserializeMapData with TypeNameHandling.Objects. TimeLimit, TimeForInitialSpawn and
    /// TimePerRespawn are in seconds.
    /// </summary>
    [Serializable]
    public class ObjectiveData
    {
        /// <summary>
        /// How long the scenario will last in SECONDS - this can be extended throught the scenario structures/actions
        /// </summary>
        public float TimeLimit;

        /// <summary>
        /// Time given for player to place troops
        /// </summary>
        public float WaitingTimeLimit;

        /// <summary>
        /// How long a scenario will last
        /// </summary>
        public float ForceEndTimeLimit;

        /// <summary>
        /// When all the required end conditions are satisfied victory will be declared
        /// </summary>
        public List<Objective.EndCondition> WinConditions;

        /// <summary>
        /// True if all of the win conditions need to be met in order for win effects to be completed
        /// </summary>
        public bool NeedAllConditionsToWin;

        /// <summary>
        /// When all the required end conditions are satisfied defeat will be declared
        /// </summary>
        public List<Objective.EndCondition> LoseConditions;

        /// <summary>
        /// True if all of the lose conditions need to be met in order for lose effects to be completed
        /// </summary>
        public bool NeedAllConditionsToLose;

        /// <summary>
        /// Scenario will end without effects if these conditions are met
        /// </summary>
        public List<Objective.EndCondition> FinishConditions;

        /// <summary>
        /// List of the unit types that the Attacker is able to spawn on this map
        /// </summary>
        public List<string> AvailableUnitTypes;

        /// <summary>
        /// Available money for Attacker to deploy units
        /// </summary>
        public int AvailableMoney;

        /// <summary>
        /// The initial amount of each type of zombie to deploy
        /// </summary>
        public List<ZombieCount> ZombieCounts;

        /// <summary>
        /// How long in seconds the attacker has to prepare for the defense before zombies spawn on the map
        /// </summary>
        public float TimeForInitialSpawn;

        /// <summary>
        /// How many seconds are between respawn of the maximum required number of zombies
        /// </summary>
        public float TimePerRespawn;

        /// <summary>
        /// The lists start empty instead of null. Json.NET by default fills an existing list rather
        /// than replacing it, so a list missing from the JSON stays empty and can be iterated
        /// without a null check. An explicit null in the JSON still sets null.
        /// </summary>
        public ObjectiveData() {
            AvailableUnitTypes = new List<string>();
            ZombieCounts = new List<ZombieCount>();

            WinConditions = new List<Objective.EndCondition>();
            LoseConditions = new List<Objective.EndCondition>();
            FinishConditions = new List<Objective.EndCondition>();
        }
    }
}
