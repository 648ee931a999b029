/*
 * Serializable progress and reward state for one guide mission.
 */
using System;

namespace Obbenor.Game.Data
{
    [Serializable]
    public class GuideMissionUserData
    {
        public int MainId;
        public int Id;
        public int DependencyValue;
        public int ConditionValue;
        public bool ReceivedRewardsYn;

        /// <summary>
        /// Id starts at -1 while MainId keeps the int default of 0; both values start at zero and
        /// the reward is unclaimed.
        /// </summary>
        public GuideMissionUserData()
        {
            this.Id = -1;
            this.DependencyValue = 0;
            this.ConditionValue = 0;
            this.ReceivedRewardsYn = false;
        }
    }
}
