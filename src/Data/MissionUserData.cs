/*
 * Serializable state of a mission: its entity, scout, completion flag and reward person.
 */
using System;

namespace Obbenor.Game.Data
{
    [Serializable]
    public class MissionUserData
    {
        public string MissionEntity;
        public string ScoutName;
        public bool IsComplete;
        public string RewardPersonName;
    }
}
