using System.IO;
using Obbenor.Game.Assets;
using Obbenor.Game.Core;
using Obbenor.Game.Network;
using Obbenor.Game.Util;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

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

        // An asset asked for while the asset bundle manifest is still coming waits for it.
        [Fact]
        public void AssetAskedForBeforeTheManifestCameIsLoadedOnceItIsIn() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                AssetLoader loader = new AssetLoader();
                GameRun.Get<TaskManager>().StartCoroutine(loader.LoadManifestTask());
                Object loaded = null;
                loader.Load(new AssetLink { AssetPath = "Prefabs/Truck.prefab", AssetType = typeof(GameObject) }, asset => loaded = asset);
                Assert.True(game.RunUntil(() => loaded != null), "the asset did not load");
                Assert.Empty(game.Faults);
            }
        }
    }
}
