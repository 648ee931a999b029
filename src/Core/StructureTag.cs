namespace Obbenor.Game.Core
{
    using System.Collections.Generic;
    using Obbenor.Game.Data;
    using Obbenor.Game.IOC;
    using Obbenor.Game.World;

    /// <summary>
    /// Structure tag.
    /// </summary>
    public enum StructureTag {
        AllowInvincible,
        BypassAdjacencyCheck,
        Construction,
        Core,
        CoreTrap,
        Corruption,
        CurrencyCollection,
        CurrencyProduction,
        CurrencyProductionModified,
        DeliversCargoDrops,
        Deployment,
        Destructible,
        FlagCharger,
        FlammableDestructible,
        HealingTower,
        NavalDefense,
        NavalPower,
        Nexus,
        OptionalWarTruckLeg,
        PlayerDPS,
        PowerPlantSource,
        RefugeeBuilding,
        Tower,
        Trap,
        TruckHealing,
        TruckRestocking,
        Wall,
        WarTruck,
        Window,
        Terrain,
        Land,
        Scaffolding,
        Nature,
        Tree,
        Decoration,
        QuarantineStation,
        Headquarters,
        ResourceGeneration,
        ResourceStorage,
        Defence,
        SpawnArea,
        CargoTruck,
        NotSelectable,
        AllowsConstruction,
        Armory,
        Bunker,
        Zlab,
        MissionBuilding,
        Accommodation
    }

    /// <summary>
    /// Structure tag extensions.
    /// </summary>
    public static class StructureTagExtensions
    {
        /// <summary>
        /// Determines whether the List with the specified structureTags contains the specified tagToFind.
        /// </summary>
        private static bool IsTagInList(List<StructureTag> tagList, StructureTag tagToFind)
        {
            // A linear scan, fine for the few tags a structure carries; a repeated tag makes no
            // difference to the result.
            for (int i = 0; i < tagList.Count; i++)
            {
                if(tagList[i] == tagToFind)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether the List with the specified structureTags contains any of the tags specified.
        /// </summary>
        private static bool IsAnyTagInList(List<StructureTag> tagList, params StructureTag[] tags)
        {
            // If no tags are passed, this returns false, because the empty set contains none of
            // them.
            for (int i = 0; i < tags.Length; i++)
            {
                if (IsTagInList(tagList,tags[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether the List with the specified structureTags contains all of the specified tags.
        /// </summary>
        private static bool AreAllTagsInList(List<StructureTag> tagList, params StructureTag[] tags)
        {
            // If no tags are passed, this returns true, so HasAllTags() with no arguments is true
            // for every structure.
            for (int i = 0; i < tags.Length; i++)
            {
                if (!IsTagInList(tagList, tags[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Determines whether the specified <see cref="Structure"/> structure has the specified tag.
        /// </summary>
        public static bool HasTag(this Structure structure, StructureTag tag)
        {

            // Structure, StructureUserData and StructureData each get the same three checks; a
            // null Tags list throws instead of being treated as empty.
            return IsTagInList(structure.Tags, tag);
        }

        /// <summary>
        /// Determines whether the specified <see cref="Structure"/> structure has any of the specified tags.
        /// </summary>
        public static bool HasAnyTag(this Structure structure, params StructureTag[] tags)
        {
            return IsAnyTagInList(structure.Tags, tags);
        }

        /// <summary>
        /// Determines whether the specified <see cref="Structure"/> structure has all of the specified tags.
        /// </summary>
        public static bool HasAllTags(this Structure structure, params StructureTag[] tags)
        {
            return AreAllTagsInList(structure.Tags,tags);
        }

        /// <summary>
        /// Determines whether the specified <see cref="StructureUserData"/> structure has the specified tag.
        /// </summary>
        public static bool HasTag(this StructureUserData structure, StructureTag tag)
        {
            return IsTagInList(structure.Tags, tag);
        }

        /// <summary>
        /// Determines whether the specified <see cref="StructureUserData"/> structure has any of the specified tags.
        /// </summary>
        public static bool HasAnyTag(this StructureUserData structure, params StructureTag[] tags)
        {
            return IsAnyTagInList(structure.Tags, tags);
        }

        /// <summary>
        /// Determines whether the specified <see cref="StructureUserData"/> structure has all of the specified tags.
        /// </summary>
        public static bool HasAllTags(this StructureUserData structure, params StructureTag[] tags)
        {
            return AreAllTagsInList(structure.Tags, tags);
        }

        /// <summary>
        /// Determines whether the specified <see cref="StructureData"/> structure has the specified tag.
        /// </summary>
        public static bool HasTag(this StructureData structure, StructureTag tag)
        {
            return IsTagInList(structure.Tags, tag);
        }

        /// <summary>
        /// Determines whether the specified <see cref="StructureData"/> structure has any of the specified tags.
        /// </summary>
        public static bool HasAnyTag(this StructureData structure, params StructureTag[] tags)
        {

            return IsAnyTagInList(structure.Tags, tags);
        }

        /// <summary>
        /// Determines whether the specified <see cref="StructureData"/> structure has all of the specified tags.
        /// </summary>
        public static bool HasAllTags(this StructureData structure, params StructureTag[] tags)
        {
            return AreAllTagsInList(structure.Tags, tags);
        }

    }
}
