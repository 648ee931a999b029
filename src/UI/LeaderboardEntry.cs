/*
 * Renders one row of a leaderboard scroll list from a LeaderboardUserData. UpdateContent stores
 * the row data and sets the name, trophies, league icon, rank text and background color. It then
 * shows either the rank-change indicator or, for friend rankings, a profile picture loaded through
 * a callback. The info button sends a fetch command for that player and shows a loading indicator,
 * which both result callbacks hide. The profile callback checks the returned id against the row's
 * current data, because the cell may have been filled with another player in the meantime.
 */
using Obbenor.Game.Data;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;
using UnityEngine.UI;
using UnityEngine;
using Obbenor.Game.Network;

namespace Obbenor.Game.UI {
	public class LeaderboardEntry : ScrollRectCell<LeaderboardUserData> {
		private static Context context => MainContext.Instance;
		private UserDataModel userData => context.GetInstance<UserDataManager>(true).GetLocalUserData();
		private UISpriteLoader uiSpriteLoader => context.GetInstance<UISpriteLoader>(true);
		private HomeSiteAudioManager homeSiteAudioManager => context.GetInstance<HomeSiteAudioManager>(true);
		private PlayerInfoUIManager playerInfoUIManager => context.GetInstance<PlayerInfoUIManager>(true);
		private ILoggerHandler logger => context.GetInstance<ILoggerHandler>(true);
		private LocalizationManager localizationManager => context.GetInstance<LocalizationManager>(true);
		private GameNotificationManager gameNotificationManager => context.GetInstance<GameNotificationManager>(true);

		public Image EntryBackground;
		public Color FirstRankColor, SecondRankColor, ThirdRankColor, NormalRankColor, OwnRankColor;

		public GameObject MedalObject;
		public UISpriteList MedalImageList;
		public Text RankingText;

		public GameObject FluctuationObject;
		public UISpriteList FluctuationImageList;
		public RectTransform RankingFluctuationTransform;
		public Text RankingFluctuationText;
		public Vector3 NewRankingRepresentPosition;
		public Vector3 FluctuationRepresentPosition;

		public Image UserProfileImage;
		public Sprite DefaultProfileImage;

		public Text UserNameText;
		public Text TrophyText;
		public LeagueTrophyUI TrophyIcon;

		private const string NewRankerDescription = "leaderboard_new";
		private const string TopRankFormat = "<color=#FFFFFF>{0}</color>";
		private const string NormalRankFormat = "<color=#3E3B38>{0}</color>";
		private const string UserDataLoadFailedMessage = "leaderboard_player_info_fetch_fail_message";

		/// <summary>
		/// The row currently shown. Each UpdateContent replaces it, and every handler and callback
		/// reads it.
		/// </summary>
		private LeaderboardUserData leaderboardUserData;

		public override void UpdateContent(LeaderboardUserData cellData) {
			// Null input leaves the previous content in place.
			if (cellData == null) {
				return;
			}

			leaderboardUserData = cellData;
			UserNameText.text = leaderboardUserData.Name;
			TrophyText.text = leaderboardUserData.Trophy.ToString("n0");
			TrophyIcon.DisplayUI(cellData.LeagueId);

			UpdateRankingState();
			UpdateFluctuationState();

			// For friend rankings, UpdateProfileImage runs after the fluctuation state. It hides
			// the fluctuation object and shows the picture instead.
			bool isFriendRanking = cellData.IsFriendRanking();
			if (!isFriendRanking) {
				UpdateFluctuationState();
			} else {
				UpdateProfileImage();
			}
		}

		private void UpdateRankingState () {
			int userRanking = leaderboardUserData.Ranking;

			// Ranks 1 to 3 get a medal whose image index is the rank minus one, so rank 2 uses
			// image 1.
			bool isTopRanker = userRanking <= 3;
			MedalObject.SetActive(isTopRanker);
			if (isTopRanker) {
				MedalImageList.ChangeImage(userRanking - 1);
				RankingText.text = string.Format(TopRankFormat, userRanking);
			} else {
				RankingText.text = string.Format(NormalRankFormat, userRanking);
			}

			//Set Rank Color
			if (leaderboardUserData.Name == userData.Name) {
				EntryBackground.color = OwnRankColor;
			} else if (userRanking == 1) {
				EntryBackground.color = FirstRankColor;
			} else if (userRanking == 2) {
				EntryBackground.color = SecondRankColor;
			} else if (userRanking == 3) {
				EntryBackground.color = ThirdRankColor;
			} else {
				EntryBackground.color = NormalRankColor;
			}
		}

