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

namespace Obbenor.Tests.Jobs {
    // Combat: a PvE stage from the world map, a PvP match and its replay.
    public class CombatTests {
        const string Stage = "Old_Farm";

        internal static WorldEngine Engine { get { return GameRun.Get<WorldEngine>(); } }

        // The Mission scene has built its world and the engine waits for the attack or runs.
        internal static bool InMission() {
            return SceneManager.GetActiveScene().name == "Mission" && Engine.Mode == WorldEngine.SimMode.Combat
                && (Engine.GameState == WorldEngine.EngineState.Waiting || Engine.GameState == WorldEngine.EngineState.Running);
        }

        // The world map opened from Home, on the stage's marker.
        internal static CampaignStageView OpenStage(GameRun game) {
            WorldMapManager worldMap = GameRun.Get<WorldMapManager>();
            worldMap.OpenWorldMap();
            Assert.True(game.RunUntil(worldMap.IsOpened), "the world map did not open");
            CampaignStageView stage = worldMap.WorldMapIndicator.CampaignList.Single(s => s.StageName == Stage);
            stage.BroadcastSelecting();
            return stage;
        }

        // The combat UI's drop of the selected truck slot on the ground: the drag's end raycasts the
        // ground (the stand-in's physics hits nothing) and hands the hit point on.
        internal static void Drop(Vector3 groundPoint) {
            typeof(CombatUIManager).GetMethod("HandleLocationChosen", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(GameRun.Get<CombatUIManager>(), new object[] { groundPoint, false });
        }

        // The ground point the given units east and north of the attacked base's building area's
        // corner (inside its walls).
        internal static Vector3 InBase(float east, float north) {
            Vec2 corner = Engine.GetBuildingMinPoint();
            return new Vector3(corner.x + east, 0f, corner.y + north);
        }

        // Waits for the stage's combat with its chance fixed, as a replay fixes it: on the
        // watchtower's chance the dropped zombies can die first, and a PvE stage then waits for the
        // war truck's abilities (it has no time limit).
        internal static void StageLoads(GameRun game) {
            GameRun.Get<CombatModel>().RandomSeed = 1;
            Assert.True(game.RunUntil(InMission), "the stage did not load");
        }

        // Runs the combat to its end and past the score's stars, accepting the reward refugee when
        // the stage gives one, until the result screen shows.
        internal static void RunCombatToResult(GameRun game) {
            CombatUIManager combatUI = GameRun.Get<CombatUIManager>();
            Assert.True(game.RunUntil(() => Engine.GameState == WorldEngine.EngineState.Finished), "the combat did not end");
            Assert.True(game.RunUntil(() => combatUI.ResultUI.ResultUIObject.activeSelf || combatUI.RefugeeRewardUI.PeopleInfoUIObject.activeSelf), "no result");
            if(combatUI.RefugeeRewardUI.PeopleInfoUIObject.activeSelf)
                combatUI.RefugeeRewardUI.OnAcceptButtonClick();
            Assert.True(game.RunUntil(() => combatUI.ResultUI.ResultUIObject.activeSelf), "no result screen");
        }

        // The world as the combat left it: each structure's health, each pawn left and its health.
        internal static string WorldState() {
            List<string> state = Engine.World.GetAllStructures().Select(s => s.Name + "@" + s.Position + ":" + s.Health).ToList();
            for(IEnumerator<Pawn> pawns = Engine.World.GetPawns(); pawns.MoveNext();)
                state.Add(pawns.Current.Name + ":" + pawns.Current.Health);
            return string.Join(" ", state);
        }

        [Fact]
        public void PveStageIsPlayedToItsEndAndTheResultIsRegistered() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                int supply = GameRun.UserData.Supply;
                OpenStage(game).StartStage();
                StageLoads(game);
                Assert.DoesNotContain(Engine.World.GetAllStructures(), structure => structure.IsDisabled());

                // The first truck's slot is selected; it is dropped inside the base.
                Drop(InBase(5f, 3f));
                RunCombatToResult(game);
                BattleLogRecord battleLog = Engine.ActiveBattleLog;
                CompletionRecord completion = GameRun.UserData.Completions.Single(c => c.StageName == Stage);
                Assert.True(battleLog.Score > 0);
                Assert.Equal(battleLog.Score, completion.HighestScore);
                Assert.NotEmpty(completion.StoragePlunderedRecords);
                Assert.Equal(supply + battleLog.SupplyPlundered, GameRun.UserData.Supply);
                GameRun.Get<CombatUIManager>().ResultUI.LeaveMission();
                Assert.True(game.RunUntil(GameRun.HomeHoldsTheBuildings), "not back home");

                // The only truck came back empty: neither the stage nor a scout starts.
                int gas = GameRun.UserData.Gas;
                OpenStage(game).StartStage();
                GameRun.Get<WorldMapManager>().PreviewRandomOpponent();
                game.RunSeconds(2f);
                Assert.False(GameRun.Get<SceneNavigationManager>().IsLoadingScene());
                Assert.Equal("Home", SceneManager.GetActiveScene().name);
                Assert.Equal(gas, GameRun.UserData.Gas);
                Assert.Empty(game.Faults);
            }
        }

