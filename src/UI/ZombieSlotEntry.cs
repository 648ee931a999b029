/*
 * Renders one zombie slot for either truck reinforcement or zombie research, choosing which
 * sub-panels, texts and colours appear for each slot state. Every Display method starts from
 * IntiailizeToDisplay, directly or through another Display method. That call stores the zombie
 * name, writes the level, starts an asynchronous portrait load and hides every optional sub-panel,
 * so each Display method only switches on what its state needs. EnablePortraitButton replaces the
 * stored click delegate, so OnPortraitClick forwards the zombie name only to the callback given by
 * the most recent Display call. The truck id kept by the truck-related Display methods is passed
 * with the zombie name to the info panel.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using Obbenor.Game.Assets;

namespace Obbenor.Game.UI
{
	public class ZombieSlotEntry : MonoBehaviour
	{
		public UIColorScaler DisableColorScaler;
		public Button PortraitButton;
		public Image PortraitImage;

		public Text LevelText;
		public Text ReinforceCountText;
		public Text ReinforceTimeText;
		public Text ReinforceCostText;
		public Text ResearchCostText;
		public UISpriteList StateImageList;
		public Text LockText;

		public GameObject ReinforceCountObject;
		public GameObject ReinforceInfoObject;
		public GameObject ResearchInfoObject;
		public UILayoutGroup LockObject;

		// Zombie slot text

		private const string CountDescription = "x{0}";
		/// <summary>
		/// Localization keys resolved through localizationManager.GetString; the RequiredCondition
		/// and LackCondition texts are used as format strings and filled with the required entity's
		/// display name.
		/// </summary>
		private const string RequiredConditionDescription = "unlocked_at";
		private const string LackConditionDescription = "requires_stuff";
		private const string ResearchingDescription = "zombie_already_researching";
		private const string ReinforcingDescription = "zombie_already_reinforcing";
		private const string ReinforcedDescription = "zombie_reinforced";
		private const string MaxLevelDescription = "max_level";

		// Zombie Slot action delegate
		private string zombieName;
		/// <summary>
		/// Holds at most one handler, because EnablePortraitButton clears it before adding the new
		/// callback.
		/// </summary>
		private Action<string> PortraitButtonClickEvent;

		/// <summary>
		/// Values are cast to int and used as indices into StateImageList: Lock is 0 and Magnifier
		/// is 1.
		/// </summary>
		private enum LockedImageEnum
		{
			Lock,
			Magnifier
		}

		#region private methods
		/// <summary>
		/// These properties resolve the service from the main context on every access instead of
		/// caching it.
		/// </summary>
		private static Context context { get { return MainContext.Instance; } }
		private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(); } }
		private UserDataManager userDataManage { get { return context.GetInstance<UserDataManager>(); } }
		private UserDataModel userData { get { return context.GetInstance<UserDataManager>().GetLocalUserData(); } }
		private CargoTruckManager cargoTruckManager { get { return context.GetInstance<CargoTruckManager>(); } }
		private LockManager lockManager { get { return context.GetInstance<LockManager>(); } }
		private TimerManager timerManager { get { return context.GetInstance<TimerManager>(); } }
		private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(); } }
		private ZombieInfoUIManager zombieInfoUIManager { get { return context.GetInstance<ZombieInfoUIManager>(); } }
		private HomeSiteAudioManager homeSiteAudioManager { get { return context.GetInstance<HomeSiteAudioManager>(); } }
		private AssetLoader assetLoader { get { return context.GetInstance<AssetLoader>(); } }
		private UISpriteLoader uiSpriteLoader { get { return context.GetInstance<UISpriteLoader>(); } }

		private LocalizationManager localizationManager { get { return context.GetInstance<LocalizationManager>(); } }
		private CurrencyManager currencyManager { get { return context.GetInstance<CurrencyManager>(); } }
		#endregion

		// Store trucktId
		private string truckId = null;
		#region public methods


		/// <summary>
		/// A null or empty name is only logged; execution continues and uses that name for the
		/// level and data lookups.
		/// </summary>
		private void IntiailizeToDisplay(string zombieName)
		{
			if (string.IsNullOrEmpty(zombieName))
			{
				logger.Log("Zombie name is null!");
			}

			this.zombieName = zombieName;

			int level = lockManager.GetEntityLevel(zombieName);
			LevelText.text = level.ToString();

			var portraitData = staticData.GetFirstDataComponent<PortraitDataComponent>(zombieName);
            if (portraitData != null && portraitData.PortraitAsset.IsNull() == false)
            {
				// The sprite arrives through a callback, possibly after this method returns; a
				// null sprite leaves the portrait that was already shown.
				this.uiSpriteLoader.LoadSpriteAsset(portraitData.PortraitAsset, (loadedSprite) =>
				{
					if(loadedSprite != null)
						this.PortraitImage.sprite = loadedSprite;
				});
            }

			// Turn off all objects
			ReinforceCountObject.SetActive(false);
			ReinforceInfoObject.SetActive(false);
			ResearchInfoObject.SetActive(false);
			LockObject.gameObject.SetActive(false);
			StateImageList.gameObject.SetActive(false);
		}

		/// <summary>
		/// Shows how many zombies still fit in the truck, the total time to produce them and the
		/// fill cost, and enables the portrait button with the given callback.
		/// </summary>
		public void DisplayReinforceContent(string truckId, string zombieName, Action<string> onPortraitClick)
		{
			IntiailizeToDisplay(zombieName);

			// Reinforce
			ReinforceCountObject.SetActive(true);
			ReinforceInfoObject.SetActive(true);
			EnablePortraitButton(true, onPortraitClick);

			int addableCount = cargoTruckManager.GetAddableZombieCount(userData, truckId, zombieName);
			// calculate time
			TimeSpan singleTime = timerManager.GetUserActionTime(zombieName, typeof(AttackZombieData));
			// Time scales linearly with the count: a 30 second single action and 4 addable zombies
			// give 120 seconds.
			TimeSpan actionTime = TimeSpan.FromSeconds(singleTime.TotalSeconds * addableCount);
			CurrencyAmount costCurrency = cargoTruckManager.GetCostToFillTruckWithZombie(userData, truckId, zombieName);
			CurrencyAmount existingZombieCost = cargoTruckManager.GetExistingZombiesValue(userData, truckId);
			// The affordability check uses the fill cost minus the value of zombies already in the
			// truck, with a null existing value counted as 0. A fill cost of 500 and an existing
			// value of 200 check whether 300 is affordable.
			CurrencyAmount actuallyCost = new CurrencyAmount(costCurrency.Currency, costCurrency.Amount - (existingZombieCost != null ? existingZombieCost.Amount : 0));

			ReinforceCountText.text = string.Format(CountDescription, addableCount);
			ReinforceTimeText.text = UiUtil.GetTimeStringWithStringBuilder(actionTime, allowDays: false);

			// The text shows the full fill cost while the colour reflects the reduced amount. A
			// cost of 0 or less blanks the text.
			if (costCurrency.Amount > 0)
			{
				ReinforceCostText.text = costCurrency.Amount.ToString("n0");
				ReinforceCostText.color = currencyManager.CanAfford(userData, actuallyCost) ? UiUtil.SufficientResourceTextColor : UiUtil.InsufficientResourceTextColor;
			}
			else
			{
				ReinforceCostText.text = string.Empty;
				// Have 0 cost -> show normal color 
				ReinforceCostText.color = UiUtil.SufficientResourceTextColor;
			}
			this.truckId = truckId;
		}

		/// <summary>
		/// Used when the zombie cannot be added yet: disables the portrait, shows the lock icon and
		/// names the zombie required to unlock it.
		/// </summary>
		public void DisplayUnableContent(string truckId, string zombieName)
		{
			IntiailizeToDisplay(zombieName);

			// can't reinforce
			EnablePortraitButton(false, null);
			StateImageList.ChangeImage((int)LockedImageEnum.Lock);
			StateImageList.gameObject.SetActive(true);
			var zombieData = staticData.GetFirstDataComponent<AttackZombieData>(zombieName);
			var requireZombieName = lockManager.GetRequiredToUseZombie(zombieData);
			LockText.text = string.Format(localizationManager.GetString (RequiredConditionDescription), requireZombieName.GetEntireDisplayName());
			LockObject.gameObject.SetActive(true);
			LockObject.UpdateObjectPosition();
			this.truckId = truckId;
		}

		/// <summary>
		/// Shows the reinforced message with the portrait disabled; no count, time or cost panel is
		/// turned back on.
		/// </summary>
		public void DisplayReinforcedContent(string truckId, string zombieName)
		{
			IntiailizeToDisplay(zombieName);

			EnablePortraitButton(false, null);
			LockText.text = localizationManager.GetString(ReinforcedDescription);
			LockObject.gameObject.SetActive(true);
			LockObject.UpdateObjectPosition();
			this.truckId = truckId;
		}

		/// <summary>
		/// The research price comes from the CostData of the next-level entity, not of the current
		/// zombie, and its colour shows whether the local user can afford it.
		/// </summary>
		public void DisplayResearchContent(string zombieName, Action<string> onPortraitClick)
		{
			IntiailizeToDisplay(zombieName);

			// Research
			EnablePortraitButton(true, onPortraitClick);
			ResearchInfoObject.SetActive(true);
			var nextZombieName = lockManager.GetNextLevelEntityName(zombieName);
			var nextZombieCost = staticData.GetFirstDataComponent<CostData>(nextZombieName);
			CurrencyAmount nextZombieCurrency = new CurrencyAmount(nextZombieCost);
			ResearchCostText.text = nextZombieCost.Amount.ToString("n0");
			// Check if can research or not
			ResearchCostText.color = currencyManager.CanAfford(userData, nextZombieCurrency) ? UiUtil.SufficientResourceTextColor : UiUtil.InsufficientResourceTextColor;
		}

		/// <summary>
		/// The requirement is looked up on the next-level entity's UpgradableComponent, because
		/// researching means unlocking that next level.
		/// </summary>
		public void DisplayLackingContent(string zombieName)
		{
			IntiailizeToDisplay(zombieName);

			// not enough condition to research
			EnablePortraitButton(false, null);
			StateImageList.gameObject.SetActive(false);
			var nextZombieName = lockManager.GetNextLevelEntityName(zombieName);
			var nextZombieData = staticData.GetFirstDataComponent<UpgradableComponent>(nextZombieName);
			var requireZombieName = lockManager.GetRequiredToUseZombie(nextZombieData);
			LockText.text = string.Format(localizationManager.GetString(LackConditionDescription), requireZombieName.GetEntireDisplayName());
			LockObject.gameObject.SetActive(true);
			LockObject.UpdateObjectPosition();
		}

		/// <summary>
		/// Shows a fixed cost of "0" in the sufficient colour alongside the max-level message.
		/// </summary>
		public void DisplayMaxLevelContent(string zombieName)
		{
			IntiailizeToDisplay(zombieName);

			// max level, no more research
			EnablePortraitButton(false, null);
			StateImageList.gameObject.SetActive(false);
			ResearchCostText.text = "0";
			ResearchCostText.color = UiUtil.SufficientResourceTextColor;
			LockText.text = localizationManager.GetString(MaxLevelDescription);
			LockObject.gameObject.SetActive(true);
			LockObject.UpdateObjectPosition();
		}

		/// <summary>
		/// Reuses the reinforce or research layout, then overrides it. The portrait button is
		/// disabled again after the inner call enabled it, and a status message appears in the lock
		/// area. In the reinforce branch the count, time and cost stay visible; in the research
		/// branch the magnifier icon is shown.
		/// </summary>
		public void DisplayProducingContent(string truckId, string zombieName, bool isReinforce)
		{
			if (isReinforce)
			{
				DisplayReinforceContent(truckId, zombieName, null);
				StateImageList.gameObject.SetActive(false);
				LockText.text = localizationManager.GetString(ReinforcingDescription);
			}
			else
			{
				DisplayResearchContent(zombieName, null);
				StateImageList.ChangeImage((int)LockedImageEnum.Magnifier);
				StateImageList.gameObject.SetActive(true);
				LockText.text = localizationManager.GetString(ResearchingDescription);
			}
			EnablePortraitButton(false, null);
			LockObject.gameObject.SetActive(true);
			LockObject.UpdateObjectPosition();
		}

		/// <summary>
		/// Opens the info panel with the stored zombie name and truck id; the truck id can be null
		/// when no truck-related Display call has run.
		/// </summary>
		public void OnInfoButtonClick()
		{
			homeSiteAudioManager.PlayGeneralButtonSound();
			zombieInfoUIManager.DisplayZombieInfo(zombieName, truckId);
		}

		public void OnPortraitClick()
		{
            homeSiteAudioManager.PlayGeneralButtonSound();
            // Advances the button's Animator by 0.01 seconds right away, before the click is
            // forwarded.
            PortraitButton.animator.Update (0.01f);

            if (PortraitButtonClickEvent != null)
            {
                PortraitButtonClickEvent(zombieName);
            }
		}

		/// <summary>
		/// The scaler gets the inverse flag, so a disabled button is drawn in its off colour.
		/// Clearing the delegate before adding ensures that only the new callback, or none when
		/// null is passed, receives clicks.
		/// </summary>
		private void EnablePortraitButton(bool enable, Action<string> onClick)
		{
			this.DisableColorScaler.ChangeColor(!enable);
            PortraitButton.interactable = enable;
            this.PortraitButtonClickEvent = null;
            this.PortraitButtonClickEvent += onClick;
		}

		#endregion
	}
}
