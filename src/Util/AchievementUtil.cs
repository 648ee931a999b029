/*
 * Holds the achievement reward currency (diamonds) and a maximum achievement step count of 3 as
 * static values read through two getters.
 */
using Obbenor.Game.Core;

namespace Obbenor.Game.Util
{
    public class AchievementUtil
    {
        private static Currency RewardCurrency = Currency.Diamond;
        private static int MaxAchievementStep = 3;
        
        public static Currency GetRewardType()
        {
            return RewardCurrency;
        }

        public static int GetMaxAchievementStep()
        {
            return MaxAchievementStep;
        }
    }
}
