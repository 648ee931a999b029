/*
 * Pairs an achievement whose constructor sets Type to WinBattle with a serializable record that
 * stores a single Count.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.Data
{
	/// <summary>
	/// Achievement counted on battles won.
	/// </summary>
	public class WinBattlesAchievement : BaseAchievementData
    {
		public WinBattlesAchievement()
        {
			Type = AchievementType.WinBattle;
        }
	}

	[System.Serializable]
	public class WinBattlesAchievementData
    {
		public int Count;

    }
}
