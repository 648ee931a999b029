using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using Obbenor.Game.World;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Obbenor.Tests.Jobs {
    // Building on the home site: buying from the store, upgrading, moving, clearing a tree.
    public class BuildingTests {
        // Nothing is built without a worker in the Workshop: the worker store's first worker
        // (free), bought as its confirm button does; the game puts the worker to work.
        static void HireWorker() {
            // Called again later in a run, the same call asks for the worker store's next worker.
            // The count-limit fact below shows that one costs diamonds.
            GameRun.Get<PurchaseManager>().PurchasePerson("WorkerList", new PaymentContent(), false);
        }

        // The store's buildings tab, then the item's button.
        static void ClickStoreItem(string entityName) {
            // StoreItem takes the first active button whose item has this entity name; if there is
            // none, First throws and the fact fails there.
            GameRun.StoreItem(StoreData.StoreCategory.Buildings, entityName).OnButtonClick();
        }

        /// <summary>
        /// Null when no structure of the site, nature included, has the id; the tree fact relies on
        /// that to see the tree gone.
        /// </summary>
        static Structure InWorld(string id) {
            return GameRun.Get<WorldEngine>().World.GetStructuresIncludingNature().FirstOrDefault(structure => structure.Id == id);
        }

        // Timers run on the clock: frames until the time has passed.
        static void RunPast(GameRun game, DateTime time) {
            // Unlike RunUntil, this loop has no frame limit; it runs in tenth-of-a-second steps
            // until the clock is strictly past the time.
            while(GlobalManager.Instance.GetTime() <= time)
                game.RunSeconds(0.1f);
            // Frames run after the time has passed, before the caller checks the timer's result.
            game.RunSeconds(0.5f);
        }

        // Frames until the server stand-in has answered the command; the payload it was sent.
        static JObject Answered(GameRun game, string url) {
            // RunUntil's default limit of 20000 frames is about 667 seconds of game time at 30
            // frames a second.
            Assert.True(game.RunUntil(() => game.Server.Answered(url).Count > 0), url + " was not answered");
            // Single also fails when the command was sent twice, so each url is expected exactly
            // once over the whole run.
            return Assert.Single(game.Server.Answered(url));
        }

        /// <summary>
        /// Single throws when no building, or more than one, has the id.
        /// </summary>
        static StructureUserData Building(string id) { return GameRun.UserData.Buildings.Single(building => building.Id == id); }

        // The walls' squares (the site's WestWallEnd and SouthWallEnd) and the site's last square.
        const int WallSquare = 8, LastSquare = 29;

        // A building's footprint lies inside the walls.
        static void InsideTheWalls(StructureUserData building) {
            // InRange is inclusive, so each coordinate must be 9 to 28, strictly between wall
            // square 8 and last square 29; only the building's grid position is checked.
            Assert.InRange(building.GridPosX, WallSquare + 1, LastSquare - 1);
            Assert.InRange(building.GridPosY, WallSquare + 1, LastSquare - 1);
        }

        /// <summary>
        /// Two store purchases in a row: each is placed, paid, built and sent to the server, and
        /// the second can't be accepted while it overlaps the headquarters.
        /// </summary>
        [Fact]
        public void BuildingsBoughtInTheStoreOneAfterAnotherArePlacedInsideTheWallsPaidAndBuilt() {
            // Disposing the run closes every object, stops the server and deletes the data folder,
            // also when an assert throws.
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                HireWorker();
                HomeSiteManager homeSite = GameRun.Get<HomeSiteManager>();

                ClickStoreItem("FarmLv1");
                Assert.True(homeSite.IsStorePreview);
                // The preview opens at a place where it can stand, so it can be accepted without a
                // drag.
                Assert.True(homeSite.IsPreviewLocationValid());
                homeSite.SelectedGameObject.GetComponent<StoreBuildingPreview>().Accept();
                game.RunSeconds(1f);

                // The farm's build time is none: the store offers it built at once.
                StructureUserData farm = Building("FarmLv1_8");
                Assert.Equal("FarmLv1", farm.ObjectName);
                Assert.Empty(GameRun.UserData.TimerEvents);
                // Supply starts at 1000 and the farm costs 100, leaving 900.
                Assert.Equal(1000 - 100, GameRun.UserData.Supply);
                JObject bought = Answered(game, "/building/buy/1");
                Assert.Equal("FarmLv1", (string)bought["EntityName"]);
                Assert.Equal(farm.GridPosX, (int)bought["PosX"]);
                Assert.Equal(farm.GridPosY, (int)bought["PosY"]);
                Assert.False((bool)bought["PayWithExtraDiamonds"]);
                // The world structure is named by its level (FarmLv1), while its id keeps the
                // suffix.
                Assert.Equal("FarmLv1", InWorld("FarmLv1_8").Name);
                Assert.NotNull(GameRun.Body("FarmLv1_8"));
                Assert.False(homeSite.IsStorePreview);
                InsideTheWalls(farm);

                // The second opens at another free place; dragged onto the headquarters, its accept
                // button is disabled, and dragged back it is enabled again.
                ClickStoreItem("WarehouseLv1");
                game.RunSeconds(0.5f);
                StoreBuildingPreview preview = homeSite.SelectedGameObject.GetComponent<StoreBuildingPreview>();
                Assert.True(preview.AcceptButton.interactable);
                // Kept so the preview can be dragged back to the spot the store offered.
                Vector3 offered = preview.transform.position;
                // The drag goes from the preview's position to the headquarters body's position,
                // moving only the listed preview.
                homeSite.HandleDrag(offered, GameRun.Body("HeadquartersLv1_1").transform.position, new List<GameObject> { preview.gameObject });
                homeSite.OnEndDrag();
                game.RunSeconds(0.1f);
                Assert.False(preview.AcceptButton.interactable);
                // The drag starts from where the preview now stands, since the first drag moved
                // it.
                homeSite.HandleDrag(preview.transform.position, offered, new List<GameObject> { preview.gameObject });
                homeSite.OnEndDrag();
                game.RunSeconds(0.1f);
                Assert.True(preview.AcceptButton.interactable);
                preview.Accept();
                game.RunSeconds(1f);

                StructureUserData warehouse = Building("WarehouseLv1_9");
                InsideTheWalls(warehouse);
                // The tuple comparison fails only if both coordinates match, that is if the two
                // buildings share a square.
                Assert.NotEqual((farm.GridPosX, farm.GridPosY), (warehouse.GridPosX, warehouse.GridPosY));
                Assert.NotNull(GameRun.Body("WarehouseLv1_9"));
                // After the farm's 100 and the warehouse's 150, 750 supply is left.
                Assert.Equal(1000 - 100 - 150, GameRun.UserData.Supply);
                Assert.Empty(game.Faults);
            }
        }

        /// <summary>
        /// An upgrade takes supply and starts a timer, the building stays at its level until the
        /// timer's time passes, and then it has the next level.
        /// </summary>
        [Fact]
        public void BuildingUpgradedFromItsInfoReachesTheNextLevelAfterItsTime() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                HireWorker();
                // The first tap shows the building's buttons; Upgrade opens the upgrade window.
                HomeStatusIndicator warehouse = game.Tap("WarehouseLv1_3");
                Assert.True(warehouse.BasicIndicator.ButtonListObject.activeSelf);
                warehouse.OnUpgradeButtonClick();
                BuildingUpgradingContent upgrade = GameRun.Get<BuildingInfoPopupManager>().BuildingUpgradingContent;
                Assert.True(upgrade.UIObject.activeSelf);
                upgrade.OnUpgradeButtonClick();
                game.RunSeconds(0.5f);

                TimerEvent timer = Assert.Single(GameRun.UserData.TimerEvents);
                Assert.Equal(TimerEvent.EventType.BuildingUpgrade, timer.Type);
                Assert.Equal("WarehouseLv1_3", timer.BuildingOrTruckId);
                Assert.Equal("WarehouseLv2", timer.TargetOfEvent);
                Assert.Equal(1000 - 300, GameRun.UserData.Supply);
                Assert.Equal("WarehouseLv1_3", (string)Answered(game, "/building/upgrade/1")["EntityItemID"]);
                // While the timer runs, the building keeps its old level.
                Assert.Equal("WarehouseLv1", Building("WarehouseLv1_3").ObjectName);

                RunPast(game, timer.ExpirationTime);
                // The id stays WarehouseLv1_3 even though the level is now WarehouseLv2.
                Assert.Equal("WarehouseLv2", Building("WarehouseLv1_3").ObjectName);
                Assert.Empty(GameRun.UserData.TimerEvents);
                Assert.Equal("WarehouseLv2", InWorld("WarehouseLv1_3").Name);
                Assert.NotNull(GameRun.Body("WarehouseLv1_3"));
                Assert.Empty(game.Faults);
            }
        }

        /// <summary>
        /// A move needs no worker: none is hired here.
        /// </summary>
        [Fact]
        public void BuildingDraggedToAFreePlaceIsMoved() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                HomeSiteManager homeSite = GameRun.Get<HomeSiteManager>();
                game.Tap("WarehouseLv1_3");
                Vector3 from = GameRun.Body("WarehouseLv1_3").transform.position;

                // The input manager's drag over the site, three squares north, then its end.
                homeSite.HandleDrag(from, from + new Vector3(0f, 0f, 3f), new List<GameObject> { GameRun.Body("WarehouseLv1_3") });
                homeSite.OnEndDrag();
                game.RunSeconds(0.5f);

                Assert.Equal(15, Building("WarehouseLv1_3").GridPosX);
                Assert.Equal(12 + 3, Building("WarehouseLv1_3").GridPosY);
                JObject moved = Answered(game, "/building/move/1");
                Assert.Equal("WarehouseLv1_3", (string)moved["BuildingId"]);
                Assert.Equal(15, (int)moved["PosX"]);
                Assert.Equal(15, (int)moved["PosY"]);
                // The world position is the body's x and z, with z moved by the same 3.
                Assert.Equal(new Vec2(from.x, from.z + 3f), InWorld("WarehouseLv1_3").Position);
                Assert.Empty(game.Faults);
            }
        }

        /// <summary>
        /// Clearing a tree costs 100 supply and starts a removal timer; finishing it for diamonds
        /// removes the tree from the user data and the world.
        /// </summary>
        [Fact]
        public void TreeRemovedFromTheSiteIsGone() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                HireWorker();
                HomeStatusIndicator tree = game.Tap("Tree_1");
                tree.OnRemoveObstacleClick();
                GameRun.Get<HomeSiteUiManager>().RemoveSiteObstaclePopup.OnNormalRemoval();
                game.RunSeconds(0.5f);

                TimerEvent timer = Assert.Single(GameRun.UserData.TimerEvents);
                Assert.Equal(TimerEvent.EventType.ObjectRemoval, timer.Type);
                Assert.Equal("Tree_1", timer.BuildingOrTruckId);
                Assert.Equal(1000 - 100, GameRun.UserData.Supply);
                Assert.Equal("Tree_1", (string)Answered(game, "/obstacles/remove/1")["EntityId"]);

                // Its time is ten seconds; the tree's indicator offers to finish it for diamonds.
                tree.OnInstantCompleteButtonClick();
                // The alert asks for the diamond price, and confirming it pays.
                game.ConfirmAlert();
                // The player starts with 100 diamonds, so any payment leaves fewer.
                Assert.True(GameRun.UserData.Diamond < 100);
                Answered(game, "/common/instant_complete/1");
                Assert.Empty(GameRun.UserData.TimerEvents);
                // The tree leaves both the player's nature list and the world.
                Assert.DoesNotContain(GameRun.UserData.Nature, nature => nature.Id == "Tree_1");
                Assert.Null(InWorld("Tree_1"));
                Assert.Empty(game.Faults);
            }
        }
        /// <summary>
        /// A third farm is refused by the count limit and a second worker by the player's diamonds;
        /// neither costs anything.
        /// </summary>
        [Fact]
        public void PurchasesOverTheCountLimitOrBeyondThePlayersMeansAreRefused() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                HireWorker();
                HomeSiteManager homeSite = GameRun.Get<HomeSiteManager>();
                ClickStoreItem("FarmLv1");
                homeSite.SelectedGameObject.GetComponent<StoreBuildingPreview>().Accept();
                game.RunSeconds(1f);

                // The first headquarters allows two farms: the store's farm refuses a third.
                ClickStoreItem("FarmLv1");
                game.RunSeconds(0.5f);
                // The refusal comes before any preview opens.
                Assert.False(homeSite.IsStorePreview);
                Assert.Equal(2, GameRun.UserData.Buildings.Count(building => building.ObjectName == "FarmLv1"));
                // Only the first farm's 100 supply was paid.
                Assert.Equal(1000 - 100, GameRun.UserData.Supply);

                // The second worker costs 250 diamonds and the player has 100 (buildings' costs are
                // all within what the player's diamonds can make up).
                GameRun.Get<PurchaseManager>().PurchasePerson("WorkerList", new PaymentContent(), false);
                game.RunSeconds(0.5f);
                // The refugees are still the guide refugee and the first worker only.
                Assert.Equal(new[] { "1Junior1801", "Worker1" }, GameRun.UserData.Refugees);
                Assert.Equal(100, GameRun.UserData.Diamond);
                Assert.Empty(game.Faults);
            }
        }

        /// <summary>
        /// Without a worker the upgrade button starts nothing. With one, cancelling the upgrade
        /// through its alert gives back half of the 300 supply.
        /// </summary>
        [Fact]
        public void UpgradeWaitsForAWorkerAndCancellingItRefundsHalfItsCost() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                HomeStatusIndicator warehouse = game.Tap("WarehouseLv1_3");
                warehouse.OnUpgradeButtonClick();
                GameRun.Get<BuildingInfoPopupManager>().BuildingUpgradingContent.OnUpgradeButtonClick();
                game.RunSeconds(0.5f);
                // Nothing started and nothing paid while no worker is free.
                Assert.Empty(GameRun.UserData.TimerEvents);
                Assert.Equal(1000, GameRun.UserData.Supply);

                HireWorker();
                warehouse.OnUpgradeButtonClick();
                GameRun.Get<BuildingInfoPopupManager>().BuildingUpgradingContent.OnUpgradeButtonClick();
                game.RunSeconds(0.5f);
                Assert.Single(GameRun.UserData.TimerEvents);
                Assert.Equal(1000 - 300, GameRun.UserData.Supply);

                warehouse.OnCancelButtonClick();
                game.ConfirmAlert();
                Assert.Empty(GameRun.UserData.TimerEvents);
                // 700 plus half of 300 gives 850.
                Assert.Equal(1000 - 300 + 150, GameRun.UserData.Supply);
                Assert.Equal("WarehouseLv1", Building("WarehouseLv1_3").ObjectName);
                Assert.Equal("WarehouseLv1", InWorld("WarehouseLv1_3").Name);
                Answered(game, "/common/cancel_request/1");
                Assert.Empty(game.Faults);
            }
        }

        /// <summary>
        /// An upgrade whose cost is beyond the player's storage can't be made up with diamonds, so
        /// it is refused with no alert at all.
        /// </summary>
        [Fact]
        public void UpgradeCostingMoreThanTheStorageHoldsIsRefusedWithoutADiamondOffer() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                HireWorker();
                UserDataModel user = GameRun.UserData;
                // The warehouse's next level costs one supply more than the player's storage holds.
                int max = GameRun.Get<CurrencyManager>().GetCurrencyMax(user, Currency.Supply);
                // The cost is raised to one over the storage maximum; with a maximum of 1000, for
                // example, the upgrade would ask 1001.
                GameRun.Get<IStaticDataModel>().GetFirstDataComponent<CostData>("WarehouseLv2").Amount = max + 1;
                int supply = user.Supply, diamonds = user.Diamond;

                // The player taps the warehouse, Upgrade, then the upgrade window's button.
                game.Tap("WarehouseLv1_3").OnUpgradeButtonClick();
                GameRun.Get<BuildingInfoPopupManager>().BuildingUpgradingContent.OnUpgradeButtonClick();
                game.RunSeconds(0.5f);

                // No offer to make up the rest with diamonds, nothing paid, no upgrade started.
                Assert.Null(Object.FindObjectOfType<AlertPopup>());
                Assert.Equal(supply, user.Supply);
                Assert.Equal(diamonds, user.Diamond);
                Assert.Empty(user.TimerEvents);
                Assert.Empty(game.Faults);
            }
        }
    }
}
