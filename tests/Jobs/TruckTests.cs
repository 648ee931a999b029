using System.Linq;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Unity;
using Obbenor.Game.World;
using Xunit;

namespace Obbenor.Tests.Jobs {
    // Zombies and trucks: reinforcing and upgrading the cargo truck, researching a zombie, a site
    // zombie arriving and being killed.
    public class TruckTests {
        const string Truck = "CargoTruck1";
        const string Biters = "BitersLv1";
        const int BuildTrucksAchievement = 2;
        const int ResearchBitersGuideMission = 3;

        [Fact]
        public void EmptyTruckIsReinforcedWithZombiesAfterTheirTime() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel user = GameRun.UserData;
                TimerManager timerManager = GameRun.Get<TimerManager>();
                CargoTruckUserData truck = user.CargoTrucks.Single(t => t.Id == Truck);
                truck.PassengerCount = 0; // spent in an attack
                int supply = user.Supply;

                // The reinforce popup's zombie portrait, with no reinforcement running.
                timerManager.RequestCargoTruckReinforce(user, Truck, Biters, null);
                Assert.Equal(supply - 4 * 10, user.Supply);
                TimerEvent timer = timerManager.GetCargoTruckReinforceTimer(user, Truck);
                Assert.Equal(Biters, timer.TargetOfEvent);

                GameRun.PassTime((timer.ExpirationTime - timer.StartTime).TotalSeconds);
                Assert.True(game.RunUntil(() => truck.PassengerCount > 0));
                Assert.Equal(Biters, truck.PassengerType);
                Assert.Equal(4, truck.PassengerCount);
                Assert.Null(timerManager.GetCargoTruckReinforceTimer(user, Truck));
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void TruckIsUpgradedAfterItsTimeAndFillsItsNewSeats() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel user = GameRun.UserData;
                TimerManager timerManager = GameRun.Get<TimerManager>();
                CargoTruckUserData truck = user.CargoTrucks.Single(t => t.Id == Truck);
                // The store's first worker, free, who works at the workshop on one construction at a time.
                GameRun.Get<PurchaseManager>().PurchasePerson("WorkerList", new PaymentContent(), false);
                int gas = user.Gas;

                // The truck's upgrade button.
                GameRun.Get<HomeSiteManager>().UpgradeCargoTruck(user, Truck, false, true, false);
                Assert.Equal(gas - 400, user.Gas);
                TimerEvent timer = timerManager.GetCargoTruckUpgradeTimer(user, Truck);
                Assert.Equal("CargoTruckLv2", timer.TargetOfEvent);

                GameRun.PassTime((timer.ExpirationTime - timer.StartTime).TotalSeconds);
                Assert.True(game.RunUntil(() => truck.TruckName == "CargoTruckLv2"));
                Assert.Equal(6, truck.PassengerCount);
                Assert.Null(timerManager.GetCargoTruckUpgradeTimer(user, Truck));
                // The first step of the trucks achievement (one truck).
                Assert.Equal(1, GameRun.Get<AchievementManager>().GetAchievementUserData(user, BuildTrucksAchievement).AchievedScore);
                game.RunSeconds(1f);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void ZombieResearchedInTheZlabReplacesItsLowerLevelAfterItsTime() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel user = GameRun.UserData;
                TimerManager timerManager = GameRun.Get<TimerManager>();
                // A Z-lab placed on a free spot, as a purchase in the store adds it (it takes no time
                // to build).
                int x, y;
                UserSiteManager userSiteManager = GameRun.Get<UserSiteManager>();
                Assert.True(userSiteManager.GetOpenPositionOnSite(2, 2, out x, out y));
                userSiteManager.AddPurchasedBuilding("ZlabLv1", x, y, false);
                int gas = user.Gas;

                // The Z-lab's research button for the next level of the biters.
                timerManager.RequestZombieUpgrade(user, "BitersLv2", true, false, new PaymentContent());
                Assert.Equal(gas - 300, user.Gas);
                TimerEvent timer = timerManager.GetZombieUpgradeTimer(user);
                Assert.Equal("BitersLv2", timer.TargetOfEvent);

                GameRun.PassTime((timer.ExpirationTime - timer.StartTime).TotalSeconds);
                Assert.True(game.RunUntil(() => user.Zombies.Contains("BitersLv2")));
                Assert.DoesNotContain(Biters, user.Zombies);
                // The truck's biters are the new level.
                Assert.Equal("BitersLv2", user.CargoTrucks.Single(t => t.Id == Truck).PassengerType);
                // The guide mission to research them is done, its reward ready.
                Assert.True(GameRun.Get<GuideMissionManager>().CheckGuideMissionState(ResearchBitersGuideMission));
                game.RunSeconds(1f);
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
    }
}
