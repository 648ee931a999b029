namespace Obbenor.Game.IOC
{
    /// <summary>
    /// Generic form of UnitySingleton, taking the singleton's own type; it registers with the
    /// context in the same way.
    /// </summary>
    public abstract class UnitySingleton<T> : UnitySingleton where T : UnitySingleton<T>
    {
    }
}
