/*
 * An achievement for destroying buildings, which stores its target building name. A serializable
 * record pairs a building name with a count.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.Data
{
	public class DestroyBuildingAchievement : BaseAchievementData
    {
		public string BaseBuildingName;

		public DestroyBuildingAchievement()
        {
			Type = AchievementType.DestroyBuilding;
        }

		/// <summary>
		/// Returns the building name, and the score is not used.
		/// </summary>
		public override object GetTypeName(int score)
        {
			return BaseBuildingName;
        }

	}

	[System.Serializable]
	public class DestroyBuildingAchievementData
	{
		public string BuildingName;
		public int Count;
	}
}
