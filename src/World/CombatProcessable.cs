/*
 * Contract for timed combat objects: per-frame update, removal check, deletion delay.
 */
using Obbenor.Game.UI;
using Obbenor.Game.Unity;

namespace Obbenor.Game.World {
  public abstract class CombatProcessable {
    public abstract void Update (float deltaSeconds);
    public abstract bool ShouldBeRemoved ();
    public abstract float GetDestroyTime ();
  }
}
