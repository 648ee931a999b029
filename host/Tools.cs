// The developer tools' starts, which the editor or the developers' servers ran: instead of the
// first scene, the host opens a tool's scene with its input from the command line (as the editor
// opens the scene, presses play and sets the tool's fields) and runs frames until the tool has
// printed its result; the headless simulator runs without the engine.
using System;
using System.Collections.Generic;
using System.Threading;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Simulator;
using Obbenor.Game.World;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Obbenor.Host
{
    public static class Tools
    {
        // The most frames a tool's scene runs before the host gives up on its result; a frame
        // lasts at least a millisecond, so the load-test runner's bots have time for the server's
        // answers.
        const int MaxFrames = 10000;
        const int MaxSimulationSteps = 100000;

        // Each start's name on the command line and its tool's scene (none: headless).
        public static readonly Dictionary<string, string> Scenes = new Dictionary<string, string>
        {
            { "combat-test", GameScenes.CombatTesterScene },
            { "load-test", GameScenes.LoadTestScene },
            { "simulate", null },
        };

        public static int Run(string name, string[] input)
        {
            if (Scenes[name] == null)
            {
                return Simulate(input);
            }
            GameScenes.ToolInput = input;
            GameScenes.RegisterAll();
            SceneManager.LoadScene(Scenes[name]);
            for (int frame = 0; frame < MaxFrames && !GameScenes.ToolFinished; frame++)
            {
                StandInPlayerLoop.RunFrame(Program.FrameSeconds);
                Thread.Sleep(1);
            }
            return GameScenes.ToolFinished ? 0 : 1;
        }

        // The headless simulator: the static data file loaded for the simulator with its logger,
        // then a battle in the manner of the combat tester's test: a row of defence buildings on the
        // site PlayerDefault against zombies starting below it, stepped until the attack or the
        // defence is beaten. Input: <static data file> <building> <count> <zombie> <count>.
        static int Simulate(string[] input)
        {
            Context.DefaultLogger = new SimulatorLogger();
            ((GameStaticDataModel)MainContext.Instance.GetInstance<IStaticDataModel>()).LoadDataForSimulator(input[0]);
            CombatSimulatorContext context = new CombatSimulatorContext();
            WorldEngine worldEngine = new WorldEngine();
            worldEngine.SetContext(context);
            CombatModel combatModel = context.GetInstance<CombatModel>();
            combatModel.StartTime = DateTime.Now;
            combatModel.AttackerData = new UserDataModel();
            combatModel.DefenderData = new UserDataModel { SiteName = "PlayerDefault" };
            combatModel.DefenderData.WestWallEnd = new StructureUserData { GridPosX = 10, GridPosY = 11 };
            combatModel.DefenderData.SouthWallEnd = new StructureUserData { GridPosX = 11, GridPosY = 10 };
            ObjectiveData objective = new ObjectiveData();
            objective.WinConditions.Add(Objective.EndCondition.AllBuildingsDestroyed);
            objective.LoseConditions.Add(Objective.EndCondition.AllZombiesKilledAndDetonated);
            objective.FinishConditions.Add(Objective.EndCondition.AllBuildingsDestroyed);
            objective.FinishConditions.Add(Objective.EndCondition.AllZombiesKilledAndDetonated);
            combatModel.Objective = objective;
            worldEngine.InitWorldEngineForTest();
            worldEngine.GameState = WorldEngine.EngineState.Running;
            // The buildings in a row a square apart at the site's middle, the zombies in a row ten
            // squares below it.
            Vec2 centre = worldEngine.World.NavGrid.GetGridSquarePostion((int)worldEngine.World.SizeX / 2, (int)worldEngine.World.SizeY / 2);
            int width = MainContext.Instance.GetInstance<IStaticDataModel>().GetFirstDataComponent<StructureData>(input[1]).GridSizeX;
            for (int i = 0; i < int.Parse(input[2]); i++)
            {
                worldEngine.SpawnManager.SpawnStructure(input[1], input[1] + "_" + i, centre + new Vec2((width + 1) * i, 0));
            }
            for (int i = 0; i < int.Parse(input[4]); i++)
            {
                worldEngine.SpawnManager.SpawnPawn(input[3], input[3] + "_" + i, centre + new Vec2(i, -10), WorldObject.GameTeam.Attack);
            }
            worldEngine.SpawnManager.UpdateSpawning(0);
            while (!worldEngine.Objective.IsFinished() && worldEngine.StepNumber < MaxSimulationSteps)
            {
                worldEngine.Update();
            }
            int zombiesLeft = 0;
            foreach (Pawn pawn in worldEngine.World.GetAllPawns())
            {
                zombiesLeft += pawn.IsAlive() ? 1 : 0;
            }
            Console.WriteLine("Simulated " + worldEngine.StepNumber + " steps: " + (worldEngine.Objective.HasWon() ? "the attack won" : worldEngine.Objective.HasLost() ? "the defence won" : "no winner")
                + ", buildings left " + worldEngine.Objective.GetRemainingStructures() + ", zombies left " + zombiesLeft);
            return worldEngine.Objective.IsFinished() ? 0 : 1;
        }
    }
}
