/*
 * Shows a preview of how a building's stats would change if one refugee is assigned to it and
 * another unassigned. DisplayUI looks up the building's assignment from the id given to
 * Initialize. DisplayValueInfo then merges both refugees' ability types. For each type whose
 * values differ, it asks AbilityChangeCalculator for the stat change and fills the next row from
 * ElementsList with formatted text and an icon. Unused rows are hidden, and the background pieces
 * are resized to the row count and the widest text. The component also implements the UI pool
 * interface.
 */
using System.Collections.Generic;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using UnityEngine;

namespace Obbenor.Game.UI
{
	public class BuildingChangePreviewUI : MonoBehaviour, IUIPool
	{
		/// <summary>
		/// Applying "{0:0}" to an already formatted string leaves it unchanged, because format
		/// specifiers are ignored for strings, so "+1,235" stays "+1,235".
		/// </summary>
		private const string ValueFormat = "{0:0}";
		private const string ValueReduceFormat = "-{0:0}";
		private const string PctValueFormat = "{0:0}%";
		/// <summary>
		/// Three-section formats: positives get a plus sign, negatives a minus, and a value that
		/// rounds to zero prints "0"; so 1234.6 shows "+1,235", -12 shows "-12" and 0.4 shows "0".
		/// The real-number form keeps one optional decimal, so 12.34 shows "+12.3". Separators
		/// follow the current culture.
		/// </summary>
		private const string IntegerValueFormat = "+#,##0;-#,##0;0";
		private const string RealNumberValueFormat = "+#,##0.#;-#,##0.#;0";

		/// <summary>
		/// Sprite names looked up in IconImageList, one per kind of preview row.
		/// </summary>
		private const string HPImageName = "HP";
		private const string GasStorageImageName = "Storage_Gas";
		private const string SupplyStorageImageName = "Storage_Supply";
		private const string InstantDamageImageName = "Instant_Damage";
		private const string DotDamageImageName = "Dot_Damage";
		private const string SeatSpaceImageName = "SeatSpace";
		private const string WallDamageImageName = "WallDamage";
		private const string ResearchImageName = "Research";
		private const string GasProductionImageName = "Production_Gas";
		private const string SupplyProductionImageName = "Production_Supply";
		private const string RefugeeArrivalTimeImageName = "RefugeeArrival";
		private const string WorkerImageName = "Worker";

		//======================================================================
		//
		// Inspector
		//
		//======================================================================

		public GameObject CanvasUI;
		/// <summary>
		/// Background pieces and sizes that UpdateBackground stretches to fit the visible rows.
		/// </summary>
		public RectTransform CenterTransform;
		public RectTransform CenterLeftTransform;
		public RectTransform CenterRightTransform;
		public float BasicHeightOfCenter;
		public float HeightPerElement;
		public RectTransform LeftSideTransform;
		public RectTransform RightSideTransform;
		public float OffsetWidth;

		public UISpriteWithNameList IconImageList;

		/// <summary>
		/// Fixed set of rows filled in array order, so its length caps how many changes one preview
		/// can show.
		/// </summary>
		public BuildingChangePreviewElement[] ElementsList;

		//======================================================================
		//
		// Variable
		//
		//======================================================================

		AbilityChangeCalculator abilityChangeCalculator;

		//======================================================================
		//
		// Property
		//
		//======================================================================

		private static Context context => MainContext.Instance;
		/// <summary>
		/// Each property resolves its service from MainContext on every access rather than caching
		/// it.
		/// </summary>
		private IStaticDataModel staticData => context.GetInstance<IStaticDataModel>();
		private UserDataModel userData => context.GetInstance<UserDataManager>().GetLocalUserData();
		private PeopleManagementManager peopleManagementManager => context.GetInstance<PeopleManagementManager>();
		private PeopleManagementPreviewDragHandler peopleManagementPreviewDragHandler => peopleManagementManager.PeopleManagementPreviewDragHandler;
		private AssignmentBonusManager assignmentBonusManager => context.GetInstance<AssignmentBonusManager>();
		private AssignmentManager assignmentManager => context.GetInstance<AssignmentManager>();
		private UserRefugeeManager userRefugeeManager => context.GetInstance<UserRefugeeManager>();
		private HomeSitePoolManager homeSitePoolManager => context.GetInstance<HomeSitePoolManager>();

