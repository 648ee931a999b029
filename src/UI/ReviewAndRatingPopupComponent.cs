/*
 * Wraps a platform popup for the rate-the-app prompt. Awake creates a ReviewAndRatingAndroidPopup,
 * and CreateReviewAndRatingPopup fills it with localized strings and reports an "Open Popup"
 * event. Each response handler reports its own event to both tracking services, then destroys the
 * GameObject. The open trigger stored at creation is attached to every later event from this
 * instance. Accepting or declining marks the user as having rated and sends
 * SetRatingAppStoreCommand; remind-later does neither.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Network;
using Obbenor.Game.Util;
using UnityEngine;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// The base popup shows nothing and returns false; a subclass (ReviewAndRatingAndroidPopup)
    /// displays the prompt.
    /// </summary>
    public class ReviewAndRatingPopup
    {
        public virtual bool CreateReviewAndRatingPopup(string title, string description, string acceptText, string cancelText, string laterText) { return false; }
        public virtual void OpenStore() { }
    }

    public class ReviewAndRatingPopupComponent : MonoBehaviour
    {
        private const string objectName = "ReviewAndRatingPopup";
        private static Context context { get { return MainContext.Instance; } }
        private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(true); } }
        public ReviewAndRatingPopup Popup { get; private set; }
        private UserDataModel userData { get { return context.GetInstance<UserDataManager>(true).GetLocalUserData(); } }
        private LocalizationManager localizationManager { get { return context.GetInstance<LocalizationManager>(true); } }

        private const string reivewTitle = "prompting_rating_review_popup_title";
        private const string reviewDescription = "prompting_rating_review_popup_description";
        private const string reviewAccept = "prompting_rating_review_popup_accept";
        private const string reviewCancel = "prompting_rating_review_popup_cancel";
        private const string reviewLater = "prompting_rating_review_popup_remind_later";

        private string openTrigger = string.Empty;

        private void Awake()
        {
            // The GameObject name is set to the same string passed to the platform popup, keeping
            // the two identifiers matched.
            name = objectName;

            Popup = new ReviewAndRatingAndroidPopup(objectName);
        }

        public bool CreateReviewAndRatingPopup(string openTrigger)
        {
            this.openTrigger = openTrigger;
            return CreateReviewAndRatingPopup(localizationManager.GetString(reivewTitle),
                localizationManager.GetString(reviewDescription),
                localizationManager.GetString(reviewAccept),
                localizationManager.GetString(reviewCancel),
                localizationManager.GetString(reviewLater));
        }

        private bool CreateReviewAndRatingPopup(string title, string description, string acceptText, string cancelText, string laterText)
        {
            // With no popup, or when the popup reports failure, the component destroys itself and
            // returns false. A failed instance is never reused.
            if (Popup != null && Popup.CreateReviewAndRatingPopup(title, description, acceptText, cancelText, laterText))
            {
                TrackingEventListener.Instance.PushForRating(userData, "Open Popup", openTrigger);
                GoogleAnalyticsManager.Instance.PushForRating(userData, "Open Popup", openTrigger);
                return true;
            }
            Dismiss();
            return false;
        }

        /// <summary>
        /// Reports the rating event and records the rated flag before opening the store and
        /// dismissing.
        /// </summary>
        private void OnOpenStore()
        {
            TrackingEventListener.Instance.PushForRating(userData, "Rating", openTrigger);
            GoogleAnalyticsManager.Instance.PushForRating(userData, "Rating", openTrigger);
            SendRatingAppStoreCommand();

            Popup.OpenStore();
            Dismiss();
        }

        private void OnCancel()
        {
            TrackingEventListener.Instance.PushForRating(userData, "No Thanks", openTrigger);
            GoogleAnalyticsManager.Instance.PushForRating(userData, "No Thanks", openTrigger);
            SendRatingAppStoreCommand();

            Dismiss();
        }

        private void OnRemindLater()
        {
            TrackingEventListener.Instance.PushForRating(userData, "Remind", openTrigger);
            GoogleAnalyticsManager.Instance.PushForRating(userData, "Remind", openTrigger);

            Dismiss();
        }
        
        private void Dismiss()
        {
            // Unity's Destroy takes effect after the current update, so code that follows Dismiss
            // in the same call still runs.
            UnityEngine.Object.Destroy(gameObject);
        }

        private void SendRatingAppStoreCommand()
        {
            // The local flag is set before the command is sent, so
            // ReviewAndRatingPopupController's IsRatingAppStore checks see it at once.
            userData.RatingAppStore = true;
            SetRatingAppStoreCommand command = new SetRatingAppStoreCommand();
            command.Send();
        }
    }
}
