/*
 * Drives six HUD tooltips, of which at most one is visible at a time. Each button handler toggles
 * its tooltip and hides the others, unless the store or people management screen is open. Gas and
 * supply texts are rebuilt on every click from the current cap and hourly rate. The other texts
 * are set once in Start. Any world drag or tap, or entering a UI, closes them all.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using UnityEngine;

namespace Obbenor.Game.UI
{
    public class HomeSiteHUDTooltip : MonoBehaviour
    {
        /// <summary>
        /// Localization keys; the gas, supply and shield entries hold format placeholders filled in
        /// below.
        /// </summary>
        const string WorkerTooltipDescription = "worker_tooltip_description";
        const string ShieldTooltipDescription = "shield_tooltip_description";
        const string GasTooltipDescription = "gas_tooltip_description";
        const string SupplyTooltipDescription = "supply_tooltip_description";
        const string DiamondTooltipDescription = "diamond_tooltip_description";
        const string RefugeeTooltipDescription = "refugee_tooltip_description";

        /// <summary>
        /// Identifies which tooltip a click targets in ToggleHUDTooltip.
        /// </summary>
        public enum TooltipEnum { Shield, Worker, Gas, Supply, Diamond, Refugee };
        public GeneralTooptipUI WorkerTooltipText;
        public GeneralTooptipUI ShieldTooltipText;
        public GeneralTooptipUI GasTooltipText;
        public GeneralTooptipUI SupplyTooltipText;
        public GeneralTooptipUI DiamondTooltipText;
        public GeneralTooptipUI RefugeeTooltipText;

        static Context context
        {
            get
            {
                return MainContext.Instance;
            }
        }

        IStaticDataModel staticData
        {
            get
            {
                return context.GetInstance<IStaticDataModel>();
            }
        }

        UserDataManager userDataManager
        {
            get
            {
                return context.GetInstance<UserDataManager>();
            }
        }

        UserDataModel userData
        {
            get
            {
                return context.GetInstance<UserDataManager>().GetLocalUserData();
            }
        }

        GlobalManager globalManager
        {
            get 
            { 
                return GlobalManager.Instance; 
            }
        }

        HomeSiteManager homeSiteManager
        {
            get
            {
                return context.GetInstance<HomeSiteManager>();
            }
        }

        HomeSiteUiManager homeSiteUiManager
        {
            get
            {
                return context.GetInstance<HomeSiteUiManager>();
            }
        }

        StoreUIManager storeUIManager
        {
            get { return context.GetInstance<StoreUIManager>(); }
        }

        PeopleManagementManager peopleManagementManager
        {
            get { return context.GetInstance<PeopleManagementManager>(); }
        }

        LocalizationManager localizationManager
        {
            get { return context.GetInstance<LocalizationManager>(); }
        }

        CurrencyManager currencyManager
        {
            get { return context.GetInstance<CurrencyManager>(); }
        }

        void Start()
        {
            // Dragging or tapping the world, or entering any UI, hides every tooltip.
            homeSiteManager.DragInputCallback += CloseHUDTooltip;
            homeSiteManager.SingleInputCallback += CloseHUDTooltip;
            homeSiteUiManager.OnEnterUICallback += CloseHUDTooltip;

            // Runs only here, so these texts and the shield count reflect the state at Start.
            UpdateLocalizedTexts();
        }

        public void OnOpenShieldTooltipClick()
        {
            // Passing the negation of the current state makes a second click on the same button
            // close the tooltip.
            OnOpenTooltipClick(TooltipEnum.Shield, !ShieldTooltipText.GetActive());
        }

        public void OnOpenWorkerTooltipClick()
        {
            OnOpenTooltipClick(TooltipEnum.Worker, !WorkerTooltipText.GetActive());
        }

        public void OnOpenGasTooltipClick()
        {
            string tooltipString;
            // The text is rebuilt on each click: {0} gets the currency cap and {1} the hourly
            // generation rate.
            tooltipString = localizationManager.GetString(GasTooltipDescription);
            float genCurrency = currencyManager.GetCurrencyMax(userData, Currency.Gas);
            float genPerHour = currencyManager.GetGenerateCurrencyPerHour(userData, Currency.Gas);
            tooltipString = string.Format(tooltipString, genCurrency, genPerHour);
            GasTooltipText.SetText(tooltipString);
            OnOpenTooltipClick(TooltipEnum.Gas, !GasTooltipText.GetActive());
        }

        public void OnOpenSupplyTooltipClick()
        {
            string tooltipString;
            tooltipString = localizationManager.GetString(SupplyTooltipDescription);
            float genCurrency = currencyManager.GetCurrencyMax(userData, Currency.Supply);
            float genPerHour = currencyManager.GetGenerateCurrencyPerHour(userData, Currency.Supply);
            tooltipString = string.Format(tooltipString, genCurrency, genPerHour);
            SupplyTooltipText.SetText(tooltipString);
            OnOpenTooltipClick(TooltipEnum.Supply, !SupplyTooltipText.GetActive());
        }

        public void OnOpenDiamondTooltipClick()
        {
            OnOpenTooltipClick(TooltipEnum.Diamond, !DiamondTooltipText.GetActive());
        }

        public void OnOpenRefugeeTooltipClick()
        {
            OnOpenTooltipClick(TooltipEnum.Refugee, !RefugeeTooltipText.GetActive());
        }

        void OnOpenTooltipClick(TooltipEnum openTooltip, bool toggle)
        {
            // Clicks are ignored while the store or people management screen is open.
            if (storeUIManager.IsOpened() || peopleManagementManager.IsOpened())
            {
                return;
            }
            ToggleHUDTooltip(openTooltip, toggle);
        }

        void ToggleHUDTooltip(TooltipEnum openTooltip, bool toggle)
        {
            // Every tooltip is written, so at most one ends up active. Example: with Gas open,
            // clicking Shield (toggle true) turns Shield on and Gas off. Clicking Shield again
            // passes toggle false and turns all of them off.
            ShieldTooltipText.SetActive(openTooltip == TooltipEnum.Shield && toggle);
            WorkerTooltipText.SetActive(openTooltip == TooltipEnum.Worker && toggle);
            GasTooltipText.SetActive(openTooltip == TooltipEnum.Gas && toggle);
            SupplyTooltipText.SetActive(openTooltip == TooltipEnum.Supply && toggle);
            DiamondTooltipText.SetActive(openTooltip == TooltipEnum.Diamond && toggle);
            RefugeeTooltipText.SetActive(openTooltip == TooltipEnum.Refugee && toggle);
        }

        public void CloseHUDTooltip()
        {
            ShieldTooltipText.SetActive(false);
            WorkerTooltipText.SetActive(false);
            GasTooltipText.SetActive(false);
            SupplyTooltipText.SetActive(false);
            DiamondTooltipText.SetActive(false);
            RefugeeTooltipText.SetActive(false);
        }

        void UpdateLocalizedTexts()
        {
            WorkerTooltipText.SetText(localizationManager.GetString(WorkerTooltipDescription));
            DiamondTooltipText.SetText(localizationManager.GetString(DiamondTooltipDescription));
            RefugeeTooltipText.SetText(localizationManager.GetString(RefugeeTooltipDescription));

            int resistCount = 0;
            // The count stays 0 when the shield tooltip is already showing or the user has no
            // shield.
            if (!ShieldTooltipText.GetActive() && userDataManager.CheckShield(userData))
            {
                FloatListData shieldData = staticData.GetFirstDataComponent<FloatListData>(Util.DataUtil.GetShieldDataName());
                int finalLevel = userData.Shield.AttackCount;
                // AttackCount indexes the shield table and is clamped to its last entry: with 3
                // values and AttackCount 5, index 2 is used. The chosen value is then truncated to
                // an int.
                finalLevel = (finalLevel < shieldData.Floats.Count) ? finalLevel : shieldData.Floats.Count - 1;
                resistCount = (int)shieldData.Floats[finalLevel];
            }
            ShieldTooltipText.SetText(string.Format(localizationManager.GetString(ShieldTooltipDescription), resistCount));
        }
    }
}
