using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Network;
using Obbenor.Game.Unity;
using Obbenor.Game.World;
using Obbenor.GameServer;
using Obbenor.Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// The game's tests share the engine stand-in's static state (the player loop, the scenes).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obbenor.Tests.Jobs {
    // The start: the host's scenes from Loading to Home, against the server stand-in.
    public class StartUpTests {
        const int MaxFrames = 20000;

        [Fact]
        public void NewPlayerIsCreatedThenSignsInAndHomeHoldsTheBuildings() {
            string dataPath = Path.Combine(Path.GetTempPath(), "obbenor-start-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("OBBENOR_LOCAL_SERVER", "1");
            Environment.SetEnvironmentVariable(Application.DataPathVariable, dataPath);
            var faults = new List<string>();
            Action<string, LogType> onMessage = (message, type) => {
                if(type == LogType.Exception || type == LogType.Error)
                    faults.Add(message);
            };
            Debug.messageLogged += onMessage;
            try {
                using(StandInGameServer server = new StandInGameServer()) {
                    server.Start();
                    GameScenes.RegisterAll();

                    Assert.Equal(SignInPlayerCommand.Result.Created, StartUpToHome());
                    string userDataFile = Path.Combine(dataPath, UserDataManager.UserDataPersistentFileName);
                    Assert.True(File.Exists(userDataFile));
                    Assert.Contains("HeadquartersLv1_1", File.ReadAllText(userDataFile));

                    // The player closes the game and starts it again: every object ends first.
                    foreach(GameObject root in Object.FindObjectsOfType<GameObject>().Where(go => go.transform.parent == null))
                        Object.Destroy(root);
                    StandInPlayerLoop.RunFrame(1f / 30f);
                    Assert.Equal(SignInPlayerCommand.Result.Success, StartUpToHome());
                }
                Assert.Empty(faults);
            }
            finally {
                Debug.messageLogged -= onMessage;
                Directory.Delete(dataPath, true);
            }
        }

        // Loads the first scene and runs frames until Home holds a body for each of the player's
        // buildings in the world; gives the sign-in's answer.
        static SignInPlayerCommand.Result StartUpToHome() {
            SceneManager.LoadScene("Loading");
            int frames = 0;
            do
                StandInPlayerLoop.RunFrame(1f / 30f);
            while(++frames < MaxFrames && !HomeHoldsTheBuildings());
            // Two seconds more of Home, for the rest of the site to load.
            for(int frame = 0; frame < 60; frame++)
                StandInPlayerLoop.RunFrame(1f / 30f);

            Assert.True(UnityContext.Instance.GetInstance<BootstrapManager>().IsBootstrapComplete());
            Assert.True(HomeHoldsTheBuildings());
            return MainContext.Instance.GetInstance<NetworkManager>().LastSignInResult;
        }

        static bool HomeHoldsTheBuildings() {
            if(SceneManager.GetActiveScene().name != "Home")
                return false;
            SimulationManager simulationManager = MainContext.Instance.GetInstance<SimulationManager>();
            World world = MainContext.Instance.GetInstance<WorldEngine>().World;
            UserDataModel userData = MainContext.Instance.GetInstance<UserDataManager>().GetLocalUserData();
            if(simulationManager == null || world == null || userData.Buildings.Count == 0)
                return false;
            return userData.Buildings.All(building => {
                Structure structure = world.GetAllStructures().FirstOrDefault(s => s.Id == building.Id);
                return structure != null && simulationManager.GetPhysicalObjectForWorldObject(structure) != null;
            });
        }
    }
}
