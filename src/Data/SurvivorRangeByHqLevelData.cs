/*
 * Static data for survivor grade and level ranges. It has lists of minimum and maximum
 * SurvivorRarity values and a list of bundles, each bundle pairing a rarity with a count.
 */
using Obbenor.Game.Data;
using System;
using System.Collections.Generic;

namespace Obbenor.Game.Data
{
    public class SurvivorRangeByHqLevelData : StaticDataComponent
    {
        [Serializable]
        public class SurvivorRarity {
            public GradeEnum grade;
            public int level;

            /// <summary>
            /// Leaves grade at the enum's zero value and level at 0.
            /// </summary>
            public SurvivorRarity() { }
            /// <summary>
            /// true gives Hero at level 6 and false gives Junior at level 1, the fixed values this
            /// type uses for its extremes.
            /// </summary>
            public SurvivorRarity(bool isMax) {
                if (isMax) {
                    this.grade = GradeEnum.Hero;
                    this.level = 6;
                } else {
                    this.grade = GradeEnum.Junior;
                    this.level = 1;
                }
            }
        }
        
        [Serializable]
        public class SurvivorRarityAndCountPair {
            public SurvivorRarity rarity;
            public Int32 count;
        }

        [Serializable]
        public class SurvivorUniqueLevelBundle {
            /// <summary>
            /// Created up front so a bundle missing from the JSON is an empty list, not null.
            /// </summary>
            public List<SurvivorRarityAndCountPair> bundle = new List<SurvivorRarityAndCountPair>();
        }


        public List<SurvivorRarity> minByHQLevel;
        public List<SurvivorRarity> maxByHQLevel;

        public List<SurvivorUniqueLevelBundle> atLeastByHQLevel;

    }
}
