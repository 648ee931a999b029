using System;
using System.Collections.Generic;
using Obbenor.Game.Data;

namespace Obbenor.Game.Data
{
	public class TrophyGradeData : StaticDataComponent
	{
		public List<TrophyGradeDataEntry> Entries;
	}

	/// <summary>
	/// Each entry pairs a From and To trophy range with the counts gained on a win and lost on a
	/// loss.
	/// </summary>
	[Serializable]
	public class TrophyGradeDataEntry
	{
		public int TrophyRangeFrom;
		public int TrophyRangeTo;
		public int TrophyWin;   // Trophy count to win
		public int TrophyLose;  // Trophy count to lose
	}
}
