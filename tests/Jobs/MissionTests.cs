using System.Linq;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using Obbenor.Game.World;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;

namespace Obbenor.Tests.Jobs {
    // Missions from the scout camp: the mission list, a scout dragged onto the mission and sent, the
    // mission's time or a skip, its reward (from the reward table for a level-3 scout on the level-3
    // mission); the instant start; a cancel; a start with too few people.
    public class MissionTests {
        const string Mission = "ScoutMission1";
        const string ScoutCamp = "ScoutCampLv1_6";
        const string Scout = "Survivor4";
        const int MissionCost = 100;
        const int CompleteMissionAchievement = 4;

        static MissionScreenUI Screen { get { return GameRun.Get<MissionUIManager>().MissionScreen; } }

        // Home for a new player who has taken in the station's first three refugees and, unless
        // only those, one more (a mission leaves more than the minimum at home).
        static UserDataModel StartUpWithPeople(GameRun game, bool oneMore = true) {
            game.StartUpToHome();
            UserDataModel user = GameRun.UserData;
            UserRefugeeManager refugees = GameRun.Get<UserRefugeeManager>();
            refugees.AcceptAllRefugee(user, user.RefugeeArrivals[0].StationId);
            if(oneMore)
                refugees.AcceptRefugeeNotInStation(user, Scout);
            return user;
        }

        // The mission list's entries, in the data's order.
        static MissionEntryUI[] Entries() {
            return GameRun.Get<MissionUIManager>().MissionListTransform.GetComponentsInChildren<MissionEntryUI>();
        }

        // The scout camp's mission button, then the list's entry of the mission (the first one
        // unless another is given).
        static MissionScreenUI OpenMission(GameRun game, int entry = 0) {
            game.Tap(ScoutCamp).OnMissionClick();
            Entries()[entry].OnMissionEntryClicked();
            return Screen;
        }

        // The mission screen's empty scout slot opens the people list; the scout's entry there is
        // dragged up onto the slot.
        static void DragScoutOntoTheMission(MissionScreenUI screen, string scout) {
            screen.ScoutSlot.PointerClick(new PointerEventData(null));
            PeopleAssignmentEntry entry = GameRun.Get<PeopleManagementManager>().PeopleListObject.GetComponentsInChildren<PeopleAssignmentEntry>().Single(e => e.PeopleName == scout);
            Vector2 slot = GameRun.Get<HomeSiteManager>().UICamera.WorldToScreenPoint(screen.ScoutSlot.rectTransform.position);
            PointerEventData pointer = new PointerEventData(null) { pressPosition = slot - new Vector2(0f, 100f), position = slot, dragging = true };
            entry.BeginDrag(pointer);
            entry.Drag(pointer);
            entry.EndDrag(pointer);
        }

