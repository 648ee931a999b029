using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Obbenor.CombatTool;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using UnityEngine;
using Xunit;

namespace Obbenor.Tests.Jobs {
    // The developer tools, each through its start (the host run with the tool's name and input),
    // and the edit-mode store. The tools' runs use the data's WatchTowerLv1, a defence building.
    public class ToolTests {
        // The host started with the arguments given (after the game's data folder is the one given);
        // its exit code and what it printed.
        static (int ExitCode, string Output) Start(string dataPath, params string[] args) {
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
            foreach(string arg in args)
                start.ArgumentList.Add(arg);
            start.Environment["OBBENOR_LOCAL_SERVER"] = "1";
            start.Environment[Application.DataPathVariable] = dataPath;
            using(Process host = Process.Start(start)) {
                string output = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
                return (host.ExitCode, output);
            }
        }

        static string DataFolder() { return Path.Combine(Path.GetTempPath(), "obbenor-tool-" + Guid.NewGuid().ToString("N")); }

        [Fact]
        public void CombatTesterPrintsTheResultOfTheTestScaledByHqLevel() {
            // Two towers (400 HP) at HQ level 2 with 4 refugees each (10% a refugee) against 3 biters.
            var run = Start(DataFolder(), "combat-test", "WatchTowerLv1", "2", "BitersLv1", "3", "2", "4");

            Assert.Equal(0, run.ExitCode);
            CombatTestResult result = JsonConvert.DeserializeObject<CombatTestResult>(run.Output.Trim().Split('\n').Last());
            Assert.Equal(3, result.StartZombieCount);
            Assert.False(result.ZombiesWon);
            Assert.Equal(2, result.SurvivingEntityCount);
            Assert.Equal(2 * 400 * 1.4f, result.SurvivorMaxTotalHp, 1);
            Assert.True(result.TimeTakenSecs > 0);
        }

        [Fact]
        public void CombatTesterRunsNoTestForABuildingNotInTheData() {
            var run = Start(DataFolder(), "combat-test", "NoSuchTower", "1", "BitersLv1", "1", "1", "0");

            Assert.Equal(1, run.ExitCode);
            Assert.Contains("Could not find StructureData for NoSuchTower", run.Output);
        }

        [Fact]
        public void SimulatorLoadsTheDataFileAndPrintsTheBattlesOutcome() {
            string dataFile = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", "Data", "apo_client.json");
            var run = Start(DataFolder(), "simulate", dataFile, "WatchTowerLv1", "2", "BitersLv1", "3");

            Assert.Equal(0, run.ExitCode);
            // The simulator's logger writes to the console.
            Assert.Contains("Log: Loaded static data components: ", run.Output);
            // The combat's chance is the combat model's own: a biter may pull one tower down first.
            Assert.Matches(": the defence won, buildings left [12], zombies left 0", run.Output);
        }

        [Fact]
        public void LoadTestRunnerReplaysARecordedSessionWithEachBot() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                // A session recorded at Home: the player hires a worker from the store.
                LoadTestUtil.IsRecordingPlayTest = true;
                GameRun.Get<PurchaseManager>().PurchasePerson("WorkerList", new PaymentContent(), false);
                game.RunSeconds(1f);
                LoadTestUtil.IsRecordingPlayTest = false;
                LoadTestUtil.EndSessionRecord();
                int commands = LoadTestUtil.TestPayloads.Count;
                Assert.True(commands > 0);
                game.Close();

                var run = Start(game.DataPath, "load-test", "2");

                Assert.True(run.ExitCode == 0, run.Output);
                string[] bots = run.Output.Split('\n').Where(line => line.Contains("Bot")).ToArray();
                Assert.Equal(2, bots.Count(bot => bot.EndsWith(" is finished")));
                // The status: each bot sent every command, with no errors.
                Assert.Equal(2, bots.Count(bot => bot.Contains(commands + "/" + commands) && bot.Contains("  0</color>")));
                // Each bot signed in as a player of its own, whose name was set.
                Assert.Equal(2, game.Server.Answered("/user/setname/1").Count);
                Assert.DoesNotContain("Communication error with server.", run.Output);
            }
        }

        [Fact]
        public void EditModeStoreOpensFromTheStoreButtonAndPlacesABuilding() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                int supply = GameRun.UserData.Supply;
                GameRun.Get<SimulationManager>().SetGlobalEditMode(true);
                StoreUIManager store = GameRun.Get<StoreUIManager>();

                // The HUD's store button; in edit mode the edit-mode store opens with every item.
                store.OpenStoreUI();
                Assert.True(store.EditorStoreUI.StoreUICanvas.activeSelf);
                EditorStoreButton farm = store.EditorStoreUI.ItemListContainer.GetComponentsInChildren<EditorStoreButton>().First(button => button.ItemName == "FarmLv1");
                Assert.Contains(DataUtil.GetDisplayName("FarmLv1"), farm.DescriptionText.text);
                farm.OnClick();
                HomeSiteManager homeSite = GameRun.Get<HomeSiteManager>();
                Assert.True(homeSite.IsStorePreview);
                Assert.False(store.EditorStoreUI.StoreUICanvas.activeSelf);
                homeSite.SelectedGameObject.GetComponent<StoreBuildingPreview>().Accept();
                game.RunSeconds(1f);

                // In edit mode the building is placed without payment.
                Assert.Single(GameRun.UserData.Buildings, building => building.ObjectName == "FarmLv1" && building.Id != "FarmLv1_2");
                Assert.Equal(supply, GameRun.UserData.Supply);
                Assert.Empty(game.Faults);
            }
        }
    }
}
