/*
 * Shows the war-truck garage panel for one structure: it gathers the player's current ability for
 * each base war-truck ability, orders them by their integer constant, and fills the fixed
 * AbilitySlotList entries with them. Opening and CloseAll keep the home site's BlockWorldInput
 * counter and the OnEnterUICallback subscription paired, each guarded by the canvas being active,
 * so reopening an open panel adds no second block. Slot clicks go either to the upgrade view,
 * which hides the list, or to the info view. OnCloseButtonClick steps back from upgrade to list
 * before closing. CheckUpgradableContent reuses the same cached base-ability list without touching
 * the UI.
 */
namespace Obbenor.Game.UI
{
	using Core;
	using Data;
	using IOC;
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using Unity;
	using Util;
	

	public class WarTruckGarageUIManager : UnitySingleton
	{
		private const string UIDescription = "war_truck_select_weapon_research";

		public GameObject CanvasUIObject;
		public GameObject AbilityListObject;
		public ResizingUIByText DescriptionText;

		public WarTruckAbilityInfoUI AbilityInfoUI;
		public WarTruckAbilityUpgradeUI AbilityUpgradeUI;
		public WarTruckAbilityUpgradeEntry[] AbilitySlotList;
		/// <summary>
		/// Kept from the last DisplayWarTruckGarageUI call so OnPortraitClick can pass it on to the
		/// upgrade view.
		/// </summary>
		private string structureId;

		/// <summary>
		/// Service properties look up their instance in the main context on every access rather
		/// than caching it.
		/// </summary>
		private static Context context
		{
			get { return MainContext.Instance; }
		}

		private IStaticDataModel staticData
		{
			get { return context.GetInstance<IStaticDataModel>(true); }
		}
		
		private UserDataManager userDataManage
		{
			get { return context.GetInstance<UserDataManager>(true); }
		}

		private UserDataModel userData
		{
			get { return context.GetInstance<UserDataManager>(true).GetLocalUserData(); }
		}

		private LockManager lockManager
		{
			get { return context.GetInstance<LockManager>(true); }
		}

		private HomeSiteManager homeSiteManager
		{
			get { return context.GetInstance<HomeSiteManager>(true); }
		}

		private ILoggerHandler logger
		{
			get { return context.GetInstance<ILoggerHandler>(true); }
		}

		private HomeSiteUiManager homeSiteUiManager
		{
			get { return context.GetInstance<HomeSiteUiManager>(true); }
		}

		private LocalizationManager localizationManager
		{
			get { return context.GetInstance<LocalizationManager>(true); }
		}
		
		private TimerManager timerManager
		{
			get { return context.GetInstance<TimerManager>(true); }
		}

		/// <summary>
		/// Filled once by InitializeBaseAbilities and reused by every later display and upgrade
		/// check.
		/// </summary>
		private List<WarTruckAbilityData> baseAbilities;

		private static Comparison<IntConstantData> abilityValueComparison;

