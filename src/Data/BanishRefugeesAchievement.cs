/*
 * Banish-refugees achievement whose constructor sets its type, plus a serializable holder for a
 * count.
 */
namespace Obbenor.Game.Data
{
    public class BanishRefugeesAchievement : BaseAchievementData
    {
        public BanishRefugeesAchievement()
        {
            Type = AchievementType.BanishRefugees;
        }
    }
    [System.Serializable]
    public class BanishRefugeesAchievementData
    {
        public int Count;
    }
}
