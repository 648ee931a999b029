/*
 * Area effect that, while its duration lasts, enrages every attacking-team pawn inside its radius
 * on each update. It compares squared distances. Example: a radius of 3 gives 9, so a pawn offset
 * by (2, 2), with a squared distance of 8, is affected.
 */
using Obbenor.Game.Data;
using Obbenor.Game.Util;

namespace Obbenor.Game.World {
  public class BloodBomb : CombatProcessable {
    WorldEngine worldEngine;
    Vec2 position;
    WarTruckAbility abilityData;
    float lifetime;
    float areaOfEffectSqr;
    /// <summary>
    /// Passed to Rage on every update in which the pawn is inside the area.
    /// </summary>
    const float bloodBombRageDuration = 0.5f;

    public BloodBomb(WorldEngine worldEngine, Vec2 position, WarTruckAbility abilityData) {
      this.worldEngine = worldEngine;
      this.position = position;
      this.abilityData = abilityData;
      lifetime = abilityData.Duration;
      areaOfEffectSqr = abilityData.AreaOfEffectRadius * abilityData.AreaOfEffectRadius;
    }

    IOC.Context context => worldEngine.Context;
    ILoggerHandler logger => context.GetInstance<ILoggerHandler>(true);

    public override void Update(float deltaSeconds) {
      // Lifetime is lowered before the pawn pass, so the update that takes it to zero or below
      // still applies the effect.
      lifetime -= deltaSeconds;
      var pawns = worldEngine.World.GetPawns();

      while(pawns.MoveNext()) {
        Pawn pawn = pawns.Current;

        if(!ShouldBeAffected(pawn)) {
          continue;
        }

        ApplyEffect(pawn);
      }
    }

    public override bool ShouldBeRemoved() {
      return lifetime <= 0;
    }

    public override float GetDestroyTime() {
      return 0;
    }

    bool ShouldBeAffected(Pawn pawn) {
      return (position - pawn.Position).sqrMagnitude <= areaOfEffectSqr &&
        pawn.Team == WorldObject.GameTeam.Attack;
    }

    void ApplyEffect(Pawn pawn) {
      pawn.Rage(abilityData, bloodBombRageDuration);
    }
  }
}
