using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.UI;
using Xunit;

namespace Obbenor.Tests.Jobs {
    // Missions: a scout sent from the mission screen, the mission's time, its reward; a cancel.
    public class MissionTests {
        const string Mission = "ScoutMission1";
        const string Scout = "Survivor4";
        const int MissionCost = 100;
        const int CompleteMissionAchievement = 4;

        // Home for a new player who has taken in the station's first three refugees and one more
        // (a mission leaves more than the minimum at home), then sends that one from the mission
        // screen (scout slot, start button).
        static UserDataModel StartUpAndSendTheScout(GameRun game) {
            game.StartUpToHome();
            UserDataModel user = GameRun.UserData;
            UserRefugeeManager refugees = GameRun.Get<UserRefugeeManager>();
            refugees.AcceptAllRefugee(user, user.RefugeeArrivals[0].StationId);
            refugees.AcceptRefugeeNotInStation(user, Scout);
            MissionScreenUI screen = GameRun.Get<MissionUIManager>().MissionScreen;
            screen.DisplayScreenUI(Mission);
            screen.DeployPeople(Scout);
            screen.OnStartMissionClick();
            return user;
        }

        [Fact]
        public void ScoutGoesOnAMissionAndAfterItsTimeARewardRefugeeArrives() {
            using(GameRun game = new GameRun()) {
                UserDataModel user = StartUpAndSendTheScout(game);
                Assert.Equal(1000 - MissionCost, user.Supply);
                Assert.Equal(Scout, user.ActiveMission.ScoutName);
                TimerEvent timer = GameRun.Get<TimerManager>().GetMissionTimer(user);
                Assert.Equal(Mission, timer.TargetOfEvent);

                // The mission's time passes; the reward is fetched.
                GameRun.PassTime((timer.ExpirationTime - timer.StartTime).TotalSeconds);
                Assert.True(game.RunUntil(() => user.ActiveMission.RewardPersonName != null));
                Assert.True(user.ActiveMission.IsComplete);
                string reward = user.ActiveMission.RewardPersonName;

                // The reward button: the server confirms, the refugee waits in the station.
                GameRun.Get<MissionUIManager>().MissionScreen.OnGetRewardClick();
                Assert.True(game.RunUntil(() => user.ActiveMission == null));
                Assert.Contains(reward, user.RefugeeArrivals[0].CurrentInhabitants);
                Assert.Null(GameRun.Get<TimerManager>().GetMissionTimer(user));
                // The first step of the completed missions achievement.
                Assert.Equal(1, GameRun.Get<AchievementManager>().GetAchievementUserData(user, CompleteMissionAchievement).AchievedScore);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void CancelledMissionEndsAndRefundsHalfItsCost() {
            using(GameRun game = new GameRun()) {
                UserDataModel user = StartUpAndSendTheScout(game);
                TimerManager timerManager = GameRun.Get<TimerManager>();

                // The scout camp's cancel button, confirmed.
                Assert.True(timerManager.CancelTimerEvent(user, timerManager.GetMissionTimer(user)));
                Assert.Null(user.ActiveMission);
                Assert.Null(timerManager.GetMissionTimer(user));
                Assert.Equal(1000 - MissionCost / 2, user.Supply);
                game.RunSeconds(1f);
                Assert.Empty(game.Faults);
            }
        }
    }
}
