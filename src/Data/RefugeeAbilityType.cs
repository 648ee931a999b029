namespace Obbenor.Game.Data
{
    /// <summary>
    /// Refugee abilities: the normal ones first, then the legendary ones. Previews list abilities
    /// in this order.
    /// </summary>
    public enum RefugeeAbilityType
    {
        None,
        BuildingHP,
        ResourceCapacityPct,
        DamagePct,
        CargoTruckSeatSpace,
        CargoTruckWallDamagePct,
        ResearchTimeSec,
        ResourceProductionPct,
        RefugeeArrivalTimeInSec,
        WorkerCount,
        ProtectionRatePct,
        WarTruckPower,
        DefenceTowerMaxRange,
        DefenceTowerMaxTargets,
        DefenceTowerBuffSpeedBonus,
        DefenceTowerSplashArea,
        DefenceTowerTriggerRadius,
        BiterHP,
        GiantHP,
        BonyDamage,
        CrawlerSpeed,
        ScavengerResourceDamage,
        SpitterDamage,
        AirborneHelmetHP,
        ExploderDamage
    }
}
