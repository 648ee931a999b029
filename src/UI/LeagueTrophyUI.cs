/*
 * Shows a league's icon and sub-league label, looked up by league id through LeagueManager; the
 * UserDataModel overload forwards the user's league id.
 */
using UnityEngine.UI;
using UnityEngine;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;
using Obbenor.Game.Util;

namespace Obbenor.Game.UI {
	public class LeagueTrophyUI : MonoBehaviour {
		private static Context context => MainContext.Instance;
		private IStaticDataModel staticData => context.GetInstance<IStaticDataModel>(true);
		private LeagueManager leagueManager => context.GetInstance<LeagueManager>(true);

		public UISpriteList IconList;
		public Text SubLeagueText;

		public ButtonImageList IconListForButton;

		private const string UnrankedLeagueName = "league_unranked";

		public void DisplayUI(UserDataModel userData) {
			DisplayUI(userData.LeagueData.LeagueId);
		}

		public void DisplayUI(string leagueId) {
			LeagueDataComponent leagueData = leagueManager.GetLeagueData(leagueId);

			// The sprite list is used when set, indexed by LeagueLevel with 0 for an unknown
			// league. Otherwise the button list is keyed by display name, or by the unranked key.
			if (IconList != null) {
				if (leagueData != null) {
					IconList.ChangeImage(leagueData.LeagueLevel);
				} else {
					IconList.ChangeImage(0);
				}
			} else if (IconListForButton != null) {
				if (leagueData != null) {
					IconListForButton.ChangeButton(leagueData.DisplayName);
				} else {
					IconListForButton.ChangeButton(UnrankedLeagueName);
				}
			}

			// Without league data the sub-league label is hidden.
			if (leagueData != null) {
				SubLeagueText.gameObject.SetActive(true);
				SubLeagueText.text = DataUtil.GetSubLeagueName(leagueData.SubLeagueLevel);
			} else {
				SubLeagueText.gameObject.SetActive(false);
			}
		}
	}
}
