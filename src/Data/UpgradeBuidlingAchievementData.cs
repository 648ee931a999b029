/*
 * An achievement for upgrading buildings, which stores its base building name, and a serializable
 * record with a base name and a level.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.Data
{
	public class UpgradeBuidlingAchievement : BaseAchievementData
    {
		public string BaseBuildingName;
		public UpgradeBuidlingAchievement()
        {
			Type = AchievementType.UpgradeBuilding;
        }

		/// <summary>
		/// Returns the base building name, and the score is not used.
		/// </summary>
		public override object GetTypeName(int score)
		{
			return BaseBuildingName;
		}

	}

	[System.Serializable]
	public class UpgradeAchievementData
    {
		public string BaseName;
		public int Level;

    }


}
