/*
 * An achievement for PvE stars, which sets its Type, and a serializable record that holds a count.
 */
namespace Obbenor.Game.Data
{
	public class PveStarAchievement : BaseAchievementData
    {
		public PveStarAchievement()
        {
			Type = AchievementType.PveStar;
        }
	}

	[System.Serializable]
	public class PveStarAchievementData
    {
		public int Count;
    }
}