		//======================================================================
		//
		// Mono
		//
		//======================================================================

		void Awake()
		{
			abilityChangeCalculator = new AbilityChangeCalculator();
		}

		//======================================================================
		//
		// General
		//
		//======================================================================

		string buildingId;

		/// <summary>
		/// Must be called before DisplayUI, which reads buildingId to find the assignment.
		/// </summary>
		public void Initialize(string buildingId)
		{
			this.buildingId = buildingId;
		}

		AssignmentUserData assignmentUserData;
		AssignmentData assignmentData;

		void InitializeData()
		{
			// Looked up again on every DisplayUI call; both fields end up null when the building
			// has no assignment.
			assignmentUserData = assignmentManager.GetAssignmentForObjectId(userData, buildingId);
			assignmentData = assignmentUserData != null ? staticData.GetFirstDataComponent<AssignmentData>(assignmentUserData.AssignmentEntity, false) : null;
		}

		public void DisplayUI(bool show, string peopleNameToBeAssigned, string peopleNameToBeUnassigned)
		{
			InitializeData();
			
			// Hides the panel, whatever show is, when the building has no assignment data or the
			// refugee is already assigned there.
			if (assignmentData == null || assignmentUserData == null || assignmentUserData.AssignedPeople.Contains(peopleNameToBeAssigned))
			{
				CanvasUI.SetActive(false);
				return;
			}

			if (CanvasUI.activeSelf != show)
				CanvasUI.SetActive(show);

			if (show)
			{
				DisplayValueInfo(peopleNameToBeAssigned, peopleNameToBeUnassigned, assignmentUserData);
			}
		}

		void DisplayValueInfo(string refugeeName, string unassignRefugeeName, AssignmentUserData assignmentUserData)
		{
			var refugeeData = userRefugeeManager.GetRefugeeData(refugeeName);
			var unassginRefugeeData = userRefugeeManager.GetRefugeeData(unassignRefugeeName);

			if (refugeeData == null && unassginRefugeeData == null)
			{
				return;
			}

			// Rows are handed out front to back, so after all messages the first itemCount entries
			// of ElementsList are the filled ones.
			var elementQueue = new Queue<BuildingChangePreviewElement>(ElementsList);

			var typeList = GetRefugeeAbilityTypeList(refugeeData, unassginRefugeeData);
			// Subtracting enum values compares their underlying numbers, so rows appear in enum
			// order regardless of each refugee's ability list order.
			typeList.Sort((RefugeeAbilityType typeA, RefugeeAbilityType typeB) => typeA - typeB);

			for (int i = 0; i < typeList.Count; ++i)
			{
				var type = typeList[i];
				var currentAbility = GetAbilityValue(refugeeData, type);
				// A refugee that is null or lacks the ability contributes 0, so a type held by
				// only one refugee still differs and gets compared.
				var changingAbility = GetAbilityValue(unassginRefugeeData, type);

				// Types where both refugees give the same value produce no row.
				if (Mathf.Approximately(currentAbility - changingAbility, 0f))
				{
					continue;
				}

				switch (type)
				{
					case RefugeeAbilityType.BuildingHP:
						// Each builder receives the unassigned refugee's value first and the
						// assigned refugee's value second; arrival time and worker rows get only
						// the assigned refugee's value.
						MakeBuildingHPMessage(elementQueue, assignmentUserData, changingAbility, currentAbility);
						break;
					case RefugeeAbilityType.ResourceCapacityPct:
						MakeResourceStorageMessage(elementQueue, assignmentUserData, changingAbility, currentAbility);
						break;
					case RefugeeAbilityType.DamagePct:
						MakeWeaponDpsMessage(elementQueue, assignmentUserData, changingAbility, currentAbility);
						break;
					case RefugeeAbilityType.CargoTruckSeatSpace:
						MakeCargoTruckSeatMessage(elementQueue, changingAbility, currentAbility);
						break;
					case RefugeeAbilityType.CargoTruckWallDamagePct:
						MakeWallDamageMessage(elementQueue, changingAbility, currentAbility);
						break;
					case RefugeeAbilityType.ResearchTimeSec:
						MakeResearchTimeMessage(elementQueue, changingAbility, currentAbility);
						break;
					case RefugeeAbilityType.ResourceProductionPct:
						MakeResourceProductMessage(elementQueue, assignmentUserData, changingAbility, currentAbility);
						break;
					case RefugeeAbilityType.RefugeeArrivalTimeInSec:
						MakeArrivalTimeMessage(elementQueue, currentAbility);
						break;
					case RefugeeAbilityType.WorkerCount:
						MakeWorkerMessage(elementQueue, currentAbility);
						break;
				}
			}

			// Rows dequeued equals rows filled; for example, 5 elements with 2 left in the queue
			// gives 3 visible rows.
			var itemCount = ElementsList.Length - elementQueue.Count;
			var longestTextWidth = 0f;

			for (int i = 0; i < ElementsList.Length; ++i)
			{
				if (i < itemCount)
				{
					// Width is measured only on filled rows, so text left in unused rows does not
					// count.
					longestTextWidth = Mathf.Max(longestTextWidth, ElementsList[i].Text.preferredWidth);
				}
				else
				{
					ElementsList[i].SetActive(false);
				}
			}

			if (itemCount > 0)
			{
				UpdateBackground(itemCount, longestTextWidth);
			}
			else
			{
				// Differing types can still yield no rows, because some builders skip changes
				// below their threshold; the panel is then hidden.
				CanvasUI.SetActive(false);
			}
		}

