/*
 * Serializable supply and gas taken from one building, with a generator flag.
 */
using System;

namespace Obbenor.Game.Data
{
    [Serializable]
    public class StoragePlunderedRecord
    {
        public string BuildingId;
        public int SupplyTaken;
        public int GasTaken;
        public bool IsGenerateBuilding;
    }
}
