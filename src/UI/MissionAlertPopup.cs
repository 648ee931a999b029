/*
 * A reusable two-button popup. Each display replaces the button listeners, so a click plays the
 * button sound, closes the popup, and then runs the caller's optional action.
 */
using Obbenor.Game.Unity;
using Obbenor.Game.IOC;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Obbenor.Game.UI
{
    public class MissionAlertPopup : MonoBehaviour
    {
		public Text ContextText;
		public Button LeftButton;
		public Button RightButton;

		private Context context { get { return MainContext.Instance; } }
        private HomeSiteAudioManager homeSiteAudioManager { get { return context.GetInstance<HomeSiteAudioManager>(true); } }

		/// <summary>
		/// The string parameter named context hides the context property inside this method.
		/// </summary>
		public void DisplayPopup(string context, UnityAction leftButton, UnityAction rightButton)
		{
			gameObject.SetActive(true);
			ContextText.text = context;
			// Clearing first keeps actions from earlier displays from firing again on the reused
			// buttons.
			LeftButton.onClick.RemoveAllListeners();
			RightButton.onClick.RemoveAllListeners();
			LeftButton.onClick.AddListener(GenerateButtonSound);
			LeftButton.onClick.AddListener(OnCloseAlertPopup);
			if(leftButton != null)
			{
				LeftButton.onClick.AddListener(leftButton);
			}
			RightButton.onClick.AddListener(GenerateButtonSound);
			RightButton.onClick.AddListener(OnCloseAlertPopup);
			if(rightButton != null)
			{
				RightButton.onClick.AddListener(rightButton);
			}
		}
        private void GenerateButtonSound()
        {
            homeSiteAudioManager.PlayGeneralButtonSound();
        }

        public void OnCloseAlertPopup()
        {
			gameObject.SetActive(false);
		}
    }
}
