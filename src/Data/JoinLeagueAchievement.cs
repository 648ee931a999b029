/*
 * An achievement for joining a league, which sets its Type, and a serializable record that holds a
 * league info value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.Data
{
	public class JoinLeagueAchievement : BaseAchievementData
    {
		public JoinLeagueAchievement()
        {
			Type = AchievementType.JoinLeague;
        }
	}

	[System.Serializable]
	public class JoinLeagueAchievementData
    {
		public int LeagueInfo;
    }
}
