using System;
using System.Linq;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Network;
using Obbenor.Game.Tutorial;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using Obbenor.Game.World;
using Obbenor.GameServer;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Obbenor.Tests.Jobs {
    // What the game tells the player outside its screens: the reminders of its timers (the push
    // token it gives the server is in the tutorial's test); and what the server tells the game:
    // the maintenance notice.
    public class NotificationTests {
        // The player ends the tutorial with its skip button.
        static void SkipTutorial() {
            GameRun.Get<TutorialManager>().SkipTutorial();
        }

        [Fact]
        public void StartedUpgradeSetsItsReminderAndCancellingItCancelsIt() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                SkipTutorial();
                StandInNotifications.Scheduled.Clear();
                // A worker (the store's first, free), then the warehouse's upgrade from its info.
                GameRun.Get<PurchaseManager>().PurchasePerson("WorkerList", new PaymentContent(), false);
                HomeStatusIndicator indicator = game.Tap("WarehouseLv1_3");
                indicator.OnUpgradeButtonClick();
                GameRun.Get<BuildingInfoPopupManager>().BuildingUpgradingContent.OnUpgradeButtonClick();
                game.RunSeconds(0.5f);

                TimerEvent timer = Assert.Single(GameRun.UserData.TimerEvents);
                // Its reminder comes half a minute after the timer's end.
                StandInNotifications.Notification reminder = Assert.Single(StandInNotifications.Scheduled, n => n.Text == "Warehouse is upgraded to level 2.");
                double seconds = (timer.ExpirationTime - timer.StartTime).TotalSeconds;
                Assert.InRange(reminder.DelaySeconds, seconds, seconds + 30);

                indicator.OnCancelButtonClick();
                Object.FindObjectOfType<AlertPopup>().OnConfirmClick();
                game.RunSeconds(0.5f);
                Assert.Empty(GameRun.UserData.TimerEvents);
                Assert.DoesNotContain(StandInNotifications.Scheduled, n => n.Id == reminder.Id);
                Assert.Empty(game.Faults);
            }
        }

        // The server announces maintenance in the given minutes on its keep-alive answers; the
        // game's first keep-alive comes after the heartbeat time at Home. The notice's message, if
        // one shows.
        static string MaintenanceNotice(int minutes) {
            Environment.SetEnvironmentVariable(StandInGameServer.MaintenanceMinutesVariable, minutes.ToString());
            try {
                using(GameRun game = new GameRun()) {
                    game.StartUpToHome();
                    game.RunSeconds(KeepConnectionAlive.HeartbeatTimeSec + 1f);
                    Assert.NotEmpty(game.Server.Answered("/common/keep_connection_alive/1"));
                    Assert.Empty(game.Faults);
                    AlertPopup popup = Object.FindObjectOfType<AlertPopup>();
                    return popup == null ? null : popup.MessageText.text;
                }
            } finally {
                Environment.SetEnvironmentVariable(StandInGameServer.MaintenanceMinutesVariable, null);
            }
        }

        [Fact]
        public void MaintenanceIsAnnouncedAtHome() {
            Assert.Equal("Maintenance starts in 3 minutes.", MaintenanceNotice(3));
        }

        // The notice shows from five minutes before.
        [Fact]
        public void MaintenanceFarOffIsNotAnnouncedYet() {
            Assert.Null(MaintenanceNotice(10));
        }
    }
}
