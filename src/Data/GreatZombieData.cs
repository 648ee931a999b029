/*
 * Tuning for a great zombie: the health it recovers when eating, lists of size multipliers and
 * damage, and its eat, zombie and view settings.
 */
namespace Obbenor.Game.Data
{
    using System.Collections.Generic;
    public class GreatZombieData : StaticDataComponent
    {
        public float HealthRecoveredOnEatingPct;
        public List<float> SizeMultiplier;
        public List<float> Damage;
        public int EatTime;
        public int ZombieTime;
        public int ViewZombieDistance;
    }
}
