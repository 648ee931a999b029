/*
 * Describes achievements with three tiers, picked by a score of 0, 1 or 2, each with a required
 * amount and a reward. Each subclass sets Type in its constructor and may override GetTypeName.
 * CheckAchieve tests a user record's AmountData against the tier amount, and GetDescription puts
 * that same amount into the text through GetData.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.Data
{
	public abstract class BaseAchievementData : StaticDataComponent
	{
		public int NumberID;
		public string Title;
		public string Description;
		public AchievementType Type;

		public int RewardStep1;
		public int RewardStep2;
		public int RewardStep3;


		public int AmountStep1;
		public int AmountStep2;
		public int AmountStep3;

		/// <summary>
		/// The base version returns null, and subclasses override it to return a value for their
		/// target.
		/// </summary>
		public virtual object GetTypeName(int score)
        {
			return null;
        }

		/// <summary>
		/// Description is used as a format string whose {0} becomes the tier amount; for example,
		/// score 2 with AmountStep3 of 10 puts 10 there.
		/// </summary>
		public virtual string GetDescription(int score)
        {
			return string.Format(Description, GetData(score));
        }

		/// <summary>
		/// A record with another NumberID, or a score outside 0 to 2, gives false; for example,
		/// AmountData 7 at score 1 with AmountStep2 of 5 gives true.
		/// </summary>
		public bool CheckAchieve(AchievementRecord userRecord, int score)
        {
			if (userRecord.NumberID != NumberID)
            {
				return false;
            }
            bool isAchieve = false;
            switch (score)
			{
				case 0:
					isAchieve = userRecord.AmountData >= AmountStep1;
					break;
				case 1:
					isAchieve = userRecord.AmountData >= AmountStep2;
					break;
				case 2:
					isAchieve = userRecord.AmountData >= AmountStep3;
					break;
			}
			return isAchieve;
        }

		/// <summary>
		/// Any score outside 0 to 2 returns 0.
		/// </summary>
		public int GetData(int score)
        {
			int resultData = 0;

			switch (score)
			{
				case 0:
					resultData = AmountStep1;
					break;
				case 1:
					resultData = AmountStep2;
					break;
				case 2:
					resultData = AmountStep3;
					break;
			}

			return resultData;
		}

		/// <summary>
		/// Uses the same tier mapping as GetData and returns 0 for an unknown score.
		/// </summary>
		public int GetReward(int score)
        {
			int resultData = 0;

			switch (score)
			{
				case 0:
					resultData = RewardStep1;
					break;
				case 1:
					resultData = RewardStep2;
					break;
				case 2:
					resultData = RewardStep3;
					break;
			}

			return resultData;
		}
	}

    public class BuildTrucksAchievement : BaseAchievementData
    {
		public BuildTrucksAchievement()
        {
			Type = AchievementType.BuildCargoTruck;
			
        }
	}

	[System.Serializable]
	public class BuildTrcuksAchievementData
    {
		public int Count;

    }
}