		private void UpdateFluctuationState () {
			FluctuationObject.SetActive(true);
			UserProfileImage.gameObject.SetActive(false);

			int userRanking = leaderboardUserData.Ranking;
			int lastRanking = leaderboardUserData.LastRanking;
			// A positive value means the player moved up. Last 10 and now 7 gives 3 with image 0.
			// Last 5 and now 8 gives -3, shown as 3 with image 1. Equal ranks hide the text and
			// use image 2.
			int fluctuation = lastRanking - userRanking;

			// A LastRanking of 0 marks a player with no previous rank. In that case the arrow
			// images are hidden, and the localized new label is shown in a rich-text color at
			// NewRankingRepresentPosition.
			FluctuationImageList.gameObject.SetActive(lastRanking != 0);
			RankingFluctuationText.enabled = true;

			if (lastRanking == 0) {
				RankingFluctuationText.text = "<color=#CE502EFF>" + localizationManager.GetString(NewRankerDescription) + "</color>";
				RankingFluctuationTransform.anchoredPosition = NewRankingRepresentPosition;

			} else {
				RankingFluctuationTransform.anchoredPosition = FluctuationRepresentPosition;

				if (fluctuation > 0) {
					RankingFluctuationText.text = fluctuation.ToString("n0");
					FluctuationImageList.ChangeImage(0);

				} else if (fluctuation < 0) {
					RankingFluctuationText.text = Mathf.Abs(fluctuation).ToString("n0");
					FluctuationImageList.ChangeImage(1);
				} else {
					RankingFluctuationText.enabled = false;
					FluctuationImageList.ChangeImage(2);
				}
			}
		}

		private void UpdateProfileImage () {
			FluctuationObject.SetActive(false);

			UserProfileImage.gameObject.SetActive(true);

			// The cast relies on friend-ranking rows being FriendLeaderboardData; this method is
			// only reached on that branch.
			FriendLeaderboardData friendLeaderBoard = (FriendLeaderboardData)leaderboardUserData;

			if (!friendLeaderBoard.Silhouette) {
				// When LoadPicture returns false, the default sprite is shown right away;
				// OnLoadedProfile may still set a sprite later.
				bool isExistImage = uiSpriteLoader.LoadPicture(friendLeaderBoard.Id, friendLeaderBoard.ProfileUrl, OnLoadedProfile);
				if (!isExistImage) {
					UserProfileImage.sprite = DefaultProfileImage;
				}

			} else {
				UserProfileImage.sprite = DefaultProfileImage;
			}
		}

		public void OnInfoButtonClicked () {
			homeSiteAudioManager.PlayGeneralButtonSound();

			FetchPlayerDataCommand dataFetchCommand = new FetchPlayerDataCommand(leaderboardUserData.Name, OnLoadPlayerData, OnLoadPlayerDataFailed);
			dataFetchCommand.Send();

			// The indicator is shown after Send, and both OnLoadPlayerData and
			// OnLoadPlayerDataFailed hide it.
			GlobalManager.Instance.GetLoadingIndicator().Show();
		}

		private void OnLoadPlayerData (UserDataModel loadedUserData) {
			GlobalManager.Instance.GetLoadingIndicator().Hide();

			if (loadedUserData != null) {
				playerInfoUIManager.DisplayPlayerInfo(loadedUserData, false);
			} else {
				// A null result is only logged. The failure callback also shows an alert to the
				// user.
				logger.LogWarning(localizationManager.GetString(UserDataLoadFailedMessage));
			}
		}

		private void OnLoadPlayerDataFailed () {
			GlobalManager.Instance.GetLoadingIndicator().Hide();

			gameNotificationManager.ShowMessage(localizationManager.GetString(UserDataLoadFailedMessage), GameNotificationManager.InGameMessageType.Alert);
			logger.LogWarning(UserDataLoadFailedMessage);
		}

		private void OnLoadedProfile (string id, Sprite sprite) {
			// Callbacks for an id the row no longer holds are ignored. A null sprite for the
			// matching id falls back to the default image.
			if (leaderboardUserData.Id == id && sprite != null) {
				UserProfileImage.sprite = sprite;
			} else if (leaderboardUserData.Id == id && sprite == null) {
				UserProfileImage.sprite = DefaultProfileImage;
			}
		}
	}
}
