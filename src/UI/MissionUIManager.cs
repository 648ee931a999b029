/*
 * Shows the mission list canvas, with one entry for each mission found in static data, and opens
 * MissionScreenUI for a single mission's details. Entry objects are pooled and reused between
 * openings. Opening and closing keep the home site's BlockWorldInput counter balanced: it goes up
 * only when the canvas changes from hidden to shown, and down only when it changes from shown to
 * hidden. Closing works in two steps: the first close hides the open detail screen, and the next
 * one closes the canvas.
 */
using System.Collections.Generic;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using UnityEngine;

namespace Obbenor.Game.UI
{
	public class MissionUIManager : UnitySingleton
	{
		private const string MissionCountTextFormat = "{0}/{1}";
		
		public GameObject MissionCanvas;
		public RectTransform MissionListTransform;
		public GameObject MissionEntryPrefab;
		public ScrollRectContentResizer ScrollRectResizer;
		public MissionScreenUI MissionScreen;
		public ResizingUIByText DescriptionText;

		private const string DescriptionContext = "mission_select";

		/// <summary>
		/// The pool only grows. Entries beyond the current mission count are deactivated, not
		/// destroyed.
		/// </summary>
		private List<MissionEntryUI> missionEntryList = new List<MissionEntryUI>();

		#region Properties

		private static Context context
		{
			get { return MainContext.Instance; }
		}

		private ILoggerHandler logger
		{
			get { return context.GetInstance<ILoggerHandler>(); }
		}

		private IStaticDataModel staticData
		{
			get { return context.GetInstance<IStaticDataModel>(); }
		}

		private UserDataModel userDataModel
		{
			get { return context.GetInstance<UserDataManager>().GetLocalUserData(); }
		}

		private MissionManager missionManager
		{
			get { return context.GetInstance<MissionManager>(); }
		}

		private HomeSiteManager homeSiteManager
		{
			get { return context.GetInstance<HomeSiteManager>(); }
		}

		private HomeSiteUiManager homeSiteUiManager
		{
			get { return context.GetInstance<HomeSiteUiManager>(); }
		}

		private LocalizationManager localizationManager
		{
			get { return context.GetInstance<LocalizationManager>(); }
		}

		#endregion

		public void DisplayMissionUI(string buildingName)
		{
			// The counter goes up only on the hidden-to-shown change, so calling this while the
			// canvas is already open does not count twice.
			if (MissionCanvas.activeSelf == false)
			{
				homeSiteManager.InputManager.BlockWorldInput++;
			}
			
			homeSiteUiManager.OnOpenUI();
			MissionCanvas.SetActive(true);
			
			var missionDataCompList = staticData.GetAllDataComponents<MissionDataComponent>();

			for (int index = 0; index < missionDataCompList.Count; ++index)
			{
				MissionEntryUI missionEntry = null;
				
				// For example, 5 missions with 3 pooled entries reuse those 3 and instantiate 2
				// more.
				if (missionEntryList.Count <= index)
				{
					var newMissionEntry = GameObject.Instantiate(MissionEntryPrefab);
					newMissionEntry.transform.SetParent(MissionListTransform);
					// SetParent keeps world scale by default, so the local scale is reset to one
					// under the list.
					newMissionEntry.transform.localScale = Vector3.one;
					
					missionEntry = newMissionEntry.GetComponent<MissionEntryUI>();
					missionEntryList.Add(missionEntry);
				}
				else
				{
					missionEntry = missionEntryList[index];
					missionEntry.gameObject.SetActive(true);
				}

				missionEntry.DisplayMissionEntry(buildingName, missionDataCompList[index].EntityName);
			}

			// remaining mission entry disable
			for (int index = missionDataCompList.Count; index < missionEntryList.Count; ++index)
			{
				missionEntryList[index].gameObject.SetActive(false);
			}

			// The scroll content is resized to the number of active entries.
			ScrollRectResizer.UpdateSize(missionDataCompList.Count);
			DescriptionText.SetText(localizationManager.GetString(DescriptionContext));
		}
		
		public void RefreshMissionUI()
		{
			for (var i = 0; i < missionEntryList.Count; i++)
			{
				missionEntryList[i].RefreshUI();
			}
		}
		
		public void OpenMissionScreen(string missionEntity)
		{
			MissionScreen.DisplayScreenUI(missionEntity);
		}
		
		public void QuickOpenMissionScreen(string buildingName)
		{
			// Does nothing when no mission is active. Otherwise it opens the list and then the
			// active mission's detail screen.
			if (userDataModel.ActiveMission != null)
			{
				DisplayMissionUI(buildingName);
				MissionScreen.DisplayScreenUI(userDataModel.ActiveMission.MissionEntity);
			}
		}
		
		public bool IsOpened()
		{
			return MissionCanvas.activeSelf;
		}

		public void CloseMissionUI()
		{
			if (MissionScreen.IsOpened())
			{
				MissionScreen.CloseUI();
			}
			else
			{
				CloseAllUI();
			}
		}

		public void CloseAllUI()
		{
			// Decrements only on the shown-to-hidden change, mirroring DisplayMissionUI, so
			// repeated closes do not push the counter below its true value.
			if (MissionCanvas.activeSelf == true)
			{
				homeSiteManager.InputManager.BlockWorldInput--;
			}
			
			MissionCanvas.SetActive(false);

			// Once no other UI is blocking world input, the previously selected structure is
			// selected again.
			if (homeSiteManager.InputManager.BlockWorldInput <= 0)
			{
				homeSiteManager.SelectPreviousStructure();
			}
		}
	}
}
