// Home's people windows: the quarantine station, the people screen, a building's assignment slots
// and a person's info.
using System.Collections.Generic;
using Obbenor.Game.UI;
using UnityEngine;

namespace Obbenor.Host
{
    public static partial class GameScenes
    {
        // The station pages through its refugees, 18 slots a page.
        const int StationSlotsPerPage = 18;

        // One capacity slot for each category of the panel's order: all, production, storage,
        // defence, attack, research, quarantine, workshop.
        const int CapacityCategories = 8;

        // The data's people show two abilities; a legendary one shows one more.
        const int PeopleAbilities = 3;

        // The station's window, hidden until opened, and its page of slots.
        static void QuarantineStation(QuarantineStationManager quarantineStationManager)
        {
            quarantineStationManager.QuarantineStationUICanvas = Hidden(quarantineStationManager, "QuarantineStationUICanvas");
            quarantineStationManager.PeopleAssignmentSlots = new PeopleAssignmentEntry[StationSlotsPerPage];
            for (int i = 0; i < StationSlotsPerPage; i++)
            {
                quarantineStationManager.PeopleAssignmentSlots[i] = Slot(quarantineStationManager.QuarantineStationUICanvas.transform, "Slot" + (i + 1));
            }
        }

        // The people screen, hidden until opened: its list of entries (one entry prefab), the drag
        // handler of the list and the capacity panel, one slot for each category.
        static void PeopleManagement(PeopleManagementManager peopleManagementManager)
        {
            peopleManagementManager.PeopleManagementCanvas = Hidden(peopleManagementManager, "PeopleManagementCanvas");
            peopleManagementManager.PeopleManagementUI = Hidden(peopleManagementManager.PeopleManagementCanvas.transform, "PeopleManagementUI");
            peopleManagementManager.PeopleListScroll = ScrollView(peopleManagementManager.PeopleManagementUI.transform, "PeopleListScroll");
            peopleManagementManager.PeopleListObject = peopleManagementManager.PeopleListScroll.content;
            GameObject entryPrefab = StandInScenes.NewPrefab("PeopleEntry");
            entryPrefab.AddComponent<PeopleAssignmentEntry>().rectTransform = entryPrefab.GetComponent<RectTransform>();
            StandInScenes.FillPlaceholders(entryPrefab);
            peopleManagementManager.PeopleEntryPrefab = entryPrefab;
            peopleManagementManager.PeopleManagementDragHandler = Child<PeopleManagementDragHandler>(peopleManagementManager.PeopleManagementUI.transform, "PeopleManagementDragHandler");
            peopleManagementManager.PeopleManagementDragHandler.PeopleListScroll = peopleManagementManager.PeopleListScroll;
            PeopleCapacityUI capacity = Child<PeopleCapacityUI>(peopleManagementManager.PeopleManagementCanvas.transform, "PeopleCapacityUI");
            capacity.CapacityUIObject = Hidden(capacity, "CapacityUIObject");
            capacity.CapacitySlots = new RectTransform[CapacityCategories];
            capacity.CapacitySliders = new UnityEngine.UI.Image[CapacityCategories];
            capacity.CapacityTooltips = new PeopleCapacityTooltip[CapacityCategories];
            peopleManagementManager.PeopleCapacityUI = capacity;
        }

        // The building popup, hidden until opened, and its assignment slots: two rows of the
        // widest layout.
        static void BuildingInfoPopup(BuildingInfoPopupManager buildingInfoPopupManager)
        {
            buildingInfoPopupManager.PopupUIObject = Hidden(buildingInfoPopupManager, "PopupUIObject");
            BuildingAssignmentContent assignmentContent = Child<BuildingAssignmentContent>(buildingInfoPopupManager.PopupUIObject.transform, "BuildingAssignmentContent");
            assignmentContent.AssignmentSlots = new List<PeopleAssignmentEntry>();
            for (int i = 0; i < 2 * BuildingAssignmentContent.MaxSlotConstraintCount; i++)
            {
                assignmentContent.AssignmentSlots.Add(Slot(assignmentContent, "Slot" + (i + 1)));
            }
            buildingInfoPopupManager.BuildingAssignmentContent = assignmentContent;
        }

        // A person's info popup, hidden until opened, with its ability entries.
        static void PeopleInfo(PeopleInfoUIManager peopleInfoUIManager)
        {
            peopleInfoUIManager.PeopleInfoUIObject = Hidden(peopleInfoUIManager, "PeopleInfoUIObject");
            peopleInfoUIManager.PeopleAbilityList = new PeopleInfoAbilityEntry[PeopleAbilities];
        }

        // A slot of a people list: the entry on its own UI object.
        static PeopleAssignmentEntry Slot(Component parent, string name)
        {
            GameObject slot = new GameObject(name, typeof(RectTransform));
            slot.transform.SetParent(parent.transform);
            PeopleAssignmentEntry entry = slot.AddComponent<PeopleAssignmentEntry>();
            entry.rectTransform = (RectTransform)slot.transform;
            return entry;
        }
    }
}
