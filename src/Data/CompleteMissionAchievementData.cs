/*
 * An achievement for completing missions, which sets its Type in the constructor, and a
 * serializable record that holds a completion count.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.Data
{
	public class CompleteMissionAchievement : BaseAchievementData
    {
		public CompleteMissionAchievement()
        {
			Type = AchievementType.CompleteMission;
        }
	}

	[System.Serializable]
	public class CompleteMissionAchievementData
    {
		public int Count;

    }
}
