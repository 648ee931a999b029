/*
 * Static data placing an entity in a store category and marking it for editor mode only.
 */
using UnityEngine;
using Obbenor.Game.Data;

namespace Obbenor.Game.Data
{
    public class StoreData : StaticDataComponent
    {
        /// <summary>
        /// Explicit numbers pin each category's int value, so reordering the members would not
        /// change values that are already stored.
        /// </summary>
        public enum StoreCategory
        {
            Buildings = 0,
            Defence = 1,
            Attack = 2,
            People = 3,
            Treasure = 4,
            Shield = 5,
            None = 6
        }

        public StoreData.StoreCategory Category;
        public bool EditorModeOnly;
    }
}
