/*
 * Static data for zombie spawning on a site. It holds the zombie names with their spawn chances,
 * the count-per-interval spawn rates, and two integer lists for maximum and initial zombie counts.
 */
using System;
using System.Collections.Generic;

namespace Obbenor.Game.Data
{
    public class SiteZombieData : StaticDataComponent
    {
        [Serializable]
        public class ZombieRate
        {
            public string ZombieName;
            public float SpawnChance;
        }
        public List<ZombieRate> ZombiesToSpawn;

        [Serializable]
        public class SpawnRate
        {
            public int ZombieCount;
            public float SpawnIntervalMinutes;
        }
        public List<SpawnRate> SpawnRates;

        public List<int> MaxZombies;
        public List<int> InitialZombies;
    }
}
