using Obbenor.Game.AI;
using Obbenor.Game.Assets;
using Obbenor.Game.Core;
using System.Collections.Generic;
using Obbenor.Game.Data;

namespace Obbenor.Game.Data
{
    public class StructureData : WorldObjectData
    {
        // Where the entrance to this structure is inside the cell grid
        public enum CardinalPosition
        {
            /// <summary>
            /// Stored as numbers. Center is 0, so an EntrancePosition missing from the JSON means
            /// Center.
            /// </summary>
            Center = 0,
            North = 1,
            East = 2,
            South = 3,
            West = 4,
            NorthEast = 5,
            SouthEast = 6,
            SouthWest = 7,
            NorthWest = 8
        };

        public List<StructureTag> Tags;
        /// <summary>
        /// These initializers are the values kept when the JSON leaves a key out, so changing one
        /// changes every structure that omits it.
        /// </summary>
        public bool IsDestructable = true;
        public bool IsSightBlocking = false;
        public bool IsBlocking = true;
        public bool IsAttachedToNeighbours = false;
        public string DefenceWeapon;
        public bool StartVisible = true;
        /// <summary>
        /// Footprint in grid cells, 1 by 1 unless set.
        /// </summary>
        public int GridSizeX = 1;
        public int GridSizeY = 1;
        public float RotationDegreesPerSecond = 180.0f;
        public int MaxZombieInvaders = 5; // Maximum number of zombies that can be attacking this structure at the same time
        public float TimeToFlee = 20.0f; // Number of seconds to run away upon defeat
        public string SpawnStructureOnDestruction; // Name of structure to spawn at same location when destroyed
        public float PowerReward; // War Truck power reward when destroyed
        public CardinalPosition EntrancePosition;
        public AudioDataType DestroyedSound = AudioDataType.Max;
        [StaticDataComponent.PreventExportCSV]
        public AssetLink UIPrefab;
        [StaticDataComponent.PreventExportCSV]
        public AssetLink DebrisPrefab;
        public string UnderConstructionStructureName; // If specified will be used at the final stage of construction before the final structure is set
        public bool SafeFromAttack; // Buildings that cannot be attacked during a siege

        public StructureData()
        {
            // Tags starts empty, so a structure listing no tags has an empty list rather than
            // null.
            Tags = new List<StructureTag>();
        }
    }
}
