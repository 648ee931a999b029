/*
 * Builds a building's worker-slot strip and links it to the people-management list.
 * DisplayAssignmentSlots reads the user's assignment record and the building's static slot data
 * and walks the upgrade chain to the last level. It then fills the slot entries in order: assigned
 * people, free slots, slots opened by later levels, then paid-slot buttons. Its arguments are kept
 * in fields so RefreshUI can rebuild with them, and RefreshUI is handed to every shown slot and to
 * the people list as their update hook. ConnectPeopleManagementUI and ClosedPeopleManagementUI add
 * and remove those hooks in pairs, and the two filter methods decide which people the list offers.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;

using UnityEngine;

namespace Obbenor.Game.UI
{
    public class BuildingAssignmentContent : MonoBehaviour
    {
        public UILayoutGroup SlotLayoutGroup;
        public List<PeopleAssignmentEntry> AssignmentSlots;
        public BuildingInfoDragHandler BuildingInfoDragHandler;

        /// <summary>
        /// Column counts for SlotLayoutGroup: more than four shown slots use three columns,
        /// otherwise two are used.
        /// </summary>
        public const int MaxSlotConstraintCount = 3;
        public const int MinSlotConstraintCount = 2;

        private String structureId;
        private String structureName;
        private AssignmentUserData assignmentUserData;
        private AssignmentData assignmentData;
        private UserDataModel userData;

        /// <summary>
        /// Localization key; its string is used as a format with one argument, the display name of
        /// the level that opens a slot.
        /// </summary>
        private const String RequiredBuildingMessageFormat = "requires_stuff";

        /// <summary>
        /// Each service property below looks up its manager from MainContext.Instance on every
        /// access rather than keeping a reference.
        /// </summary>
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

        AssignmentManager assignmentManager
        {
            get 
            {
                return context.GetInstance<AssignmentManager>();
            }
        }

        PeopleManagementManager peopleManagementManager
        {
            get
            {
                return context.GetInstance<PeopleManagementManager>();
            }
        }

        LockManager lockManager
        {
            get
            {
                return context.GetInstance<LockManager>();
            }
        }

        MissionManager missionManager
        {
            get
            {
                return context.GetInstance<MissionManager>();
            }
        }

        UserRefugeeManager userRefugeeManager
        {
            get
            {
                return context.GetInstance<UserRefugeeManager>();
            }
        }

        LocalizationManager localizationManager
        {
            get
            {
                return context.GetInstance<LocalizationManager>();
            }
        }

        BuildingInfoPopupManager buildingInfoPopupManager
        {
            get
            {
                return context.GetInstance<BuildingInfoPopupManager>();
            }
        }

        SimulationManager simulationManager
        {
            get
            {
                return context.GetInstance<SimulationManager>();
            }
        }

        /// <summary>
        /// Stores the arguments for RefreshUI, then gives each slot a role. Example in Home mode:
        /// SlotCount 2, PaidSlotsCount 1, one person assigned, 2 extra slots at this level and 4 at
        /// the last level. Slot 0 gets the person and slots 1 and 2 are empty. Any level-locked
        /// basic slots come next, then one buy button and two level-locked paid buttons.
        /// </summary>
        public void DisplayAssignmentSlots(UserDataModel userData, String structureId, String structureName)
        {
            this.userData = userData;
            this.structureId = structureId;
            this.structureName = structureName;

            assignmentUserData = assignmentManager.GetAssignmentForObjectId(userData, structureId);
            assignmentData = staticData.GetFirstDataComponent<AssignmentData>(structureName);

            // Every slot is hidden first, so only slots the loop below reaches become visible; the
            // early return therefore leaves the whole strip empty.
            for (int i = 0; i < AssignmentSlots.Count; ++i)
            {
                AssignmentSlots[i].gameObject.SetActive(false);
            }

            if (assignmentData == null || assignmentUserData == null)
            {
                return;
            }

            // lockedSlotQueue gets one entry per higher level whose SlotCount exceeds the level
            // below it; slotUnlockLevel stays -1 until a level with more extra slots than this
            // level is found.
            Queue<AssignmentData> lockedSlotQueue = new Queue<AssignmentData>();
            int lockedSlotCount = 0;
            int nextLevelSlotCount = 0;
            int slotUnlockLevel = -1;

            String nextLevelStructureName = lockManager.GetNextLevelEntityName(structureName);
            String currentLevelStructureName = structureName;
            AssignmentData currentLevelAssignmentData = assignmentData;
            AssignmentData nextLevelAssignmentData = 
                (!String.IsNullOrEmpty(nextLevelStructureName) ? staticData.GetFirstDataComponent<AssignmentData>(nextLevelStructureName) : null);
            
            // nextLevelSlotCount keeps this level's extra slot count through the loop, while
            // lockedSlotCount ends up holding the highest level's count.
            lockedSlotCount = currentLevelAssignmentData.ExtraSlots.Count;
            nextLevelSlotCount = currentLevelAssignmentData.ExtraSlots.Count;
            // Steps up the chain one level at a time until GetNextLevelEntityName returns null;
            // basic slot counts are compared between neighbouring levels, extra slot counts
            // against the starting level.
            while (nextLevelStructureName != null)
            {
                // 최대 레벨이 될 때까지 레벨 업 하여 기본 슬롯이 늘어나는 경우 체크.
                if (currentLevelAssignmentData.SlotCount < nextLevelAssignmentData.SlotCount)
                {
                    // A level that adds basic slots is queued once, even if it adds more than one
                    // slot.
                    lockedSlotQueue.Enqueue(nextLevelAssignmentData);
                }

                // 최대 레벨이 될 때까지 레벨 업 하여 유료 슬롯의 개수가 늘어나는 경우 체크.
                lockedSlotCount = nextLevelAssignmentData.ExtraSlots.Count;
                if (nextLevelSlotCount < lockedSlotCount && slotUnlockLevel < 0)
                {
                    // Only the first level that raises the extra slot count above this level's is
                    // recorded.
                    slotUnlockLevel = lockManager.GetEntityLevel(nextLevelStructureName);
                }

                currentLevelStructureName = nextLevelStructureName;
                nextLevelStructureName = lockManager.GetNextLevelEntityName(currentLevelStructureName);

                currentLevelAssignmentData = staticData.GetFirstDataComponent<AssignmentData>(currentLevelStructureName);
                if (!String.IsNullOrEmpty(nextLevelStructureName))
                {
                    nextLevelAssignmentData = staticData.GetFirstDataComponent<AssignmentData>(nextLevelStructureName);
                }
            }

            Action updatedCallback = RefreshUI;
            int assignedPeopleCount = assignmentUserData.AssignedPeople.Count;
            // Free basic slots: base slots plus bought slots minus people already placed, e.g. 2 +
            // 1 - 1 = 2.
            int restBasicSlotCount = assignmentData.SlotCount + assignmentUserData.PaidSlotsCount - assignmentUserData.AssignedPeople.Count;
            // Paid slots that can still be bought at the current level.
            int restPaidSlotCount = nextLevelSlotCount - assignmentUserData.PaidSlotsCount;
            int assignmentSlotCount = assignmentUserData.PaidSlotsCount;
            // Outside Home simulation mode no paid-slot buttons appear; in Home mode the count is
            // the highest level's extra slots (this level's if none is above) minus those already
            // bought.
            int assignmentMaxSlotCount = (simulationManager.Mode == SimulationManager.SimMode.Home ? lockedSlotCount - assignmentSlotCount : 0);
            int enableSlotCount = 0;
            // Empty, locked and paid slots are made clickable only when the shown user is the
            // local user.
            bool isUserSame = ((userData.Name == userDataManager.GetLocalUserData().Name) ? true : false);

            for (int i = 0; i < AssignmentSlots.Count; ++i)
            {
                // Branches are tried in order, so each slot index takes the first role that still
                // has slots left.
                if (i < assignedPeopleCount)
                {
                    AssignmentSlots[i].DisplayAssignmentEntry(userData, assignmentUserData.AssignedPeople[i]);
                }
                else if (restBasicSlotCount > 0)
                {
                    AssignmentSlots[i].DisplayEmptySlot();
                    AssignmentSlots[i].SlotButtonClickable = isUserSame;
                    restBasicSlotCount--;
                }
                else if (lockedSlotQueue.Count > 0)
                {
                    // The locked slot names the level that adds it, taken from the queued level
                    // data.
                    AssignmentData lockedAssignmentData = lockedSlotQueue.Dequeue();
                    int upgradeLevel = lockManager.GetEntityLevel(lockedAssignmentData.EntityName);

                    string messageFormat = localizationManager.GetString(RequiredBuildingMessageFormat);
                    string lockMessage = String.Format(messageFormat, Util.DataUtil.GetEntireDisplayName(lockedAssignmentData.EntityName));
                    AssignmentSlots[i].DisplayLockedLevel(upgradeLevel, lockMessage);
                    AssignmentSlots[i].SlotButtonClickable = isUserSame;
                }
                else if (assignmentMaxSlotCount > 0)
                {
                    bool isPaidSlot = ((restPaidSlotCount > 0) ? true : false);
                    if (isPaidSlot)
                    {
                        // Every buy button shows the price at index PaidSlotsCount, the next
                        // unbought extra slot, because assignmentSlotCount does not change inside
                        // the loop.
                        CurrencyAmount cost = new CurrencyAmount(assignmentData.ExtraSlots[assignmentSlotCount].Price);

                        AssignmentSlots[i].PaidSlotUnlockedOnNextLevel = false;
                        AssignmentSlots[i].DisplayMoreButton(cost, String.Empty);
                        restPaidSlotCount--;
                    }
                    else
                    {
                        // Slots beyond what this level sells point to the first level that raises
                        // the extra slot count; PaidSlotUnlockedOnNextLevel is true when that
                        // level is exactly one above the current one.
                        UpgradableComponent upgradable = lockManager.GetCachedUpgradableComponent(structureName);
                        String entityName = lockManager.GetLevelEntityName(upgradable.EntityLevel, slotUnlockLevel);

                        string messageFormat = localizationManager.GetString(RequiredBuildingMessageFormat);
                        string lockMessage = String.Format(messageFormat, Util.DataUtil.GetEntireDisplayName(entityName));
                        AssignmentSlots[i].PaidSlotUnlockedOnNextLevel = (slotUnlockLevel == (lockManager.GetEntityLevel(structureName) + 1));
                        AssignmentSlots[i].DisplayMoreButton(null, lockMessage);
                    }

                    AssignmentSlots[i].SlotButtonClickable = isUserSame;
                    assignmentMaxSlotCount--;
                }
                else
                {
                    // Once no role is left, the remaining slots stay hidden from the earlier loop.
                    break;
                }

                AssignmentSlots[i].gameObject.SetActive(true);
                AssignmentSlots[i].ObjectId = structureId;
                AssignmentSlots[i].OnUpdatedCallback = updatedCallback;
                AssignmentSlots[i].OnEmptySlotClickCallback = OnEmptySlotClicked;
                // Tracks how many slots are shown, which picks the column count below.
                enableSlotCount = i + 1;
            }

            SlotLayoutGroup.MaxColumnNumber = (enableSlotCount > 4) ? MaxSlotConstraintCount : MinSlotConstraintCount;

            // The people list is re-linked only for the local user's own building, and only while
            // that list is open.
            if (isUserSame && peopleManagementManager.IsOpened())
            {
                ConnectPeopleManagementUI();
            }
        }

        /// <summary>
        /// Rebuilds the slots from the stored arguments; each shown slot calls this after a change,
        /// and ConnectPeopleManagementUI registers it as the people list's refresh event.
        /// </summary>
        public void RefreshUI()
        {
            DisplayAssignmentSlots(userData, structureId, structureName);

            // 일단 할당 슬롯이 비워지거나 채워지면 문제가 발생할 여지가 있어서 다 새로고침.
            if (peopleManagementManager.IsOpened())
            {
                peopleManagementManager.SortingCallback = SortingPeopleList;
                peopleManagementManager.DisplayPeopleManagementManager(PeopleListCondition);
            }

            // 정렬을 위해서 호출.
            SortingPeopleList();
        }

        /// <summary>
        /// Both loops cover every slot entry, including hidden ones.
        /// </summary>
        public void DisplayUpgradeUI(int upgradeLevel)
        {
            for (int i = AssignmentSlots.Count, k = 0; k < i; ++k)
            {
                AssignmentSlots[k].DisplayUnlockTextObject(upgradeLevel);
            }
        }

        public void HideUpgradeUI()
        {
            for (int i = AssignmentSlots.Count, k = 0; k < i; ++k)
            {
                AssignmentSlots[k].HideUnlockTextObject();
            }
        }

        public bool IsBuildingAssignmentSlot(PeopleAssignmentEntry assignmentEntry)
        {
            return AssignmentSlots.Contains(assignmentEntry) ? true : false;
        }

        /// <summary>
        /// Returns -1 when the entry is not one of this building's slots.
        /// </summary>
        public int GetAssignmentSlotIndex(PeopleAssignmentEntry assignmentEntry)
        {
            return AssignmentSlots.IndexOf(assignmentEntry);
        }

        private void OnEmptySlotClicked()
        {
            ConnectPeopleManagementUI();
        }

        /// <summary>
        /// Removing before adding keeps ClosedPeopleManagementUI subscribed only once when this
        /// runs repeatedly. The list's own RefreshPeopleList refresh event is swapped for
        /// RefreshUI, so a change to people info rebuilds the slots and the list together.
        /// </summary>
        public void ConnectPeopleManagementUI()
        {
            BuildingInfoDragHandler.InitializeDragEvent(AssignmentSlots);
            BuildingInfoDragHandler.ConnectWithPeopleManagementUI();

            peopleManagementManager.CloseCallback -= ClosedPeopleManagementUI;
            peopleManagementManager.CloseCallback += ClosedPeopleManagementUI;
            peopleManagementManager.SortingCallback = SortingPeopleList;
            peopleManagementManager.DisplayPeopleManagementManager(PeopleListCondition);
            peopleManagementManager.RemoveRefreshEventOfPeopleInfo(peopleManagementManager.RefreshPeopleList);
            peopleManagementManager.AddRefreshEventOfPeopleInfo(RefreshUI);
        }

        /// <summary>
        /// Undoes the close, sorting and refresh hooks set by ConnectPeopleManagementUI and
        /// detaches the drag handler.
        /// </summary>
        private void ClosedPeopleManagementUI()
        {
            BuildingInfoDragHandler.DisconnectWithPeopleManagementUI();

            peopleManagementManager.CloseCallback -= ClosedPeopleManagementUI;
            peopleManagementManager.SortingCallback = null;
            peopleManagementManager.RemoveRefreshEventOfPeopleInfo(RefreshUI);
        }

        /// <summary>
        /// Filter for the displayed people list. A person passes only if their ability category
        /// matches this building's assignment category, they are not on a mission, and they are not
        /// already assigned here; every check runs even after one fails.
        /// </summary>
        private bool PeopleListCondition(String peopleName)
        {
            bool result = true;

            RefugeeData refugeeData = userRefugeeManager.GetRefugeeData(peopleName, false);
            if (refugeeData.AbilityCategory != assignmentData.AssignmentCategory)
            {
                result = false;
            }

            if (missionManager.IsPersonProgressingMission(userData, peopleName))
            {
                result = false;
            }

            if (assignmentUserData.AssignedPeople.Contains(peopleName))
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Looser test used after sorting: the same category and mission checks but no
        /// already-assigned check, and a missing assignmentData fails the entry instead of being
        /// dereferenced.
        /// </summary>
        private bool CheckPeopleListCondition(PeopleAssignmentEntry listItem)
        {
            bool result = true;
            if (assignmentData == null
                || listItem.RefugeeData.AbilityCategory != assignmentData.AssignmentCategory)
            {
                result = false;
            }

            if (missionManager.IsPersonProgressingMission(userData, listItem.PeopleName))
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Sorts the list by this building's type, then hands CheckPeopleListCondition to the
        /// manager.
        /// </summary>
        public void SortingPeopleList()
        {
            peopleManagementManager.SortBySelectBuildingType(structureName);
            peopleManagementManager.CheckPeopleListCondition(CheckPeopleListCondition);
        }
    }
}
