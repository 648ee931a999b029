/*
 * Opens one bunker window at a time and fills it once per display call from the local user's
 * bunker record, the static data of the building and the current time. OpenUI and CloseUI work as
 * a pair. Each opening raises the world input block count by one and subscribes CloseUI to the
 * enter-UI callback. Each closing undoes both exactly once, and openUIObject records whether there
 * is anything to undo. Texts show the state at the moment of the display call.
 */
using System;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// The bunker's two windows. Saving shows the gas and supply banked against the bunker's
    /// capacity and the cooldown left since the last banking; protection shows the rate, duration
    /// and cost of the bunker's protection buff and the time left on a running one.
    /// </summary>
    public class BunkerManager : UnitySingleton
    {
        public GameObject SavingUIObject;
        public Text BankedGasText;
        public Text BankedSupplyText;
        public Text CooldownText;

        public GameObject ProtectionUIObject;
        public Text ProtectionRateText;
        public Text ProtectionDurationText;
        public Text ProtectionCostText;
        public Text ProtectionRemainingText;

        /// <summary>
        /// Group separators and no decimals: 12345 banked of 50000 shows as "12,345/50,000" where
        /// the culture groups digits with commas.
        /// </summary>
        private const string AmountFormat = "{0:n0}/{1:n0}";
        /// <summary>
        /// At most one decimal, and a zero decimal is dropped: 12.5 shows as "12.5%" and 10 as
        /// "10%".
        /// </summary>
        private const string RateFormat = "{0:0.#}%";

        /// <summary>
        /// The window now shown, or null when neither is open.
        /// </summary>
        private GameObject openUIObject;

        private static Context context { get { return MainContext.Instance; } }
        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(); } }
        private ITimeSource timeSource { get { return context.GetInstance<ITimeSource>(); } }
        private UserDataManager userDataManager { get { return context.GetInstance<UserDataManager>(); } }
        private UserDataModel userData { get { return userDataManager.GetLocalUserData(); } }
        private CurrencyManager currencyManager { get { return context.GetInstance<CurrencyManager>(); } }
        private BuffEffectManager buffEffectManager { get { return context.GetInstance<BuffEffectManager>(); } }
        private HomeSiteUiManager homeSiteUiManager { get { return context.GetInstance<HomeSiteUiManager>(); } }
        private HomeSiteManager homeSiteManager { get { return context.GetInstance<HomeSiteManager>(); } }

        /// <summary>
        /// A bunker that never banked has no user record and shows nothing banked and no cooldown.
        /// </summary>
        public void DisplaySavingUI(string buildingId)
        {
            OpenUI(SavingUIObject);

            BunkerUserData bunkerUserData = userDataManager.GetBunkerUserData(userData, buildingId);
            int bankedGas = bunkerUserData != null ? bunkerUserData.BankedGas : 0;
            int bankedSupply = bunkerUserData != null ? bunkerUserData.BankedSupply : 0;

            BankedGasText.text = string.Format(AmountFormat, bankedGas, currencyManager.GetMaxBunkerCurrencyAmount(userData, Currency.Gas, buildingId));
            BankedSupplyText.text = string.Format(AmountFormat, bankedSupply, currencyManager.GetMaxBunkerCurrencyAmount(userData, Currency.Supply, buildingId));

            // Stays zero, and so hidden, when there is no user record or no BunkerData for the
            // building.
            TimeSpan cooldownLeft = TimeSpan.Zero;
            if (bunkerUserData != null)
            {
                // Static data is looked up by building name, so the instance id is turned into its
                // name first.
                string buildingName = userDataManager.GetBuildingNameFromId(buildingId, true, userData);
                BunkerData bunkerData = staticData.GetFirstDataComponent<BunkerData>(buildingName, false);
                if (bunkerData != null)
                {
                    // For example, with AppliedTime 10:00, a cooldown of 2 hours and a current
                    // time of 11:30, 30 minutes are left; from 12:00 on the result is zero or
                    // negative.
                    cooldownLeft = bunkerUserData.AppliedTime + bunkerData.GetCooldownTime() - timeSource.GetTime();
                }
            }

            // A zero or negative span hides the text, so an elapsed cooldown never shows as a
            // negative time.
            CooldownText.gameObject.SetActive(cooldownLeft > TimeSpan.Zero);
            if (cooldownLeft > TimeSpan.Zero)
            {
                CooldownText.text = UiUtil.GetTimeStringWithStringBuilder(cooldownLeft);
            }
        }

        public void DisplayProtectionUI(string buildingId)
        {
            OpenUI(ProtectionUIObject);

            string buildingName = userDataManager.GetBuildingNameFromId(buildingId, true, userData);
            ProtectionRateBuffData buffData = staticData.GetFirstDataComponent<ProtectionRateBuffData>(buildingName, false);
            // Without buff data, the rate, duration and cost texts keep what they showed before.
            if (buffData != null)
            {
                ProtectionRateText.text = string.Format(RateFormat, buffData.ProtectionEffectRatePct);
                ProtectionDurationText.text = UiUtil.GetTimeStringWithStringBuilder(buffData.GetProtectionDurationTime());
                ProtectionCostText.text = buffData.CostAmount.ToString("n0");
            }

            // The running buff is found by the protection buff name together with this building's
            // id, so each bunker has its own timer.
            TimerEvent activeBuff = buffEffectManager.GetBuffEffect(userData, ProtectionRateBuffData.BuffName, buildingId);
            ProtectionRemainingText.gameObject.SetActive(activeBuff != null);
            if (activeBuff != null)
            {
                ProtectionRemainingText.text = UiUtil.GetTimeStringWithStringBuilder(activeBuff.ExpirationTime - timeSource.GetTime());
            }
        }

        /// <summary>
        /// Also runs when another UI is entered.
        /// </summary>
        public void CloseUI()
        {
            // Makes repeated calls harmless: the count is lowered and the callback removed only
            // once per opening.
            if (openUIObject == null)
            {
                return;
            }

            homeSiteManager.InputManager.BlockWorldInput--;
            homeSiteUiManager.OnEnterUICallback -= CloseUI;
            openUIObject.SetActive(false);
            openUIObject = null;
        }

        /// <summary>
        /// OnOpenUI closes any open UI, this one's other window included, before the input block
        /// and the close callback are taken.
        /// </summary>
        private void OpenUI(GameObject uiObject)
        {
            homeSiteUiManager.OnOpenUI();

            // Matched by the single decrement in CloseUI, so each window opened through here holds
            // exactly one block.
            homeSiteManager.InputManager.BlockWorldInput++;
            // With this subscription, entering another UI closes this window and releases its
            // block.
            homeSiteUiManager.OnEnterUICallback += CloseUI;
            uiObject.SetActive(true);
            // Set last, so CloseUI treats this window as open only once its block and subscription
            // are in place.
            openUIObject = uiObject;
        }
    }
}
