using System.Linq;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using Obbenor.Game.World;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Obbenor.Tests.Jobs {
    // Achievements and guide missions: a reached step's reward collected from its row in the
    // player's profile; a fulfilled guide mission's from its entry in the guide's popup.
    public class AchievementTests {
        const string RewardUrl = "/achievement/get_reward/1";
        const string GuideRewardUrl = "/guide_mission/get_mission_reward/1";
        const string GuideRefugee = "1Junior1801";

        // A building upgraded from its info (a worker hired first), and its time passed.
        public static void Upgrade(GameRun game, string id, string nextLevel) {
            GameRun.Get<PurchaseManager>().PurchasePerson("WorkerList", new PaymentContent(), false);
            GameObject body = GameRun.Body(id);
            // A tap on a building whose produce waits collects it; the next one selects it.
            HomeSiteManager homeSite = GameRun.Get<HomeSiteManager>();
            for(int tap = 0; tap < 2 && homeSite.SelectedGameObject != body; tap++) {
                homeSite.SelectStructure(body);
                game.RunSeconds(1f);
            }
            body.GetComponent<HomeStatusIndicator>().OnUpgradeButtonClick();
            GameRun.Get<BuildingInfoPopupManager>().BuildingUpgradingContent.OnUpgradeButtonClick();
            TimerEvent timer = Assert.Single(GameRun.UserData.TimerEvents);
            GameRun.PassTime((timer.ExpirationTime - timer.StartTime).TotalSeconds);
            Assert.True(game.RunUntil(() => GameRun.UserData.Buildings.Single(b => b.Id == id).ObjectName == nextLevel), "the upgrade did not end");
            game.RunSeconds(0.5f);
        }

        [Fact]
        public void ReachedStepsRewardIsCollectedFromItsRowInTheProfile() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                Upgrade(game, "HeadquartersLv1_1", "HeadquartersLv2");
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

        // The guide missions' bubble, on the headquarters, tapped: their popup, with the guide
        // refugee's model.
        static GuideMissionUI OpenGuide() {
            GuideMissionIndicatorUI bubble = Object.FindObjectOfType<GuideMissionIndicatorUI>();
            Assert.Equal(GameRun.Body("HeadquartersLv1_1").transform, bubble.transform.parent);
            bubble.OnClick();
            GuideMissionUI popup = Object.FindObjectOfType<GuideMissionUI>();
            PhysicalObject refugee = GameRun.Get<SimulationManager>().GetPhysicalObjectForWorldObject(GameRun.Get<WorldEngine>().GetWorldObjectFromId(GuideRefugee));
            Assert.Equal(refugee.VisualObject.name + "(Clone)", popup.ModelPosition.GetChild(0).name);
            return popup;
        }

        [Fact]
        public void FulfilledGuideMissionsRewardIsCollectedFromItsEntry() {
            using(GameRun game = new GameRun()) {
                // The guide missions start in Home once the tutorial is over: here at the next
                // start (the skip starts none). A second into Home, their bubble opens them beside
                // the guide refugee's model.
                game.StartUpToHome();
                game.Close();
                game.StartUpToHome();
                GuideMissionUI popup = OpenGuide();

                // The farm's upgrade, not yet done, is refused.
                GuideMissionEntryUI farm = popup.GuideMissionEntryList[0];
                Assert.Equal(GameRun.Get<LocalizationManager>().GetString("guide_1_title"), farm.TitleText.text);
                Assert.False(farm.CompletedObject.activeSelf);
                farm.OnRewardButtonClicked();
                game.RunSeconds(0.5f);
                Assert.Empty(game.Server.Answered(GuideRewardUrl));
                popup.OnClose();

                // The farm upgraded (the headquarters first), the entry's reward button collects
                // the mission's diamonds.
                Upgrade(game, "HeadquartersLv1_1", "HeadquartersLv2");
                Upgrade(game, "FarmLv1_2", "FarmLv2");
                farm = OpenGuide().GuideMissionEntryList[0];
                Assert.True(farm.CompletedObject.activeSelf);
                int diamonds = GameRun.UserData.Diamond;
                farm.OnRewardButtonClicked();
                Assert.True(game.RunUntil(() => GameRun.UserData.Diamond == diamonds + 5), "no reward");
                Assert.Equal(1, (int)Assert.Single(game.Server.Answered(GuideRewardUrl))["Id"]);
                Assert.True(GameRun.UserData.GuideMissionData.Single(mission => mission.Id == 1).ReceivedRewardsYn);
                Assert.Empty(game.Faults);
            }
        }
    }
}
