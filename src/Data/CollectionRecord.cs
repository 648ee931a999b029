/*
 * Serializable snapshot of a building's collectable amount at a given update time.
 */
using System;

namespace Obbenor.Game.Data
{
    [Serializable]
    public class CollectionRecord
    {
        public string BuildingId;
        public DateTime UpdatedTime;
        public int AmountAtUpdateTime;
    }
}
