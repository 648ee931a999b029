/*
 * Source labels as string constants. Most values are readable, spaced forms of their field names.
 */
using UnityEngine;

namespace Obbenor.Game.Util
{
    public class ResourceSourceName
    {
        public const string Scout = "Scout";
        public const string Town = "Town";
        /// <summary>
        /// The value "Buy In Shop" contains spaces, so it differs from the field name.
        /// </summary>
        public const string BuyInShop = "Buy In Shop";
        public const string Building = "Building";
        public const string Upgrade = "Upgrade";
        public const string RemoveObstacle = "Remove Obstacle";
        /// <summary>
        /// Unlike its neighbours, this value has no spaces and equals the field name.
        /// </summary>
        public const string ReplaceObstacle = "ReplaceObstacle";
        public const string CargoTruck = "Cargo Truck";
        public const string Zombie = "Zombie";
        public const string Mission = "Mission";
        public const string Raid = "Raid";
        public const string PvPRaid = "PvP Raid";
        public const string Exchange = "Exchange";
        public const string Cancel = "Cancel";
    }
}
