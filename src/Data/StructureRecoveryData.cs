using UnityEngine;
using Obbenor.Game.World;
using Obbenor.Game.Data;

namespace Obbenor.Game.Data
{
	public class StructureRecoveryData : StaticDataComponent
    {
        public float RecoveredHealthPerSecondPct = 5.0f; // Percentage of total health that is recovered per second
        public float HealthMidpointPct = 25.0f; // Percentage of total health that define a structure as destroyed or not

        /// <summary>
        /// A structure counts as destroyed only when strictly below the midpoint. With MaxHealth
        /// 200 and HealthMidpointPct 25, the midpoint is 50, so 49.9 is destroyed and 50 is not.
        /// </summary>
        public bool IsDestroyed(WorldObject worldObject)
        {
            float Midpoint = (worldObject.MaxHealth * HealthMidpointPct) / 100.0f;
            return worldObject.Health < Midpoint;
        }
    }
}
