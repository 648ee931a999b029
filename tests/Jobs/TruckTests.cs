using System.Linq;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using Obbenor.Game.World;
using UnityEngine;
using Xunit;

namespace Obbenor.Tests.Jobs {
    // Zombies and trucks: a truck bought onto its space, upgrading and reinforcing a truck from its
    // buttons, refilling all trucks, researching a zombie in the Z-lab, a site zombie arriving and
    // being killed, site zombies stopping at the headquarters cap.
    public class TruckTests {
        const string Truck = "CargoTruck1";
        const string Biters = "BitersLv1";
        const int BuildTrucksAchievement = 2;
        const int ResearchBitersGuideMission = 3;

        static HomeSiteManager HomeSite { get { return GameRun.Get<HomeSiteManager>(); } }
        static CargoTruckUserData TruckData(string id) { return GameRun.UserData.CargoTrucks.Single(t => t.Id == id); }

        // Nothing is built without a worker in the workshop: the worker store's first worker (free),
        // bought as its confirm button does.
        static void HireWorker() {
            GameRun.Get<PurchaseManager>().PurchasePerson("WorkerList", new PaymentContent(), false);
        }

        // The player taps the truck on its space: the camera focuses on it, its info and its
        // indicator's buttons show.
        static CargoTruckIndicatorUI TapTruck(GameRun game, string id) {
            CargoTruckSpaceIndicator space = HomeSite.CargoTruckSpaces.Single(s => s.CurrentTruckId == id);
            HomeSite.SelectStructure(space.gameObject);
            game.RunSeconds(1f);
            return space.IndicatorUI;
        }

        // Timers run on the clock: the time passes, then frames until the timer is done.
        static void PassTimer(GameRun game, TimerEvent timer) {
            GameRun.PassTime((timer.ExpirationTime - GlobalManager.Instance.GetTime()).TotalSeconds + 1);
            Assert.True(game.RunUntil(() => !GameRun.UserData.TimerEvents.Contains(timer)), timer.Type + " did not end");
            game.RunSeconds(0.5f);
        }

        static TimerEvent Timer(TimerEvent.EventType type) { return GameRun.UserData.TimerEvents.SingleOrDefault(t => t.Type == type); }

        [Fact]
        public void SecondTruckBoughtInTheStoreAppearsOnItsSpace() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                Assert.Equal(Truck, HomeSite.CargoTruckSpaces[0].CurrentTruckId);
                Assert.Equal(string.Empty, HomeSite.CargoTruckSpaces[1].CurrentTruckId);
                int gas = GameRun.UserData.Gas;

                // No worker in the workshop to build it: the purchase is refused.
                GameRun.StoreItem(StoreData.StoreCategory.Attack, "CargoTruckLv1").OnButtonClick();
                game.RunSeconds(1f);
                Assert.Single(GameRun.UserData.CargoTrucks);
                Assert.Equal(gas, GameRun.UserData.Gas);

                HireWorker();
                GameRun.StoreItem(StoreData.StoreCategory.Attack, "CargoTruckLv1").OnButtonClick();
                game.RunSeconds(1f);
                Assert.Equal(gas - 200, GameRun.UserData.Gas);
                Assert.Equal("CargoTruck2", HomeSite.CargoTruckSpaces[1].CurrentTruckId);
                Assert.Equal("CargoTruckLv1", HomeSite.CargoTruckSpaces[1].CurrentTruckName);
                Assert.Equal(string.Empty, HomeSite.CargoTruckSpaces[2].CurrentTruckId);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void TruckIsUpgradedFromItsButtonAndFillsItsNewSeats() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel user = GameRun.UserData;
                BuildingInfoPopupManager info = GameRun.Get<BuildingInfoPopupManager>();
                int gas = user.Gas;

                // The first tap shows the truck's buttons. No worker in the workshop: the upgrade
                // is refused.
                CargoTruckIndicatorUI truck = TapTruck(game, Truck);
                Assert.True(truck.ButtonListObject.activeSelf);
                truck.BuildingButtons.UpgradeButton.onClick.Invoke();
                Assert.True(info.BuildingUpgradingContent.UIObject.activeSelf);
                info.BuildingUpgradingContent.OnUpgradeButtonClick();
                game.RunSeconds(0.5f);
                Assert.Null(Timer(TimerEvent.EventType.CargoTruckUpgrade));
                Assert.Equal(gas, user.Gas);

                HireWorker();
                TapTruck(game, Truck).BuildingButtons.UpgradeButton.onClick.Invoke();
                info.BuildingUpgradingContent.OnUpgradeButtonClick();
                game.RunSeconds(0.5f);
                Assert.Equal(gas - 400, user.Gas);
                TimerEvent timer = Timer(TimerEvent.EventType.CargoTruckUpgrade);
                Assert.Equal("CargoTruckLv2", timer.TargetOfEvent);

