/*
 * Runs one combat simulation between a row of defence structures and a randomly scattered group of
 * zombies, steps it every Unity frame and shows it with placeholder objects. RunTest builds a
 * fresh CombatSimulatorContext and WorldEngine, fills in the CombatModel, spawns the entities and
 * scales tower stats from test constants. Update then advances the engine Speed steps per frame
 * and creates or moves one visual per entity Id, fading it by its health ratio. Once the objective
 * reports finished, RecordResults appends a CombatTestResult to the test and any onFinished
 * callback runs. RunTest calls Clear first, so a new test can start right after the previous one.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Network;
using Obbenor.Game.Util;
using Obbenor.Game.World;
using static Obbenor.Game.World.Objective;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Obbenor.CombatTool
{
    public class CombatTester : MonoBehaviour
    {
		/// <summary>
		/// Engine steps per Unity frame. With 0 or less the simulation does not advance, but the
		/// visuals are still refreshed.
		/// </summary>
		public int Speed = 1;
		private const string DefaultSiteName = "PlayerDefault";
        /// <summary>
        /// Grid square at the centre of the tower row. The zombie spawn centre is also measured
        /// from this square.
        /// </summary>
        private const int TowerMidX = 40;
        private const int TowerMidY = 40;
        private const string TestConstsEntityName = "CombatTestConstants";
        private const string DamageIncreaseByLevelListName = "DamageIncreaseByLevel";
        private const string HpIncreaseByLevelListName = "HPIncreaseByLevel";
        /// <summary>
        /// Half-extents of the zombie scatter area: length along the forward axis, width along the
        /// right axis.
        /// </summary>
        public float ZombieSpreadLength;
        public float ZombieSpreadWidth;
        public int UnitsBetweenDefenceTowers;
        public GameObject TowerPrefab;
        public GameObject PawnPrefab;

        private CombatSimulatorContext context;
        private WorldEngine worldEngine;
        private Dictionary<string, GameObject> visualObjects;
        private CombatTest currentTest;
        private StructureData towerData;
        private PawnData zombieData;
        /// <summary>
        /// Update keeps checking the finished objective every frame, so this flag limits
        /// RecordResults and onFinished to one call per test.
        /// </summary>
        private bool resultsRecorded;
		private Action onFinished;

		/// <summary>
		/// If either data lookup fails, the method returns after Clear with worldEngine null, so
		/// Update does nothing and no result is recorded.
		/// </summary>
		public void RunTest(CombatTest test, Action onFinished = null)
        {
            Clear();
            this.onFinished = onFinished;
            currentTest = test;
            context = new CombatSimulatorContext();
            IStaticDataModel dataModel = context.GetInstance<IStaticDataModel>();
            towerData = dataModel.GetFirstDataComponent<StructureData>(test.DefenceBuildingName);

            if (towerData == null) { Debug.Log("Could not find StructureData for " + test.DefenceBuildingName); return; }

            zombieData = dataModel.GetFirstDataComponent<PawnData>(test.AttackZombieName);

            if (zombieData == null) { Debug.Log("Could not find PawnData for " + test.AttackZombieName); return; }

            worldEngine = new WorldEngine();
            worldEngine.SetContext(context);
            System.Random random = new System.Random();
            CombatModel combatModel = context.GetInstance<CombatModel>();
            // The seed and the spawn offsets below both come from this unseeded Random, so
            // repeated runs of the same test differ.
            combatModel.RandomSeed = random.Next();
            combatModel.StartTime = DateTime.Now;
            combatModel.AttackerData = new UserDataModel();
            combatModel.DefenderData = new UserDataModel();
            combatModel.DefenderData.SiteName = DefaultSiteName;
            combatModel.DefenderData.WestWallEnd = new StructureUserData { GridPosX = 10, GridPosY = 11 };
            combatModel.DefenderData.SouthWallEnd = new StructureUserData { GridPosX = 11, GridPosY = 10 };
            ObjectiveData objData = new ObjectiveData();
            // Win and lose can never be met, so the run ends only through a finish condition:
            // every zombie killed or detonated, or every building destroyed.
            objData.WinConditions.Add(EndCondition.NeverSatisfiedCondition);
            objData.LoseConditions.Add(EndCondition.NeverSatisfiedCondition);
            objData.FinishConditions.Add(EndCondition.AllZombiesKilledAndDetonated);
            objData.FinishConditions.Add(EndCondition.AllBuildingsDestroyed);
            combatModel.Objective = objData;
            // Don't use the real InitWorldEngine func, as it does a bunch of stuff that isn't relevant for the test.
            worldEngine.InitWorldEngineForTest();
            worldEngine.GameState = WorldEngine.EngineState.Running;
            // Adding a tower.
            int towerWidth = towerData.GridSizeX;
            // Full row span is the tower widths plus the gaps between them. Example: width 3,
            // count 4, gap 2 gives 3*4 + 2*3 = 18.
            int towerTotalWidth = towerWidth * test.DefenceBuildingCount + UnitsBetweenDefenceTowers * (test.DefenceBuildingCount - 1);
            Vec2 gridSquarePos = worldEngine.World.NavGrid.GetGridSquarePostion(TowerMidX, TowerMidY);
            Vec2 rightVec = new Vec2(1, 0);
            Vec2 forwardVec = new Vec2(0, 1);
            // Integer division halves the span to centre the row. 18 shifts the start left by 9;
            // an odd span such as 7 shifts it by 3, leaving the row one unit right of centre.
            Vec2 gridPos = gridSquarePos - rightVec * (towerTotalWidth / 2);
            for (int i = 0; i < test.DefenceBuildingCount; i++)
            {
                string structureName = string.Format("{0}_{1}", towerData.EntityName, i);
                // Each tower moves right by width plus gap. With width 3 and gap 2 the offsets
                // from gridPos are 0, 5, 10 and 15.
                Vec2 localPos = gridPos + (towerWidth + UnitsBetweenDefenceTowers) * i * rightVec;
                worldEngine.SpawnManager.SpawnStructure(towerData.EntityName, structureName, localPos);
            }
            // Adding some zombies.
            Vec2 spawnCenter = gridSquarePos - forwardVec * test.StartRange;
            for (int i = 0; i < test.AttackZombieCount; i++)
            {
                string zombieName = string.Format("{0}_{1}", zombieData.EntityName, i);
                // NextDouble is in [0, 1). Subtracting 0.5 and doubling gives [-1, 1), so each
                // axis offset falls within plus or minus the configured spread.
                Vec2 spawnVec = spawnCenter + ((float)random.NextDouble() - 0.5f) * 2 * ZombieSpreadWidth * rightVec +
                                ((float)random.NextDouble() - 0.5f) * 2 * ZombieSpreadLength * forwardVec;
                worldEngine.SpawnManager.SpawnPawn(zombieData.EntityName, zombieName, spawnVec, WorldObject.GameTeam.Attack);
            }
            visualObjects = new Dictionary<string, GameObject>();
            resultsRecorded = false;
            // Spawning is processed with zero elapsed time before the scaling loop, which only
            // touches structures the world already returns.
            worldEngine.SpawnManager.UpdateSpawning(0);
            // Modify things according to the test setup.
            List<FloatListData> dataScalings = dataModel.GetDataComponents<FloatListData>(TestConstsEntityName);
            FloatListData damageParams = dataScalings.Find(list => list.ListName == DamageIncreaseByLevelListName);
            FloatListData hpParams = dataScalings.Find(list => list.ListName == HpIncreaseByLevelListName);
            // A negative AssignedRefugeeCount means the maximum assignee count is used instead.
            int assignee = test.AssignedRefugeeCount >= 0 ? test.AssignedRefugeeCount : test.MaxAssigneeCount;
            // HqLevel is 1-based, so 0 or a level beyond the list is out of range. Example: a list
            // value of 5 with 4 assignees gives 5*4/100 = 0.2, a 1.2 multiplier.
            float damageIncrease = damageParams.Floats[test.HqLevel - 1] * assignee / 100;
            float hpIncrease = hpParams.Floats[test.HqLevel - 1] * assignee / 100;
            IEnumerator<Structure> structures = worldEngine.World.GetStructures();
            while (structures.MoveNext())
            {
                Structure structure = structures.Current;
                structure.DefenceWeapon.Damage *= 1 + damageIncrease;
                structure.DefenceWeapon.PoisonDamagePerInterval *= 1 + damageIncrease;
                structure.DefenceWeapon.BurningDamagePerSecond *= 1 + damageIncrease;
                structure.DefenceWeapon.BleedingDamagePerSecond *= 1 + damageIncrease;
                structure.MaxHealth *= 1 + hpIncrease;
                // Health is reset to the scaled maximum so every tower starts the fight at full
                // health.
                structure.Health = structure.MaxHealth;
            }
        }

        public void Update()
        {
            if (worldEngine != null && !worldEngine.Objective.IsFinished())
            {
                // The finished check runs again before each step, so a high Speed never steps the
                // engine past the end of the combat.
                for (int i = 0; i < Speed && !worldEngine.Objective.IsFinished(); i++)
                {
                    worldEngine.Update();
                }
                // The pawns are copied into a list so they can be indexed by position during the
                // visual pass.
                List<Pawn> pawns = new List<Pawn>(worldEngine.World.GetAllPawns());

                for (int i = 0; i < pawns.Count; i++)
                {
                    if (!visualObjects.ContainsKey(pawns[i].Id))
                    {
                        GameObject visualObject = Instantiate<GameObject>(PawnPrefab, transform);
                        visualObject.transform.localScale = new Vector3(0.4f, 0.6f, 0.4f);
                        visualObjects.Add(pawns[i].Id, visualObject);
                        // So each object has their own instance of the material
                        MeshRenderer renderer = visualObject.GetComponentInChildren<MeshRenderer>();
                        // Every visual gets its own copy of the material. Otherwise, changing the
                        // alpha on the shared material would fade all pawns at once.
                        renderer.sharedMaterial = new Material(renderer.sharedMaterial);
                    }

                    visualObjects[pawns[i].Id].transform.position = pawns[i].Position.Vector3();
                    // Alpha is the health ratio: 30 health out of 120 gives 0.25.
                    float alpha = pawns[i].Health / pawns[i].MaxHealth;
                    SetMaterialAlpha(visualObjects[pawns[i].Id], alpha);
                }

                List<Structure> structures = new List<Structure>(worldEngine.World.GetAllStructures());

                for (int i = 0; i < structures.Count; i++)
                {
                    if (!visualObjects.ContainsKey(structures[i].Id))
                    {
                        GameObject visualObject = Instantiate<GameObject>(TowerPrefab, transform);
                        // Every structure visual is sized from towerData's grid footprint, because
                        // only one tower type is spawned.
                        visualObject.transform.localScale = new Vector3(towerData.GridSizeX, 1, towerData.GridSizeY);
                        visualObjects.Add(structures[i].Id, visualObject);
                        // So each object has their own instance of the material
                        MeshRenderer renderer = visualObject.GetComponentInChildren<MeshRenderer>();
                        renderer.sharedMaterial = new Material(renderer.sharedMaterial);
                    }

                    visualObjects[structures[i].Id].transform.position = structures[i].Position.Vector3();
                    float alpha = structures[i].Health / structures[i].MaxHealth;
                    SetMaterialAlpha(visualObjects[structures[i].Id], alpha);
                }
            }
            // This check also runs on the frame the stepping loop above reached the finish.
            // resultsRecorded stops it from running again.
            if (worldEngine != null && worldEngine.Objective.IsFinished() && currentTest != null && !resultsRecorded)
            {
                RecordResults();
                if (onFinished != null)
                    onFinished();
            }
        }

        /// <summary>
        /// Reads the state of the finished engine. The survivors counted are the pawns if the
        /// zombies won, or the structures if they lost.
        /// </summary>
        private void RecordResults()
        {
            CombatTestResult result = new CombatTestResult()
            {
                StartZombieCount = currentTest.AttackZombieCount,
                SurvivorMaxTotalHp = 0,
                SurvivorFinalTotalHp = 0,
                SurvivingEntityCount = 0
            };

            // Assuming that it runs at 30 fps.
            result.TimeTakenSecs = worldEngine.StepNumber * 0.033f;
            int remainingStructures = worldEngine.Objective.GetRemainingStructures();
            // The zombies count as winners only if no structures remain. Any other way of
            // finishing, such as all zombies dead, counts as a defender result.
            result.ZombiesWon = remainingStructures == 0;

            if (result.ZombiesWon)
            {
                foreach (Pawn pawn in worldEngine.World.GetAllPawns())
                {
                    result.SurvivingEntityCount += pawn.IsAlive() ? 1 : 0;
                    result.SurvivorMaxTotalHp += pawn.MaxHealth;
                    // Negative health is clamped to 0, so overkill damage does not lower the
                    // surviving total.
                    result.SurvivorFinalTotalHp += Math.Max(0, pawn.Health);
                }
            }
            else
            {
                foreach (Structure structure in worldEngine.World.GetAllStructures())
                {
                    result.SurvivingEntityCount += structure.IsAlive() ? 1 : 0;
                    result.SurvivorMaxTotalHp += structure.MaxHealth;
                    result.SurvivorFinalTotalHp += Math.Max(0, structure.Health);
                }
            }

            currentTest.Results.Add(result);

            resultsRecorded = true;
        }

        /// <summary>
        /// Writes through sharedMaterial, which Update has already replaced with a copy for each
        /// object, so only this visual changes.
        /// </summary>
        private void SetMaterialAlpha(GameObject visualObject, float alpha)
        {
            MeshRenderer renderer = visualObject.GetComponentInChildren<MeshRenderer>();
            Color color = renderer.sharedMaterial.color;
            color.a = alpha;
            renderer.sharedMaterial.color = color;
        }

        public void Clear()
        {
            worldEngine = null;
            context = null;
            currentTest = null;
            onFinished = null;

            // Children are destroyed from the last index down, so the remaining indices stay valid
            // as each child is removed at once.
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(transform.GetChild(i).gameObject);
            }

            // Unloads assets that no destroyed visual still references, such as the material
            // copies made in Update.
            Resources.UnloadUnusedAssets();
        }
    }
}