		void MakeBuildingHPMessage(Queue<BuildingChangePreviewElement> elementQueue, AssignmentUserData assignmentUserData, float currentAbility, float changingAbility)
		{
			var hp = abilityChangeCalculator.GetChangedHp(userData, assignmentUserData.AssignmentEntity, assignmentUserData.Id, currentAbility, changingAbility);
			// Changes smaller than one point are skipped, because the integer format would print
			// them as "0".
			if (hp <= -1 || hp >= 1)
			{
				var text = string.Format(ValueFormat, hp.ToString(IntegerValueFormat));
				SetElement(elementQueue, text, HPImageName);
			}
		}

		void MakeResourceStorageMessage(Queue<BuildingChangePreviewElement> elementQueue, AssignmentUserData assignmentUserData, float currentAbility, float changingAbility)
		{
			var gas = 0f;
			var supply = 0f;
			var vital = 0f;
			// The calculator splits the storage change into gas, supply and vital amounts, and
			// each nonzero one gets its own row.
			abilityChangeCalculator.GetChangedStorage(userData, assignmentUserData.AssignmentEntity, assignmentUserData.Id, currentAbility, changingAbility, out gas, out supply, out vital);

			if (gas != 0f)
			{
				var text = string.Format(ValueFormat, gas.ToString(IntegerValueFormat));
				SetElement(elementQueue, text, GasStorageImageName);
			}

			if (supply != 0f)
			{
				var text = string.Format(ValueFormat, supply.ToString(IntegerValueFormat));
				SetElement(elementQueue, text, SupplyStorageImageName);
			}

			if (vital != 0f)
			{
				var text = string.Format(ValueFormat, vital.ToString(IntegerValueFormat));
				SetElement(elementQueue, text, SupplyStorageImageName);
			}
		}

