namespace Obbenor.Game.World
{
    /// <summary>
    /// The visual effects a world object can show. None is the default (no effect); weapon data
    /// names an effect for its targets.
    /// </summary>
    public enum Effects
    {
        None,
        AttackEffect,
        DamageEffect,
        Targeting,
        BurningEffect,
        PoisoningEffect,
        HelmetBroken,
        Healed,
        ZombieSkill,
        ZombieLanding,
        CombatProcessableEffect,
        AttractEffect,
        LoudSpeakerActiveEffect,
        WallDestroyedEffect,
        CollectEffect,
        PlunderGas,
        PlunderSupply,
        RewardDiamond,
        RewardGas,
        RewardSupplyBox,
        StartBuilding,
        FinishBuilding,
        UpgradingBuilding1,
        UpgradingBuilding2,
        UpgradingBuilding3,
        UpgradingBuilding4,
        UpgradingBuilding5,
        BunkerProtectionEffectStart,
        BunkerProtectionEffectIdle,
        BunkerProtectionEffectEnd,
        BunkerProtectionEffectResourceBuilding,
        QuarantineStationWelcome,
        WarTruckAbilityUpgrading,
        ZLabZombieUpgrading
    }
}
