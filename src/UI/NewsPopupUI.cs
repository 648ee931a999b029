/*
 * Displays one news popup from a NewsPopupContainer and turns the player's choice into tracking
 * events and follow-up actions. DisplayUI must run first: it stores the container, fills the texts
 * from localization keys, starts the image load and hides the controls the news item does not use.
 * The button, close and "don't show again" handlers all read that stored container, send a
 * tracking event, and end in ClosePopup, which releases the image and destroys the popup object.
 */
using Obbenor.Game.Data;
using Obbenor.Game.Unity;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class NewsPopupUI : MonoBehaviour
    {
        #region Dependencies

        /// <summary>
        /// Services are looked up in the main context on every property access rather than cached,
        /// so each read returns whatever instance the context holds at that moment.
        /// </summary>
        private static Obbenor.Game.IOC.Context context { get { return Obbenor.Game.IOC.MainContext.Instance; } }
        
        private Core.LocalizationManager localizationManager { get { return context.GetInstance<Core.LocalizationManager>(true); } }
        
        private Core.UserDataManager userDataManager { get { return context.GetInstance<Core.UserDataManager>(true); } }
        
        private Core.AudioManager audioManager { get { return context.GetInstance<Core.AudioManager>(true); } }
        
        #endregion

        #region Declarations

        public GameObject UIObject;
        public Text TitleText;
        public Text DescriptionText;
        public Text ButtonText;
        public Image NewsImage;
        public Toggle DontShowAgainToggle;
        public Text ToggleText;
        public GameObject ToggleObject;
        public GameObject ButtonObject;

        /// <summary>
        /// Set by DisplayUI and read by every click handler, so those handlers depend on DisplayUI
        /// having run first.
        /// </summary>
        private NewsPopupContainer newsContainer;

        #endregion

        #region Implementation

        /// <summary>
        /// Title, description, button label and toggle message on the container are localization
        /// keys, not display text; each text field is filled only when its UI reference is
        /// assigned.
        /// </summary>
        public void DisplayUI(NewsPopupContainer newsContainer)
        {
            this.newsContainer = newsContainer;

            if (TitleText != null) 
            {
                TitleText.text = localizationManager.GetString(newsContainer.Title);
            };

            if (DescriptionText != null) 
            {
                DescriptionText.text = localizationManager.GetString(newsContainer.Description);
            }
            
            if (ButtonText != null)
            {
                ButtonText.text = localizationManager.GetString(newsContainer.ButtonLabel);
            }

            // The sprite arrives through a callback, so it may be applied after DisplayUI returns;
            // a null result leaves the image as it was, and no load starts when the URL is null or
            // empty.
            if (NewsImage != null && !string.IsNullOrEmpty(newsContainer.ImageUrl))
            {
                newsContainer.GetNewsImage((loadedObject) => 
                {
                    if (loadedObject != null) 
                    {
                        NewsImage.sprite = loadedObject;
                        // Resizes the Image to the loaded sprite's pixel size, so the layout
                        // follows whatever size the downloaded picture has.
                        NewsImage.SetNativeSize();
                    }
                });
            }

            // These controls are only ever hidden here, never shown, so they rely on being active
            // in the prefab.
            if (ButtonObject != null && !newsContainer.HasButton())
            {
                ButtonObject.SetActive(false);
            }

            // The toggle stays visible if either the permanent or the daily "don't show again"
            // option is enabled.
            if (ToggleObject != null &&  !newsContainer.HaveDontShowAgain && !newsContainer.HaveDontShowAgainToday) 
            {
                ToggleObject.SetActive(false);
            }

            if (ToggleText != null)
            {
                ToggleText.text = localizationManager.GetString(newsContainer.ToggleMessage);
            }

            // The same impression is pushed to two tracking services.
            Util.TrackingEventListener.Instance.PushForNewsPopupImpression(userDataManager.GetLocalUserData(), newsContainer.NewsData.GATrackingID);
            Util.GoogleAnalyticsManager.Instance.PushForNewsPopupImpression(userDataManager.GetLocalUserData(), newsContainer.NewsData.GATrackingID);
        }

        public void OnButtonClick()
        {
            TrackingNewsPopup("OK");
            // Only the tracking ID "PVERetry" reports the PVE promotion as checked; every other
            // news item reports it as unchecked.
            if(newsContainer.NewsData.GATrackingID == "PVERetry")
            {
                Util.TrackingEventListener.Instance.TrackUserCheckedPVEPromotion(true);
            }
            else
            {
                Util.TrackingEventListener.Instance.TrackUserCheckedPVEPromotion(false);
            }

            // The item's own action runs before the popup is destroyed and its image unloaded.
            newsContainer.DoButtonAction();
            ClosePopup();
        }

        public void CloseUI()
        {
            TrackingNewsPopup("Cancel");
            Util.TrackingEventListener.Instance.TrackUserCheckedPVEPromotion(false);
            ClosePopup();
        }

        public void DontShowAgainClick()
        {
            if (DontShowAgainToggle.isOn) 
            {
                // Runs only when the toggle is on; the container's HaveDontShowAgain value is
                // saved under NewsDataName.
                userDataManager.SaveDontShowNewsState(newsContainer.NewsDataName, newsContainer.HaveDontShowAgain);
                TrackingNewsPopup("Dont");
                Util.TrackingEventListener.Instance.TrackUserCheckedPVEPromotion(false);
                Util.GoogleAnalyticsManager.Instance.googleAnalytics.LogEvent("Popup", "UserCheck", "PVE", 0);
            }

            // The popup closes whether or not the toggle was on.
            ClosePopup();
        }

        void ClosePopup()
        {
            // The image is released before the popup object is destroyed.
            newsContainer.UnloadImage();
            Destroy(UIObject);
        }

        public void PlayClickSound()
        {
            audioManager.PlayOneShot(CustomAudioSource.Type.Effect, Data.AudioDataType.Tap_Icon, 1, string.Empty);
        }

        private void TrackingNewsPopup(string Action)
        {
            // A news item with a null or empty tracking ID sends no click events, for OK, Cancel
            // and "Dont" alike.
            if (newsContainer.NewsData.GATrackingID == null || newsContainer.NewsData.GATrackingID.Length == 0)
            {
                return;
            }

            Util.TrackingEventListener.Instance.PushForNewsPopup(userDataManager.GetLocalUserData(), newsContainer.NewsData.GATrackingID, Action);
            Util.GoogleAnalyticsManager.Instance.PushForNewsPopup(userDataManager.GetLocalUserData(), newsContainer.NewsData.GATrackingID, Action);
        }
        #endregion
    }
}
