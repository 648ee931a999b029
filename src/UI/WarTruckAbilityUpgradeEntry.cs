/*
 * Fills one slot of an ability upgrade list. For a given ability it shows the portrait, the
 * current level and the cost of the next upgrade, then picks one of four states: being researched,
 * at max level, locked behind a structure, or open to upgrade. Every service property resolves its
 * service from the main IOC context each time it is read. The two click handlers play a sound and
 * pass the slot's ability name to callbacks the owner sets. DisplayUpgradeSlot must run before any
 * click, because it stores the name the handlers send.
 */
using System;
using Obbenor.Game.Assets;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class WarTruckAbilityUpgradeEntry : MonoBehaviour
    {
        /// <summary>
        /// Called with this slot's ability name. It may be left null, in which case a click only
        /// plays the sound.
        /// </summary>
        public System.Action<string> OnInfoButtonClickCallback { get; set; }
        public System.Action<string> OnPortraitButtonClickCallback { get; set; }
        public GameObject EntryObject;
        public GameObject LevelUIFrame;
        public Text LevelText;
        public Image AbilityPortrait;

        public Text CostText;
        public Button PortraitButton;
        public UIColorScaler DisableColorScaler;
        public GameObject LockObject;
        public UISpriteList StateImageList;
        public Text StateText;
        public GameObject NewWeaponMessageObject;
        /// <summary>
        /// Set by DisplayUpgradeSlot and read by LoadPortraitImage and both click handlers.
        /// </summary>
        private string abilityName;

        /// <summary>
        /// Cast to int for StateImageList.ChangeImage, so Lock passes index 0 and Magnifier passes
        /// index 1.
        /// </summary>
        private enum LockedImageEnum { Lock, Magnifier }
        /// <summary>
        /// Localization keys, resolved through localizationManager.GetString, not display text.
        /// </summary>
        private const string MaxLevelDescription = "max_level";
        private const string UnlockConditionDescription = "unlocked_at";
        private const string UpgradingDescription = "is_being_researched";

        private static IOC.Context context { get { return IOC.MainContext.Instance; } }
        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(true); } }
        private UserDataManager userDataManage { get { return context.GetInstance<UserDataManager>(true); } }
        private UserDataModel userData { get { return context.GetInstance<UserDataManager>(true).GetLocalUserData(); } }
        private TimerManager timerManager { get { return context.GetInstance<TimerManager>(true); } }
        private LockManager lockManager { get { return context.GetInstance<LockManager>(true); } }
        private AssetLoader assetLoader { get { return context.GetInstance<AssetLoader>(true); } }
        private UISpriteLoader uiSpriteLoader { get { return context.GetInstance<UISpriteLoader>(true); } }
        private LocalizationManager localizationManager { get { return context.GetInstance<LocalizationManager>(true); } }
        private CurrencyManager currencyManager { get { return context.GetInstance<CurrencyManager>(true); } }
        private HomeSiteAudioManager homeSiteAudioManager { get { return context.GetInstance<HomeSiteAudioManager>(true); } }

        public void DisplayUpgradeSlot(string abilityName)
        {
            EntryObject.SetActive(true);
            this.abilityName = abilityName;

            LoadPortraitImage();

            // nextAbility is the upgrade now available for this ability's base entity. The
            // max-level branch treats a null or empty value as having no upgrade left.
            UpgradableComponent cachedUpgradableComponent = lockManager.GetCachedUpgradableComponent(abilityName);
            string nextAbility = lockManager.GetAvailableAbilityUpgrade(userData, cachedUpgradableComponent.EntityLevel.BaseEntityName);
            TimerEvent timerEvent = timerManager.GetAbilityUpgradeTimer(userData);
            // costData may be null. The block at the null check then skips the cost text, which
            // keeps whatever it showed before.
            CostData costData = staticData.GetFirstDataComponent<CostData>(nextAbility, false);
            CurrencyAmount cost = new CurrencyAmount(costData);

            // Resets every indicator to its default before the branches run, so a reused entry
            // carries nothing over from the ability it showed before.
            NewWeaponMessageObject.SetActive(false);
            LevelUIFrame.SetActive(true);
            LockObject.SetActive(true);
            StateImageList.gameObject.SetActive(false);

            LevelText.text = cachedUpgradableComponent.EntityLevel.Level.ToString();
            // The button starts enabled, and every branch except the last one turns it off again.
            EnablePortraitButton(true);
            if (costData != null)
            {
                CostText.text = costData.Amount.ToString("n0");
                CostText.color = currencyManager.CanAfford(userData, cost) ? UiUtil.SufficientResourceTextColor : UiUtil.InsufficientResourceTextColor;
            }

            // Research in progress is checked first and wins over all other states. The user has a
            // single ability-upgrade timer, so comparing its target with nextAbility marks only
            // the slot whose next level is being researched.
            if (timerEvent != null && timerEvent.TargetOfEvent == nextAbility)
            {
                StateImageList.gameObject.SetActive(true);
                StateImageList.ChangeImage((int)LockedImageEnum.Magnifier);
                EnablePortraitButton(false);
                StateText.text = localizationManager.GetString(UpgradingDescription);
            }
            else if (string.IsNullOrEmpty(nextAbility))
            {
                EnablePortraitButton(false);
                StateText.text = localizationManager.GetString(MaxLevelDescription);
                // Replaces the cost set above with 0 in the sufficient color, because nothing is
                // left to pay for.
                CostText.text = "0";
                CostText.color = UiUtil.SufficientResourceTextColor;
            }
            else if (lockManager.CanExecuteUserActionForEntity(userData, nextAbility) == false)
            {
                UpgradableComponent loadedUpgradeAbility = lockManager.GetCachedUpgradableComponent(nextAbility);
                // A next upgrade equal to the ability itself means it is not installed yet, which
                // the upgrade panel treats as an install. The level frame is hidden because there
                // is no level to show.
                if (nextAbility.Equals(abilityName))
                {
                    LevelUIFrame.SetActive(false);
                }
                StateImageList.gameObject.SetActive(true);
                StateImageList.ChangeImage((int)LockedImageEnum.Lock);
                // The unlock message names only the first entry of the required structure names.
                StateText.text = string.Format(localizationManager.GetString(UnlockConditionDescription), DataUtil.GetEntireDisplayName(loadedUpgradeAbility.RequiredStructureNames[0]));
                EnablePortraitButton(false);
            }
            else
            {
                if (nextAbility.Equals(abilityName))
                {
                    NewWeaponMessageObject.SetActive(true);
                    LevelUIFrame.SetActive(false);
                }
                // Open to upgrade: the lock overlay goes away and the portrait button stays
                // enabled from the earlier call.
                LockObject.SetActive(false);

            }
        }

        /// <summary>
        /// Loads asynchronously and sets the sprite in the callback only when one arrives, so a
        /// missing asset or a failed load leaves the previous portrait in place.
        /// </summary>
        private void LoadPortraitImage()
        {
            PortraitDataComponent portraitData = staticData.GetFirstDataComponent<PortraitDataComponent>(abilityName);
            if (portraitData != null && !portraitData.PortraitAsset.IsNull())
            {
                uiSpriteLoader.LoadSpriteAsset(portraitData.PortraitAsset, (loadedSprite) =>
                {
                    if (loadedSprite != null)
                    {
                        AbilityPortrait.sprite = loadedSprite;
                    }
                });
            }
        }

        public void OnPortraitButtonClick()
        {
            homeSiteAudioManager.PlayGeneralButtonSound();
            if (OnPortraitButtonClickCallback != null)
            {
                OnPortraitButtonClickCallback(abilityName);
            }
        }

        public void OnInfoButtonClick()
        {
            homeSiteAudioManager.PlayGeneralButtonSound();
            if (OnInfoButtonClickCallback != null)
            {
                OnInfoButtonClickCallback(abilityName);
            }
        }

        /// <summary>
        /// The color scaler gets the inverse flag, so a button that cannot be pressed is also shown
        /// in its disabled color.
        /// </summary>
        private void EnablePortraitButton(bool enable)
        {
            DisableColorScaler.ChangeColor(!enable);
            PortraitButton.interactable = enable;
        }
    }
}
