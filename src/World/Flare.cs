/*
 * A flare at a fixed point whose lifetime counts down on each update. It is due for removal once
 * the lifetime runs out, or, if it was launched at a structure, as soon as the grid square at its
 * position holds no structure. That second case gives a destroy time of zero; otherwise the flare
 * gets a half-second fade before deletion.
 */
namespace Obbenor.Game.World {
  public class Flare : CombatProcessable {
    WorldEngine worldEngine;

    public Flare(WorldEngine worldEngine, Vec2 position, float lifetime, float attractRange, bool launchedAtStructure) {
      this.worldEngine = worldEngine;

      Position = position;
      Lifetime = lifetime;
      AttractRange = attractRange;
      LaunchedAtStructure = launchedAtStructure;
    }

    IOC.Context context => worldEngine.Context;

    public Vec2 Position { get; private set; }
    public float Lifetime { get; private set; }
    public float AttractRange { get; private set; }
    public bool LaunchedAtStructure { get; private set; }

    public const float DefaultAttractSpeedUp = 2;
    public const float DefaultAttractPointVariationRadius = 2;

    // Time in seconds from when the flare should be removed, to the time it should actually be deleted
    const float FadeOutTime = 0.5f;

    public override void Update(float deltaSeconds) {
      Lifetime -= deltaSeconds;
    }

    public override bool ShouldBeRemoved() {
      Structure structureBehindPosition = worldEngine.World.NavGrid.GetGridSquareContainingPosition(Position, true).OccupyingStructure;
      // Checked before the lifetime ends as well, so losing the targeted structure removes the
      // flare early.
      return Lifetime <= 0 || (LaunchedAtStructure && structureBehindPosition == null);
    }

    public override float GetDestroyTime() {
      Structure structureBehindPosition = worldEngine.World.NavGrid.GetGridSquareContainingPosition(Position, true).OccupyingStructure;

      if(LaunchedAtStructure && structureBehindPosition == null) {
        return 0;
      }
      else {
        return FadeOutTime;
      }
    }
  }
}
