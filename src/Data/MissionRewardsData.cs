/*
 * Finds mission reward chances through four nested lookups. The first is by ability category, then
 * by required scout level (3, 4 or 5 gives Short, Medium or Long), then by scout level (Three,
 * Four or Five), and last by grade. For example, GetCategory(Attack), then GetMissionType(4),
 * GetScoutLevel(5) and GetScoutGrade(Elite) reach Attack.Medium.Five.Elite. Every step returns
 * null for an unmatched input, so a caller that chains them must check each result before the next
 * call.
 */
namespace Obbenor.Game.Data
{
    public class MissionRewardsDataComponent : StaticDataComponent
    {
        public MissionRewardCategory Defence;
        public MissionRewardCategory Attack;
        public MissionRewardCategory Production;
        public MissionRewardCategory Storage;
        public MissionRewardCategory Research;
        public MissionRewardCategory Quarantine;
        public MissionRewardCategory Workshop;

        /// <summary>
        /// Only the seven listed categories map to a field, and any other category value gives
        /// null.
        /// </summary>
        public MissionRewardCategory GetCategory(PeopleAbilityCategory category)
        {
            switch(category)
            {
                case PeopleAbilityCategory.Storage:
                    return Storage;
                case PeopleAbilityCategory.Defence:
                    return Defence;
                case PeopleAbilityCategory.Attack:
                    return Attack;
                case PeopleAbilityCategory.Research:
                    return Research;
                case PeopleAbilityCategory.Production:
                    return Production;
                case PeopleAbilityCategory.Quarantine:
                    return Quarantine;
                case PeopleAbilityCategory.Workshop:
                    return Workshop;
                default:
                    return null;
            }
        }
    }

    #region Serializable classes
    [System.Serializable]
    public class MissionRewardCategory
    {
        public MissionType Short;
        public MissionType Medium;
        public MissionType Long;

        /// <summary>
        /// Only 3, 4 and 5 are matched; for example, 2 or 6 returns null.
        /// </summary>
        public MissionType GetMissionType(int requiredScoutLevel)
        {
            switch(requiredScoutLevel)
            {
                case 3:
                    return Short;
                case 4:
                    return Medium;
                case 5:
                    return Long;
                default:
                    return null;
            }
        }
    }

    [System.Serializable]
    public class MissionType
    {
        public MissionScoutLevel Three;
        public MissionScoutLevel Four;
        public MissionScoutLevel Five;

        /// <summary>
        /// Uses the same 3 to 5 range as GetMissionType but picks Three, Four or Five, and any
        /// other level returns null.
        /// </summary>
        public MissionScoutLevel GetScoutLevel(int scoutLevel)
        {
            switch(scoutLevel)
            {
                case 3:
                    return Three;
                case 4:
                    return Four;
                case 5:
                    return Five;
                default:
                    return null;
            }
        }
    }

    [System.Serializable]
    public class MissionScoutLevel
    {
        public MissionScoutGrade Junior;
        public MissionScoutGrade Senior;
        public MissionScoutGrade Elite;
        public MissionScoutGrade Hero;

        /// <summary>
        /// Returns the entry for the four listed grades and null for any other grade value.
        /// </summary>
        public MissionScoutGrade GetScoutGrade(GradeEnum grade)
        {
            switch(grade)
            {
                case GradeEnum.Junior:
                    return Junior;
                case GradeEnum.Senior:
                    return Senior;
                case GradeEnum.Elite:
                    return Elite;
                case GradeEnum.Hero:
                    return Hero;
                default:
                    return null;
            }
        }
    }


    /// <summary>
    /// The last step of the chain, holding one chance value per grade.
    /// </summary>
    [System.Serializable]
    public class MissionScoutGrade
    {
        public float JuniorChance;
        public float SeniorChance;
        public float EliteChance;
        public float HeroChance;
    }
    #endregion
}
