/*
 * Pairs an achievement whose constructor fixes Type to KillEnemy with a serializable holder for
 * one Count value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.Data
{
	/// <summary>
	/// Achievement counted on enemies killed.
	/// </summary>
	public class KillEnemyAchievement : BaseAchievementData
    {
		
		public KillEnemyAchievement()
        {
			Type = AchievementType.KillEnemy;

        }

    }

	[System.Serializable]
	public class KillEnemyAchievementData
    {
		public int Count;


    }

}
