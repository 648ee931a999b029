/*
 * An achievement for plundering resources, tied to one currency, whose Type is PlunderResouces.
 */
namespace Obbenor.Game.Data
{
    using UnityEngine;
    using Obbenor.Game.Core;
	using UnityEngine.UI;

    public class PlunderResourcesAchievement : BaseAchievementData
    {
		public Currency CurrencyType;

		public PlunderResourcesAchievement()
        {
			Type = AchievementType.PlunderResouces;
        }

		/// <summary>
		/// Returns the currency's enum value widened to long, and the score is not used.
		/// </summary>
		public override object GetTypeName(int score)
        {
			return (long)CurrencyType;
		}
	}
}
