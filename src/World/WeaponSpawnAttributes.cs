namespace Obbenor.Game.World
{
    /// <summary>
    /// Per-unit changes to a weapon's static data, from the refugees assigned to its building or
    /// truck; a new instance changes nothing.
    /// </summary>
    public class WeaponSpawnAttributes
    {
        public float DamageMultiplier = 1f;
        public float MaxRangeDelta;
        public int MaxTargetsDelta;
        public float BuffSpeedPctDelta;
        public float SplashAreaDelta;
        public float TriggerRadiusDelta;
        public float ResourceBuildingsDamagePctDelta;
    }
}
