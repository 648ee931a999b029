using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Network;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using Obbenor.Game.World;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Obbenor.Tests.Jobs {
    // Combat's other side: a zombie's skill and its replay, a defence building fighting back, the
    // battle log's opponents, being attacked from another device and taking revenge.
    public class CombatDefenceTests {
        static WorldEngine Engine { get { return CombatTests.Engine; } }

        // The game closed, then started on the device whose data folder is given.
        internal static void StartOn(GameRun game, string dataPath) {
            game.Close();
            Environment.SetEnvironmentVariable(Application.DataPathVariable, dataPath);
            game.StartUpToHome();
        }

        // The quarantine station UI's accept, for each refugee waiting there: the base has people.
        internal static void TakeInTheWaitingRefugees() {
            foreach(RefugeeArrivalData station in GameRun.UserData.RefugeeArrivals)
                foreach(string refugee in station.CurrentInhabitants.ToList())
                    GameRun.Get<UserRefugeeManager>().AcceptRefugee(GameRun.UserData, refugee, station.StationId);
        }

        internal static string OtherDevice(GameRun game) { return Path.Combine(game.DataPath, "other-device"); }

        // The player scouts from Home (another device's player, where one exists) and drops the
        // first truck, which starts the match.
        static void Attack(GameRun game) {
            GameRun.Get<WorldMapManager>().PreviewRandomOpponent();
            Assert.True(game.RunUntil(CombatTests.InMission), "no opponent to preview");
            CombatTests.Drop(CombatTests.InBase(7f, 3f));
        }

        [Fact]
        public void DroppedTrucksZombiesUseTheirSkillAndTheReplayEndsAlike() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                Attack(game);

                // The truck has let its zombies out: the slot's skill button is usable and tapped.
                ZombieSpawnToggleUI slot = GameRun.Get<CombatUIManager>().SpawnTogglePanel.ZombieList[0];
                Assert.True(game.RunUntil(() => slot.SkillButton.interactable), "the skill did not become usable");
                slot.OnPointerDown();
                slot.OnPointerUp();
                slot.OnSkillButtonClick();
                Assert.True(Engine.ZombieManager.GetIsSkillUsed(slot.TruckId));
                Assert.False(slot.SkillButton.interactable);
                CombatTests.RunCombatToResult(game);
                BattleLogRecord battleLog = GameRun.UserData.BattleLog.First();
                Assert.True(game.RunUntil(() => battleLog.ReplayAvailable), "no battle log id came back");
                string endState = CombatTests.WorldState();
                GameRun.Get<CombatUIManager>().ResultUI.LeaveMission();
                Assert.True(game.RunUntil(GameRun.HomeHoldsTheBuildings), "not back home");

                // The replay plays the recorded skill once, as the battle did.
                BattleLogManager battleLogs = GameRun.Get<BattleLogManager>();
                battleLogs.DisplayUI();
                battleLogs.OnReplay();
                Assert.True(game.RunUntil(() => CombatTests.InMission() && GameRun.Get<CombatModel>().IsReplay), "the replay did not load");
                ReplayResultScreenUI replayResult = GameRun.Get<CombatUIManager>().ReplayUIManager.ReplayResultScreen;
                Assert.True(game.RunUntil(() => replayResult.ResultUIObject.activeSelf), "the replay did not end");
                Assert.Equal(endState, CombatTests.WorldState());
                Assert.Equal(battleLog.Score, Engine.ActiveBattleLog.Score);
                Assert.Equal(battleLog.BuildingsDestroyedPct, Engine.ActiveBattleLog.BuildingsDestroyedPct);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void DefenceBuildingBoughtInTheStoreFiresAtItsAttackers() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                TakeInTheWaitingRefugees();
                // A worker (free) builds; the store's defence tab, the tower's button, the preview accepted.
                GameRun.Get<PurchaseManager>().PurchasePerson("WorkerList", new PaymentContent(), false);
                GameRun.StoreItem(StoreData.StoreCategory.Defence, "WatchTowerLv1").OnButtonClick();
                GameRun.Get<HomeSiteManager>().SelectedGameObject.GetComponent<StoreBuildingPreview>().Accept();
                Assert.True(game.RunUntil(() => game.Server.Answered("/building/buy/1").Count > 0), "the purchase was not sent");
                string towerId = GameRun.UserData.Buildings.Single(building => building.ObjectName == "WatchTowerLv1").Id;

                // Another device's player attacks this base: the tower shoots at the zombies.
                StartOn(game, OtherDevice(game));
                Attack(game);
                int shots = 0;
                Engine.World.GetAllStructures().Single(structure => structure.Id == towerId).DefenceWeapon.OnDamage += damage => shots++;
                Assert.True(game.RunUntil(() => shots > 0), "the tower did not fire");
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void AttackedPlayerFindsTheDefenceAndTheAttackerInItsBattleLogAndTakesRevenge() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                TakeInTheWaitingRefugees();
                string firstDevice = game.DataPath;
                int supply = GameRun.UserData.Supply, gas = GameRun.UserData.Gas;
                // Another device's player, named Zed, attacks this base to the end.
                StartOn(game, OtherDevice(game));
                PlayerTests.Rename("Zed");
                Assert.True(game.RunUntil(() => GameRun.UserData.Name == "Zed"));
                Attack(game);
                CombatTests.RunCombatToResult(game);
                BattleLogRecord attack = GameRun.UserData.BattleLog.First();
                Assert.True(game.RunUntil(() => attack.ReplayAvailable), "no battle log id came back");
                GameRun.Get<CombatUIManager>().ResultUI.LeaveMission();
                Assert.True(game.RunUntil(GameRun.HomeHoldsTheBuildings), "not back home");

                // The attacked player signs in: the defence, with the attacker's replay; its info shows the attacker.
                StartOn(game, firstDevice);
                BattleLogRecord defence = Assert.Single(GameRun.UserData.BattleLog);
                Assert.Equal("Zed", defence.AttackerName);
                Assert.Equal(attack.BattleLogId, defence.BattleLogId);
                // It shows the loot the attacker took; the storages' part came out of the stock.
                Assert.True(attack.SupplyPlundered > 0 && attack.GasPlundered > 0);
                Assert.Equal((attack.SupplyPlundered, attack.GasPlundered), (defence.SupplyPlundered, defence.GasPlundered));
                JToken[] storages = game.Server.Answered("/combat/end_pvp_combat/1").Single()["PlunderResults"].Where(taken => !(bool)taken["IsGenerateBuilding"]).ToArray();
                Assert.Equal(supply - storages.Sum(taken => (int)taken["SupplyTaken"]), GameRun.UserData.Supply);
                Assert.Equal(gas - storages.Sum(taken => (int)taken["GasTaken"]), GameRun.UserData.Gas);
                BattleLogManager battleLogs = GameRun.Get<BattleLogManager>();
                battleLogs.DisplayUI();
                Assert.True(battleLogs.ReplayButtonObject.activeSelf);
                battleLogs.OnInfoButtonClicked();
                PlayerInfoUIManager playerInfo = GameRun.Get<PlayerInfoUIManager>();
                Assert.True(game.RunUntil(() => playerInfo.UserNameText.text == "Zed"), "the info does not show the attacker");
                playerInfo.OnClose();

                // Revenge: a match against the attacker's base starts at once.
                Assert.True(battleLogs.RevengeButtonObject.activeSelf);
                battleLogs.OnRevenge();
                Assert.True(game.RunUntil(CombatTests.InMission), "the revenge did not start");
                Assert.Equal("Zed", GameRun.Get<CombatModel>().DefenderData.Name);
                Assert.True(defence.AttackHasBeenRevenged);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void PlayerSigningInWhileAnotherDeviceAttacksSeesTheUnderAttackScreen() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                TakeInTheWaitingRefugees();
                string firstDevice = game.DataPath;
                // Another device's player is in a match against this base when this player starts the game.
                StartOn(game, OtherDevice(game));
                Attack(game);
                Assert.True(game.RunUntil(() => game.Server.Answered("/combat/start_pvp_combat/1").Count > 0), "the match did not start");
                game.Close();
                Environment.SetEnvironmentVariable(Application.DataPathVariable, firstDevice);
                SceneManager.LoadScene("Loading");

                Func<LoadingManager> loading = Object.FindObjectOfType<LoadingManager>;
                Assert.True(game.RunUntil(() => loading() != null && loading().UnderAttackUI.UIObject.activeSelf), "no under-attack screen");
                Assert.Equal(SignInPlayerCommand.Result.UnderAttack, GameRun.Get<NetworkManager>().LastSignInResult);
                game.RunSeconds(5f);
                Assert.Equal("Loading", SceneManager.GetActiveScene().name);
                Assert.Empty(game.Faults);
            }
        }
    }
}