        [Fact]
        public void ScoutCampsMissionButtonOpensTheListAndTheMission() {
            using(GameRun game = new GameRun()) {
                StartUpWithPeople(game);
                MissionUIManager missions = GameRun.Get<MissionUIManager>();
                game.Tap(ScoutCamp).OnMissionClick();
                Assert.True(missions.IsOpened());
                Assert.Equal(new[] { "Scout the Road", "Scout the Town" }, Entries().Select(e => e.MissionNameText.text));
                MissionEntryUI entry = Entries()[0];
                Assert.Equal(MissionCost.ToString("n0"), entry.RequireCostText.text);

                entry.OnMissionEntryClicked();
                MissionScreenUI screen = Screen;
                Assert.True(screen.IsOpened());
                Assert.Equal("Send a survivor to scout the road.", screen.MissionStoryText.text);

                // Back closes the mission, then the list; the site takes input again.
                missions.CloseMissionUI();
                missions.CloseMissionUI();
                Assert.False(missions.IsOpened());
                Assert.Equal(0, GameRun.Get<HomeSiteManager>().InputManager.BlockWorldInput);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void ScoutDraggedOntoTheMissionGoesAndAfterItsTimeARewardRefugeeArrives() {
            using(GameRun game = new GameRun()) {
                UserDataModel user = StartUpWithPeople(game);
                MissionScreenUI screen = OpenMission(game);
                DragScoutOntoTheMission(screen, Scout);
                Assert.Equal(Scout, screen.GetDeployedScoutName());
                screen.OnStartMissionClick();
                Assert.Equal(1000 - MissionCost, user.Supply);
                Assert.Equal(Scout, user.ActiveMission.ScoutName);
                TimerEvent timer = GameRun.Get<TimerManager>().GetMissionTimer(user);
                Assert.Equal(Mission, timer.TargetOfEvent);
                Assert.True(game.RunUntil(() => game.Server.Answered("/g4d/v1.0/mission/start").Count == 1));
                Assert.Equal(Scout, (string)game.Server.Answered("/g4d/v1.0/mission/start")[0]["RefugeeEntity"]);

                // The mission's time passes; the reward is fetched.
                GameRun.PassTime((timer.ExpirationTime - timer.StartTime).TotalSeconds);
                Assert.True(game.RunUntil(() => user.ActiveMission.RewardPersonName != null));
                string reward = user.ActiveMission.RewardPersonName;

                // The camp's quick button opens the mission; its reward button: the server
                // confirms, the refugee waits in the station.
                game.Tap(ScoutCamp).OnQuickButtonClicked();
                Assert.True(Screen.IsOpened());
                Screen.OnGetRewardClick();
                Assert.True(game.RunUntil(() => user.ActiveMission == null));
                Assert.Contains(reward, user.RefugeeArrivals[0].CurrentInhabitants);
                Assert.Null(GameRun.Get<TimerManager>().GetMissionTimer(user));
                Assert.Single(game.Server.Answered("/g4d/v1.0/mission/complete"));
                // The first step of the completed missions achievement.
                Assert.Equal(1, GameRun.Get<AchievementManager>().GetAchievementUserData(user, CompleteMissionAchievement).AchievedScore);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void LevelThreeScoutOnTheLevelThreeMissionBringsARefugeeOfTheRewardTable() {
            using(GameRun game = new GameRun()) {
                UserDataModel user = StartUpWithPeople(game, false);
                // A level-3 survivor, as a refugee pack brings one (the bronze pack's juniors reach
                // level 5 at headquarters level 1).
                string scout = RefugeeStringId.EncodeRefugeeData(3, GradeEnum.Junior, PeopleAbilityCategory.Attack, 1);
                GameRun.Get<UserRefugeeManager>().AcceptRefugeeNotInStation(user, scout);
                MissionScreenUI screen = OpenMission(game, 1);
                DragScoutOntoTheMission(screen, scout);
                screen.OnStartMissionClick();
                Assert.Equal("ScoutMission2", user.ActiveMission.MissionEntity);

                // The mission's time passes; the camp's quick button, then its reward button.
                TimerEvent timer = GameRun.Get<TimerManager>().GetMissionTimer(user);
                GameRun.PassTime((timer.ExpirationTime - timer.StartTime).TotalSeconds);
                Assert.True(game.RunUntil(() => user.ActiveMission.RewardPersonName != null));
                string reward = user.ActiveMission.RewardPersonName;
                game.Tap(ScoutCamp).OnQuickButtonClicked();
                Screen.OnGetRewardClick();
                Assert.True(game.RunUntil(() => user.ActiveMission == null));
                Assert.Contains(reward, user.RefugeeArrivals[0].CurrentInhabitants);
                // A production refugee of the scout's level from the data's list, not the fallback.
                Assert.NotEqual("Jeff", reward);
                RefugeeData rewarded = GameRun.Get<UserRefugeeManager>().GetAllRefugeeData().Single(refugee => refugee.DataName == reward);
                Assert.Equal(PeopleAbilityCategory.Production, rewarded.AbilityCategory);
                Assert.Equal(3, rewarded.Level);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void MissionSkippedWithDiamondsEndsAtOnceForItsShownCost() {
            using(GameRun game = new GameRun()) {
                UserDataModel user = StartUpWithPeople(game);
                MissionScreenUI screen = OpenMission(game);
                DragScoutOntoTheMission(screen, Scout);
                screen.OnStartMissionClick();
                game.RunSeconds(1f);

                game.Tap(ScoutCamp).OnQuickButtonClicked();
                int diamonds = user.Diamond;
                int shown = int.Parse(Screen.SkipAmountText.text);
                Screen.OnSkipMissionClick();
                game.ConfirmAlert();
                Assert.Equal(diamonds - shown, user.Diamond);
                Assert.True(game.RunUntil(() => user.ActiveMission.RewardPersonName != null));
                Assert.True(user.ActiveMission.IsComplete);
                Assert.Single(game.Server.Answered("/sirm/v1.0/mission/getreward"));
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void InstantStartCostsWhatTheReadyScreenShows() {
            using(GameRun game = new GameRun()) {
                UserDataModel user = StartUpWithPeople(game);
                MissionScreenUI screen = OpenMission(game);
                DragScoutOntoTheMission(screen, Scout);
                int diamonds = user.Diamond;
                int shown = int.Parse(screen.InstantCostText.text);

                screen.OnInstantCompleteMissionClick();
                game.ConfirmAlert();
                Assert.Equal(diamonds - shown, user.Diamond);
                Assert.Equal(1000, user.Supply);
                Assert.True(game.RunUntil(() => user.ActiveMission.RewardPersonName != null));
                Assert.True(user.ActiveMission.IsComplete);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void StartWithOnlyTheMinimumOfPeopleIsRefusedBeforePaying() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel user = GameRun.UserData;
                // With the guide refugee, two arrivals make the minimum number of people.
                RefugeeArrivalData station = user.RefugeeArrivals[0];
                for(int i = 0; i < 2; i++)
                    GameRun.Get<UserRefugeeManager>().AcceptRefugee(user, station.CurrentInhabitants[0], station.StationId);
                MissionScreenUI screen = OpenMission(game);
                DragScoutOntoTheMission(screen, user.Refugees[0]);

                screen.OnStartMissionClick();
                game.RunSeconds(1f);
                Assert.Equal(1000, user.Supply);
                Assert.Null(user.ActiveMission);
                Assert.Empty(game.Server.Answered("/g4d/v1.0/mission/start"));
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void CancelledMissionEndsAndRefundsHalfItsCost() {
            using(GameRun game = new GameRun()) {
                UserDataModel user = StartUpWithPeople(game);
                MissionScreenUI screen = OpenMission(game);
                DragScoutOntoTheMission(screen, Scout);
                screen.OnStartMissionClick();
                game.RunSeconds(1f);

                // The scout camp's cancel button, confirmed.
                game.Tap(ScoutCamp).OnCancelButtonClick();
                game.ConfirmAlert();
                Assert.Null(user.ActiveMission);
                Assert.Null(GameRun.Get<TimerManager>().GetMissionTimer(user));
                Assert.Equal(1000 - MissionCost / 2, user.Supply);
                Assert.True(game.RunUntil(() => game.Server.Answered("/g4d/v1.0/mission/cancel").Count == 1));
                Assert.Empty(game.Faults);
            }
        }
    }
}
