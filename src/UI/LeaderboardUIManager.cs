/*
 * Opens and closes the leaderboard screen and switches between its global, local and friend panels
 * through toggle callbacks. Awake gives each panel container its field name. DisplayUI shows the
 * screen, subscribes OnClosePopup to the home-site UI's enter callback and selects the global tab.
 * The opened flag keeps the first panel shown on opening silent and plays the button sound for
 * later switches.
 */
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using Obbenor.Game.Data;
using Obbenor.Game.Core;
using Obbenor.Game.Unity;

namespace Obbenor.Game.UI {
	public class LeaderboardUIManager : UnitySingleton {
		private static Context context => MainContext.Instance;
		private IStaticDataModel staticData => context.GetInstance<IStaticDataModel>(true);
		private UserDataModel userDataModel => context.GetInstance<UserDataManager>(true).GetLocalUserData();
		private HomeSiteAudioManager homeSiteAudioManager => context.GetInstance<HomeSiteAudioManager>(true);
		private HomeSiteUiManager homeSiteUiManager => context.GetInstance<HomeSiteUiManager>(true);

		public GameObject UIObject;
		public Toggle GlobalLeaderboardTap;
		public Toggle FriendLeaderboardTap;

		public GeneralLeaderboardUI GlobalContainer;
		public GeneralLeaderboardUI LocalContainer;
		public FriendLeaderboardUI FriendContainer;

		public const string GlobalFieldName = "Global";
		public const string LocalFieldName = "Local";
		public const string FriendFieldName = "Friend";

		/// <summary>
		/// DisplayUI resets this to false, and the first toggle turned on sets it to true.
		/// </summary>
		private bool opened = false;

		protected override void Awake() {
			base.Awake();

			GlobalContainer.Initialize(GlobalFieldName);
			LocalContainer.Initialize(LocalFieldName);
			FriendContainer.Initialize(FriendFieldName);
		}

		protected override void OnDestroy() {
			base.OnDestroy();
		}

		public void DisplayUI() {
			homeSiteUiManager.OnOpenUI();

			// Subscribes only while the screen is inactive, so repeated DisplayUI calls don't add
			// the handler twice; OnClosePopup removes it under the mirrored check.
			if (!UIObject.activeSelf) {
				homeSiteUiManager.OnEnterUICallback += OnClosePopup;
			}

			UIObject.SetActive(true);

			opened = false;
			// The global tab is selected on every open, and the friend tab is cleared.
			GlobalLeaderboardTap.isOn = true;
			FriendLeaderboardTap.isOn = false;

			TrackingEventListener.Instance.PushForContentview(new string[] { "LeaderBoard" });
			GoogleAnalyticsManager.Instance.PushForContentview(new string[] { "LeaderBoard" });
		}

		public void OnGlobalRankingClicked (bool toggle) {
			// The active state is changed only when it differs, but the panel's DisplayUI runs on
			// every toggle-on.
			if (GlobalContainer.gameObject.activeSelf != toggle) {
				GlobalContainer.gameObject.SetActive(toggle);
			}

			if (toggle) {
				GlobalContainer.DisplayUI();

				if (opened) {
					homeSiteAudioManager.PlayGeneralButtonSound();
				}

				opened = true;
			}
		}

		public void OnLocalRankingClicked (bool toggle) {
			if (LocalContainer.gameObject.activeSelf != toggle) {
				LocalContainer.gameObject.SetActive(toggle);
			}

			if (toggle) {
				LocalContainer.DisplayUI();

				if (opened) {
					homeSiteAudioManager.PlayGeneralButtonSound();
				}
				opened = true;
			}
		}

		public void OnFriendRankingClicked (bool toggle) {
			if (FriendContainer.gameObject.activeSelf != toggle) {
				FriendContainer.gameObject.SetActive(toggle);
			}

			if (toggle) {
				FriendContainer.DisplayUI();

				if (opened) {
					homeSiteAudioManager.PlayGeneralButtonSound();
				}
				opened = true;
			}
		}

		public void OnClosePopup() {
			if (UIObject.activeSelf) {
				homeSiteUiManager.OnEnterUICallback -= OnClosePopup;
			}

			UIObject.SetActive(false);
		}
	}
}
