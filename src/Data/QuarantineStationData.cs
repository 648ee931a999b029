/*
 * Quarantine station settings, which default to refugee arrivals every 60 minutes and a capacity
 * of 10.
 */
namespace Obbenor.Game.Data
{
    public class QuarantineStationData : StaticDataComponent
    {
        public float RefugeeArrivalIntervalMinutes = 60f;
        public int MaximumCapacity = 10;
    }
}
