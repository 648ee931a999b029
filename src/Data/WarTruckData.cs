using Obbenor.Game.Assets;
using Obbenor.Game.Core;
using Obbenor.Game.World;
using Obbenor.Game.Data;

namespace Obbenor.Game.Data
{
    public class WarTruckData : WorldObjectData
    {
        public float Length = 2.0f; // Line along the center of the truck - smaller truck, shorter length
        public float Width = 5.0f; // Applied along the truck length - smaller truck, narrower distance
        public float Speed = 2.0f; // How fast this object can move while in the world
        public float AttractRange = 5.0f; // When zombies are within this range, they will be attracted to the truck
        public float Power = 100.0f;
        public float PowerConsumptionPerMeter = 1.0f;
        /// <summary>
        /// With the default radius of 2, Width must be at least 4 for a zombie to be released; the
        /// default Width of 5 meets that.
        /// </summary>
        public float ZombieReleaseRadius = 2.0f; // Width must be at least the diameter of this radius to release a zombie
        public float ZombieReleaseInterval = 1.0f; // When the truck moves and will release zombies, this is the interval between each zombies released
        public float Fuel = 100.0f; // When moving, the truck is subject to energy drain, then we require fuel to get to destination
        /// <summary>
        /// The defaults of 100 fuel at 100 per meter cover 1 meter, while 100 power at 1 per meter
        /// covers 100 meters. Change each value together with its consumption rate.
        /// </summary>
        public float FuelConsumptionPerMeter = 100.0f;
    }
}
