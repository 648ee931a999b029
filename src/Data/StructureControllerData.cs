using Obbenor.Game.AI;
using Obbenor.Game.Assets;
using System.Collections.Generic;
using Obbenor.Game.Data;

namespace Obbenor.Game.Data
{
    /// <summary>
    /// Priorities may be null when omitted. ReleaseRange defaults to 6, and the other fields
    /// default to zero.
    /// </summary>
    public class StructureControllerData : StaticDataComponent
    {
        public List<StructureBehaviour.Priority> Priorities;
        public float TriggerRadius;
        public float AutomaticDetonationIn; // If > 0.0f this will detonate after the specified time
        public float ReleaseRange = 6.0f;
    }
}
