using System.IO;
using Obbenor.Game.Core;
using Obbenor.Game.Network;
using Xunit;

namespace Obbenor.Tests.Jobs {
    // The start: the host's scenes from Loading to Home, against the server stand-in.
    public class StartUpTests {
        [Fact]
        public void NewPlayerIsCreatedThenSignsInAndHomeHoldsTheBuildings() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                Assert.True(GameRun.Get<BootstrapManager>().IsBootstrapComplete());
                Assert.Equal(SignInPlayerCommand.Result.Created, GameRun.Get<NetworkManager>().LastSignInResult);
                string userDataFile = Path.Combine(game.DataPath, UserDataManager.UserDataPersistentFileName);
                Assert.True(File.Exists(userDataFile));
                Assert.Contains("HeadquartersLv1_1", File.ReadAllText(userDataFile));

                // The player closes the game and starts it again on the same device.
                game.Close();
                game.StartUpToHome();
                Assert.Equal(SignInPlayerCommand.Result.Success, GameRun.Get<NetworkManager>().LastSignInResult);
                Assert.Empty(game.Faults);
            }
        }
    }
}
