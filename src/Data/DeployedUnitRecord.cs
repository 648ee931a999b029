/*
 * Serializable count of one zombie type deployed from a cargo truck in a battle, with how many
 * were destroyed.
 */
using System;

namespace Obbenor.Game.Data
{
    [Serializable]
    public class DeployedUnitRecord
    {
        public string CargoTruckId;
        public string ZombieType;
        public int Count;
        public int DestroyedCount;
    }
}
