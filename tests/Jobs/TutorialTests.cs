using System.Linq;
using System.Threading;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Tutorial;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Obbenor.Tests.Jobs {
    // The new player's tutorial: run to its end by doing what each step asks (the push token sent
    // at its end); its skip button.
    public class TutorialTests {
        const string FlagsUrl = "/common/update_tutorial_flags/1";
        const string TokenUrl = "/user/set_device_token/1";

        static TutorialManager Tutorial { get { return GameRun.Get<TutorialManager>(); } }

        // The text of the step the tutorial shows.
        static string Step() {
            return Tutorial.Sequences.Single(sequence => sequence.gameObject.activeSelf).CurrentStep.SpeechText;
        }

        // The player reads the step before doing what it asks (a step takes no trigger in its
        // first half second).
        static void Read() {
            Thread.Sleep(600);
        }

        // The server has been sent the player's flags with this one among them.
        static bool Sent(GameRun game, string flag) {
            return game.Server.Answered(FlagsUrl).Any(sent => ((string)sent["TutorialFlags"]).Split(',').Contains(flag));
        }

        [Fact]
        public void NewPlayerDoingWhatEachStepAsksReachesTheTutorialsEnd() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHomeInTheTutorial();
                UserDataModel user = GameRun.UserData;
                StoreUIManager store = GameRun.Get<StoreUIManager>();
                Assert.Equal("tutorial_welcome", Step());
                // No push token is asked for during the tutorial.
                Assert.Empty(game.Server.Answered(TokenUrl));

                // Opening the store at the welcome does not move it on; a tap on the welcome does.
                Read();
                store.OpenStoreUI();
                store.CloseStore();
                Assert.Equal("tutorial_welcome", Step());
                Tutorial.Sequences[0].CurrentStep.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                Assert.Equal("tutorial_open_store", Step());
                Read();
                store.OpenStoreUI();
                store.CloseStore();

                // A building upgraded (a worker hired first); then the name.
                Assert.Equal("tutorial_build", Step());
                Read();
                AchievementTests.Upgrade(game, "FarmLv1_2", "FarmLv2");
                Assert.Equal("tutorial_name", Step());
                ChangeNamePopup namePopup = Object.FindObjectOfType<ChangeNamePopup>();
                namePopup.InputNameField.text = "Zed";
                Read();
                namePopup.OnConfirmButtonClick();
                Assert.True(game.RunUntil(() => Step() == "tutorial_world_map"), "the name did not move the tutorial on");
                Assert.Contains("Second_TUTORIAL_DONE", user.TutorialFlags);
                Assert.Contains("_CHECKPOINT_BUILT", user.TutorialFlags);

                // The world map, the stage, the attack: the reward refugee and the result.
                Read();
                GameRun.Get<HomeSiteUiManager>().OpenWorldMap();
                Assert.Equal("tutorial_stage", Step());
                WorldMapManager worldMap = GameRun.Get<WorldMapManager>();
                Assert.True(game.RunUntil(worldMap.IsOpened), "the world map did not open");
                CampaignStageView stage = worldMap.WorldMapIndicator.CampaignList.Single();
                stage.BroadcastSelecting();
                Read();
                stage.StartStage();
                CombatTests.StageLoads(game);
                Assert.True(game.RunUntil(() => Step() == "tutorial_attack"), "the stage did not load");
                CombatUIManager combatUI = GameRun.Get<CombatUIManager>();
                combatUI.SpawnTogglePanel.ZombieList[0].OnClick(true);
                Read();
                CombatTests.Drop(CombatTests.InBase(5f, 3f));
                CombatTests.RunCombatToResult(game);
                Assert.Equal("tutorial_reinforce", Step());
                Assert.Contains("Seventh_TUTORIAL_DONE", user.TutorialFlags);
                Assert.Contains("_CHECKPOINT_BATTLE", user.TutorialFlags);
                Assert.DoesNotContain("_CHECKPOINT_BUILT", user.TutorialFlags);
                combatUI.ResultUI.LeaveMission();
                Assert.True(game.RunUntil(GameRun.HomeHoldsTheBuildings), "not back home");
                game.RunSeconds(2f);

                // The truck reinforced; then the quarantine station tapped.
                Read();
                TimerManager timerManager = GameRun.Get<TimerManager>();
                timerManager.RequestCargoTruckReinforce(user, "CargoTruck1", "BitersLv1", null);
                TimerEvent timer = timerManager.GetCargoTruckReinforceTimer(user, "CargoTruck1");
                GameRun.PassTime((timer.ExpirationTime - timer.StartTime).TotalSeconds);
                Assert.True(game.RunUntil(() => Step() == "tutorial_quarantine_station"), "the reinforcement did not move the tutorial on");
                Read();
                GameRun.Get<HomeSiteManager>().SelectStructure(GameRun.Body("QuarantineStationLv1_7"));

                // The end: the flag sent, the next worker given (the first was hired), the guide missions' bubble up.
                Assert.True(game.RunUntil(() => user.TutorialFlags.Contains("_TUTORIAL_DONE")), "the tutorial did not end");
                Assert.False(Tutorial.IsTutorialActive());
                Assert.True(game.RunUntil(() => Sent(game, "_TUTORIAL_DONE")), "the end was not sent");
                Assert.True(game.RunUntil(() => user.Refugees.Contains("Worker2")), "no worker");
                Assert.True(Tutorial.HasTutorialBeenCompletedWithReceivingReward());
                Assert.NotNull(Object.FindObjectOfType<GuideMissionIndicatorUI>());
                // The push token is sent at the end, and not again at the next start while it is
                // unchanged.
                Assert.True(game.RunUntil(() => game.Server.Answered(TokenUrl).Count > 0), "no push token");
                game.Close();
                game.StartUpToHome();
                Assert.Equal(StandInPush.Token, (string)Assert.Single(game.Server.Answered(TokenUrl))["DeviceToken"]);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void SkipButtonEndsTheTutorialAtOnce() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHomeInTheTutorial();
                Assert.True(Tutorial.IsTutorialActive());

                Tutorial.transform.Find("SkipButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                Assert.False(Tutorial.IsTutorialActive());
                Assert.True(Tutorial.HasTutorialBeenCompleted());
                Assert.True(game.RunUntil(() => Sent(game, "_SKIP_TUTORIAL")), "the skip was not sent");
                Assert.Empty(game.Faults);
            }
        }
    }
}
