/*
 * Holds a list of destruction shield entries, and each pairs a duration in hours with a
 * destruction rate percentage.
 */
namespace Obbenor.Game.Data
{
	using System.Collections.Generic;

    public class DestructionShieldData : StaticDataComponent
    {
        public List<DestructionShieldTime> destructionShieldList;

        [System.Serializable]
        public class DestructionShieldTime
        {
            public int DurationHours;
            public int DestructionRatePct;
        }
    }
}