		public void DisplayWarTruckGarageUI(string structureId)
		{
			InputManager.EnableMultiTouch(false);
			homeSiteUiManager.OnOpenUI();
			// Only the first opening adds to BlockWorldInput and subscribes CloseAll. CloseAll
			// undoes both only while the canvas is active, which keeps the counter balanced.
			if(!CanvasUIObject.activeSelf)
			{
				homeSiteManager.InputManager.BlockWorldInput++;
				homeSiteUiManager.OnEnterUICallback += CloseAll;
			}

			CanvasUIObject.SetActive(true);
			InitializeOjbect();
			this.structureId = structureId;
			InitializeBaseAbilities();

			List<IntConstantData> allAbs = new List<IntConstantData>();
			// Base abilities with no current ability name for this user (null or empty) get no
			// slot.
			for(int ii = 0; ii < baseAbilities.Count; ii++)
			{
				string abilityName = lockManager.GetCurrentAbilityName(userData, baseAbilities[ii].EntityName);
				if(!string.IsNullOrEmpty(abilityName))
				{
					IntConstantData curConst = staticData.GetFirstDataComponent<IntConstantData>(abilityName, true);
					allAbs.Add(curConst);
				}
			}
			// Sorted ascending by constant Value, e.g. values 30, 10, 20 fill the slots as 10, 20,
			// 30.
			allAbs.Sort( (IntConstantData item1, IntConstantData item2) => { return item1.Value - item2.Value; });

			for(int ii = 0; ii < allAbs.Count; ii++)
			{
				// If there are more abilities than slots, one error is logged and the surplus is
				// not displayed.
				if(ii >= AbilitySlotList.Length)
				{
					logger.LogError("AbilitySlotEntry number is not enough. Please create the AbilitySlotEntry manually");
					break;
				}

				AbilitySlotList[ii].OnPortraitButtonClickCallback = OnPortraitClick;
				AbilitySlotList[ii].OnInfoButtonClickCallback = OnInfoClick;
				AbilitySlotList[ii].DisplayUpgradeSlot(allAbs[ii].EntityName);
			}

			// Slots past the ability count are hidden, e.g. 3 abilities and 5 slots hides slots 3
			// and 4.
			for(int ii = allAbs.Count; ii < AbilitySlotList.Length; ii++)
			{
				AbilitySlotList[ii].gameObject.SetActive(false);
			}
		}

		private void InitializeOjbect()
		{
			AbilityListObject.SetActive(true);
			AbilityInfoUI.gameObject.SetActive(false);
			AbilityUpgradeUI.gameObject.SetActive(false);
		}

		public void OnCloseButtonClick()
		{
			// Close acts as a back button while the upgrade view is open, returning to the ability
			// list.
			if(AbilityUpgradeUI.gameObject.activeSelf)
			{
				AbilityListObject.SetActive(true);
				AbilityUpgradeUI.gameObject.SetActive(false);
			}
			else
			{
				CloseAll();
			}
		}

		public void CloseAll()
		{
			InputManager.EnableMultiTouch(true);
			if(CanvasUIObject.activeSelf)
			{
				homeSiteManager.InputManager.BlockWorldInput--;
				homeSiteUiManager.OnEnterUICallback -= CloseAll;
				CanvasUIObject.SetActive(false);
				AbilityListObject.SetActive(false);
				AbilityUpgradeUI.gameObject.SetActive(false);
				// The previous structure is reselected only when no other UI still holds a
				// world-input block.
				if(homeSiteManager.InputManager.BlockWorldInput <= 0)
				{
					homeSiteManager.SelectPreviousStructure();
				}
			}
		}

		private void OnPortraitClick(string abilityName)
		{
			AbilityListObject.SetActive(false);
			AbilityUpgradeUI.DisplayUpgradeAbilityUI(structureId, abilityName);
		}

		private void OnInfoClick(string abilityName)
		{
			AbilityInfoUI.DisplayWarTruckAbilityInfo(abilityName);
		}

		private void InitializeBaseAbilities()
		{
			// Filters the static war-truck ability data down to non-upgrade entries once, and
			// later calls reuse that list.
			if(baseAbilities == null)
			{
				List<WarTruckAbilityData> allAbilities = staticData.GetAllDataComponents<WarTruckAbilityData>();
				baseAbilities = lockManager.GetNonUpgradeItems<WarTruckAbilityData>(allAbilities);
			}
		}

		public bool CheckUpgradableContent(bool checkResource)
		{
			InitializeBaseAbilities();

			List<string> allAbilityNames = new List<string>();
			for(int ii = 0; ii < baseAbilities.Count; ii++)
			{
				string abilityName = lockManager.GetCurrentAbilityName(userData, baseAbilities[ii].EntityName);
				if(!string.IsNullOrEmpty(abilityName))
				{
					allAbilityNames.Add(abilityName);
				}
			}

			// The lock manager decides the result from the ability-upgrade timer and the current
			// ability names together; checkResource is passed through unchanged.
			TimerEvent timer = timerManager.GetAbilityUpgradeTimer(userData);
			return lockManager.CheckUpgradableContent(userData, allAbilityNames, timer, checkResource);
		}

	}
}
