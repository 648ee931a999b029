/*
 * Runs the quarantine station panel, which lists the refugees standing in one station. DisplayUI
 * finds the station's world object and loads its refugees, then blocks world input and subscribes
 * to close and refugee-change events. It then lays out one page of slots and opens the people
 * management list with the drag handler connected. Refugees are split into pages of
 * MaxSlotCountPerPage, a count derived from the screen aspect ratio, and currentPage survives
 * refreshes. RefreshUI rebuilds the page after accepts, banishment or refugee changes, and closes
 * the panel once the station is empty. CloseQuaratineStation undoes the input block and the
 * subscriptions, using the canvas's active state so that each increment is undone exactly once.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using Obbenor.Game.World;
using Obbenor.Game.Unity;
using Obbenor.Game.Tutorial;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Obbenor.Game.UI
{
	public class QuarantineStationManager : UnitySingleton
	{
		public GameObject QuarantineStationUICanvas;
		public RectTransform AssignmentSlotObjectTransform;
		public PeopleAssignmentEntry[] PeopleAssignmentSlots;
		public GameObject RejectParentObject;
		public GameObject SingleAcceptObject;
		public UIColorScaler AcceptAllColorScaler;
		public UIColorScaler SingleAcceptAllColorScaler;
		public DateTime QuickButtonClickedTime;
		public QuarantineStationDragHandler QuarantineStationDragHandler;
		public UILayoutGroup SlotLayoutGroup;
		public ResizingUIByText DescriptionUI;
		public Text PageText;
		public GameObject PreviousPageButtonObject;
		public GameObject NextPageButtonObject;

		/// <summary>
		/// One-based; it is not reset when a different station is opened, and
		/// DisplayQuarantineStationUI clamps it to totalPage only for display.
		/// </summary>
		private int currentPage = 1;
		private int totalPage = 1;
		/// <summary>
		/// The 18 is a starting value only; IntializeMaxSlotCountPerPage overwrites it and never
		/// lets it exceed 18.
		/// </summary>
		private int MaxSlotCountPerPage = 18;
		/// <summary>
		/// Null whenever no effects are tracked; SpawnNewComersEffect creates it on demand and
		/// FlushNewComersEffects sets it back to null.
		/// </summary>
		private List<GameObject> ActivatedEffectUI;
		private WorldObject quarantineStationWorldObject;
		private List<string> refugeeList;
		private const string PageFormat = "{0}/{1}";

		private const string ConfirmRejectAllMessage = "qs_confirm_reject_all";
		public const string CannotAcceptRefugee = "maximum_population_size_warning";

		private static Context context
		{
			get { return MainContext.Instance; }
		}
		private IStaticDataModel staticData
		{
			get { return context.GetInstance<IStaticDataModel>(); }
		}
		private ILoggerHandler logger
		{
			get { return context.GetInstance<ILoggerHandler>(); }
		}
		private UserDataManager userDataManager
		{
			get
			{
				return context.GetInstance<UserDataManager>();
			}
		}
		private UserDataModel userData
		{
			get
			{
				return context.GetInstance<UserDataManager>().GetLocalUserData();
			}
		}
		private PeopleManagementManager peopleManager
		{
			get
			{
				return context.GetInstance<PeopleManagementManager>();
			}
		}
		private UserRefugeeManager userRefugeeManager
		{
			get
			{
				return context.GetInstance<UserRefugeeManager>();
			}
		}
		private BuildingInfoPopupManager buildingInfoManager
		{
			get
			{
				return context.GetInstance<BuildingInfoPopupManager>();
			}
		}
		private HomeSiteManager homeSiteManager
		{
			get
			{
				return context.GetInstance<HomeSiteManager>();
			}
		}
		private HomeSiteAudioManager homeSiteAudioManager
		{
			get
			{
				return context.GetInstance<HomeSiteAudioManager>();
			}
		}
		private WorldEngine worldEngine
		{
			get
			{
				return context.GetInstance<WorldEngine>();
			}
		}
		private SimulationManager simulationManager
		{
			get
			{
				return context.GetInstance<SimulationManager>();
			}
		}
		private GlobalManager globalManager
		{
			get
			{ 
				return GlobalManager.Instance; 
			}
		}
		private HomeSiteUiManager homeSiteUiManager
		{
			get
			{
				return context.GetInstance<HomeSiteUiManager>();
			}
		}
		private GameNotificationManager gameNotificationManager
		{
			get
			{
				return context.GetInstance<GameNotificationManager>();
			}
		}
		private LocalizationManager localizationManager
		{
			get
			{ 
				return context.GetInstance<LocalizationManager>(); 
			}
		}
		private HomePrefabModel homePrefabModel
		{
			get
			{
				return context.GetInstance<HomePrefabModel>();
			}
		}
		private TutorialManager tutorialManager
		{
			get { return context.GetInstance<TutorialManager>(); }
		}
		/// <summary>
		/// Set only by DisplayUI after the world object is found; the drag handler reads it to
		/// accept refugees into this station.
		/// </summary>
		public string StructureId
		{
			private set;
			get;
		}
		/// <summary>
		/// Recomputed on every page display; UpdateButtonState reads it to choose between the
		/// reject group and the single-accept button.
		/// </summary>
		private bool isPaidPersonInStation = false;

		private void Start()
		{
			QuarantineStationDragHandler.InitializeDragEvent(PeopleAssignmentSlots);
			IntializeMaxSlotCountPerPage();
		}

		public void DisplayUI(string structureId)
		{
			// The tutorial trigger fires even when the station lookup below fails.
			tutorialManager.OnDelayedTrigger(TutorialManager.TutorialTrigger.QuarantineStationFirstUse);

			quarantineStationWorldObject = worldEngine.GetWorldObjectFromId(structureId);
			if (quarantineStationWorldObject == null)
			{
				logger.LogWarning("Cannot find the Quarantine station world object ! : " + structureId);
				return;
			}

			StructureId = structureId;
			refugeeList = RefugeeUtil.GetRefugeesPhysicallyInStation(structureId);
			if(refugeeList.Count == 0)
			{
				CloseQuaratineStation();
			}
			else
			{
				homeSiteUiManager.OnOpenUI();

				// Only a first open raises the input block and subscribes the close callback, so
				// calling DisplayUI on an open panel does not stack them; CloseQuaratineStation
				// undoes both under the same check.
				if (!QuarantineStationUICanvas.activeSelf)
				{
					homeSiteManager.InputManager.BlockWorldInput++;
					homeSiteUiManager.OnEnterUICallback += CloseQuaratineStation;
				}
				// Removing before adding leaves one subscription no matter how many times
				// DisplayUI runs; the same pattern is used for the two refugee events.
				peopleManager.CloseCallback -= CloseQuaratineStation;
				peopleManager.CloseCallback += CloseQuaratineStation;
			
				userRefugeeManager.OnBanish -= OnBanish;
				userRefugeeManager.OnBanish += OnBanish;
				userRefugeeManager.OnRefugeesChanged -= OnRefugeesChanged;
				userRefugeeManager.OnRefugeesChanged += OnRefugeesChanged;
				IntializeMaxSlotCountPerPage();
				if (!QuarantineStationUICanvas.activeSelf)
				{
					QuarantineStationUICanvas.SetActive(true);
				}

				// When the building info popup is open it is closed, and the camera is not moved.
				if (buildingInfoManager.IsOpened())
				{
					buildingInfoManager.CloseBuildingPopup();
				} else
				{
					homeSiteManager.WorldCamera.FocusInObject(quarantineStationWorldObject.Position.Vector3());
				}

				DisplayQuarantineStationUI(refugeeList, currentPage);
				UpdateButtonState();
				QuarantineStationDragHandler.ConnectWithPeopleManagementUI();

				peopleManager.SortingCallback = null;
				peopleManager.DisplayPeopleManagementManager(null);
			}
		}

		/// <summary>
		/// The page count rounds up. For example, with 20 refugees and 18 per page, 20 % 18 is 2,
		/// so remain is 1 and totalPage is 1 + 1 = 2. Page 2 then starts at index 18 and shows 2
		/// refugees.
		/// </summary>
		private void DisplayQuarantineStationUI(List<string> refugeeList, int page)
		{
			QuarantineStationData stationData = staticData.GetFirstDataComponent<QuarantineStationData>(userDataManager.GetBuildingNameFromId(StructureId));
			List<string> newComers = userDataManager.GetNewComers();

			int actualTotalRefugeeCount = refugeeList.Count;
			int remain = actualTotalRefugeeCount % MaxSlotCountPerPage == 0 ? 0 : 1;
			totalPage = actualTotalRefugeeCount / MaxSlotCountPerPage + remain;

			page = Mathf.Min(page, totalPage);
			int startIndex = Mathf.Max(((page - 1) * MaxSlotCountPerPage), 0);

			int remainRefugeeCount = actualTotalRefugeeCount - startIndex;
			remainRefugeeCount = Mathf.Min(MaxSlotCountPerPage, remainRefugeeCount);
			remainRefugeeCount = Mathf.Min(PeopleAssignmentSlots.Length, remainRefugeeCount);

			// At least MaximumCapacity slots are laid out, so empty places up to the station's
			// capacity still appear.
			int totalSlotCount = Mathf.Max(remainRefugeeCount, stationData.MaximumCapacity);

			// From 6 slots upward they wrap into two rows with ceil(n/2) columns; for example, 7
			// gives 3 + 1 = 4 columns. Fewer than 6 sit in a single row.
			if (totalSlotCount >= 6)
			{
				SlotLayoutGroup.MaxColumnNumber = totalSlotCount / 2 + totalSlotCount % 2;
			}
			else
			{
				SlotLayoutGroup.MaxColumnNumber = totalSlotCount;
			}

			Vector2 cellSize = SlotLayoutGroup.CellSize;
			cellSize.x += SlotLayoutGroup.Space.x;
			cellSize.y += SlotLayoutGroup.Space.y;
			// The container is always sized for MaxSlotCountPerPage / 2 columns (integer division,
			// so 18 gives 9) and two rows of cell plus spacing, whatever the actual slot count.
			cellSize.x *= MaxSlotCountPerPage / 2;
			cellSize.y *= 2;
			AssignmentSlotObjectTransform.sizeDelta = cellSize;
			
			// Every page counts, not only the one shown. UpdateButtonState reads the result.
			isPaidPersonInStation = refugeeList.Exists(refugee => userRefugeeManager.IsPaidPeople(userRefugeeManager.GetRefugeeData(refugee)));
			FlushNewComersEffects();

			// The first remainRefugeeCount slots show refugees from startIndex onward. Later slots
			// show an empty frame while their overall index is below capacity, and are hidden
			// otherwise. For example, with capacity 10 and 4 refugees on page 1, slots 0–3 show
			// refugees, 4–9 are empty and the rest are hidden.
			for (int iter = 0; iter < PeopleAssignmentSlots.Length; ++iter)
			{
				int realIndex = startIndex + iter;
				if (iter < remainRefugeeCount)
				{
					if (iter < refugeeList.Count)
					{
						PeopleAssignmentSlots[iter].DisplayAssignmentEntry(userData, refugeeList[realIndex], true, false, 0, false);
						PeopleAssignmentSlots[iter].gameObject.SetActive(true);
					}

					// An effect starts for each newcomer entry equal to this slot's refugee, so a
					// name listed twice starts two effects.
					for (int iter2 = 0; iter2 < newComers.Count; ++iter2)
					{
						if (realIndex < refugeeList.Count)
						{
							if (refugeeList[realIndex] == newComers[iter2])
							{
								StartCoroutine(SpawnNewComersEffect(PeopleAssignmentSlots[iter]));
							}
						}
					}
				}
				else
				{
					if (realIndex < stationData.MaximumCapacity)
					{
						PeopleAssignmentSlots[iter].DisplayEmptySlot();
						PeopleAssignmentSlots[iter].gameObject.SetActive(true);
					}
					else
					{
						PeopleAssignmentSlots[iter].gameObject.SetActive(false);
					} 
				}
			}

			PageText.text = string.Format(PageFormat, page, totalPage);

			// The page label is hidden when there is only one page; previous is hidden on the
			// first page and next on the last.
			bool isSinglePage = totalPage == 1;

			PageText.gameObject.SetActive(!isSinglePage);
			PreviousPageButtonObject.SetActive(!isSinglePage && page != 1);
			NextPageButtonObject.SetActive(!isSinglePage && page != totalPage);
		}

		public void CloseQuaratineStation()
		{
			// Checking the canvas before deactivating it means repeated calls, such as from
			// several callbacks, lower the input block only once.
			if (QuarantineStationUICanvas.activeSelf)
			{
				homeSiteManager.InputManager.BlockWorldInput--;
				homeSiteUiManager.OnEnterUICallback -= CloseQuaratineStation;
			}
			QuarantineStationUICanvas.SetActive(false);
			QuarantineStationDragHandler.DisconnectWithPeopleManagementUI();
			peopleManager.CloseCallback -= CloseQuaratineStation;

			if(userRefugeeManager != null)
			{
				userRefugeeManager.OnBanish -= OnBanish;
				userRefugeeManager.OnRefugeesChanged -= OnRefugeesChanged;
			}

			// The CloseCallback subscription is removed above, so closing the list cannot re-enter
			// this method through it.
			if (peopleManager.IsOpened())
			{
				peopleManager.OnCloseButtonClick();
			}

			FlushNewComersEffects();
		}

		/// <summary>
		/// currentPage is kept; if the list shrank below that page, the display clamps to the last
		/// page.
		/// </summary>
		public void RefreshUI()
		{
			refugeeList = RefugeeUtil.GetRefugeesPhysicallyInStation(StructureId);

			if (refugeeList.Count == 0)
			{
				CloseQuaratineStation();
			}
			else
			{
				DisplayQuarantineStationUI(refugeeList, currentPage);
				UpdateButtonState();
				QuarantineStationDragHandler.ConnectWithPeopleManagementUI();
				peopleManager.SortingCallback = null;
				peopleManager.DisplayPeopleManagementManager(null);
			}
		}

		public void OnRejectAllButtonClick()
		{
			// Rejection runs only from the confirm action of the alert; the cancel action is null.
			globalManager.CreateAlertPopup().InitializeCancel(() =>
			{
				userRefugeeManager.RejectAllRefugees(userData, StructureId);
				CloseQuaratineStation();
			}, null, localizationManager.GetString(ConfirmRejectAllMessage));
		}

		public void OnAcceptAllButtonClick()
		{
			// UpdateButtonState calls ChangeColor on this scaler with true when the site has no
			// free refugee room. This method reads IsTurnedOn to choose between accepting everyone
			// and showing the population warning.
			if (!AcceptAllColorScaler.IsTurnedOn)
			{
                homeSiteAudioManager.PlaySoundEffect(AudioDataType.Increase_People, SceneAudioManager.SoundGroups.Default);
                userRefugeeManager.AcceptAllRefugee(userData, StructureId);
				CloseQuaratineStation();
			}
			else
			{
				gameNotificationManager.ShowMessage(localizationManager.GetString(CannotAcceptRefugee), GameNotificationManager.InGameMessageType.Alert);
			}
		}
		
		public bool IsOpened()
		{
			return QuarantineStationUICanvas.activeSelf;
		}

		private void UpdateButtonState()
		{
			// Free room is the site maximum minus the current count; for example, 20 − 20 gives 0,
			// so accepting is not free.
			int emptySlotOfSite = userRefugeeManager.GetRefugeeMax(userData) - userRefugeeManager.GetRefugeeCount(userData);
			bool isFreeToAccept = emptySlotOfSite > 0;
			bool isTutorialDone = tutorialManager.HasTutorialFlagOrSkipped("Nineth_TUTORIAL_DONE");

			AcceptAllColorScaler.ChangeColor(!isFreeToAccept);
			SingleAcceptAllColorScaler.ChangeColor(!isFreeToAccept);
			// The two conditions are exact complements, so exactly one of the reject group and the
			// single-accept button is visible.
			RejectParentObject.gameObject.SetActive(!isPaidPersonInStation && isTutorialDone);
			SingleAcceptObject.gameObject.SetActive(isPaidPersonInStation || !isTutorialDone);
		}

		private IEnumerator SpawnNewComersEffect(PeopleAssignmentEntry entry)
		{
			// Waits two frames before spawning; the effect is then parented to the entry and ends
			// at the entry's local origin.
			int frames = 2;
			while (frames > 0)
			{
				--frames;
				yield return null;
			}
			
			EffectSocket effectSocket = entry.GetComponentInChildren<EffectSocket>();
			GameObject newCommerEffect = Instantiate(homePrefabModel.QuarantineStationNewComer, effectSocket.transform.position, Quaternion.identity);
			newCommerEffect.transform.SetParent(entry.transform);
			newCommerEffect.transform.localScale = UnityEngine.Vector3.one;
			newCommerEffect.transform.localPosition = UnityEngine.Vector3.zero;
			
			if(ActivatedEffectUI == null)
			{
				ActivatedEffectUI = new List<GameObject>();
			}
			
			ActivatedEffectUI.Add(newCommerEffect);
		}

		private void FlushNewComersEffects()
		{
			if (ActivatedEffectUI == null) { return; }
			
			for (int iter = 0; iter < ActivatedEffectUI.Count; iter++)
			{
				Destroy(ActivatedEffectUI[iter]);
			}
			ActivatedEffectUI = null;
		}

		public void OnPreviousPage()
		{
			if (currentPage - 1 > 0)
			{
				currentPage--;
				DisplayQuarantineStationUI(refugeeList, currentPage);
			}
		}

		public void OnNextPage()
		{
			if (currentPage + 1 <= totalPage)
			{
				currentPage++;
				DisplayQuarantineStationUI(refugeeList, currentPage);
			}
		}

		private void OnBanish(string refugeeName)
		{
			RefreshUI();
		}

		private void OnRefugeesChanged(UserDataModel userData)
		{
			RefreshUI();
		}

		private void IntializeMaxSlotCountPerPage()
		{
			// The ratio is divided by a fixed factor, rounded up, then halved and doubled, which
			// gives an even count capped at 18. At 16:9, 1.778 / 0.0988 ≈ 17.99 rounds up to 18,
			// giving 9 per line and 18 in total. At 4:3, ≈ 13.49 rounds up to 14, giving 7 per
			// line and 14 in total.
			double currentAspectRatio = Screen.width / (float)Screen.height;
			double requiredWidth = currentAspectRatio / 0.09881481481481481;
			requiredWidth = Math.Ceiling(requiredWidth);

			int slotCountPerLine = (int)requiredWidth / 2;
			int sizeCanGet = slotCountPerLine * 2;

			MaxSlotCountPerPage = Mathf.Min(sizeCanGet, 18);
		}
	}
}