                PassTimer(game, timer);
                Assert.Equal("CargoTruckLv2", TruckData(Truck).TruckName);
                Assert.Equal(6, TruckData(Truck).PassengerCount);
                Assert.Equal("CargoTruckLv2", HomeSite.CargoTruckSpaces[0].CurrentTruckName);
                // The first step of the trucks achievement (one truck).
                Assert.Equal(1, GameRun.Get<AchievementManager>().GetAchievementUserData(user, BuildTrucksAchievement).AchievedScore);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void EmptyTruckIsReinforcedFromTheReinforceWindowAfterItsTime() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel user = GameRun.UserData;
                ReinforceZombieUIManager reinforce = GameRun.Get<ReinforceZombieUIManager>();
                int block = HomeSite.InputManager.BlockWorldInput;
                int supply = user.Supply;

                // The loaded truck's reinforce button shows its biters; its change button lists
                // the zombies, where the biters it holds can't be chosen again.
                CargoTruckIndicatorUI indicator = TapTruck(game, Truck);
                indicator.BuildingButtons.ReinforceButton.onClick.Invoke();
                Assert.True(reinforce.ReinforcedUIObject.activeSelf);
                reinforce.OnChangeButtonClick();
                reinforce.ZombieSlotEntries[0].OnPortraitClick();
                Assert.Null(Timer(TimerEvent.EventType.CargoTruckReinforce));
                reinforce.ClosePopup();
                Assert.Equal(block, HomeSite.InputManager.BlockWorldInput);

                // Spent in an attack, the truck is empty: the window lists the zombies to load.
                TruckData(Truck).PassengerCount = 0;
                indicator.BuildingButtons.ReinforceButton.onClick.Invoke();
                Assert.True(reinforce.ReinforceUIObject.activeSelf);
                Assert.Equal(block + 1, HomeSite.InputManager.BlockWorldInput);
                ZombieSlotEntry slot = reinforce.ZombieSlotEntries[0];
                Assert.True(slot.gameObject.activeSelf);
                Assert.False(reinforce.ZombieSlotEntries[1].gameObject.activeSelf);
                Assert.Equal("40", slot.ReinforceCostText.text);

                // The biters' portrait: four biters are recruited, the window closes.
                slot.OnPortraitClick();
                Assert.False(reinforce.ReinforceUIObject.activeSelf);
                Assert.Equal(block, HomeSite.InputManager.BlockWorldInput);
                Assert.Equal(supply - 4 * 10, user.Supply);
                TimerEvent timer = Timer(TimerEvent.EventType.CargoTruckReinforce);
                Assert.Equal(Biters, timer.TargetOfEvent);

                PassTimer(game, timer);
                Assert.Equal(Biters, TruckData(Truck).PassengerType);
                Assert.Equal(4, TruckData(Truck).PassengerCount);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void RefillAllFillsTheEmptyTrucksForThePopupsCost() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel user = GameRun.UserData;
                HomeSiteUiManager hud = GameRun.Get<HomeSiteUiManager>();
                HireWorker();
                GameRun.StoreItem(StoreData.StoreCategory.Attack, "CargoTruckLv1").OnButtonClick();
                game.RunSeconds(1f);
                // Both trucks carried biters and came back empty from an attack.
                foreach(CargoTruckUserData truck in user.CargoTrucks) {
                    truck.PassengerType = Biters;
                    truck.PassengerCount = 0;
                }
                hud.ShowRefillButtonIfNeeded();
                Assert.True(hud.RefillButton.activeSelf);
                int block = HomeSite.InputManager.BlockWorldInput;

                // The HUD's refill button: an entry for each truck and the cost of both.
                hud.OpenRefillAllTrucks();
                RefillCargoTrucksPopup popup = hud.RefillPopup;
                Assert.True(popup.UIObject.activeSelf);
                Assert.Equal(2, popup.ReinforcedZombieList.Count(entry => entry.gameObject.activeSelf));
                Assert.Equal("80", popup.RefillCostText.text);
                int supply = user.Supply;

                popup.TryStartingRefill();
                game.RunSeconds(0.5f);
                Assert.False(popup.UIObject.activeSelf);
                Assert.Equal(block, HomeSite.InputManager.BlockWorldInput);
                Assert.Equal(supply - 80, user.Supply);
                Assert.Equal(2, user.TimerEvents.Count(t => t.Type == TimerEvent.EventType.CargoTruckReinforce));

