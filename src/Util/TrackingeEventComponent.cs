/*
 * Singleton component whose Initialize forwards initialisation to TrackingEventListener.Instance.
 */
using Obbenor.Game.IOC;

namespace Obbenor.Game.Util
{
    public class TrackingeEventComponent : UnitySingleton
    {
        public void Initialize()
        {
            TrackingEventListener.Instance.Initialize();
        }
    }
}
