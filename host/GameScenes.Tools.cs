using System;
using System.IO;
using Newtonsoft.Json;
using Obbenor.CombatTool;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.UI;
using Obbenor.Game.Util;
using UnityEngine;

namespace Obbenor.Host
{
    public static partial class GameScenes
    {
        public const string CombatTesterScene = "CombatTester";
        public const string LoadTestScene = "LoadTestRunner";

        /// <summary>
        /// The tool's input from the command line, which the editor's user set in its fields.
        /// </summary>
        public static string[] ToolInput;

        /// <summary>
        /// Set once the tool has printed its result.
        /// </summary>
        public static bool ToolFinished;

        static void RegisterTools()
        {
            StandInScenes.Register(CombatTesterScene, SetUpCombatTester);
            StandInScenes.Register(LoadTestScene, SetUpLoadTestRunner);
        }

        // The combat tester's scene: the tester, whose tower and pawn models each hold a renderer
        // with the material it copies and fades, runs the test of the command line and prints its
        // result. Its scene holds no start-up: the static data the game embeds is loaded as the
        // simulator loads its file. Input: <building> <count> <zombie> <count> <HQ level>
        // <assigned refugees>.
        static void SetUpCombatTester()
        {
            ((GameStaticDataModel)MainContext.Instance.GetInstance<IStaticDataModel>()).LoadDataForSimulator(Path.Combine(Application.dataPath, "Resources", "Data", "apo_client.json"));
            CombatTester combatTester = Root<CombatTester>("CombatTester");
            combatTester.ZombieSpreadLength = 2f;
            combatTester.ZombieSpreadWidth = 2f;
            combatTester.UnitsBetweenDefenceTowers = 1;
            combatTester.TowerPrefab = ModelPrefab("Tower");
            combatTester.PawnPrefab = ModelPrefab("Pawn");
            CombatTest test = new CombatTest
            {
                DefenceBuildingName = ToolInput[0],
                DefenceBuildingCount = int.Parse(ToolInput[1]),
                AttackZombieName = ToolInput[2],
                AttackZombieCount = int.Parse(ToolInput[3]),
                StartRange = 10f,
                HqLevel = int.Parse(ToolInput[4]),
                AssignedRefugeeCount = int.Parse(ToolInput[5])
            };
            combatTester.RunTest(test, () =>
            {
                Console.WriteLine(JsonConvert.SerializeObject(test.Results[0]));
                ToolFinished = true;
            });
        }

        static GameObject ModelPrefab(string name)
        {
            GameObject prefab = StandInScenes.NewPrefab(name);
            prefab.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            return prefab;
        }

        // Home's edit-mode store (every store item, for the developers' edit mode), hidden until it
        // is displayed: its scroll list of item buttons, made from one button prefab.
        static EditorStoreManager EditorStore(EditorStoreManager editorStore)
        {
            editorStore.StoreUICanvas = Hidden(editorStore, "StoreUICanvas");
            editorStore.ScrollList = ScrollView(editorStore.StoreUICanvas.transform, "ScrollList");
            editorStore.ItemListContainer = editorStore.ScrollList.content.gameObject;
            editorStore.StoreButtonPrefab = StandInScenes.NewPrefab("EditorStoreButton");
            StandInScenes.FillPlaceholders(editorStore.StoreButtonPrefab.AddComponent<EditorStoreButton>());
            return editorStore;
        }

        // The load-test runner's scene: the runner, beside the global manager, replays the session
        // recorded in the data folder with the bots of the command line against the game's server;
        // once every bot has ended, its status text (each bot's name, run time, commands sent and
        // errors) is printed. Input: <bots>.
        static void SetUpLoadTestRunner()
        {
            // The runner takes the clock and the game's services from the global manager and its
            // singletons, as the Persistent scene holds them (no start-up runs: nothing loads it).
            SetUpPersistent();
            LoadTestRunner loadTestRunner = Root<LoadTestRunner>("LoadTestRunner");
            loadTestRunner.TestClients = int.Parse(ToolInput[0]);
            int botsEnded = 0;
            Debug.messageLogged += (message, type) =>
            {
                if (message.EndsWith(" is finished") || message.Contains(" failed to sign in."))
                {
                    botsEnded++;
                }
                if (botsEnded == loadTestRunner.TestClients && !ToolFinished)
                {
                    Console.WriteLine(loadTestRunner.StatusText.text);
                    ToolFinished = true;
                }
            };
        }
    }
}
