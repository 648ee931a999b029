/*
 * Drives the settings page. Sound and music toggles go to AudioManager, and choosing a different
 * language restarts the game. The page also offers Facebook connect/disconnect, FAQ and inbox
 * screens, a support email built from device details, the privacy page, and a credits view.
 * Services come from the main context on each access. DisplayUI resets the page to its main view
 * and syncs toggles and labels from stored settings before the user interacts with it.
 */
using Obbenor.Game.Data;
using Obbenor.Game.Unity;
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.Core;
using Obbenor.Game.IOC;
using Obbenor.Game.Network;
using Obbenor.Game.Util;
using UnityEngine.Events;
using System.Text;
namespace Obbenor.Game.UI
{
	public class SettingUI : MonoBehaviour
	{
		public GameObject UIObject;

		public GameObject SettingNewsUI;

		public GameObject CreditUI;

		public Toggle SoundToggle;

		public Image SoundToggleImage;

		public Text SoundToggleText;

		public Toggle MusicToggle;

		public Image MusicToggleImage;

		public Text MusicToggleText;

		public Text LanguageButtonText;

		public Text FacebookButtonText;

		public Text VersionText;

		public Color EnableStateColor;

		public Color DisableStateColor;

		public Animator CreditAnimator;

		public GameObject LanguageButtonObject;

		public GameObject LanguagePageObject;

		/// <summary>
		/// These hold localization keys rather than display text; they are resolved through
		/// LocalizationManager.GetString.
		/// </summary>
		private const string TurnOnFormat = "settings_on";

		private const string TurnOffFormat = "settings_off";

		private const string ConnectDescription = "facebook_connect";

		private const string DisconnectDescription = "facebook_disconnect";

		private const string VersionFormat = "version";

		/// <summary>
		/// The recipient address that OnHelpButtonClick passes to EmailUtil.SendEmail.
		/// </summary>
		private const string SupportEmailAddress = "support@studio.example";

		/// <summary>
		/// OnPrivacyButtonClick opens this in the system browser through Application.OpenURL.
		/// </summary>
		private const string PrivacyUrl = "https://studio.example/privacy-policy/";

		private const string SupportEmailSubject = "help_email_subject";

		private const string SupportEmailUsername = "help_email_context_username";

		private const string SupportEmailDevice = "help_email_context_device";

		private const string SupportEmailOSVersion = "help_email_context_osversion";

		private const string SupportEmailGameVersion = "help_email_context_gameverson";

		private const string SupportEmailId = "help_email_context_id";

		private const string SupportEmailIssues = "help_email_context_issues";

		/// <summary>
		/// DisplayUI sets each of these to DisableStateColor every time the page is shown.
		/// </summary>
		public Image EspanolButtonImage;

		public Image PortugueseButtonImage;

		public Image GermanButtonImage;

		public Image FrenchButtonImage;

		public Image ItalianButtonImage;

		public Image KoreanButtonImage;

		private static Context context => MainContext.Instance;

		private UserDataManager userDataManager => context.GetInstance<UserDataManager>();

		private UserDataModel userData => context.GetInstance<UserDataManager>().GetLocalUserData();

		private AudioManager audioManager => context.GetInstance<AudioManager>();

		private LocalizationManager localizationManager => context.GetInstance<LocalizationManager>();

		private GlobalManager globalManager => GlobalManager.Instance;

		private ILoggerHandler logger => context.GetInstance<ILoggerHandler>();

		private NetworkManager networkManager => context.GetInstance<NetworkManager>();

		public void DisplayUI()
		{
			UIObject.SetActive(value: true);
			SettingNewsUI.SetActive(value: true);
			// Showing the page always returns to the main settings view, even if the credits were
			// open before.
			CreditUI.SetActive(value: false);
			// Assigning isOn raises the toggle's onValueChanged only when the value actually
			// changes. For that reason the labels are refreshed below from isOn instead of relying
			// on that event.
			SoundToggle.isOn = globalManager.GetEffectSoundSetting();
			MusicToggle.isOn = globalManager.GetMusicSoundSetting();
			UpdateLocalizedTexts();
			UpdateFacebookButton();
			// The localized "version" string is used as a format string, and its {0} is filled
			// with Application.version.
			VersionText.text = string.Format(localizationManager.GetString("version"), Application.version);
			EspanolButtonImage.color = DisableStateColor;
			PortugueseButtonImage.color = DisableStateColor;
			GermanButtonImage.color = DisableStateColor;
			FrenchButtonImage.color = DisableStateColor;
			ItalianButtonImage.color = DisableStateColor;
			KoreanButtonImage.color = DisableStateColor;
		}

		public void DisableUI()
		{
			UIObject.SetActive(value: false);
		}

		public void OnSoundToggled(bool toggle)
		{
			audioManager.SetEffectSound(toggle);
			SetToggleUI(SoundToggleImage, SoundToggleText, toggle);
		}

		public void OnMusicToggled(bool toggle)
		{
			audioManager.SetMusicSound(toggle);
			SetToggleUI(MusicToggleImage, MusicToggleText, toggle);
		}

		private void SetToggleUI(Image image, Text text, bool toggle)
		{
			// The image colour and the label both follow the same flag, so they always show the
			// same state.
			image.color = (toggle ? EnableStateColor : DisableStateColor);
			text.text = localizationManager.GetString(toggle ? "settings_on" : "settings_off");
		}

