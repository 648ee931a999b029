/*
 * An achievement for refugee grades, tied to one grade, and a serializable record with a count and
 * a grade.
 */
namespace Obbenor.Game.Data
{
	public class RefugeesAchievement : BaseAchievementData
	{
		public GradeEnum GradeType;

		public RefugeesAchievement()
		{
			Type = AchievementType.RefugeeGrade;
		}

		/// <summary>
		/// Returns the grade as its int value, and the score is not used.
		/// </summary>
		public override object GetTypeName(int score)
		{
			return (int)GradeType;
		}

	}
	[System.Serializable]
	public class RefugeesAchievementData
	{
		public int Count;
		public GradeEnum RefugeeGrade;
	}
}
