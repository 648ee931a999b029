/*
 * Shows a reward popup for liking the social page and grants that reward after the player returns
 * to the app. DisplayPopup must run first: it stores the reward data and callback and sets the
 * flag that lets pause events through. The like button opens the page and sets tryToOpenUrl, and
 * the next resume sends the reward request and starts the collect animation at the same time.
 * OnResponse then chooses a notification from the result and closes the popup.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// Popup that sends the player to the social page and grants the reward when the app comes back
    /// to the front.
    /// </summary>
    public class FacebookLikePopup : MonoBehaviour
    {
        /// <summary>
        /// ShowReceiveEffect reads a PopupTextUI and a HomeSiteUICollectingEffectManager from the
        /// object made from this prefab.
        /// </summary>
        public GameObject CollectingRewardPrefab;
        public Text TitleText;
        public Text DescriptionText;
        public GameObject DiamondRewardIcon;
        public GameObject FacebookLikeButton;

        /// <summary>
        /// Set by the like button and cleared on every resume after DisplayPopup, so each opening
        /// of the page leads to at most one reward request.
        /// </summary>
        private bool tryToOpenUrl;
        /// <summary>
        /// Stored by DisplayPopup; supplies the amount and resource type to the description, the
        /// reward request and the collect effect.
        /// </summary>
        private PaidEventData paidEventData;
        private bool initialized;
        /// <summary>
        /// Optional, and called only when the reward request succeeds.
        /// </summary>
        private Action onUpdate;

        private const string FacebookLikePopupTitle = "popup_facebook_like_title";
        private const string FacebookLikePopupDescription = "popup_facebook_like_description";
        private const string SucceedFacebookLikeNotificationMessage = "notification_facebook_like_succeed";
        private const string FailFacebookLikeNotificationMessage = "notification_facebook_like_fail";
        private const string AlreadyLikedNotificationMessage = "notification_facebook_like_fail_already_liked";

        private static Context context { get { return MainContext.Instance; } }
        private AudioManager audioManager { get { return context.GetInstance<AudioManager>(true); } }
        private LocalizationManager localizationManager { get { return context.GetInstance<LocalizationManager>(true); } }
        private GameNotificationManager gameNotificationManager { get { return context.GetInstance<GameNotificationManager>(true); } }
        private PurchaseManager purchaseManager { get { return context.GetInstance<PurchaseManager>(true); } }
        private UserDataModel userData { get { return context.GetInstance<UserDataManager>(true).GetLocalUserData(); } }

        private HomeSiteUiManager homeSiteUiManager { get { return context.GetInstance<HomeSiteUiManager>(true); } }

        public void DisplayPopup(PaidEventData paidEventData, Action onUpdate = null)
        {
            // Pause events before DisplayPopup are ignored.
            initialized = true;
            this.paidEventData = paidEventData;
            this.onUpdate = onUpdate;

            string titleText = localizationManager.GetString(FacebookLikePopupTitle);
            // The localized description gets the reward amount as its {0} argument; with an amount
            // of 50, 50 is placed there.
            string descriptionText = string.Format(localizationManager.GetString(FacebookLikePopupDescription), paidEventData.Amount);

            TitleText.text = titleText;
            DescriptionText.text = descriptionText;
        }

        public void OnFacebookLikeButtonClick()
        {
            FacebookManager.Instance.OpenFacebookPage();
            // Marks that the page was opened, so the next resume requests the reward.
            tryToOpenUrl = true;
            audioManager.PlayOneShot(CustomAudioSource.Type.Effect, AudioDataType.Tap_Icon);
        }

        public void OnCancelButtonClick()
        {
            audioManager.PlayOneShot(CustomAudioSource.Type.Effect, AudioDataType.Tap_Icon);
            Dismiss();
        }

        private void Dismiss()
        {
            // Destroying the whole popup object also stops its pause handling, so no further
            // reward request can come from this popup.
            Destroy(this.gameObject);
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            if (!initialized)
                return;

            // On resume, the reward request is made once; the flag is cleared whether or not a
            // request was sent.
            if (!pauseStatus)
            {
                if (tryToOpenUrl)
                {
                    // OnResponse is passed as the completion callback, and this popup's stored
                    // reward data goes into the request.
                    purchaseManager.ReceiveFacebookLikeReward(paidEventData, OnResponse);
                    // The collect effect starts at once, before the server result is known.
                    ShowReceiveEffect();
                }

                tryToOpenUrl = false;
            }
        }

        /// <summary>
        /// The paidEventData parameter hides the field of the same name, so all messages here use
        /// the data that comes back with the response.
        /// </summary>
        private void OnResponse(PaidEventData paidEventData, bool result, int errorType)
        {
            if (result)
            {
                gameNotificationManager.ShowMessage(string.Format(localizationManager.GetString(SucceedFacebookLikeNotificationMessage), paidEventData.Amount),
                    GameNotificationManager.InGameMessageType.Notice);
                // Both tracking services get the same resource type, amount and "Facebook Like"
                // label, and they run only on success.
                TrackingEventListener.Instance.PushForResourceSpent(userData, paidEventData.ResourceType, paidEventData.Amount, "Facebook Like", true);
                GoogleAnalyticsManager.Instance.PushForResourceSpent(userData, paidEventData.ResourceType, paidEventData.Amount, "Facebook Like", true);

                if (onUpdate != null)
                    onUpdate();
            }
            else if (errorType == -15)
            {
                gameNotificationManager.ShowMessage(string.Format(localizationManager.GetString(AlreadyLikedNotificationMessage), paidEventData.Amount),
                    GameNotificationManager.InGameMessageType.Notice);
            }
            else
            {
                gameNotificationManager.ShowMessage(string.Format(localizationManager.GetString(FailFacebookLikeNotificationMessage), paidEventData.Amount),
                    GameNotificationManager.InGameMessageType.Alert);
            }

            // The popup closes after any result.
            Dismiss();
        }

        private void ShowReceiveEffect()
        {
            var go = Instantiate(CollectingRewardPrefab);
            var popUpTextUI = go.GetComponent<PopupTextUI>();
            // The amount is formatted with "n0", so a reward of 1500 shows with digit grouping and
            // no decimals, for example "1,500".
            popUpTextUI.Initialize(paidEventData.Amount.ToString("n0"), false);

            var collectManager = go.GetComponent<HomeSiteUICollectingEffectManager>();
            // The collect animation starts at the like button's position and moves toward the
            // resource bar for the reward's resource type.
            collectManager.SetToUIPosition(FacebookLikeButton.transform.position);
            // The resource bar count rises when the collect effect arrives, timed by the effect.
            collectManager.StartEffect(homeSiteUiManager.GetResourceBarUI(paidEventData.ResourceType), (collectingTime) =>
            {
                audioManager.PlayOneShot(CustomAudioSource.Type.Effect, AudioDataType.Collect_Diamond);
                audioManager.PlayOneShot(CustomAudioSource.Type.Effect, AudioDataType.Increase_Diamond);
                homeSiteUiManager.ChangeResourceAmount(paidEventData.ResourceType, paidEventData.Amount, collectingTime);
            });
        }
    }
}
