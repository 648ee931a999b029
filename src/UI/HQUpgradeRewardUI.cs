/*
 * Shows a popup announcing a diamond reward for an HQ upgrade and, on accept, credits the diamonds
 * to the local user, plays an effect that flies the amount to the resource bar, and destroys the
 * popup. DisplayUI fills the localized texts, and OnAccept is the button handler. OnAccept credits
 * the currency before any visuals, so the credit happens even when no home-site UI manager is
 * available. Each service property resolves through the main context on every read, so the
 * component holds no service instance of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using Obbenor.Game.Unity;

namespace Obbenor.Game.UI {
	public class HQUpgradeRewardUI : MonoBehaviour {
		private static Context context => MainContext.Instance;
		private IStaticDataModel staticData => context.GetInstance<IStaticDataModel>(true);
		private LocalizationManager localizationManager => context.GetInstance<LocalizationManager>(true);
		private CurrencyManager currencyManager => context.GetInstance<CurrencyManager>(true);
		private LockManager lockManager => context.GetInstance<LockManager>(true);
		private UserDataModel userData => context.GetInstance<UserDataManager>(true).GetLocalUserData();
		private AudioManager audioManager => context.GetInstance<AudioManager>(true);
		private UserDataManager userDataManager => context.GetInstance<UserDataManager>(true);
		private HomeSiteUiManager homeSiteUiManager => context.GetInstance<HomeSiteUiManager>(true);

		public GameObject PopupObject;
		public Text DescriptionText;
		public ResizingUIByText MessageText;
		public Transform ButtonTextTransform;
		public GameObject CollectingRewardPrefab;

		private const string Description = "popup_hq_upgrade_reward_description";
		private const string Message = "popup_hp_upgrade_reward_message";

		public void DisplayUI(int buildingLevel) {
			int upgradeReward = 0;
			// The description format's first placeholder receives the reward amount.
			DescriptionText.text = string.Format(localizationManager.GetString(Description), upgradeReward);

			MessageText.SetText(localizationManager.GetString(Message));
		}

		public void OnAccept() {
			int upgradeReward = 0;
			// The credit comes first and does not depend on whether the collecting effect can run
			// below.
			currencyManager.Receive(userData, Core.Currency.Diamond, upgradeReward);

			audioManager.PlayOneShot(CustomAudioSource.Type.Effect, AudioDataType.Tap_Icon, 1.0f);
			// Without the home-site UI manager there is no resource bar to fly to, so only the
			// credit and the tap sound happen.
			if (homeSiteUiManager != null) {
				// The effect is instantiated with no parent, so it survives Dismiss destroying the
				// popup at the end of this method.
				GameObject reward = Instantiate(CollectingRewardPrefab);

				CurrencyAmount currencyReward = new CurrencyAmount(Core.Currency.Diamond, upgradeReward);

				PopupTextUI textUI = reward.GetComponent<PopupTextUI>();
				textUI.Initialize(currencyReward.Amount.ToString("n0"));

				HomeSiteUICollectingEffectManager effectManager = reward.GetComponent<HomeSiteUICollectingEffectManager>();
				// The effect starts at the button text and travels to the resource bar for the
				// currency. collectingTime is passed on so that the bar's shown amount changes
				// over the same duration.
				effectManager.SetToUIPosition(ButtonTextTransform.position);
				effectManager.StartEffect(homeSiteUiManager.GetResourceBarUI(currencyReward.Currency), collectingTime => {
					audioManager.PlayOneShot(CustomAudioSource.Type.Effect, AudioDataType.Collect_Diamond, 1.0f);
					audioManager.PlayOneShot(CustomAudioSource.Type.Effect, AudioDataType.Increase_Diamond, 1.0f);
					homeSiteUiManager.ChangeResourceAmount(currencyReward.Currency, currencyReward.Amount, collectingTime);
				});
			}

			Dismiss();
		}

		private void Dismiss() {
			Destroy(PopupObject);
		}
	}
}
