/*
 * Serializable user records. AccommodationData lists the occupant ids of one structure, starting
 * from an empty list. AchievementRecord holds an achievement's number, type, amount and its
 * rewarded and achieved scores.
 */
using System;
using Obbenor.Game.Core;

namespace Obbenor.Game.Data
{
    [Serializable]
    public class AccommodationData
    {
        public string StructureId;
        public System.Collections.Generic.List<string> Occupants;

        public AccommodationData() {
            Occupants = new System.Collections.Generic.List<string>();
        }
    }

    [Serializable]
    public class AchievementRecord
    {
        public int NumberID;
        public AchievementType Type;
        public int AmountData;

        public int RewardedScore;
        public int AchievedScore;
    }

    [Serializable]
    public class AchievementRecordData
    {
        public int Amount;      // Amount of Type
    }
}
