/*
 * Achievement data whose Type is set to DefenceHomeSite when constructed.
 */
namespace Obbenor.Game.Data
{
    public class DefenceAchievement : BaseAchievementData
    {
        public DefenceAchievement()
        {
            Type = AchievementType.DefenceHomeSite;
        }
    }
}