        // Another scene asked for while the stage's scene is still on its way is the one loaded.
        [Fact]
        public void SceneAskedForWhileTheStageLoadsReplacesIt() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                SceneNavigationManager navigation = GameRun.Get<SceneNavigationManager>();
                OpenStage(game).StartStage();
                Assert.True(game.RunUntil(navigation.IsLoadingScene), "the stage did not start");
                navigation.LoadScene(Obbenor.Game.UI.Scene.Home);
                game.RunSeconds(3f);
                Assert.Equal("Home", SceneManager.GetActiveScene().name);
                Assert.True(game.RunUntil(GameRun.HomeHoldsTheBuildings), "not back home");
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void PveStageEndedJustAfterTheDropCountsTheTruckAndItsRetryAsksForTheRefill() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                OpenStage(game).StartStage();
                StageLoads(game);

                // The battle ended from its button two seconds after the truck's drop: the result
                // lists the truck's zombies as spent, and the retry asks for their refill.
                Drop(InBase(5f, 3f));
                game.RunSeconds(2f);
                GameRun.Get<CombatUIManager>().OnEndCombat();
                game.ConfirmAlert();
                RunCombatToResult(game);
                CombatResultScreenUI result = GameRun.Get<CombatUIManager>().ResultUI;
                Assert.NotEmpty(Engine.ActiveBattleLog.DeployedUnits);
                Assert.NotEqual(0, result.ExpendedZombieUI.ExpendedZombieListTransform.childCount);
                result.RetryPvE();
                Assert.True(Object.FindObjectOfType<AlertPopup>().CostObject.activeSelf);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void PvpMatchEndsWithABattleLogWhoseReplayPlaysTheSameOutcome() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                int gas = GameRun.UserData.Gas;
                int scoutCost = GameRun.Get<CurrencyManager>().GetScoutCost(GameRun.UserData).Amount;
                GameRun.Get<WorldMapManager>().PreviewRandomOpponent();
                CombatModel combatModel = GameRun.Get<CombatModel>();
                Assert.True(game.RunUntil(InMission), "no opponent to preview");
                Assert.True(combatModel.IsPvp());
                Assert.Equal(gas - scoutCost, GameRun.UserData.Gas);

                // The first drop starts the match; it runs until its time is up.
                Drop(InBase(7f, 3f));
                RunCombatToResult(game);
                BattleLogRecord battleLog = GameRun.UserData.BattleLog.First();
                Assert.Equal(combatModel.DefenderData.Name, battleLog.OpponentUserName);
                Assert.NotEmpty(battleLog.DeployedUnits);
                Assert.True(game.RunUntil(() => battleLog.ReplayAvailable), "no battle log id came back");
                Assert.False(string.IsNullOrEmpty(battleLog.BattleLogId));
                string endState = WorldState();
                GameRun.Get<CombatUIManager>().ResultUI.LeaveMission();
                Assert.True(game.RunUntil(GameRun.HomeHoldsTheBuildings), "not back home");

                // The battle log's newest entry is replayed: the same inputs and seed give the same end.
                BattleLogManager battleLogs = GameRun.Get<BattleLogManager>();
                battleLogs.DisplayUI();
                battleLogs.OnReplay();
                Assert.True(game.RunUntil(() => InMission() && combatModel.IsReplay), "the replay did not load");
                ReplayResultScreenUI replayResult = GameRun.Get<CombatUIManager>().ReplayUIManager.ReplayResultScreen;
                Assert.True(game.RunUntil(() => replayResult.ResultUIObject.activeSelf), "the replay did not end");
                Assert.Equal(endState, WorldState());
                Assert.Equal(battleLog.Score, Engine.ActiveBattleLog.Score);
                Assert.Equal(battleLog.BuildingsDestroyedPct, Engine.ActiveBattleLog.BuildingsDestroyedPct);
                Assert.Empty(game.Faults);
            }
        }
    }
}
