using System.Linq;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using UnityEngine;
using Xunit;

namespace Obbenor.Tests.Jobs {
    // Achievements: a reached step's reward collected from its row in the player's profile.
    public class AchievementTests {
        const string RewardUrl = "/achievement/get_reward/1";

        // The headquarters upgraded from its info (a worker hired first), and its time passed.
        static void UpgradeHeadquarters(GameRun game) {
            GameRun.Get<PurchaseManager>().PurchasePerson("WorkerList", new PaymentContent(), false);
            SimulationManager simulation = GameRun.Get<SimulationManager>();
            GameObject body = simulation.GetPhysicalObjectForWorldObject(GameRun.Get<Obbenor.Game.World.WorldEngine>().World.GetAllStructures().Single(s => s.Id == "HeadquartersLv1_1")).gameObject;
            GameRun.Get<HomeSiteManager>().SelectStructure(body);
            game.RunSeconds(1f);
            body.GetComponent<HomeStatusIndicator>().OnUpgradeButtonClick();
            GameRun.Get<BuildingInfoPopupManager>().BuildingUpgradingContent.OnUpgradeButtonClick();
            TimerEvent timer = Assert.Single(GameRun.UserData.TimerEvents);
            GameRun.PassTime((timer.ExpirationTime - timer.StartTime).TotalSeconds);
            Assert.True(game.RunUntil(() => GameRun.UserData.Buildings.Single(b => b.Id == "HeadquartersLv1_1").ObjectName == "HeadquartersLv2"), "the upgrade did not end");
            game.RunSeconds(0.5f);
        }

        [Fact]
        public void ReachedStepsRewardIsCollectedFromItsRowInTheProfile() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UpgradeHeadquarters(game);
                HomeSiteUiManager homeUI = GameRun.Get<HomeSiteUiManager>();
                Assert.True(homeUI.AchievementBadge.activeSelf);

                // The profile button: a row for each achievement, the headquarters' with one star.
                homeUI.OnOpenPlayerInfo();
                PlayerInfoUIManager playerInfo = GameRun.Get<PlayerInfoUIManager>();
                Assert.True(playerInfo.UIObject.activeSelf);
                Assert.Equal(4, playerInfo.AchievementEntryList.Count);
                AchievementListEntry headquarters = playerInfo.AchievementEntryList[0];
                Assert.Equal(new[] { true, false, false }, headquarters.StarObjects.Select(star => star.activeSelf));
                Assert.Equal("2/3", headquarters.ProgressText.text);
                Assert.True(headquarters.RewardButtonObject.activeSelf);

                // A row with no step reached has no reward to collect.
                AchievementListEntry trucks = playerInfo.AchievementEntryList[1];
                Assert.False(trucks.RewardButtonObject.activeSelf);
                trucks.OnRewardButtonClicked();
                game.RunSeconds(0.5f);
                Assert.Empty(game.Server.Answered(RewardUrl));

                // The headquarters row's reward button: the first step's diamonds.
                int diamonds = GameRun.UserData.Diamond;
                headquarters.OnRewardButtonClicked();
                Assert.True(game.RunUntil(() => GameRun.UserData.Diamond == diamonds + 5), "no reward");
                var sent = Assert.Single(game.Server.Answered(RewardUrl));
                Assert.Equal("AchievementUpgradeHeadquarters", (string)sent["EntityName"]);
                Assert.Equal(1, (int)sent["RewardScore"]);
                Assert.Equal(1, GameRun.Get<AchievementManager>().GetAchievementUserData(GameRun.UserData, 1).RewardedScore);
                Assert.False(headquarters.RewardButtonObject.activeSelf);
                Assert.False(homeUI.AchievementBadge.activeSelf);
                Assert.Empty(game.Faults);
            }
        }
    }
}
