using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using Obbenor.Game.World;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Obbenor.Tests.Jobs {
    // The war truck: an ability researched in the armory, each ability fired in combat.
    public class WarTruckTests {
        static HomeSiteManager HomeSite { get { return GameRun.Get<HomeSiteManager>(); } }

        [Fact]
        public void AbilityIsResearchedInTheArmoryAndTheArmoryIsBusyUntilItsTime() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel user = GameRun.UserData;
                WarTruckGarageUIManager garage = GameRun.Get<WarTruckGarageUIManager>();
                // A worker, and the armory from the store's buildings tab placed where the preview shows it.
                GameRun.Get<PurchaseManager>().PurchasePerson("WorkerList", new PaymentContent(), false);
                GameRun.StoreItem(StoreData.StoreCategory.Buildings, "ArmoryLv1").OnButtonClick();
                HomeSite.SelectedGameObject.GetComponent<StoreBuildingPreview>().Accept();
                game.RunSeconds(1f);
                StructureUserData armory = user.Buildings.Single(b => b.ObjectName == "ArmoryLv1");
                int gas = user.Gas;
                int block = HomeSite.InputManager.BlockWorldInput;

                // The armory's research button lists the five abilities, the flare first; its
                // portrait opens its upgrade, whose button starts the research.
                game.Tap(armory.Id).OnWarTruckResearchClick();
                Assert.True(garage.CanvasUIObject.activeSelf);
                Assert.All(garage.AbilitySlotList, slot => Assert.True(slot.EntryObject.activeSelf));
                garage.AbilitySlotList[0].OnPortraitButtonClick();
                Assert.True(garage.AbilityUpgradeUI.AbilityUpgradeUI.activeSelf);
                garage.AbilityUpgradeUI.OnUpgradeClicked();
                game.RunSeconds(0.5f);
                Assert.False(garage.CanvasUIObject.activeSelf);
                Assert.Equal(block, HomeSite.InputManager.BlockWorldInput);
                Assert.Equal(gas - 300, user.Gas);
                TimerEvent timer = user.TimerEvents.Single(t => t.Type == TimerEvent.EventType.AbilityUpgrade);
                Assert.Equal("FlareLv2", timer.TargetOfEvent);

                // While it runs, the rocket's research is refused: the player is asked to finish
                // the running one first.
                game.Tap(armory.Id).OnWarTruckResearchClick();
                garage.AbilitySlotList[1].OnPortraitButtonClick();
                garage.AbilityUpgradeUI.OnUpgradeClicked();
                game.RunSeconds(0.5f);
                Object.FindObjectOfType<AlertPopup>().OnCancelClick();
                Assert.Single(user.TimerEvents, t => t.Type == TimerEvent.EventType.AbilityUpgrade);
                Assert.Equal(gas - 300, user.Gas);
                garage.CloseAll();
                Assert.Equal(block, HomeSite.InputManager.BlockWorldInput);

                GameRun.PassTime((timer.ExpirationTime - GlobalManager.Instance.GetTime()).TotalSeconds + 1);
                Assert.True(game.RunUntil(() => user.Abilities.Contains("FlareLv2")));
                Assert.DoesNotContain("FlareLv1", user.Abilities);
                Assert.Empty(game.Faults);
            }
        }

        // The combat UI's drop on the ground: the drag's or tap's end raycasts the ground (the
        // stand-in's physics hits nothing) and hands the hit point on. Only a short tap outside the
        // base moves the war truck there.
        static void Drop(Vector3 groundPoint, bool tap = false) {
            typeof(CombatUIManager).GetMethod("HandleLocationChosen", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(GameRun.Get<CombatUIManager>(), new object[] { groundPoint, tap });
        }

        // The Old_Farm stage started from the world map, up to its combat waiting for the first drop.
        static WorldEngine StartOldFarm(GameRun game) {
            game.StartUpToHome();
            WorldMapManager worldMap = GameRun.Get<WorldMapManager>();
            worldMap.OpenWorldMap();
            Assert.True(game.RunUntil(worldMap.IsOpened), "the world map did not open");
            CampaignStageView stage = worldMap.WorldMapIndicator.CampaignList.Single(s => s.StageName == "Old_Farm");
            stage.BroadcastSelecting();
            stage.StartStage();
            // The combat's chance fixed, as a replay fixes it: a zombie wandering outside the
            // base then comes by the war truck (the player's own zombies don't board it).
            GameRun.Get<CombatModel>().RandomSeed = 1;
            WorldEngine engine = GameRun.Get<WorldEngine>();
            Assert.True(game.RunUntil(() => SceneManager.GetActiveScene().name == "Mission" && engine.GameState == WorldEngine.EngineState.Waiting), "the stage did not load");
            return engine;
        }

        [Fact]
        public void EachAbilityIsFiredInCombatAndTheCatapultOnlyWithZombiesAboard() {
            using(GameRun game = new GameRun()) {
                WorldEngine engine = StartOldFarm(game);
                CombatUIManager combatUI = GameRun.Get<CombatUIManager>();
                WarTruck warTruck = engine.World.GetWarTruck();
                // A slot for each ability, in their UI order.
                Assert.Equal(new[] { "FlareLv1", "RocketLv1", "ZombieCatapultLv1", "ChemicalBombLv1", "BloodBombLv1" },
                    combatUI.AbilitiesTogglePanel.AbilityList.Select(toggle => toggle.EntityName));
                // The first truck is dropped inside the base, which starts the combat.
                Drop(CombatTests.InBase(5f, 3f));
                game.RunSeconds(1f);
                Vector3 target = new Vector3(engine.GetBuildingMinPoint().x + 4f, 0f, engine.GetBuildingMinPoint().y + 4f);

                // An ability's slot, then a tap inside the town: the war truck fires it and pays its power.
                bool Fire(WarTruckAbilityToggleUI toggle) {
                    WarTruckAbility ability = warTruck.Abilities[toggle.EntityName];
                    float power = warTruck.Power, cost = ability.GetCost();
                    toggle.OnClick(true);
                    Drop(target);
                    game.RunSeconds(2f);
                    return warTruck.Power == power - cost && ability.GetCost() > cost;
                }
                WarTruckAbilityToggleUI catapult = combatUI.AbilitiesTogglePanel.AbilityList[2];
                // With no zombies aboard, the catapult is refused.
                Assert.Empty(warTruck.PassengerZombies);
                Assert.False(Fire(catapult));
                foreach(WarTruckAbilityToggleUI toggle in combatUI.AbilitiesTogglePanel.AbilityList.Where(toggle => toggle != catapult))
                    Assert.True(Fire(toggle), toggle.EntityName + " was not fired");
                Assert.True(game.RunUntil(() => warTruck.PassengerZombies.Count > 0), "no zombie boarded the war truck");
                game.RunSeconds(0.5f);
                Assert.True(Fire(catapult));
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void CatapultFiredTwiceAtOneSpotReleasesBothShotsZombiesAtTheFirstImpact() {
            using(GameRun game = new GameRun()) {
                WorldEngine engine = StartOldFarm(game);
                WarTruck warTruck = engine.World.GetWarTruck();
                WarTruckAbilityToggleUI catapult = GameRun.Get<CombatUIManager>().AbilitiesTogglePanel.AbilityList[2];
                WarTruckAbility ability = warTruck.Abilities[catapult.EntityName];
                Vec2 corner = engine.GetBuildingMinPoint();
                Vector3 target = new Vector3(corner.x + 4f, 0f, corner.y + 28f);
                Drop(CombatTests.InBase(5f, 3f));
                // A zombie boards at the corner; a tap up the west side drives the truck to
                // where another one wanders, 29 units from the target.
                Assert.True(game.RunUntil(() => warTruck.PassengerZombies.Count > 0), "no zombie boarded the war truck");
                List<Pawn> catapulted = warTruck.PassengerZombies.ToList();
                Drop(new Vector3(corner.x - 4f, 0f, corner.y + 56f), true);
                Assert.True(game.RunUntil(warTruck.WarTruckController.Arrived), "the war truck did not get there");
                // While the other zombie comes to it, the catapult fires at the target. Past the
                // reload, that zombie boards (the catapult's slot lights up again), and the
                // catapult fires at the same target while the first shot still flies.
                game.RunSeconds(1f);
                catapult.OnClick(true);
                Drop(target);
                game.RunSeconds(1.2f);
                Assert.True(game.RunUntil(() => !catapult.ToggleColorScaler.IsTurnedOn), "no second zombie boarded");
                catapulted.AddRange(warTruck.PassengerZombies);
                Assert.NotEmpty(ability.GetCatapultedZombies());
                catapult.OnClick(true);
                Drop(target);
                // Both shots were taken (the cost rose twice), and every zombie has landed.
                Assert.Equal(ability.CostBValue + 2 * ability.CostAValue, ability.GetCost());
                game.RunSeconds(5f);
                Assert.Empty(ability.GetCatapultedZombies());
                Assert.All(catapulted, zombie => Assert.True(zombie.Visible));
                Assert.Empty(game.Faults);
            }
        }
    }
}
