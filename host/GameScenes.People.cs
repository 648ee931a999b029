// Home's people windows: the quarantine station, the people screen, a building's assignment slots,
// a person's info and the refugee pack's screen.
using System;
using System.Collections.Generic;
using Obbenor.Game.Data;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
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

        // A refugee pack's survivors, as the store's pack popup tells them.
        const int PackSurvivors = 5;

        // The data's people show two abilities; a legendary one shows one more.
        const int PeopleAbilities = 3;

        // The station's window, hidden until opened, and its page of slots, each with the socket of
        // its newcomer effect.
        static void QuarantineStation(QuarantineStationManager quarantineStationManager)
        {
            quarantineStationManager.QuarantineStationUICanvas = Hidden(quarantineStationManager, "QuarantineStationUICanvas");
            quarantineStationManager.PeopleAssignmentSlots = new PeopleAssignmentEntry[StationSlotsPerPage];
            for (int i = 0; i < StationSlotsPerPage; i++)
            {
                quarantineStationManager.PeopleAssignmentSlots[i] = Slot(quarantineStationManager.QuarantineStationUICanvas.transform, "Slot" + (i + 1));
                Child<EffectSocket>(quarantineStationManager.PeopleAssignmentSlots[i], "EffectSocket");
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

        // The building popup, hidden until opened, its assignment slots (two rows of the widest
        // layout) and its upgrade panel.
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
            UpgradePanel(buildingInfoPopupManager);
        }

        // The building popup's upgrade panel, hidden until a building's Upgrade opens it.
        static void UpgradePanel(BuildingInfoPopupManager buildingInfoPopupManager)
        {
            BuildingUpgradingContent upgradingContent = Child<BuildingUpgradingContent>(buildingInfoPopupManager, "BuildingUpgradingContent");
            upgradingContent.UIObject = Hidden(upgradingContent, "UIObject");
            upgradingContent.ShadowBackground = Hidden(upgradingContent, "ShadowBackground");
            buildingInfoPopupManager.BuildingUpgradingContent = upgradingContent;
        }

        // A person's info popup, hidden until opened, with its ability entries.
        static void PeopleInfo(PeopleInfoUIManager peopleInfoUIManager)
        {
            peopleInfoUIManager.PeopleInfoUIObject = Hidden(peopleInfoUIManager, "PeopleInfoUIObject");
            peopleInfoUIManager.PeopleAbilityList = new PeopleInfoAbilityEntry[PeopleAbilities];
        }

        // The refugee pack's screen, hidden until a pack arrives: the bus, whose arrival clip is
        // absent (it stands in its Idle state), and a model slot and a button for each survivor of
        // a pack.
        static void RefugeePack(RefugeePackUI refugeePackUI)
        {
            refugeePackUI.RefugeePackUIObject = Hidden(refugeePackUI, "RefugeePackUIObject");
            refugeePackUI.Bus = new GameObject("Bus");
            refugeePackUI.Bus.transform.SetParent(refugeePackUI.RefugeePackUIObject.transform);
            refugeePackUI.Bus.AddComponent<Animator>().Play("Idle", 0, 0f);
            for (int i = 0; i < PackSurvivors; i++)
            {
                RefugeePackModelSlot modelSlot = Child<RefugeePackModelSlot>(refugeePackUI.RefugeePackUIObject.transform, "ModelSlot" + (i + 1));
                modelSlot.ModelSlot = new GameObject("Model").transform;
                modelSlot.ModelSlot.SetParent(modelSlot.transform);
                refugeePackUI.ModelSlots.Add(modelSlot);
                refugeePackUI.RefugeeButtons.Add(Child<UnityEngine.UI.Button>(refugeePackUI.RefugeePackUIObject.transform, "RefugeeButton" + (i + 1)));
            }
            // A category badge for each ability category, a grade effect for each grade.
            refugeePackUI.CategorySprites = new List<Sprite>(new Sprite[Enum.GetValues(typeof(PeopleAbilityCategory)).Length]);
            refugeePackUI.GradeVfxPrefabs = new List<GameObject>(new GameObject[Enum.GetValues(typeof(GradeEnum)).Length]);
        }

        // The store's refugee packs: an item's grade range texts, each on its background, and the
        // pack popup, hidden until a pack is tapped, with an icon for each pack and a grade icon for
        // each grade.
        static void RefugeePackStore(StoreUIManager storeUIManager)
        {
            GameObject storeElement = StandInScenes.NewPrefab("StoreElement");
            StoreButton storeButton = storeElement.AddComponent<StoreButton>();
            storeButton.AvailableRangeText1 = StandInScenes.NewPrefab("AvailableRangeText1", StandInScenes.NewPrefab("AvailableRange1", storeElement)).GetComponent<UnityEngine.UI.Text>();
            storeButton.AvailableRangeText2 = StandInScenes.NewPrefab("AvailableRangeText2", StandInScenes.NewPrefab("AvailableRange2", storeElement)).GetComponent<UnityEngine.UI.Text>();
            StandInScenes.FillPlaceholders(storeElement);
            storeUIManager.StoreElementPrefab = storeElement;
            SurvivorPackagePopup popup = Hidden(storeUIManager, "SurvivorPackPopup").AddComponent<SurvivorPackagePopup>();
            popup.IconList = new List<GameObject>(new GameObject[Enum.GetValues(typeof(PaidRefugeePackData.Type)).Length]);
            popup.GradeIconList = new List<Sprite>(new Sprite[Enum.GetValues(typeof(GradeEnum)).Length]);
            popup.AvailableLevelText1 = Child<UnityEngine.UI.Text>(Child<UnityEngine.UI.Image>(popup, "AvailableLevel1"), "AvailableLevelText1");
            popup.AvailableLevelText2 = Child<UnityEngine.UI.Text>(Child<UnityEngine.UI.Image>(popup, "AvailableLevel2"), "AvailableLevelText2");
            popup.ContainsAtLeastText1 = Child<UnityEngine.UI.Text>(Child<UnityEngine.UI.Image>(popup, "ContainsAtLeast1"), "ContainsAtLeastText1");
            popup.ContainsAtLeastText2 = Child<UnityEngine.UI.Text>(Child<UnityEngine.UI.Image>(popup, "ContainsAtLeast2"), "ContainsAtLeastText2");
            storeUIManager.SurvivorPackPopup = popup;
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
