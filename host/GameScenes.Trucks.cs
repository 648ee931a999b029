using System;
using System.Collections.Generic;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using Obbenor.Game.World;
using UnityEngine;

namespace Obbenor.Host
{
    public static partial class GameScenes
    {
        // The zombie kinds the game names (ZombieManager's base names), and the war truck's
        // ability kinds.
        const int ZombieKinds = 8;
        static readonly int AbilityKinds = Enum.GetValues(typeof(WarTruckAbility.AbilityType)).Length;

        // One space for each cargo truck the player may own, side by side between the south wall
        // and the site's edge, each with the anchor its truck's workers go to and its assignment
        // slots.
        static void CargoTruckSpaces(HomeSiteManager homeSiteManager)
        {
            homeSiteManager.CargoTruckSpaces = new List<CargoTruckSpaceIndicator>();
            for (int i = 0; i < MaxCargoTrucks; i++)
            {
                CargoTruckSpaceIndicator space = Child<CargoTruckSpaceIndicator>(homeSiteManager, "CargoTruckSpace" + (i + 1));
                space.transform.position = new Vector3(11f + 4f * i - SiteHalfSize, 0f, 3f - SiteHalfSize);
                space.workerAnchor = new GameObject("WorkerAnchor");
                space.workerAnchor.transform.SetParent(space.transform, false);
                space.caroTruckAssignInfoIndicator = Child<CargoTruckAssignInfoIndicator>(space, "AssignInfoIndicator");
                space.caroTruckAssignInfoIndicator.SpaceIndicator = space;
                homeSiteManager.CargoTruckSpaces.Add(space);
            }
        }

        // The reinforce popup, hidden until a truck's reinforce button opens it, with one zombie
        // slot for each zombie kind.
        static void ReinforcePopup(ReinforceZombieUIManager reinforceZombieUIManager)
        {
            reinforceZombieUIManager.ReinforceUIObject = Hidden(reinforceZombieUIManager, "ReinforceUIObject");
            reinforceZombieUIManager.ZombieSlotEntries = new ZombieSlotEntry[ZombieKinds];
        }

        // The HUD's refill-all popup, hidden until its button opens it, with one entry for each
        // truck, two a row.
        static void RefillPopup(HomeSiteUiManager homeSiteUiManager)
        {
            homeSiteUiManager.RefillPopup = Child<RefillCargoTrucksPopup>(homeSiteUiManager, "RefillPopup");
            homeSiteUiManager.RefillPopup.UIObject = Hidden(homeSiteUiManager.RefillPopup, "UIObject");
            homeSiteUiManager.RefillPopup.ItemContainer = Child<UILayoutGroup>(homeSiteUiManager.RefillPopup.UIObject.transform, "ItemContainer");
            homeSiteUiManager.RefillPopup.ItemContainer.MaxColumnNumber = MaxCargoTrucks / 2;
            homeSiteUiManager.RefillPopup.ReinforcedZombieList = new ExpendedZombieEntry[MaxCargoTrucks];
        }

        // The Z-lab's window, hidden until its research button opens it, with one zombie slot for
        // each zombie kind and one row for each skill stat it compares.
        static void ZLab(ZLabUIManager zLabUIManager)
        {
            zLabUIManager.UIObject = Hidden(zLabUIManager, "UIObject");
            zLabUIManager.ZombieSlotEntries = new ZombieSlotEntry[ZombieKinds];
            const int skillStats = 6;
            zLabUIManager.SkillStatList = new List<GameObject>(new GameObject[skillStats]);
            zLabUIManager.SkillStatTextList = new List<UnityEngine.UI.Text>(new UnityEngine.UI.Text[skillStats]);
        }

        // The armory's garage, hidden until its research button opens it, with one slot for each
        // ability kind, and its upgrade panel, whose stat rows are laid out under a rect.
        static void WarTruckGarage(WarTruckGarageUIManager garage)
        {
            garage.CanvasUIObject = Hidden(garage, "CanvasUIObject");
            garage.AbilitySlotList = new WarTruckAbilityUpgradeEntry[AbilityKinds];
            WarTruckAbilityUpgradeUI upgradeUI = Child<WarTruckAbilityUpgradeUI>(garage.CanvasUIObject.transform, "AbilityUpgradeUI");
            GameObject statRows = new GameObject("AbilityInfo", typeof(RectTransform));
            statRows.transform.SetParent(upgradeUI.transform);
            upgradeUI.AbilityInfoLayoutGroup = statRows.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
            upgradeUI.UpgradableAbilityObject = StatRow(statRows, "UpgradableAbility");
            upgradeUI.CapacityAbilityObject = StatRow(statRows, "CapacityAbility");
            upgradeUI.RadiusAbilityObject = StatRow(statRows, "RadiusAbility");
            upgradeUI.WalkSpeedAbilityObject = StatRow(statRows, "WalkSpeedAbility");
            upgradeUI.DPSAbilityObject = StatRow(statRows, "DPSAbility");
            upgradeUI.AutoCollectingAbilityObject = StatRow(statRows, "AutoCollectingAbility");
            garage.AbilityUpgradeUI = upgradeUI;
        }

        static GameObject StatRow(GameObject parent, string name)
        {
            GameObject row = new GameObject(name, typeof(RectTransform));
            row.transform.SetParent(parent.transform);
            return row;
        }
    }
}