		public void OnCreditButtonClick()
		{
			SettingNewsUI.SetActive(value: false);
			CreditUI.SetActive(value: true);
			// The animator runs only while the credits are visible; OnCloseCreditButtonClick
			// disables it again.
			CreditAnimator.enabled = true;
			CreditAnimator.SetTrigger("Start");
		}

		public void OnCloseCreditButtonClick()
		{
			SettingNewsUI.SetActive(value: true);
			CreditUI.SetActive(value: false);
			CreditAnimator.enabled = false;
		}

		public void UpdateLocalizedTexts()
		{
			SoundToggleText.text = localizationManager.GetString(SoundToggle.isOn ? "settings_on" : "settings_off");
			MusicToggleText.text = localizationManager.GetString(MusicToggle.isOn ? "settings_on" : "settings_off");
			LanguageButtonText.text = localizationManager.GetCurrentLanguage().DisplayName;
			UpdateFacebookButton();
		}

		private void UpdateFacebookButton(bool result = true)
		{
			// The label reads the login state fresh on each call, so the bool parameter is not
			// read. The parameter lets this method be passed as Login's callback.
			FacebookButtonText.text = localizationManager.GetString((!FacebookManager.IsLoggedIn()) ? "facebook_connect" : "facebook_disconnect");
		}

		public void OnFacebookButtonClick()
		{
			// When logged out, the label is refreshed through the Login callback. When logged in,
			// it is refreshed right after Logout.
			if (!FacebookManager.IsLoggedIn())
			{
				FacebookManager.Instance.Login(UpdateFacebookButton);
				return;
			}
			FacebookManager.Instance.Logout();
			UpdateFacebookButton();
		}

		public void OnFAQButtonClick()
		{
			HelpShiftManager.Instance.ShowFAQ();
		}

		public void OnFAQButtonClick(int publishID)
		{
			HelpShiftManager.Instance.ShowPaticularFAQItem(publishID);
		}

		public void OnOpenFAQSection(int sectionID)
		{
			HelpShiftManager.Instance.ShowPaticularFAQSection(sectionID);
		}

		public void OnInboxButtonClick()
		{
			HelpShiftManager.Instance.ShowInbox();
		}

		public void OnResetNews()
		{
			userDataManager.ClearAllNewsList();
		}

		public void OnHelpButtonClick()
		{
			// Each line of the body is a localized label followed by a value, such as the username
			// label and then userData.Name. The final line is a localized prompt where the user
			// describes the issue.
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(localizationManager.GetString("help_email_context_username"));
			stringBuilder.AppendLine(userData.Name);
			stringBuilder.Append(localizationManager.GetString("help_email_context_device"));
			stringBuilder.AppendLine(SystemInfo.deviceModel);
			stringBuilder.Append(localizationManager.GetString("help_email_context_osversion"));
			stringBuilder.AppendLine(SystemInfo.operatingSystem);
			stringBuilder.Append(localizationManager.GetString("help_email_context_gameverson"));
			stringBuilder.AppendLine(Application.version);
			stringBuilder.Append(localizationManager.GetString("help_email_context_id"));
			stringBuilder.AppendLine(networkManager.DeviceId);
			stringBuilder.AppendLine(localizationManager.GetString("help_email_context_issues"));
			string subject = localizationManager.GetString("help_email_subject");
			EmailUtil.SendEmail(SupportEmailAddress, subject, stringBuilder.ToString());
		}

		public void OnPrivacyButtonClick()
		{
			Application.OpenURL(PrivacyUrl);
		}

		public void OnLanguageButtonClick()
		{
			// The language list replaces the language button; OnCloseLanguagePage swaps them back.
			LanguageButtonObject.SetActive(value: false);
			LanguagePageObject.SetActive(value: true);
		}

		public void OnChangeToEnglishLanguage()
		{
			OnChangeLanguage("English");
			OnCloseLanguagePage();
		}

		public void OnChangeToSpanishLanguage()
		{
			OnChangeLanguage("Spanish");
			OnCloseLanguagePage();
		}

		public void OnChangeToPortugueseLanguage()
		{
			OnChangeLanguage("Portuguese");
			OnCloseLanguagePage();
		}

		public void OnChangeToGermanLanguage()
		{
			OnChangeLanguage("German");
			OnCloseLanguagePage();
		}

		public void OnChangeToFrenchLanguage()
		{
			OnChangeLanguage("French");
			OnCloseLanguagePage();
		}

		public void OnChangeToItalianLanguage()
		{
			OnChangeLanguage("Italian");
			OnCloseLanguagePage();
		}

		public void OnChangeToKoreanLanguage()
		{
			OnChangeLanguage("Korean");
			OnCloseLanguagePage();
		}

		private void OnChangeLanguage(string languageName)
		{
			// Picking the language already stored in userData does nothing here, and the caller
			// just closes the page. A real change stores the language and then restarts the game,
			// so every screen reloads its text.
			if (userData.Language != languageName)
			{
				localizationManager.SetLanguage(languageName);
				globalManager.RestartGame();
			}
		}

		public void OnCloseLanguagePage()
		{
			LanguageButtonObject.SetActive(value: true);
			LanguagePageObject.SetActive(value: false);
		}
	}
}
