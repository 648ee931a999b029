using Obbenor.Game.Assets;
using Obbenor.Game.Core;
using Obbenor.Game.World;
using System;
using Obbenor.Game.Data;

namespace Obbenor.Game.Data
{
    /// <summary>
    /// The Rage values are multipliers, so 1 leaves a stat unchanged, yet they default to 0 when
    /// omitted. Duration and AreaOfEffectRadius default to 5.
    /// </summary>
    public class WarTruckAbilityData : StaticDataComponent
    {
        public WarTruckAbility.AbilityType AbilityType;
        public float CostAValue;
        public float CostBValue;
        public float RageSpeedMultiplier;
        public float RageReloadMultiplier;
        public float RageDamageMultiplier;
        public string Weapon = String.Empty;
        public float Duration = 5.0f; // how long this ability lasts
        public float AreaOfEffectRadius = 5.0f;
        public int MaxZombies;
        public AssetLink AbilityImage;
        public string SubAbilityName; // if there is a sub ability equipped, this string will be the name of the sub-ability
    }
}
