/*
 * An achievement for crashed cargo trucks, which sets its Type, and a serializable record that
 * holds a count.
 */
using UnityEngine;

namespace Obbenor.Game.Data
{
	public class CrashTruckAchievement : BaseAchievementData
    {
		public CrashTruckAchievement()
        {
			Type = AchievementType.CrashCargoTruck;
        }
	}

	[System.Serializable]
	public class CrashTruckAchievementData
    {
		public int Count;

    }
}
