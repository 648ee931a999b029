/*
 * Drives the game through GameRun to check how the player reaches other players: the leaderboard,
 * player info, the battle log, visiting a base and the league screen. InMission and InVisit are
 * conditions that RunUntil polls until a scene and the engine's mode agree. ScoutRival and
 * WinPvpMatch each start a PvP preview and always end back home, so a test can chain them with the
 * leaderboard or league screens. Each test starts with StartUpToHome and ends by asserting that
 * the run recorded no faults.
 */
using System.Collections.Generic;
using System.Linq;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.UI;
using Obbenor.Game.Util;
using Obbenor.Game.Unity;
using Obbenor.Game.World;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Obbenor.Tests.Jobs {
    // Other players: the leaderboard, the player info, visiting a base; the leagues.
    public class VisitTests {
        /// <summary>
        /// Looked up on each access rather than kept in a field, so a helper called after a scene
        /// load reads whatever GameRun.Get returns at that moment.
        /// </summary>
        static WorldEngine Engine { get { return GameRun.Get<WorldEngine>(); } }

        static bool InMission() {
            // True both while the combat waits for its first drop and while it runs, so a caller
            // can act as soon as the preview has loaded.
            return SceneManager.GetActiveScene().name == "Mission" && Engine.Mode == WorldEngine.SimMode.Combat
                && (Engine.GameState == WorldEngine.EngineState.Waiting || Engine.GameState == WorldEngine.EngineState.Running);
        }

        // The Visit scene holds a body for each of the visited player's buildings.
        static bool InVisit() {
            // World is checked before the last clause because Body dereferences it. The last
            // clause calls Body for each building, so this stays false until every building of the
            // visited player has a body.
            return SceneManager.GetActiveScene().name == "Visit" && Engine.Mode == WorldEngine.SimMode.Visit && Engine.World != null
                && GameRun.Get<VisitSiteManager>().WorldCamera.IsEnableFocusIn()
                && Engine.SiteUserData.Buildings.All(building => Body(building.Id) != null);
        }

        static GameObject Body(string id) {
            // Takes the first structure whose id matches; with no such structure, or no physical
            // object for it, the method returns null.
            Structure structure = Engine.World.GetAllStructures().FirstOrDefault(s => s.Id == id);
            PhysicalObject body = structure != null ? GameRun.Get<SimulationManager>().GetPhysicalObjectForWorldObject(structure) : null;
            return body != null ? body.gameObject : null;
        }

        // A rival scouted from the world map, left before the attack: the player is back home.
        static string ScoutRival(GameRun game) {
            GameRun.Get<WorldMapManager>().PreviewRandomOpponent();
            Assert.True(game.RunUntil(InMission), "no opponent to preview");
            // The defender's name is read before the preview is left.
            string rival = GameRun.Get<CombatModel>().DefenderData.Name;
            // Ends the preview before any drop, so no attack is made.
            GameRun.Get<CombatUIManager>().OnEndCombat();
            Assert.True(game.RunUntil(GameRun.HomeHoldsTheBuildings), "not back home");
            return rival;
        }

        // The leaderboard opened from Home, on its global tab: its rows once they have come.
        static List<LeaderboardEntry> OpenLeaderboard(GameRun game) {
            LeaderboardUIManager leaderboard = GameRun.Get<LeaderboardUIManager>();
            leaderboard.DisplayUI();
            LeaderboardScrollRect list = leaderboard.GlobalContainer.ScrollRect;
            Assert.True(game.RunUntil(() => list.GetCellForIndex(0) != null), "no leaderboard rows");
            // Scans at most 100 cells and stops at the first null one. With two players, cells 0
            // and 1 exist and cell 2 is null, so two rows come back. Cast throws if a cell is not
            // a LeaderboardEntry.
            return Enumerable.Range(0, 100).Select(list.GetCellForIndex).TakeWhile(cell => cell != null).Cast<LeaderboardEntry>().ToList();
        }

        static LeaderboardEntry Row(List<LeaderboardEntry> rows, string name) {
            // Single throws when no row or more than one row shows the name, so a duplicated or
            // missing name fails the test here.
            return rows.Single(row => row.UserNameText.text == name);
        }

        // The player taps the building on the visited site: the input's raycast hits its body's
        // collider.
        static void Tap(GameObject body) {
            RaycastHit hit = new RaycastHit { collider = body.GetComponent<Collider>(), point = body.transform.position, distance = 1f };
            // A one-element hit array stands for a tap on that building; an empty array stands for
            // a tap on open ground.
            GameRun.Get<SimulationManager>().OnSimulationInput(new[] { hit });
        }

        // The first truck dropped on the ground of a PvP match, which then runs to its result
        // screen; back home from it.
        static BattleLogRecord WinPvpMatch(GameRun game) {
            GameRun.Get<WorldMapManager>().PreviewRandomOpponent();
            Assert.True(game.RunUntil(InMission), "no opponent to preview");
            CombatTests.Drop(CombatTests.InBase(7f, 3f));
            CombatUIManager combatUI = GameRun.Get<CombatUIManager>();
            Assert.True(game.RunUntil(() => combatUI.ResultUI.ResultUIObject.activeSelf), "no result screen");
            // The first record in the log is taken as this match's record.
            BattleLogRecord battleLog = GameRun.UserData.BattleLog.First();
            // Waits until the record's replay is available, which the assert message ties to the
            // battle log id coming back.
            Assert.True(game.RunUntil(() => battleLog.ReplayAvailable), "no battle log id came back");
            combatUI.ResultUI.LeaveMission();
            Assert.True(game.RunUntil(GameRun.HomeHoldsTheBuildings), "not back home");
            return battleLog;
        }

        [Fact]
        public void LeaderboardListsThePlayersByTrophiesAndARivalsBaseIsVisitedFromIt() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                string rival = ScoutRival(game);
                List<LeaderboardEntry> rows = OpenLeaderboard(game);
                // One row is the player's own and the other is the rival's, who was scouted just
                // before.
                Assert.Equal(2, rows.Count);
                Assert.Contains(rows, row => row.UserNameText.text == GameRun.UserData.Name);
                List<int> trophies = rows.Select(row => int.Parse(row.TrophyText.text)).ToList();
                // int.Parse throws on a non-numeric trophy text. The sequence must already be
                // ordered from most trophies to fewest.
                Assert.Equal(trophies.OrderByDescending(trophy => trophy), trophies);

                // The rival's row opens its info; its visit button loads its base.
                Row(rows, rival).OnInfoButtonClicked();
                PlayerInfoUIManager playerInfo = GameRun.Get<PlayerInfoUIManager>();
                // Player info fills in after a request, so the test polls for the rival's name
                // instead of reading it at once.
                Assert.True(game.RunUntil(() => playerInfo.UserNameText.text == rival), "no player info");
                Assert.True(playerInfo.VisitButtonObject.activeSelf);
                playerInfo.OnVisitButtonClicked();
                Assert.True(game.RunUntil(InVisit), "the visit did not load");
                Assert.Equal(rival, Engine.SiteUserData.Name);

                // A building tapped there is selected and its info shown.
                StructureUserData farm = Engine.SiteUserData.Buildings.First(building => building.ObjectName == "FarmLv1");
                Tap(Body(farm.Id));
                // Gives the selection and the popup a second to appear before they are checked.
                game.RunSeconds(1f);
                Assert.Equal(farm.Id, GameRun.Get<VisitSiteManager>().SelectedStructure.Id);
                BuildingInfoPopupManager buildingInfo = GameRun.Get<BuildingInfoPopupManager>();
                Assert.True(buildingInfo.PopupUIObject.activeSelf);
                Assert.Equal(farm.Id, buildingInfo.BuildingId);
                VisitStatusIndicator indicator = Body(farm.Id).GetComponent<VisitStatusIndicator>();
                Assert.True(indicator.NormalCanvas.activeSelf);
                Assert.Contains(DataUtil.GetDisplayName("FarmLv1"), indicator.BuildingNameText.text);
                // A tap on open ground closes it.
                GameRun.Get<SimulationManager>().OnSimulationInput(new RaycastHit[0]);
                game.RunSeconds(0.5f);
                Assert.False(buildingInfo.PopupUIObject.activeSelf);

                GameRun.Get<VisitUIManager>().ReturnHome();
                Assert.True(game.RunUntil(GameRun.HomeHoldsTheBuildings), "not back home");
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void RenamedPlayerIsFoundUnderTheNewNameNotTheOld() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                List<LeaderboardEntry> rows = OpenLeaderboard(game);
                // The row under the default name is kept from before the rename, so its info
                // request is made with the old name.
                LeaderboardEntry own = Row(rows, "Survivor");
                // The friend tab hides the global list.
                LeaderboardUIManager leaderboard = GameRun.Get<LeaderboardUIManager>();
                leaderboard.FriendLeaderboardTap.isOn = true;
                // Switching the toggle is enough to hide the global container; the popup stays
                // open until OnClosePopup.
                Assert.False(leaderboard.GlobalContainer.gameObject.activeSelf);
                leaderboard.OnClosePopup();
                GameRun.Get<HomeSiteUiManager>().OnTryToChangeName(false);
                ChangeNamePopup popup = Object.FindObjectOfType<ChangeNamePopup>();
                popup.InputNameField.text = "Zed";
                popup.OnConfirmButtonClick();
                Assert.True(game.RunUntil(() => GameRun.UserData.Name == "Zed"));

                // The row still under the old name finds no one.
                PlayerInfoUIManager playerInfo = GameRun.Get<PlayerInfoUIManager>();
                own.OnInfoButtonClicked();
                // Waits for exactly one answered player_info request, then half a second for its
                // result to reach the UI.
                Assert.True(game.RunUntil(() => game.Server.Answered("/user/player_info/1").Count == 1));
                game.RunSeconds(0.5f);
                Assert.NotEqual("Survivor", playerInfo.UserNameText.text);

                // Back home after a scouting, the leaderboard lists the new name, whose info is the
                // player's own: its zombie and its war truck's ability.
                ScoutRival(game);
                // OpenLeaderboard builds its rows again, so this list holds the renamed entry and
                // no longer the old one.
                Row(OpenLeaderboard(game), "Zed").OnInfoButtonClicked();
                playerInfo = GameRun.Get<PlayerInfoUIManager>();
                Assert.True(game.RunUntil(() => playerInfo.UserNameText.text == "Zed"), "the new name was not found");
                // The player's own info has no visit button, unlike the rival's.
                Assert.False(playerInfo.VisitButtonObject.activeSelf);
                Assert.Equal("1", playerInfo.ZombieInfoEntry.zombieEntries[0].LevelText.text);
                Assert.Equal("1", playerInfo.WarTruckInfoEntry.AbilityEntries[0].LevelText.text);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void BattleLogsOpponentIsVisitedFromItsInfo() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                WinPvpMatch(game);
                BattleLogManager battleLogs = GameRun.Get<BattleLogManager>();
                battleLogs.DisplayUI();
                // Info is opened straight from the battle log screen, with no row chosen first.
                battleLogs.OnInfoButtonClicked();
                PlayerInfoUIManager playerInfo = GameRun.Get<PlayerInfoUIManager>();
                // Any non-empty name counts as loaded, since the opponent of a random preview is
                // not known ahead of time.
                Assert.True(game.RunUntil(() => !string.IsNullOrEmpty(playerInfo.UserNameText.text)), "no player info");
                string opponent = playerInfo.UserNameText.text;
                playerInfo.OnVisitButtonClicked();
                Assert.True(game.RunUntil(InVisit), "the visit did not load");
                Assert.Equal(opponent, Engine.SiteUserData.Name);

                GameRun.Get<VisitUIManager>().ReturnHome();
                Assert.True(game.RunUntil(GameRun.HomeHoldsTheBuildings), "not back home");
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void LeagueScreenShowsTheLeaguesAndAPvpWinPaysTheLeagueBonus() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                // Unranked: the leagues' trophies, no bonus.
                LeagueUIManager leagues = GameRun.Get<LeagueUIManager>();
                leagues.DisplayUI();
                Assert.True(leagues.UIObject.activeSelf);
                // The three leagues' trophy thresholds in order, and no bonus while the player is
                // unranked.
                Assert.Equal(new[] { "0", "1000", "2000" }, leagues.LeagueEntries.Select(entry => entry.RequireTrophyText.text));
                Assert.Equal("0", leagues.BonusGasRewardText.text);
                Assert.False(leagues.CurrentLeagueIndicator.gameObject.activeSelf);
                leagues.CloseUI();

                // The win puts the player in Bronze, whose bonus for the win's stars is paid.
                int gasBeforeMatch = GameRun.UserData.Gas - GameRun.Get<CurrencyManager>().GetScoutCost(GameRun.UserData).Amount;
                BattleLogRecord battleLog = WinPvpMatch(game);
                Assert.True(battleLog.Score > 0);
                Assert.Equal("Bronze", GameRun.UserData.LeagueData.LeagueId);
                // Indexes the bonus fraction by the win's stars: a score of 3 gives 0.6 of 100,
                // which is 60. A score above 5 would throw here.
                int bonus = (int)(100 * new[] { 0f, 0.2f, 0.4f, 0.6f, 0.8f, 1f }[battleLog.Score]);
                Assert.True(bonus > 0);
                Assert.Equal(gasBeforeMatch + battleLog.GasPlundered + bonus, GameRun.UserData.Gas);

                leagues = GameRun.Get<LeagueUIManager>();
                leagues.DisplayUI();
                // The screen shows the full bonus of 100 for gas and supply, not the fraction that
                // the win's stars earned.
                Assert.Equal("100", leagues.BonusGasRewardText.text);
                Assert.Equal("100", leagues.BonusSupplyRewardText.text);
                // The current-league marker sits under the third sub-league text of the first
                // league entry.
                Assert.Equal(leagues.LeagueEntries[0].SubLeagueTexts[2].transform, leagues.CurrentLeagueIndicator.parent);
                Assert.Empty(game.Faults);
            }
        }
    }
}
