using UnityEngine;
using System;

namespace Obbenor.Game.Data 
{
	/// <summary>
	/// A damage percentage modifier chosen by weapon type and target type, where the Specific types
	/// match by name.
	/// </summary>
	public class DamageModificationData : StaticDataComponent
	{
		/// <summary>
		/// Attacks within 2 meters count as melee.
		/// </summary>
		public const float MeleeRangeDefinition = 2f;

        public enum WeaponType {
			Specific,
			Melee,
			Range,
			Splash,
			Any
		}

		public enum TargetType {
			/// <summary>
			/// The spelling "Specfic" is the enum name in use, so renaming it breaks references to
			/// it.
			/// </summary>
			Specfic,
			/// <summary>
			/// Same as <see cref="PawnInternalDataComponent.IsSurvivor()"/> is false
			/// </summary>
			Zombie,
			/// <summary>
			/// Same as <see cref="PawnInternalDataComponent.IsSurvivor()"/> is true and <see cref="DynamicEntityComponent.IsAlly"/> is false
			/// </summary>
			EnemySurvivor,
			Building,
			/// <summary>
			/// Kept in place so that the enum values after it keep their numbers.
			/// </summary>
			DEPRECATED,
			/// <summary>
			/// Target as defined in <see cref="SiteResourceDataComponent.Type"/>
			/// </summary>
			ResourceBuilding,
			/// <summary>
			/// Same as <see cref="PawnInternalDataComponent.IsSurvivor()"/> is true
			/// </summary>
			Survivor,
			Disabled,
			Wall
		}
	
        public WeaponType AttackWeaponType;
        public string SpecificWeaponName;
        /// <summary>
        /// The Specific types use the name fields; other types leave them unused.
        /// </summary>
        public TargetType DamageTargetType = TargetType.Specfic;
        public string SpecificTargetName;

        public float ModificationPercentage = 0f;
    }

	/// <summary>
	/// Runtime copy of the designer data, so that changes to it do not alter the asset.
	/// </summary>
	public class DamageModification
    {
		public DamageModificationData.WeaponType AttackWeaponType;
		public string SpecificWeaponName;
		public DamageModificationData.TargetType DamageTargetType;
		public string SpecificTargetName;

		public float ModificationPercentage;

		public DamageModification (DamageModificationData data)
        {
			AttackWeaponType = data.AttackWeaponType;
			SpecificWeaponName = data.SpecificWeaponName;
			DamageTargetType = data.DamageTargetType;
			SpecificTargetName = data.SpecificTargetName;
			ModificationPercentage = data.ModificationPercentage;
		}
    }
}
