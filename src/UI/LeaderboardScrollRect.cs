/*
 * Supplies fixed-height cells for leaderboard data and lets callers append rows, refreshing the
 * shown cells only when asked.
 */
using System.Collections.Generic;
using Obbenor.Game.Data;

namespace Obbenor.Game.UI {
	public class LeaderboardScrollRect : ScrollRectController<LeaderboardUserData> {
		public float CellHeight = 72f;

		protected override float CellHeightAtIndex (int index) {
			return CellHeight;
		}

		public void AddDataList(List<LeaderboardUserData> dataList, bool updateData) {
			if (dataList != null) {
				// A null list is skipped, but updateData still triggers a refresh.
				scrollRectData.AddRange(dataList);
			}

			if (updateData) {
				UpdateContents();
			}
		}
	}
}
