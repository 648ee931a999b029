/*
 * Pairs an achievement whose constructor fixes Type to ThrowZombies, leaving its tier logic to the
 * base class, with a serializable Count holder.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.Data
{
	/// <summary>
	/// Achievement counted on thrown zombies.
	/// </summary>
	public class ThrowZombiesAchievement : BaseAchievementData
    {
		public ThrowZombiesAchievement()
        {
			Type = AchievementType.ThrowZombies;
        }
    }

	[System.Serializable]
	public class ThrowZombiesAchievementData
    {
		public int Count;
    }
}