                foreach(TimerEvent timer in user.TimerEvents.ToList())
                    PassTimer(game, timer);
                Assert.All(user.CargoTrucks, truck => Assert.Equal(4, truck.PassengerCount));
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void ZombieIsResearchedInABoughtZlabAndTheLabIsBusyUntilItsTime() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel user = GameRun.UserData;
                ZLabUIManager zLab = GameRun.Get<ZLabUIManager>();
                HireWorker();
                // The Z-lab from the store's buildings tab, placed where the preview shows it.
                GameRun.StoreItem(StoreData.StoreCategory.Buildings, "ZlabLv1").OnButtonClick();
                HomeSite.SelectedGameObject.GetComponent<StoreBuildingPreview>().Accept();
                game.RunSeconds(1f);
                StructureUserData lab = user.Buildings.Single(b => b.ObjectName == "ZlabLv1");
                int gas = user.Gas;
                int block = HomeSite.InputManager.BlockWorldInput;

                // The lab's research button, the biters' portrait, then the research button.
                game.Tap(lab.Id).OnZLabResearchClick();
                Assert.True(zLab.UIObject.activeSelf);
                zLab.ZombieSlotEntries[0].OnPortraitClick();
                Assert.True(zLab.ResearchTargetUIObject.activeSelf);
                zLab.OnResearchZombieButtonClick();
                game.RunSeconds(0.5f);
                Assert.False(zLab.UIObject.activeSelf);
                Assert.Equal(block, HomeSite.InputManager.BlockWorldInput);
                Assert.Equal(gas - 300, user.Gas);
                TimerEvent timer = Timer(TimerEvent.EventType.ZombieUpgrade);
                Assert.Equal("BitersLv2", timer.TargetOfEvent);

                // While it runs the biters' portrait is busy: tapping it starts nothing.
                game.Tap(lab.Id).OnZLabResearchClick();
                zLab.ZombieSlotEntries[0].OnPortraitClick();
                Assert.True(zLab.ResearchListUIObject.activeSelf);
                zLab.OnCloseButtonClick();
                Assert.Equal(block, HomeSite.InputManager.BlockWorldInput);

                PassTimer(game, timer);
                Assert.Contains("BitersLv2", user.Zombies);
                Assert.DoesNotContain(Biters, user.Zombies);
                // The truck's biters are the new level.
                Assert.Equal("BitersLv2", TruckData(Truck).PassengerType);
                // The guide mission to research them is done, its reward ready.
                Assert.True(GameRun.Get<GuideMissionManager>().CheckGuideMissionState(ResearchBitersGuideMission));
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void SiteZombieArrivesAndKillingItGivesItsReward() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel user = GameRun.UserData;
                int supply = user.Supply;

                // The site's spawn interval passes: the server names the zombie that arrives.
                GameRun.PassTime(10 * 60 + 1);
                Assert.True(game.RunUntil(() => user.ZombiesOnSite.Sum(z => z.Count) == 1));
                Assert.Equal(Biters, user.ZombiesOnSite[0].ZombieType);
                HomeSiteZombieManager zombieManager = GameRun.Get<HomeSiteZombieManager>();
                PhysicalObject zombie = null;
                Assert.True(game.RunUntil(() => (zombie = GameRun.Get<WorldEngine>().World.GetAllPawns().Where(zombieManager.IsHomeSiteZombie)
                    .Select(GameRun.Get<SimulationManager>().GetPhysicalObjectForWorldObject).FirstOrDefault(body => body != null)) != null));

                // The player taps the zombie: the first reward of the queue.
                zombieManager.KillZombie(zombie.gameObject);
                Assert.Empty(user.ZombiesOnSite);
                Assert.Equal(supply + 50, user.Supply);
                game.RunSeconds(1f);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void SiteZombiesStopAtTheHeadquartersCap() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                // At headquarters level 2 a batch brings two zombies, and the site holds five at most.
                AchievementTests.Upgrade(game, "HeadquartersLv1_1", "HeadquartersLv2");
                UserDataModel user = GameRun.UserData;
                user.ZombiesOnSite.Clear();
                user.ZombiesOnSite.Add(new SiteZombie { ZombieType = Biters, Count = 4 });

                // The spawn interval passes: only the one zombie that still fits arrives.
                GameRun.PassTime(10 * 60 + 1);
                Assert.True(game.RunUntil(() => user.ZombiesOnSite.Sum(z => z.Count) >= 5));
                game.RunSeconds(2f);
                Assert.Equal(5, user.ZombiesOnSite.Sum(z => z.Count));
                Assert.Empty(game.Faults);
            }
        }
    }
}
