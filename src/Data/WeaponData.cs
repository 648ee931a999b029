using Obbenor.Game.Assets;
using Obbenor.Game.World;
using UnityEngine;
using Obbenor.Game.Data;

namespace Obbenor.Game.Data
{
    /// <summary>
    /// These initializers are the values kept when the JSON leaves a key out, so changing one
    /// changes every weapon that omits it. The sound fields start at AudioDataType.Max, not at the
    /// enum's first member.
    /// </summary>
    public class WeaponData : StaticDataComponent
    {
        // The distance from the source from which damage can be inflicted
        public float MinRange = 0.0f;
        /// <summary>
        /// With the defaults, MinRange 0 and MaxRange 10 cover any distance up to 10.
        /// TargettingRange defaults to 0 and is held separately from both.
        /// </summary>
        public float MaxRange = 10.0f;
        public float TargettingRange = 0.0f;
        public bool StartUnloaded = false;
        // Damage dealt to victim when the attack start animation completes
        public float Damage = 30.0f;
        // The amount of time taken to reload once an attack has occurred
        public float ReloadTime = 1.0f;
        // The amount of time taken before firing occurs within the attack animation
        public float PreparingTime = 0.0f;
        // The amount of time taken after damage is dealt before the attack animation completes
        public float RecoveryTime = 0.0f;
        // How much additional push should be added to each impacted target in the world plan IMPACT_FORCE = SPEED * MASS
        public float ImpactForce = 0.0f;
        // How much of the ImpactForce will be reduced per metre from the source
        public float ImpactForcePercentReductionPerMeter = 0.0f;
        // The angle of the area of effect damage - 360 degree being all sides
        public float AreaDamageAngle = 360.0f;
        // If greater than 0, the radius of the area effect around the primary target
        public float AreaDamageRadius = 0.0f;
        // How much reduction should occur to secondary targets per unit distance.
        public float DamagePercentReductionPerUnitDistance = 0.0f;
        // If DamagePercentReductionPerUnitDistance is set, this describes the distance causing a 100% reduction
        public float DamageReductionUnitDistance = 1.0f;
        // If DamagePercentReductionPerUnitDistance is set, this describes the maximum percentage reduction possible
        public float MaxReductionPercent = 100.0f;
        // The maximum amount of other targets affected within the area effect range
        public int MaxTargetsPerShot = 0;
        // If greater than 0, the minimum distance to a target to be effected by a range reduction
        public float DamageReductionMinRange = 0.0f;
        // When greater than 1, this allocates random secondary targets
        public bool SpreadSecondaryDamage = false;
        //The secondary targets will be randomly selected in 360 degree radius
        public bool RandomTargetPositionInArea = false;
        // If the weapon is instant, applies damage at once, otherwise requires an impact
        public bool Instant = true;
        // Speed of travel applied to any projectile spawned when the weapon fires (if not instantaneous)
        public float ProjectileSpeed = 0.0f;
        // Whether or not the weapon projectile should automatically clip toward the target, or fire straight in the originally desired direction
        public bool ProjectileFiresStraight = false;
        // Used when ProjectileFiresStraight is true - the offset below the originally intended targets height for the weapon to finish its destination trajectory
        public float ProjectileFinishingHeight = 0.0f;
        // Prefab of projectile that travels from the source to the target when projectiles are used (ie: not instant impact weapons)
        [StaticDataComponent.PreventExportCSV]
        public AssetLink ProjectilePrefab;
        // How many projectiles will be launched when the wator fires - will be spread around a PROJECTILE_FIRE_SPREAD_ANGLE
        public int ProjectilePrefabCount = 1;
        // When PROJECTILE_AMOUNT is > 1, this is the arc segment size around the targets center point when deciding where the projectiles should be fired
        public float AttackAngleArcSize = 90.0f;
        // Prefab of effect that occurs upon damage delivery
        [StaticDataComponent.PreventExportCSV]
        public AssetLink ImpactEffectPrefab;
        // If the impact effect will occur after the weapon is fired, or when the impact occurs (ie: not instant impact)
        public bool InstantImpactEffect = true;
        // Prefab of persistent effect that remains on the victim for the DAZE_TIME duration
        [StaticDataComponent.PreventExportCSV]
        public AssetLink PersistentEffectPrefab;
        // Duration of Daze effect on impacted targets
        public float DazeTime;
        // Duration of Slow effect on impacted targets
        public float SlowTime;
        // Amount of slow percentage
        public float SlowPercentage;
        // Duration of Poison effect on impacted targets
        public float PoisonDuration;
        // Amount of poison damage dealt on each poison intterval tick
        public float PoisonDamagePerInterval;
        // Interval of poison damage
        public float PoisonInterval;
        // Maximum cumulative poison
        public int PoisonCumulationMax;
        // Duration of BUFF effect on impacted targets
        public float BuffDuration;
        // Percentage amount of speed boost
        public float BuffSpeedBonus;
        /// <summary>
        /// These fields have no initializers, so like the other status values above they read as
        /// zero when omitted.
        /// </summary>
        public float BuffReloadSpeedBonus;
        public float BurningDuration;
        public float BurningDamagePerSecond;
        public float BleedingDuration;
        public float BleedingDamagePerSecond;
        
        // The sound each time the attack fires from the attacking pawn
        public AudioDataType AttemptFireSound = AudioDataType.Max;
        // The sound used during the ATTACK_SPEED final shot - can be empty to allow just the attempt sound during reload time
        public AudioDataType FireSound = AudioDataType.Max;
        // When a bullet hits a chair, table, anything that is not a flesh thing
        public AudioDataType ImpactSound = AudioDataType.Max;
        // Specific impact sound when the bullet hits a building
        public AudioDataType ImpactBuildingSound = AudioDataType.Max;
        // Specific impact sounds for flesh, pawns
        public AudioDataType ImpactPawnSound = AudioDataType.Max;
        /// <summary>
        /// A per-meter reduction held separately from DamagePercentReductionPerUnitDistance; each
        /// defaults to zero on its own.
        /// </summary>
        public float DamagePercentReductionPerMeter;
        public bool SmallTargetsOnly;
        public Effects EffectsOnTarget;
        /// <summary>
        /// Defaults to false when omitted, so attacks are not clipped by area range unless this is
        /// set.
        /// </summary>
        public bool ClipAttackAnimationByAoeRange;
    }
}
