/*
 * Opens and closes the settings/news panel and routes FAQ requests into the settings page. Opening
 * registers OnCloseSettingUIClick on HomeSiteUiManager.OnEnterUICallback, and closing unregisters
 * it. Both steps check whether UIObject is active, so repeated opens add the handler once and a
 * close without an open removes nothing. The parameterless open always selects the Settings tab
 * and displays SettingUI. The FAQ helpers open the panel first and then ask SettingUI to show the
 * FAQ content.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using UnityEngine;
using UnityEngine.UI;
namespace Obbenor.Game.UI
{
	public class SettingNewsUIManager : global::Obbenor.Game.IOC.UnitySingleton
	{
		public enum UITapType
		{
			Settings,
			News
		}

		public GameObject UIObject;

		public GameObject DevButton;

		public GameObject ShowTestRaidButton;

		public Toggle SettingTap;

		public SettingUI SettingUI;

		/// <summary>
		/// This field is not read or written anywhere in this class.
		/// </summary>
		private UITapType currentTap;

		private static Context context => MainContext.Instance;

		private UserDataManager userDataManager => context.GetInstance<UserDataManager>();

		private UserDataModel userData => context.GetInstance<UserDataManager>().GetLocalUserData();

		private AudioManager audioManager => context.GetInstance<AudioManager>();

		private HomeSiteAudioManager homeSiteAudioManager => context.GetInstance<HomeSiteAudioManager>();

		private HomeSiteUiManager homeSiteUiManager => context.GetInstance<HomeSiteUiManager>();

		public void OpenSettingNewsUI()
		{
			OpenSettingNewsUI(UITapType.Settings);
			OnSettingsToggled(toggle: true);
		}

		public void OpenSettingNewsUI(UITapType tapCategory)
		{
			homeSiteUiManager.OnOpenUI();
			// The check runs before SetActive, so it is only true on the first open of a closed
			// panel.
			if (!UIObject.activeSelf)
			{
				HomeSiteUiManager homeSiteUiManager = this.homeSiteUiManager;
				homeSiteUiManager.OnEnterUICallback = (System.Action)System.Delegate.Combine(homeSiteUiManager.OnEnterUICallback, new System.Action(OnCloseSettingUIClick));
			}
			UIObject.SetActive(value: true);
			OpenTap(tapCategory);
		}

		private void OpenTap(UITapType tapCategory)
		{
			// Only the Settings tab has a toggle to set here; a News request leaves the toggles as
			// they are.
			if (tapCategory == UITapType.Settings)
			{
				SettingTap.isOn = true;
			}
			// The dev and test-raid buttons are hidden on every open, whichever tab is chosen.
			DevButton.SetActive(value: false);
			ShowTestRaidButton.SetActive(value: false);
		}

		public void OnSettingsToggled(bool toggle)
		{
			if (toggle)
			{
				SettingUI.DisplayUI();
			}
			else
			{
				SettingUI.DisableUI();
			}
		}

		public void OnCloseSettingUIClick()
		{
			// This mirrors the check in OpenSettingNewsUI, so the removal happens only while the
			// handler is registered.
			if (UIObject.activeSelf)
			{
				HomeSiteUiManager homeSiteUiManager = this.homeSiteUiManager;
				homeSiteUiManager.OnEnterUICallback = (System.Action)System.Delegate.Remove(homeSiteUiManager.OnEnterUICallback, new System.Action(OnCloseSettingUIClick));
			}
			UIObject.SetActive(value: false);
		}

		public void OpenHelpShiftFAQ(int landingFAQ)
		{
			// The panel opens first, so SettingUI is displayed before the FAQ item is requested.
			OpenSettingNewsUI();
			SettingUI.OnFAQButtonClick(landingFAQ);
		}

		public void OpenHelpShiftFAQSection(int sectionID)
		{
			OpenSettingNewsUI();
			SettingUI.OnOpenFAQSection(sectionID);
		}
	}
}
