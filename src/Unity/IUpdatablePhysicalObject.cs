using Obbenor.Game.World;

namespace Obbenor.Game.Unity
{
    /// <summary>
    /// A component under a PhysicalObject that the PhysicalObject initializes with its world
    /// object and then updates every frame.
    /// </summary>
    public interface IUpdatablePhysicalObject
    {
        void InitializeUpdatable(WorldObject worldObject);
        void UpdateFromPhysicalObject(float deltaSeconds, bool isCombat);
    }
}