		void MakeWeaponDpsMessage(Queue<BuildingChangePreviewElement> elementQueue, AssignmentUserData assignmentUserData, float currentAbility, float changingAbility)
		{
			var instantDamage = abilityChangeCalculator.GetChangedDps(userData, assignmentUserData.AssignmentEntity, assignmentUserData.Id, currentAbility, changingAbility);
			// Changes under 0.01 in size are dropped; instant and damage-over-time changes are
			// checked and shown separately.
			if (instantDamage <= -0.01f || instantDamage >= 0.01f)
			{
				var text = string.Format(ValueFormat, instantDamage.ToString(RealNumberValueFormat));
				SetElement(elementQueue, text, InstantDamageImageName);
			}

			var dotDamage = abilityChangeCalculator.GetChangedDotDps(userData, assignmentUserData.AssignmentEntity, assignmentUserData.Id, currentAbility, changingAbility);
			if (dotDamage <= -0.01f || dotDamage >= 0.01f)
			{
				var text = string.Format(ValueFormat, dotDamage.ToString(RealNumberValueFormat));
				SetElement(elementQueue, text, DotDamageImageName);
			}
		}

		void MakeCargoTruckSeatMessage(Queue<BuildingChangePreviewElement> elementQueue, float currentAbility, float changingAbility)
		{
			// Seat, wall damage, research and production rows are added even when the calculated
			// change is zero.
			var seat = abilityChangeCalculator.GetChangedCargoTruckSeat(currentAbility, changingAbility);
			var text = string.Format(ValueFormat, seat.ToString(IntegerValueFormat));
			SetElement(elementQueue, text, SeatSpaceImageName);
		}

		void MakeWallDamageMessage(Queue<BuildingChangePreviewElement> elementQueue, float currentAbility, float changingAbility)
		{
			var wallDamage = abilityChangeCalculator.GetChangedWallDamage(currentAbility, changingAbility);
			var text = string.Format(ValueFormat, wallDamage.ToString(IntegerValueFormat));
			SetElement(elementQueue, text, WallDamageImageName);
		}

		void MakeResearchTimeMessage(Queue<BuildingChangePreviewElement> elementQueue, float currentAbility, float changingAbility)
		{
			var researchTime = abilityChangeCalculator.GetChangedResearchTime(currentAbility, changingAbility);
			// The calculated change is negated and truncated to whole seconds, so -90.7 becomes a
			// 90 second span.
			var timeSpan = new System.TimeSpan(0, 0, (int)(-researchTime));
			var timeString = UiUtil.GetTimeStringWithStringBuilder(timeSpan, false, true);
			var text = string.Format(ValueFormat, timeString);
			SetElement(elementQueue, text, ResearchImageName);
		}

		void MakeResourceProductMessage(Queue<BuildingChangePreviewElement> elementQueue, AssignmentUserData assignmentUserData, float currentAbility, float changingAbility)
		{
			// The building's resource kind picks the icon: gas uses the gas production icon and
			// every other kind uses the supply icon.
			var resData = staticData.GetFirstDataComponent<ResourceGenerationData>(assignmentUserData.AssignmentEntity, true);
			var generation = abilityChangeCalculator.GetChangedProduction(userData, assignmentUserData.AssignmentEntity, assignmentUserData.Id, currentAbility, changingAbility);
			var text = string.Format(ValueFormat, generation.ToString(IntegerValueFormat));

			var image = resData.ResourceKind == Obbenor.Game.Core.Currency.Gas ? GasProductionImageName : SupplyProductionImageName;
			SetElement(elementQueue, text, image);
		}

		void MakeArrivalTimeMessage(Queue<BuildingChangePreviewElement> elementQueue, float changingValue)
		{
			// Shown as a time string without the ValueFormat pass; the int cast drops fractional
			// seconds.
			var timeSpan = new System.TimeSpan(0, 0, (int)changingValue);
			var timeString = UiUtil.GetTimeStringWithStringBuilder(timeSpan, false, true);
			SetElement(elementQueue, timeString, RefugeeArrivalTimeImageName);
		}

