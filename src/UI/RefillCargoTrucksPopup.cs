/*
 * A popup with two modes. In the first, it lists the trucks ready for a refill along with their
 * total supply cost. In the second, it lists the running reinforce timers with the diamond cost to
 * finish them all at once. DisplayUI fills the entries and computes the cost, storing any supply
 * shortfall and its diamond price in two fields that TryStartingRefill reads later, so DisplayUI
 * must run before the refill button is used. DisplayCompleteAllUI shows the timers, and
 * CompleteAllReinforcing recomputes the cost when clicked. Both display methods add one world
 * input block and register ClosePopup on OnEnterUICallback; ClosePopup undoes both.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
	public class RefillCargoTrucksPopup : MonoBehaviour
	{
		public GameObject UIObject;
		public UILayoutGroup ItemContainer;
		public RectTransform DescriptionTransform;
		public Vector3 OneRowPosition;
		public Vector3 TwoRowPosition;
		public Text RefillTitleText;
		public Text RefillDescriptionText;
		public GameObject RefillAllButton;
		public Text RefillCostText;
		public GameObject FinishAllButton;
		public Text FinishAllCostText;
		public ExpendedZombieEntry[] ReinforcedZombieList;
		private const string ReinforceAllTitle = "reinforce_all";
		private const string ReinforceAllDescription = "reinforce_all_description";
		private const string InstantCompleteAllReinforcesTitle = "popup_title_complete_allreinforces";
		private const string InstantCompleteAllReinforcesDescription = "popup_description_complete_allreinforces";
		/// <summary>
		/// Diamonds needed to cover the supply shortfall, as set by InitiailizeCost; zero means the
		/// current supply covers every counted truck.
		/// </summary>
		private int totalDiamondCost;
		/// <summary>
		/// Supply units the player is short, summed across trucks; it is passed to the exchange
		/// popup together with totalDiamondCost.
		/// </summary>
		private int insufficientCost;
		/// <summary>
		/// Every service below is resolved from the main context on each access rather than cached.
		/// </summary>
		private static Obbenor.Game.IOC.Context context {
			get {
				return Obbenor.Game.IOC.MainContext.Instance;
			}
		}
		private CargoTruckManager cargoTruckManager {
			get {
				return context.GetInstance<CargoTruckManager>(true);
			}
		}
		private TimerManager timerManager {
			get {
				return context.GetInstance<TimerManager>(true);
			}
		}
		private Obbenor.Game.Data.UserDataModel userData {
			get {
				return context.GetInstance<UserDataManager> (true).GetLocalUserData ();
			}
		}
		private HomeSiteUiManager homeSiteUiManager {
			get {
				return context.GetInstance<HomeSiteUiManager> (true);
			}
		}
		private HomeSiteManager homeSiteManager {
			get {
				return context.GetInstance<HomeSiteManager> (true);
			}
		}
		private CurrencyManager currencyManager {
			get {
				return context.GetInstance<CurrencyManager>(true);
			}
		}
		private LocalizationManager localizationManager {
			get {
				return context.GetInstance<LocalizationManager>(true);
			}
		}
		/// <summary>
		/// The input block and the callback registration happen only when the popup is closed.
		/// Calling this again while it is open therefore does not stack them, which keeps them
		/// balanced with the single decrement and removal in ClosePopup.
		/// </summary>
		public void DisplayUI()
		{
			homeSiteUiManager.OnOpenUI ();
			if (!UIObject.activeSelf) {
				homeSiteManager.InputManager.BlockWorldInput += 1;
				// Delegate.Remove in ClosePopup matches by target and method, so the fresh Action
				// created there still removes this one.
				homeSiteUiManager.OnEnterUICallback = (Action)System.Delegate.Combine (homeSiteUiManager.OnEnterUICallback, new Action (ClosePopup));
			}
			UIObject.SetActive(true);
			RefillTitleText.text = localizationManager.GetString(ReinforceAllTitle);
			RefillDescriptionText.text = localizationManager.GetString(ReinforceAllDescription);
			RefillAllButton.SetActive(true);
			ListZombiesToReinforce ();
			InitiailizeCost ();
            TrackingEventListener.Instance.PushForContentview("Refill");
            GoogleAnalyticsManager.Instance.PushForContentview("Refill");
        }
		/// <summary>
		/// Shows one entry for each empty truck that has a non-empty passenger type and no upgrade
		/// or reinforce timer. It stops once every entry is used and hides the leftover entries.
		/// </summary>
		private void ListZombiesToReinforce()
		{
			int index = 0;
			int truckCount = userData.CargoTrucks.Count;
			for (int i = 0; i < truckCount; ++i) {
				if (index >= ReinforcedZombieList.Length) {
					break;
				}
				if (userData.CargoTrucks [i].PassengerCount == 0) {
					//NOTE : if truck is upgrading or getting reinforced, we don't display that truck
					if (timerManager.GetCargoTruckUpgradeTimer (userData, userData.CargoTrucks [i].Id) != null || timerManager.GetCargoTruckReinforceTimer (userData, userData.CargoTrucks [i].Id) != null) 
						continue;
					string zombieType = userData.CargoTrucks [i].PassengerType;
					//NOTE : Display reinforced zombie entry
					if (!string.IsNullOrEmpty (zombieType)) {
						if (!ReinforcedZombieList [index].gameObject.activeSelf) {
							ReinforcedZombieList [index].gameObject.SetActive (true);
						}
						ReinforcedZombieList [index].DisplayZombieEntry (zombieType, cargoTruckManager.GetMaxZombieCount (userData, userData.CargoTrucks [i].Id, zombieType));
						index++;
					}
				}
			}
			for (int i = index; i < ReinforcedZombieList.Length; i++) {
				ReinforcedZombieList [i].gameObject.SetActive (false);
			}
			// The layout is recomputed after entries are shown or hidden, so the row count that
			// chooses the description position counts only active entries.
			ItemContainer.UpdateObjectPosition ();
			if (ItemContainer.GetRowCount() == 1) {
				DescriptionTransform.anchoredPosition = OneRowPosition;
			} else {
				DescriptionTransform.anchoredPosition = TwoRowPosition;
			}
		
		}
		/// <summary>
		/// Walks the trucks with the same filter as ListZombiesToReinforce, summing the refill
		/// costs into totalSupplyCost while drawing down a running supply balance. For example,
		/// with 100 supply and costs of 60 and 70, the balance goes to 40 and then to -30. That
		/// adds the exchange cost of 30 supply to totalDiamondCost and 30 to insufficientCost.
		/// </summary>
		private void InitiailizeCost()
		{
			// The running balance starts at the player's current supply and only decreases from
			// here.
			Obbenor.Game.Data.CurrencyAmount totalCost = new Obbenor.Game.Data.CurrencyAmount (Currency.Supply, currencyManager.GetCurrencyAmount (userData, Currency.Supply));
			totalDiamondCost = 0;
			insufficientCost = 0;
			int totalSupplyCost = 0;
			int index = 0;
			int truckCount = userData.CargoTrucks.Count;
			for (int i = 0; i < truckCount; ++i) {
				if (index >= ReinforcedZombieList.Length) {
					break;
				}
				if (userData.CargoTrucks [i].PassengerCount == 0) {
					//NOTE : if truck is upgrading or getting reinforced, we don't count that truck's reinforcement cost
					if (timerManager.GetCargoTruckUpgradeTimer (userData, userData.CargoTrucks [i].Id) != null || timerManager.GetCargoTruckReinforceTimer (userData, userData.CargoTrucks [i].Id) != null) {
						continue;
					}
					string zombieType = userData.CargoTrucks [i].PassengerType;
					if (!string.IsNullOrEmpty (zombieType)) {
						Obbenor.Game.Data.CurrencyAmount refillCost = cargoTruckManager.GetCostToFillTruckWithZombie (userData, userData.CargoTrucks [i].Id, zombieType);
						totalSupplyCost += refillCost.Amount;

						totalCost.Amount -= refillCost.Amount;
						if (totalCost.Amount < 0) {
							totalCost.Amount = Mathf.Abs (totalCost.Amount);
							totalDiamondCost += currencyManager.GetHardCurrencyExchangeCost (totalCost).Amount;
							insufficientCost += totalCost.Amount;
							// The balance is reset after a shortfall so that every later truck is
							// treated as fully uncovered and its whole cost is exchanged.
							totalCost.Amount = 0;
						}
					}
				}
			}
			ItemContainer.UpdateObjectPosition ();
			Obbenor.Game.Data.CurrencyAmount finalCost = new Obbenor.Game.Data.CurrencyAmount(Currency.Supply, totalSupplyCost);
			RefillCostText.text = totalSupplyCost.ToString ("n0");
			// The color reflects whether the summed supply cost alone is affordable, not the
			// diamond cost.
			RefillCostText.color = currencyManager.CanAfford(userData, finalCost) ? UiUtil.SufficientResourceTextColor : UiUtil.InsufficientResourceTextColor;
		}
		/// <summary>
		/// The activeSelf guard keeps the input block count and callback list balanced, even when
		/// this runs both as a callback and from a button.
		/// </summary>
		public void ClosePopup()
		{
			if (UIObject.activeSelf) {
				homeSiteUiManager.ShowRefillButtonIfNeeded();
				UIObject.SetActive (false);
				homeSiteManager.InputManager.BlockWorldInput -= 1;
				homeSiteUiManager.OnEnterUICallback = (Action)System.Delegate.Remove (homeSiteUiManager.OnEnterUICallback, new Action (ClosePopup));
				RefillAllButton.SetActive (false);
				FinishAllButton.SetActive (false);
			}
		}
		/// <summary>
		/// Uses the values stored by the last InitiailizeCost. With no shortfall, the trucks are
		/// refilled directly with false. Otherwise an exchange popup offers insufficientCost supply
		/// for totalDiamondCost, and OnExchangeCostToReinforceAll runs on accept.
		/// </summary>
		public void TryStartingRefill()
		{
			if (totalDiamondCost <= 0) {
				cargoTruckManager.RefillAllTrucks (userData, ClosePopup, false);
			} else {
				currencyManager.RequestInsufficientPopupWithFailCallback(
					OnExchangeCostToReinforceAll, null, localizationManager.GetString("exchange_diamonds_for_resources_title"), localizationManager.GetString("exchange_diamonds_for_resources"), new Obbenor.Game.Data.CurrencyAmount(Currency.Supply, insufficientCost), totalDiamondCost);
			}
		}
		/// <summary>
		/// Rechecks the diamond balance at accept time. Only this diamond path passes true to
		/// RefillAllTrucks; if diamonds are short, it opens the store prompt instead.
		/// </summary>
		private void OnExchangeCostToReinforceAll()
		{
			if (currencyManager.GetCurrencyAmount (userData, Currency.Diamond) >= totalDiamondCost) {
				cargoTruckManager.RefillAllTrucks (userData, ClosePopup, true);
			} 
			else{
				currencyManager.RequestInsufficientHardCurrencyPopup(homeSiteUiManager.OnOpenStoreTreasureTap, localizationManager.GetString("insufficient_diamonds"));
			}
		}
		public void DisplayCompleteAllUI()
		{
			homeSiteUiManager.OnOpenUI ();
			if (!UIObject.activeSelf) {
				homeSiteManager.InputManager.BlockWorldInput += 1;
				homeSiteUiManager.OnEnterUICallback = (Action)System.Delegate.Combine (homeSiteUiManager.OnEnterUICallback, new Action (ClosePopup));
			}
			UIObject.SetActive(true);
			System.Collections.Generic.List<TimerEvent> reinforceTimerList = timerManager.GetReinforceTimers(userData);
			RefillTitleText.text = localizationManager.GetString(InstantCompleteAllReinforcesTitle);
			RefillDescriptionText.text = localizationManager.GetString(InstantCompleteAllReinforcesDescription);
			// The cost covers every reinforce timer, including any past the last entry that are
			// not displayed.
			Obbenor.Game.Data.CurrencyAmount totalCompleteCost = timerManager.GetInstantCompleteCost (reinforceTimerList);
			FinishAllCostText.text = totalCompleteCost.Amount.ToString("n0");
			FinishAllButton.SetActive(true);
			int reinforcementCount = Mathf.Min (reinforceTimerList.Count, ReinforcedZombieList.Length);
			// The timer count is limited to ReinforcedZombieList.Length, so timers past the last
			// entry are not shown.
			for (int i = 0; i < reinforcementCount; ++i) {
				if (!ReinforcedZombieList [i].gameObject.activeSelf) {
					ReinforcedZombieList [i].gameObject.SetActive (true);
				}
				// For each timer, TargetOfEvent serves as the zombie type and BuildingOrTruckId as
				// the truck whose capacity is shown.
				ReinforcedZombieList [i].DisplayZombieEntry (reinforceTimerList [i].TargetOfEvent, cargoTruckManager.GetMaxZombieCount(userData, reinforceTimerList [i].BuildingOrTruckId, reinforceTimerList [i].TargetOfEvent));
			}
			for (int j = reinforcementCount; j < ReinforcedZombieList.Length; j++) {
				ReinforcedZombieList [j].gameObject.SetActive (false);
			}
			ItemContainer.UpdateObjectPosition ();
			if (ItemContainer.GetRowCount() == 1) {
				DescriptionTransform.anchoredPosition = OneRowPosition;
			} else {
				DescriptionTransform.anchoredPosition = TwoRowPosition;
			}
		}
		/// <summary>
		/// Fetches the timers and cost again when clicked rather than reusing what the display
		/// computed. The popup closes on both branches, so the insufficient diamond prompt appears
		/// without it.
		/// </summary>
		public void CompleteAllReinforcing()
		{
			System.Collections.Generic.List<TimerEvent> reinforceTimerList = timerManager.GetReinforceTimers(userData);
			Obbenor.Game.Data.CurrencyAmount totalCompleteCost = timerManager.GetInstantCompleteCost (reinforceTimerList);
			if (currencyManager.CanAfford (userData, totalCompleteCost)) 
			{
				reinforceTimerList = timerManager.GetReinforceTimers (userData);
				timerManager.InstantComplete(userData, reinforceTimerList);
            }
            else
            {
				currencyManager.RequestInsufficientHardCurrencyPopup(homeSiteUiManager.OnOpenStoreTreasureTap, localizationManager.GetString("insufficient_diamonds"));
			}
			ClosePopup();
		}
	}
}
