using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.UI;
using Obbenor.Game.Tutorial;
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

namespace Obbenor.Tests {
    // The game as the host runs it, against the server stand-in started in-process, in a data
    // folder of its own: a new player on a new device. Records the errors and exceptions logged.
    public sealed class GameRun : IDisposable {
        public const float FrameSeconds = 1f / 30f;
        const int MaxFrames = 20000;

        public readonly string DataPath = Path.Combine(Path.GetTempPath(), "obbenor-test-" + Guid.NewGuid().ToString("N"));
        public readonly List<string> Faults = new List<string>();
        readonly StandInGameServer server = new StandInGameServer();

        public GameRun() {
            Environment.SetEnvironmentVariable("OBBENOR_LOCAL_SERVER", "1");
            Environment.SetEnvironmentVariable(Application.DataPathVariable, DataPath);
            Debug.messageLogged += OnMessage;
            server.Start();
            GameScenes.RegisterAll();
        }

        void OnMessage(string message, LogType type) {
            if(type == LogType.Exception || type == LogType.Error)
                Faults.Add(message);
        }

        // The server stand-in, to see the commands it answered.
        public StandInGameServer Server { get { return server; } }

        public static T Get<T>() where T : class { return MainContext.Instance.GetInstance<T>(); }
        public static UserDataModel UserData { get { return Get<UserDataManager>().GetLocalUserData(); } }

        // Loads the first scene and runs frames until Home holds the player's buildings and a body
        // for each structure of its site, then a second more. A new player meets the tutorial
        // there and ends it with its skip button.
        public void StartUpToHome() {
            StartUpToHomeInTheTutorial();
            TutorialManager tutorial = Get<TutorialManager>();
            if(tutorial.IsTutorialActive())
                tutorial.SkipTutorial();
        }

        // The same, leaving a new player in the tutorial.
        public void StartUpToHomeInTheTutorial() {
            SceneManager.LoadScene("Loading");
            Assert.True(RunUntil(HomeHoldsTheBuildings), "the game did not reach Home");
            RunSeconds(1f);
        }

        public bool RunUntil(Func<bool> condition, int maxFrames = MaxFrames) {
            for(int frame = 0; frame < maxFrames && !condition(); frame++)
                StandInPlayerLoop.RunFrame(FrameSeconds);
            return condition();
        }

        public void RunSeconds(float seconds) {
            for(float time = 0f; time < seconds; time += FrameSeconds)
                StandInPlayerLoop.RunFrame(FrameSeconds);
        }

        // The game's clock (the server's time plus the time since it was read) moves on by the
        // seconds given, as if they had passed.
        public static void PassTime(double seconds) {
            GlobalManager.Instance.SetTime(GlobalManager.Instance.GetTime().AddSeconds(seconds), DateTime.Now);
        }

        public static bool HomeHoldsTheBuildings() {
            if(SceneManager.GetActiveScene().name != "Home")
                return false;
            SimulationManager simulationManager = Get<SimulationManager>();
            World world = Get<WorldEngine>().World;
            if(simulationManager == null || world == null || UserData.Buildings.Count == 0)
                return false;
            return UserData.Buildings.All(building => world.GetAllStructures().Any(s => s.Id == building.Id))
                && world.GetStructuresIncludingNature().All(structure => simulationManager.GetPhysicalObjectForWorldObject(structure) != null);
        }

        // The store opened on the tab, then the item's button there.
        public static StoreButton StoreItem(StoreData.StoreCategory category, string entityName) {
            StoreUIManager store = Get<StoreUIManager>();
            store.OpenStoreUI(category);
            return store.storeButtonList.First(button => button.gameObject.activeSelf && button.StoreItem.EntityName == entityName);
        }

        // The body of the site's structure (building, wall or tree) of the id, if it has one.
        public static GameObject Body(string id) {
            Structure structure = Get<WorldEngine>().World.GetStructuresIncludingNature().FirstOrDefault(s => s.Id == id);
            PhysicalObject body = Get<SimulationManager>().GetPhysicalObjectForWorldObject(structure);
            return body != null ? body.gameObject : null;
        }

        // The player taps the object on the site: the camera focuses on it and its info opens.
        public HomeStatusIndicator Tap(string id) {
            Get<HomeSiteManager>().SelectStructure(Body(id));
            RunSeconds(1f);
            return Body(id).GetComponent<HomeStatusIndicator>();
        }

        // The alert's confirm button.
        public void ConfirmAlert() {
            Object.FindObjectOfType<AlertPopup>().OnConfirmClick();
            RunSeconds(0.5f);
        }

        // The player closes the game: every object ends.
        public void Close() {
            foreach(GameObject root in Object.FindObjectsOfType<GameObject>().Where(go => go.transform.parent == null))
                Object.Destroy(root);
            StandInPlayerLoop.RunFrame(FrameSeconds);
        }

        public void Dispose() {
            Close();
            server.Dispose();
            Debug.messageLogged -= OnMessage;
            if(Directory.Exists(DataPath))
                Directory.Delete(DataPath, true);
        }
    }
}