		void MakeWorkerMessage(Queue<BuildingChangePreviewElement> elementQueue, float changingValue)
		{
			int count = 1;
			// Formats a fixed count of one, giving "+1".
			var text = string.Format(ValueFormat, count.ToString(IntegerValueFormat));
			SetElement(elementQueue, text, WorkerImageName);
		}

		void SetElement(Queue<BuildingChangePreviewElement> elementQueue, string text, string iconSprite)
		{
			// Dequeue throws InvalidOperationException if more rows are requested than
			// ElementsList holds.
			var element = elementQueue.Dequeue();
			element.SetActive(true);
			element.SetText(text, IconImageList.GetSprite(iconSprite));
		}

		void UpdateBackground(int elementCount, float longestTextWidth)
		{
			// sizeDelta returns a struct copy, so each size is edited locally and written back at
			// the end.
			var centerSize = CenterTransform.sizeDelta;
			var centerLeftSize = CenterLeftTransform.sizeDelta;
			var centerRightSize = CenterRightTransform.sizeDelta;
			var widthDiff = longestTextWidth - OffsetWidth;
			// The width beyond OffsetWidth is split between the two center side pieces; a longest
			// text of 200 and an offset of 120 give 40 each.
			centerRightSize.x = centerLeftSize.x = widthDiff * 0.5f;
			// With a base height of 40 and 30 per row, three rows make the center pieces 130 high.
			centerRightSize.y = centerLeftSize.y = centerSize.y = BasicHeightOfCenter + HeightPerElement * elementCount;

			var leftSize = LeftSideTransform.sizeDelta;
			var rightSize = RightSideTransform.sizeDelta;
			// Side pieces cover one row less than the count, so three rows give 60 and a single
			// row gives zero height.
			rightSize.y = leftSize.y = HeightPerElement * (elementCount - 1);

			CenterTransform.sizeDelta = centerSize;
			CenterLeftTransform.sizeDelta = centerLeftSize;
			CenterRightTransform.sizeDelta = centerRightSize;
			LeftSideTransform.sizeDelta = leftSize;
			RightSideTransform.sizeDelta = rightSize;
		}

		/// <summary>
		/// Union of both refugees' ability types without duplicates, in first-seen order; a null
		/// refugee adds nothing.
		/// </summary>
		List<RefugeeAbilityType> GetRefugeeAbilityTypeList(RefugeeData refugeeData, RefugeeData unassginRefugeeData)
		{
			var typeList = new List<RefugeeAbilityType>();

			if (refugeeData != null)
			{
				for (int i = 0; i < refugeeData.AbilityList.Count; ++i)
				{
					var type = refugeeData.AbilityList[i].Type;
					if (!typeList.Contains(type))
					{
						typeList.Add(type);
					}
				}
			}

			if (unassginRefugeeData != null)
			{
				for (int i = 0; i < unassginRefugeeData.AbilityList.Count; ++i)
				{
					var type = unassginRefugeeData.AbilityList[i].Type;
					if (!typeList.Contains(type))
					{
						typeList.Add(type);
					}
				}
			}

			return typeList;
		}

		float GetAbilityValue(RefugeeData refugeeData, RefugeeAbilityType type)
		{
			// Returns the first matching ability's value, or 0 when the refugee is null or has no
			// ability of that type.
			if (refugeeData == null)
			{
				return 0f;
			}

			var value = 0f;
			for (int i = 0; i < refugeeData.AbilityList.Count; ++i)
			{
				var ability = refugeeData.AbilityList[i];
				if (ability.Type == type)
				{
					value = ability.Value;
					break;
				}
			}

			return value;
		}

		public bool IsActive()
		{
			// Reports the canvas rather than this GameObject, since DisplayUI only toggles the
			// canvas.
			return CanvasUI.activeSelf;
		}

		public GameObject GetObject()
		{
			return gameObject;
		}

		/// <summary>
		/// Pool hooks required by IUIPool; nothing happens here on enable or disable.
		/// </summary>
		public void PoolObjectEnable()
		{

		}

		public void PoolObjectDisable()
		{

		}
	}
}
