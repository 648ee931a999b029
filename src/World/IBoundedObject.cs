/*
 * Lets any implementing object report its extent as a Bounds2 value.
 */
namespace Obbenor.Game.World
{
    public interface IBoundedObject
    {
        Bounds2 GetBounds();
    }
}
