using System;
using Obbenor.Game.Network;
using Obbenor.Game.UI;
using Obbenor.GameServer;
using Xunit;
using Object = UnityEngine.Object;

namespace Obbenor.Tests.Jobs {
    // What the game tells the player outside its screens, and what the server tells the game: the
    // maintenance notice.
    public class NotificationTests {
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
