/*
 * Shows the local user's league change. Promotion turns on the effect, and both outcomes show the
 * trophy, a localized message and the bonus gas and supply rewards for the current league. The
 * league title follows the "title: league sub-league" format. Closing destroys the popup and then
 * tries at most one enqueued review prompt, checking the silver promotion before gold.
 */
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;

namespace Obbenor.Game.UI
{
	public class LeaguePromotionUI : MonoBehaviour {
		private static Context context => MainContext.Instance;
		private IStaticDataModel staticData => context.GetInstance<IStaticDataModel>(true);
		private LeagueManager leagueManager => context.GetInstance<LeagueManager>(true);
		private LocalizationManager localizationManager => context.GetInstance<LocalizationManager>(true);
		private UserDataModel userData => context.GetInstance<UserDataManager>(true).GetLocalUserData();
		private AudioManager audioManager => context.GetInstance<AudioManager>(true);
		private ReviewAndRatingPopupController reviewAndRatingPopupController => context.GetInstance<ReviewAndRatingPopupController>(true);

		public GameObject UIObject;
		public ResizingUIByText MessageText;
		public LeagueTrophyUI TrophyUI;
		public Text LeagueNameText;
		public Text BonusGasRewardText;
		public Text BonusSupplyRewardText;
		public GameObject EffectObject;

		private const string LeagueExpressionFormat = "{0}: {1} {2}";
		private const string LeagueTitleText = "league_title";
		private const string PromotedMessage = "league_promoted_message";
		private const string DemotedMessage = "league_demoted_message";
		private const string UnrankedLeagueName = "league_unranked";

		public void DisplayUI(bool promoted) {
			EffectObject.SetActive(promoted);

			TrophyUI.DisplayUI(userData);

			string message = promoted ? PromotedMessage : DemotedMessage;
			MessageText.SetText(localizationManager.GetString(message));

			// The current league may be null. The name then falls back to the unranked key and the
			// sub-league level to 0.
			LeagueDataComponent currentLeague = leagueManager.GetLocalUserLeagueData(false);

			int gasReward; 
			int supplyReward;
			leagueManager.GetLeagueBonusReward(currentLeague, out gasReward, out supplyReward);

			BonusGasRewardText.text = gasReward.ToString("n0");
			BonusSupplyRewardText.text = supplyReward.ToString("n0");

			// The unranked key is localized just like a DisplayName, so both paths go through
			// GetString.
			string leagueName = currentLeague != null ? currentLeague.DisplayName : UnrankedLeagueName;
			int subLeagueLevel = currentLeague != null ? currentLeague.SubLeagueLevel : 0;

			string title = localizationManager.GetString(LeagueTitleText);
			string league = localizationManager.GetString(leagueName);
			string subLeague = DataUtil.GetSubLeagueName(subLeagueLevel);

			// With title T, league L and sub-league S, this yields "T: L S".
			LeagueNameText.text = string.Format(LeagueExpressionFormat, title, league, subLeague);

			if (promoted) {
				audioManager.PlayOneShot(CustomAudioSource.Type.Effect, AudioDataType.League_Promoted, 1f);
			} else {
				audioManager.PlayOneShot(CustomAudioSource.Type.Effect, AudioDataType.League_Demoted, 1f);
			}
		}

		public void OnCloseClick() {
			audioManager.PlayOneShot(CustomAudioSource.Type.Effect, AudioDataType.Tap_Icon, 1f);
			// Unity defers Destroy to the end of the frame, so the review checks below still run.
			Destroy(UIObject);

			// The else-if means only one review prompt is tried per close.
			if (reviewAndRatingPopupController.CheckEnqueuedEvent(ReviewAndRatingPopupController.ReviewDisplayType.PromotedToSilver)) {
				reviewAndRatingPopupController.TryToShowPopup(ReviewAndRatingPopupController.ReviewDisplayType.PromotedToSilver);
			}
			else if (reviewAndRatingPopupController.CheckEnqueuedEvent(ReviewAndRatingPopupController.ReviewDisplayType.PromotedToGold)) {
				reviewAndRatingPopupController.TryToShowPopup(ReviewAndRatingPopupController.ReviewDisplayType.PromotedToGold);
			}
		}
	}
}
