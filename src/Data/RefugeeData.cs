/*
 * A serializable refugee record with its name, grade, category, level, id, gender, race, stats and
 * body part number. It also holds lists of ordinary and legendary abilities. A legendary ability
 * extends an ordinary one with the building where it is active.
 */
namespace Obbenor.Game.Data
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    #region Serializable classes

    [Serializable]
    public class RefugeeData
    {
        public string DataName;

        public GradeEnum Grade;
        public PeopleAbilityCategory AbilityCategory;

        /// <summary>
        /// Level and InternalId both start at 1.
        /// </summary>
        public int Level = 1;
        public int InternalId = 1;

        public GenderEnum Gender;
        public CharacterRace Race;     // Skin.

        /// <summary>
        /// The default stats are 25 health, 10 damage and a reload time of 1.
        /// </summary>
        public float Health = 25;
        public float Damage = 10;
        public float ReloadTime = 1;
        public string RefugeeName;

        /// <summary>
        /// Both lists start empty rather than null, so entries can be added to a new record right
        /// away.
        /// </summary>
        public List<RefugeeAbilityData> AbilityList = new List<RefugeeAbilityData>();
        public List<RefugeeLegendaryAbilityData> LegendaryAbilityList = new List<RefugeeLegendaryAbilityData>();

        public int BodyPartNumber = 1;
    }

    [Serializable]
    public class RefugeeAbilityData
    {
        public RefugeeAbilityType Type;
        public float Value;

        /// <summary>
        /// A default entry has type None and value 0.
        /// </summary>
        public RefugeeAbilityData()
        {
            Type = RefugeeAbilityType.None;
            Value = 0f;
        }

        public RefugeeAbilityData(RefugeeAbilityType type, float value)
        {
            Type = type;
            Value = value;
        }
    }

    [Serializable]
    public class RefugeeLegendaryAbilityData : RefugeeAbilityData
    {
        public string BuildingWhereActive;

        /// <summary>
        /// The base parameterless constructor runs first, so a default legendary entry is None with
        /// 0 and an empty building name.
        /// </summary>
        public RefugeeLegendaryAbilityData()
        {
            BuildingWhereActive = string.Empty;
        }

        /// <summary>
        /// Hands the type and value to the base constructor and then stores the building.
        /// </summary>
        public RefugeeLegendaryAbilityData(RefugeeAbilityType type, float value, string buildingWhereActive) : base(type, value)
        {
            BuildingWhereActive = buildingWhereActive;
        }
    }

    #endregion
}
