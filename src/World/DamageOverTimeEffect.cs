/*
 * Applies damage over time to one pawn. Acid and poison deal damage in ticks at a fixed interval;
 * burning and the other types deal it continuously, scaled by frame time. Each hit is reported to
 * tracking. The constructor picks the type: the periodic one makes acid, the one with a cumulation
 * cap makes poison, and the per-second one defaults to burning. Update returns false once the
 * duration has run out, and Combine folds a newer application into this one.
 */
using Obbenor.Game.Core;
using Obbenor.Game.IOC;

namespace Obbenor.Game.World {
  public class DamageOverTimeEffect {
    WorldEngine worldEngine;

    public enum DamageTypes{
      Poison = 0,
      Acid = 1,
      Burning = 2,
      Bleeding = 3
    }

    // Periodic damage
    public DamageOverTimeEffect(WorldEngine worldEngine, Pawn victim, float duration, float interval, float damagePerInterval, bool skipFirstTick, WorldObject attacker) {
      this.worldEngine = worldEngine;
      this.victim = victim;
      TimeRemaining = duration;
      DamageInterval = interval;
      DamagePerInterval = damagePerInterval;
      // The first tick comes one full interval after creation; with skipFirstTick it deals no
      // damage.
      intervalTimeRemaining = interval;
      DamageType = DamageTypes.Acid;
      Multiplier = 1.0f;
      SkipFirstTick = skipFirstTick;
      isFirstTick = true;
      this.attacker = attacker;
    }

    // Continous damage
    public DamageOverTimeEffect(WorldEngine worldEngine, Pawn victim, float duration, float damagePerSecond, WorldObject attacker, DamageTypes damageType = DamageTypes.Burning) {
      this.worldEngine = worldEngine;
      this.victim = victim;
      TimeRemaining = duration;
      // Interval fields stay at zero here, because the continuous branch of Update does not read
      // them.
      DamagePerSecond = damagePerSecond;
      DamageType = damageType;
      Multiplier = 1.0f;
      SkipFirstTick = false;
      isFirstTick = true;
      this.attacker = attacker;
    }

    // Periodic damage with max poison cumulation
    public DamageOverTimeEffect(WorldEngine worldEngine, Pawn victim, float duration, float interval, float damagePerInterval, int maxPoisonCumulation, bool skipFirstTick, WorldObject attacker) {
      this.worldEngine = worldEngine;
      this.victim = victim;
      TimeRemaining = duration;
      DamageInterval = interval;
      DamagePerInterval = damagePerInterval;
      intervalTimeRemaining = interval;
      DamageType = DamageTypes.Poison;
      MaxPoisonCumulation = maxPoisonCumulation;
      // The stack multiplier starts at 1 and rises by one with each Combine, up to
      // MaxPoisonCumulation.
      Multiplier = 1;
      SkipFirstTick = skipFirstTick;
      isFirstTick = true;
      this.attacker = attacker;
    }

    readonly Pawn victim;
    WorldObject attacker;

    float intervalTimeRemaining;
    bool isFirstTick;

    IOC.Context context => worldEngine.Context;
    ITrackingReporter tracker => context.GetInstance<ITrackingReporter>(true);
    CombatModel combatModel => context.GetInstance<CombatModel>(true);

    public float DamageInterval { get; private set; }
    public float DamagePerInterval { get; private set; }
    public float TimeRemaining { get; private set; }
    public float DamagePerSecond { get; private set; }
    public float Multiplier { get; private set; }
    public int MaxPoisonCumulation { get; private set; }
    public bool SkipFirstTick { get; private set; }

    public DamageTypes DamageType { get; private set; }

    /// <summary>
    /// Apply damage and timing ticks to the victim for as long as it's being poisoned.
    /// </summary>
    /// <returns>True if still poisoned</returns>
    public bool Update(float deltaSeconds) {
      if(DamageType == DamageTypes.Poison || DamageType == DamageTypes.Acid) {
        intervalTimeRemaining -= deltaSeconds;
        if(intervalTimeRemaining <= 0) {
          // Only the first interval expiry is skipped; the timer still resets below, so the next
          // tick comes one interval later.
          if(isFirstTick && SkipFirstTick) {
            isFirstTick = false;
          }
          else {
            // Damage is DamagePerInterval times the victim's resistance factor times the stack
            // multiplier. Example: 5 per tick, resistance 0.8 and multiplier 2 give 8.
            float appliedDamagePerInterval = DamagePerInterval;
            appliedDamagePerInterval *= victim.GetDamageResistance();
            victim.TakeDamage(appliedDamagePerInterval * Multiplier);

            // In the interval branch, damage is left out of tracking during replays.
            if(!combatModel.IsReplay) {
              tracker.SumDamageValue(attacker, appliedDamagePerInterval * Multiplier);
            }
          }
          // The timer resets to a full interval instead of carrying over the overshoot, so ticks
          // can drift later by part of a frame.
          intervalTimeRemaining = DamageInterval;
        }
      }
      else {
        // Continuous damage does not use Multiplier. Example: 10 per second, resistance 0.5 and a
        // 0.1 s frame give 0.5 damage.
        float appliedDamagePerSecond = DamagePerSecond;
        appliedDamagePerSecond *= victim.GetDamageResistance();
        victim.TakeDamage(deltaSeconds * appliedDamagePerSecond);

        tracker.SumDamageValue(attacker, deltaSeconds * appliedDamagePerSecond);
      }

      // Duration counts down after the damage in both modes, so the frame that ends the effect
      // still deals damage.
      TimeRemaining -= deltaSeconds;
      return TimeRemaining > 0;
    }

    /// <summary>
    /// Newer effect replaces timing and damage values; poison stacks by adding one to the current
    /// multiplier, capped. E.g. a fresh effect (1) gives 2, then 3, capped at max.
    /// </summary>
    public void Combine(DamageOverTimeEffect newEffect) {
      // Timing and damage values are taken from the newer effect, while this effect keeps its own
      // type, multiplier, first-tick flag and tick timer.
      TimeRemaining = newEffect.TimeRemaining;
      DamageInterval = newEffect.DamageInterval;
      DamagePerInterval = newEffect.DamagePerInterval;
      DamagePerSecond = newEffect.DamagePerSecond;
      MaxPoisonCumulation = newEffect.MaxPoisonCumulation;

      if(DamageType == DamageTypes.Poison) {
        Multiplier = Multiplier + 1;  // Apply poison mutliplier
        if(Multiplier > MaxPoisonCumulation) {
          Multiplier = MaxPoisonCumulation; //Clamped to max poison cumulation
        }
      }
    }
  }
}
