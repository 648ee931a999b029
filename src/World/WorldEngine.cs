/*
 * Runs a fixed-step simulation of one site: a combat against a defender's site, a home or visited
 * site, or a bare test setup. Each Init method builds a fresh World from user data and static site
 * data, spawning the stored structures plus generated wall runs. Combat init also scales
 * plunderable resources in PvP, creates the objective and war truck, sets up replay playback or
 * recording, and snapshots cargo trucks for the battle log. StartCombat reseeds the random source,
 * resets controller timers and spawns zombies. After that, each Update advances one fixed step in
 * a set order until the objective ends the battle and the log is finalized. Every service is
 * resolved through the Context given to SetContext, so SetContext must come before any other call.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.Data;
using Obbenor.Game.Core;
using Obbenor.Game.Util;
using Obbenor.Game.IOC;

namespace Obbenor.Game.World
{
    public class WorldEngine : ISingleton
    {
        /// <summary>
        /// Length in seconds of one simulation step. Update always advances by exactly this amount,
        /// which gives about 30 steps per second (1 / 0.033 ≈ 30.3), and GetElapsedGameTime
        /// converts step counts back to time with it.
        /// </summary>
        public const float FixedUpdateTime = 0.033f;

        private const float SmallDistance = 0.001f;
        /// <summary>
        /// Fallback friction, passed as the default argument when the WorldFriction constant is
        /// read from static data in InitCommon.
        /// </summary>
        private const float DefaultFriction = 1.0f;
        /// <summary>
        /// Name of the static-data entity whose float lists hold the plunder settings read by
        /// AdjustAvailableResources.
        /// </summary>
        private const string PlunderSettingsEntityName = "PlunderSettings";
        /// <summary>
        /// Float list indexed by the defender's HQ level minus one, giving the most gas or supply
        /// that the defender's storage structures may hold in a PvP attack before the HQ multiplier
        /// is applied.
        /// </summary>
        private const string HqMaxPlunderListName = "PlunderMaximums";
        /// <summary>
        /// Float list of percentage reductions indexed by how many levels the attacker's HQ is
        /// above the defender's, minus one; the last entry also covers any larger gap.
        /// </summary>
        private const string HqLevelGapListName = "HqLevelGapReductions";
        private const string FrictionConstantName = "WorldFriction";

        /// <summary>
        /// Selects how PopulateFromUserData filters structures: in Home and Visit every structure
        /// is spawned, while in Combat only those at or beyond both wall ends are.
        /// </summary>
        public enum SimMode
        {
            Combat = 0,
            Home = 1,
            Visit = 2
        }

        /// <summary>
        /// Lifecycle of the engine. InitCommon sets Preparing, StartCombat or
        /// InitWorldEngineForHomeSite set Running, and UpdateInternal sets Finished once the
        /// objective reports a win, loss or finish.
        /// </summary>
        public enum EngineState
        {
            Preparing = 0,
            Waiting = 1,
            Running = 2,
            Finished = 3
        }

        /// <summary>
        /// Public field that init methods never set; callers assign it before PopulateFromUserData
        /// runs, because that method reads its current value.
        /// </summary>
        public SimMode Mode;
        public EngineState GameState { get; set; }
        public World World { get; private set; }
        public Objective Objective { get; private set; }
        public SpawnManager SpawnManager { get; private set; }
        public ZombieManager ZombieManager { get; private set; }
        public UserDataModel SiteUserData { get; private set; }
        public UserDataModel AttackerUserData { get; private set; }
        public ReplayDataManager RecordingReplayData { get; private set; }
        public SiteRecoveryData EnemySiteRecoveryData { get; private set; }
        public float WorldFriction { get; private set; }
        public BattleLogRecord ActiveBattleLog { get; private set; }
        /// <summary>
        /// Maps each attacker cargo truck to a copy taken when the battle log is created.
        /// FinalizeBattleLogRecord compares each truck's current passenger count against its copy
        /// to work out how many units were deployed.
        /// </summary>
        public Dictionary<CargoTruckUserData, CargoTruckUserData> formerCargoTruckData { get; private set; }

        /// <summary>
        /// Simulation step counter. It starts at 1 on every init and is incremented only at the end
        /// of a step taken while GameState is Running, so replay inputs and elapsed time are both
        /// keyed to running steps.
        /// </summary>
        public int StepNumber;

        /// <summary>
        /// Lookup from object id to world object, filled through RegisterNamedWorldObject.
        /// AdjustAvailableResources and FinalizeBattleLogRecord find the defender HQ and cargo
        /// trucks by user-data id here.
        /// </summary>
        private Dictionary<string, WorldObject> objectsById;
        /// <summary>
        /// Present only while a stored replay is being played back; UpdateInternal feeds it the
        /// current StepNumber each step.
        /// </summary>
        private ReplayController replayController;
        public List<WorldObject> seenObjectsBuffer;
        public List<Pawn> AttackableDefenders;
        /// <summary>
        /// Reset to an empty dictionary by InitCommon on every init, together with
        /// AttackableDefenders.
        /// </summary>
        public Dictionary<string, List<Structure>> AttackerPreferredBuildings;

        public IcecreamTruckManager IcecreamTruckManager { get; private set; }

        public Context Context { get; private set; }

        /// <summary>
        /// Each of these service accessors resolves its instance from Context on every access, so
        /// none of them can be used before SetContext has been called.
        /// </summary>
        private ILoggerHandler logger { get { return Context.GetInstance<ILoggerHandler>(true); } }
        private Data.IStaticDataModel staticData { get { return Context.GetInstance<Data.IStaticDataModel>(true); } }
        private IWorldEventHandler worldEventHandler { get { return Context.GetInstance<IWorldEventHandler>(true); } }
        private ICombatEventHandler combatEventHandler { get { return Context.GetInstance<ICombatEventHandler>(true); } }
        private CombatModel combatModel { get { return Context.GetInstance<CombatModel>(true); } }
        private LockManager lockManager { get { return Context.GetInstance<LockManager>(true); } }
        private CampaignManager campaignManager { get { return Context.GetInstance<CampaignManager>(true); } }
        private CurrencyManager currencyManager { get { return Context.GetInstance<CurrencyManager>(true); } }
        private TimerManager timerManager { get { return Context.GetInstance<TimerManager>(true); } }
        private ApoRandom rand { get { return Context.GetInstance<ApoRandom>(true); } }
        private ITimeSource timeSource { get { return Context.GetInstance<ITimeSource>(true); } }

        /// <summary>
        /// Must be called before any Init, Update or query method, since every service lookup goes
        /// through this Context.
        /// </summary>
        public void SetContext(Context context)
        {
            Context = context;
        }

        /// <summary>
        /// The id lookup is created once here and only cleared by InitCommon, so one engine
        /// instance can be re-initialized for several sites.
        /// </summary>
        public WorldEngine()
        {
            objectsById = new Dictionary<string, WorldObject>();
        }

        #region Init

        /// <summary>
        /// Shared setup for every init path. SiteUserData must already be assigned, because the
        /// site's grid size is looked up by its SiteName. If no matching SiteData exists, only an
        /// error is logged; World, SpawnManager and IcecreamTruckManager are then not replaced and
        /// keep whatever values they held before.
        /// </summary>
        private void InitCommon()
        {
            StepNumber = 1;
            objectsById.Clear();

            float friction = DefaultFriction;
            // If the constant is not found, the value passed as the last argument,
            // DefaultFriction, serves as the fallback.
            DataUtil.TryGetFloatConstantWithName(staticData, FrictionConstantName, out friction, friction);
            WorldFriction = friction;

            GameState = EngineState.Preparing;

            SiteData CurrentSiteData = staticData.GetAllDataComponents<SiteData>().Find(siteDataEntry => siteDataEntry.SiteName == SiteUserData.SiteName);
            if (CurrentSiteData != null)
            {
                World = new World(this, CurrentSiteData.Width, CurrentSiteData.Height);

                SpawnManager = new SpawnManager(this);
                IcecreamTruckManager = new IcecreamTruckManager(this);
            }
            else
            {
                logger.LogError("Site data not found for site name: " + SiteUserData.SiteName);
            }

            // Clears any replay playback from a previous init; only combat init on a replay sets
            // it again.
            replayController = null;

            formerCargoTruckData = new Dictionary<CargoTruckUserData, CargoTruckUserData>();
            AttackableDefenders = new List<Pawn>();
            AttackerPreferredBuildings = new Dictionary<string, List<Structure>>();
        }

        /// <summary>
        /// Builds a combat world from combatModel. The random seed is reset first, so any random
        /// draws made during setup follow the same sequence every time the same combat data is
        /// loaded. The defender's site is populated before AdjustAvailableResources because that
        /// method walks the spawned structures and looks up the HQ by id. The battle log snapshot
        /// is taken last, after the cargo trucks that can take part have been collected. Pass
        /// startCombat as false to leave the engine in Preparing until StartCombat is called.
        /// </summary>
        public void InitWorldEngineForCombat(bool startCombat)
        {
            // Reset random seed
            rand.ResetSeed(combatModel.RandomSeed);

            // Set up current player data
            SiteUserData = combatModel.DefenderData;
            AttackerUserData = combatModel.AttackerData;

            // Init
            InitCommon();

            // Track usable cargo trucks
            Dictionary<CargoTruckUserData, int> availableCargoTrucks = new Dictionary<CargoTruckUserData, int>();
            // A cargo truck can take part only if it carries at least one passenger and is not
            // being upgraded; the value 1 is what the Objective receives for each usable truck.
            for (int i = 0; i < AttackerUserData.CargoTrucks.Count; ++i)
            {
                if (AttackerUserData.CargoTrucks[i].PassengerCount > 0 && !timerManager.IsCargoTruckUpgrading(AttackerUserData, AttackerUserData.CargoTrucks[i].Id))
                {
                    availableCargoTrucks.Add(AttackerUserData.CargoTrucks[i], 1);
                }
            }
            // Applied to the defender's data before the world is built, so that assignments tied
            // to the defender's cargo trucks are released first.
            UnassignCargoTruckAssignees(combatModel.DefenderData);

            // Build world
            PopulateFromUserData(combatModel.DefenderData);

            // Adjust PVP values
            if (combatModel.IsPvp())
            {
                // Only PvP battles get resource scaling. A fresh replay recording and recovery
                // data are created only when a live PvP battle is played, not when a replay is
                // watched.
                AdjustAvailableResources();
                if (!combatModel.IsReplay)
                {
                    InitializeReplayRecord();
                    EnemySiteRecoveryData = new SiteRecoveryData();
                }
            }

            // Objective and Objects
            Objective = new Objective(this, combatModel.Objective, availableCargoTrucks);

            // Default war-truck entity used when the attacker has no war truck recorded.
            string warTruckUserData = "WarTruck_L1";
            if (!string.IsNullOrEmpty(AttackerUserData.WarTruck))
            {
                warTruckUserData = AttackerUserData.WarTruck;
            }
            WarTruck warTruck = new WarTruck(this, warTruckUserData);
            World.AddWarTruck(warTruck);
            worldEventHandler.OnNewWorldObject(warTruck);

            if (combatModel.IsReplay)
            {
                // During playback the recorded inputs drive the battle, and the auto-collect
                // sub-ability is set to the state it had at the start of the recorded battle.
                replayController = new ReplayController(this, combatModel.ReplayInputs);
                warTruck.DoSubAbility(SubAbilityType.AutoCollecting, combatModel.AutoCollectingAtStart);
            }

            // Init data record
            InitializeBattleLogRecord();

            // Start Combat
            if (startCombat)
            {
                StartCombat();
            }
        }

        /// <summary>
        /// Sets up a non-combat view of a site. There is no objective and no zombie manager, and
        /// the state goes straight to Running, so UpdateInternal advances StepNumber without ever
        /// reaching the win check. Mode is not set here; callers choose Home or Visit beforehand so
        /// that PopulateFromUserData spawns every structure.
        /// </summary>
        public void InitWorldEngineForHomeSite(UserDataModel siteData)
        {
            SiteUserData = siteData;
            InitCommon();
            Objective = null;
            ZombieManager = null;
            PopulateFromUserData(SiteUserData);
            GameState = EngineState.Running;
        }

        /// <summary>
        /// Minimal setup with the defender's site size and an objective that has no usable cargo
        /// trucks. No structures, war truck or battle log are created, and the state stays
        /// Preparing.
        /// </summary>
        public void InitWorldEngineForTest()
        {
            SiteUserData = combatModel.DefenderData;
            InitCommon();
            Objective = new Objective(this, combatModel.Objective, new Dictionary<CargoTruckUserData, int>());
        }

        /// <summary>
        /// Records who fought and their trophies and leagues at the start of combat, then stores a
        /// copy of each attacker cargo truck in formerCargoTruckData. Adding a truck that is
        /// already present would throw, but InitCommon replaces that dictionary on every init, so
        /// each init starts from an empty dictionary.
        /// </summary>
        private void InitializeBattleLogRecord()
        {
            ActiveBattleLog = new BattleLogRecord();
            ActiveBattleLog.BattleTime = timeSource.GetTime();
            ActiveBattleLog.AttackerName = AttackerUserData.Name;
            ActiveBattleLog.OpponentUserName = combatModel.DefenderData.Name;
            ActiveBattleLog.AttackerTrophy = AttackerUserData.Trophy;
            ActiveBattleLog.AttackerLeague = AttackerUserData.LeagueData.LeagueId;
            ActiveBattleLog.OpponentUserTrophy = combatModel.DefenderData.Trophy;
            ActiveBattleLog.OpponentUserLeague = combatModel.DefenderData.LeagueData.LeagueId;
            ActiveBattleLog.AttackIsRevenge = combatModel.AttackIsRevenge;

            for (int i = 0; i < AttackerUserData.CargoTrucks.Count; ++i)
            {
                formerCargoTruckData.Add(AttackerUserData.CargoTrucks[i], new CargoTruckUserData(AttackerUserData.CargoTrucks[i]));
            }
        }

        /// <summary>
        /// Matches assignments to cargo trucks by equal Id. For each match, all assignees of that
        /// assignment are released through AssignmentManager. The cost is assignments × trucks
        /// comparisons.
        /// </summary>
        private void UnassignCargoTruckAssignees(UserDataModel userDataModel)
        {
            for (int i = 0; i < userDataModel.Assignments.Count; ++i)
            {
                AssignmentUserData assignment = userDataModel.Assignments[i];
                for (int j = 0; j < userDataModel.CargoTrucks.Count; ++j)
                {
                    if (assignment.Id == userDataModel.CargoTrucks[j].Id)
                    {
                        Context.GetInstance<AssignmentManager>(true).UnassignAllFromAssignment(userDataModel, assignment, false);
                    }
                }
            }
        }

        #endregion Init

        /// <summary>
        /// Sends the war truck to the reachable point nearest the chosen location, then tells the
        /// combat event handler which object moved, by id.
        /// </summary>
        public void MoveWarTruckToLocation(Vec2 chosenLocation)
        {
            WarTruck warTruck = World.GetWarTruck();
            warTruck.WarTruckController.MoveToClosestPoint(chosenLocation, false);
            combatEventHandler.OnWarTruckMove(warTruck.Id);
        }

        public bool DoWarTruckAbility(string abilityName, Vec2 target)
        {
            return World.GetWarTruck().DoAbility(abilityName, target);
        }

        public void DoWarTruckSubAbility(string abilityName, bool toggleOn)
        {
            World.GetWarTruck().DoSubAbility(abilityName, toggleOn);
        }

        /// <summary>
        /// A repeated id replaces the earlier object, so the last object registered under an id
        /// wins. A null id throws, as Dictionary keys cannot be null.
        /// </summary>
        public void RegisterNamedWorldObject(string id, WorldObject worldObject)
        {
            if (!objectsById.ContainsKey(id))
            {
                objectsById.Add(id, worldObject);
            }
            else
            {
                objectsById[id] = worldObject;
            }
        }

        /// <summary>
        /// Null or empty ids are ignored; removing an id that is not registered has no effect.
        /// </summary>
        public void DeregisterNamedWorldObject(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                objectsById.Remove(id);
            }
        }

        /// <summary>
        /// Returns null for an unknown id, so callers must check the result. A null id throws from
        /// ContainsKey.
        /// </summary>
        public WorldObject GetWorldObjectFromId(string id)
        {
            if (objectsById.ContainsKey(id))
            {
                return objectsById[id];
            }
            return null;
        }

        /// <summary>
        /// Counts live defense-team pawns, leaving out refugees. Removed pawns come from a separate
        /// enumerator and are not counted here; FinalizeBattleLogRecord uses this count for
        /// PeopleKilledPct.
        /// </summary>
        public int GetDefendersRemaining()
        {
            int ret = 0;
            IEnumerator<Pawn> pawns = World.GetPawns();
            while (pawns.MoveNext())
            {
                if (pawns.Current.Team == WorldObject.GameTeam.Defense && !pawns.Current.IsRefugee)
                {
                    ret++;
                }
            }
            return ret;
        }

        /// <summary>
        /// An attacker counts as inside only if it lies strictly beyond the building min point on
        /// both axes, which means past both wall ends.
        /// </summary>
        public int GetAttackersRemainingInside()
        {
            int ret = 0;
            Vec2 buildingMinPoint = GetBuildingMinPoint();

            IEnumerator<Pawn> pawns = World.GetPawns();
            while (pawns.MoveNext())
            {
                if (pawns.Current.Team == WorldObject.GameTeam.Attack &&
                    pawns.Current.Position.x > buildingMinPoint.x &&
                    pawns.Current.Position.y > buildingMinPoint.y)
                {
                    ret++;
                }
            }
            return ret;
        }

        /// <summary>
        /// Uses the x of the west wall end's square and the y of the south wall end's square, and
        /// falls back to grid square (0,0) for a missing end. For example, a west square at x 3.5
        /// and a south square at y 2.5 give (3.0, 2.0) after the half-square offset.
        /// </summary>
        public Vec2 GetBuildingMinPoint()
        {
            // Find west-right and south-bottom coordinates from walled buildings
            int westX = (SiteUserData.WestWallEnd != null) ? SiteUserData.WestWallEnd.GridPosX : 0;
            int westY = (SiteUserData.WestWallEnd != null) ? SiteUserData.WestWallEnd.GridPosY : 0;
            int southX = (SiteUserData.SouthWallEnd != null) ? SiteUserData.SouthWallEnd.GridPosX : 0;
            int southY = (SiteUserData.SouthWallEnd != null) ? SiteUserData.SouthWallEnd.GridPosY : 0;
            Vec2 west = World.NavGrid.GetGridSquarePostion(westX, westY);
            Vec2 south = World.NavGrid.GetGridSquarePostion(southX, southY);

            Vec2 buildingMinPoint = new Vec2(west.x, south.y);
            // Ensure we stop before the walls start
            return buildingMinPoint - new Vec2(0.5f, 0.5f) * 1f;
        }

        /// <summary>
        /// Like GetBuildingMinPoint, but it pairs the west square's y with the south square's x and
        /// steps back a whole square on both axes.
        /// </summary>
        public Vec2 GetWallMinPoint()
        {
            int westX = (SiteUserData.WestWallEnd != null) ? SiteUserData.WestWallEnd.GridPosX : 0;
            int westY = (SiteUserData.WestWallEnd != null) ? SiteUserData.WestWallEnd.GridPosY : 0;
            int southX = (SiteUserData.SouthWallEnd != null) ? SiteUserData.SouthWallEnd.GridPosX : 0;
            int southY = (SiteUserData.SouthWallEnd != null) ? SiteUserData.SouthWallEnd.GridPosY : 0;
            Vec2 west = World.NavGrid.GetGridSquarePostion(westX, westY);
            Vec2 south = World.NavGrid.GetGridSquarePostion(southX, southY);

            Vec2 wallMinPoint = new Vec2(west.y, south.x);
            // Ensure we stop 1 square before the walls start
            return wallMinPoint - Vec2.one * 1f;
        }

        /// <summary>
        /// Picks a random point in the part of the map below or left of the town. With a y split, x
        /// spans the whole map width and y runs from the bottom edge up to the building min point
        /// minus minDistFromDown; an x split swaps the axes. For example, on a 40×40 map with a
        /// building min point of (5,5) and minDistFromDown 2, a y split gives x from -20 to 20 and
        /// y from -20 to 3, for NextFloat results from 0 to 1.
        /// </summary>
        public Vec2 GetRandomPositionOutsideTown(float minDistFromDown)
        {
            bool ySplit = false;
            if (SiteUserData.WestWallEnd != null && SiteUserData.SouthWallEnd != null)
            {
                // 50/50 chance between y split and x split
                ySplit = (rand.Next(2) == 0);
            }
            else
            {
                // Have to y split if x wall end doesn't exist and vice versa
                ySplit = (SiteUserData.WestWallEnd == null);
            }

            Vec2 minPos = GetBuildingMinPoint() - minDistFromDown * Vec2.one;
            if (ySplit)
            {
                minPos.x = World.SizeX/2f;
            }
            else
            {
                minPos.y = World.SizeY/2f;
            }

            Vec2 bottomLeft = new Vec2(-World.SizeX/2f, -World.SizeY/2f);
            Vec2 size = minPos - bottomLeft;

            return new Vec2(
                bottomLeft.x + rand.NextFloat() * size.x,
                bottomLeft.y + rand.NextFloat() * size.y);
        }

        /// <summary>
        /// True once combat has begun, including after it has ended.
        /// </summary>
        public bool IsCombatStarted()
        {
            return (GameState == EngineState.Running || GameState == EngineState.Finished);
        }

        /// <summary>
        /// With no objective (home site) there is nothing to wait for, so waiting counts as over.
        /// </summary>
        public bool WaitingTimeOver()
        {
            if (Objective != null)
            {
                return Objective.WaitingTimeOver();
            }
            return true;
        }

        /// <summary>
        /// Reseeds the random source again, so combat draws start from the same sequence regardless
        /// of any draws made since init. It then resets controller timers, creates the zombie
        /// manager and does its first spawns, and finally resets per-pawn state so that a site
        /// built in home mode behaves the same as one built for combat.
        /// </summary>
        public void StartCombat()
        {
            rand.ResetSeed(combatModel.RandomSeed);

            //The spawn timer, combat timer, and behaviour timer start reading from world time rather than 0 once this is called
            IEnumerator<WorldObject> objects = World.GetWorldObjects(false);
            while (objects.MoveNext())
            {
                if (objects.Current.Controller != null)
                {
                    objects.Current.Controller.SetTimeUntilControllerUpdate();
                    objects.Current.Controller.ActionTimer = 0;
                }
            }

            // The zombie manager exists only from this point, so UpdateInternal skips zombie
            // updates before combat starts.
            ZombieManager = new ZombieManager(this, combatModel.Objective, false);
            ZombieManager.DoInitialSpawning();

            IEnumerator<Pawn> pawns = World.GetPawns();
            while (pawns.MoveNext())
            {
                pawns.Current.PawnController.ResetPriority(); //Random priority needs be be recalculated at start of combat. Prevents variability in game due to home site not having varying priorities.
                pawns.Current.PawnController.BehaviourSpeedMultiplier = 1f; //Reset BehaviourSpeedMultiplier in case it's been set to 0 on an aborted attack
                pawns.Current.PawnController.NavManager.ClearPathAndMoveTarget(); //Reset cached path to ensure Navigation later matches World Time
                GameState = EngineState.Running;
            }
        }

        /// <summary>
        /// Fills in the battle log for the current combat; when there is no log, nothing happens.
        /// </summary>
        public void EndCombat()
        {
            FinalizeBattleLogRecord();
        }

        /// <summary>
        /// Filled in when combat ends. Deployed units for a truck are its snapshot passenger count
        /// minus its current one. For example, 10 at the start and 4 now records 6 deployed, and
        /// DestroyedCount counts that truck's passengers that are still registered by id but no
        /// longer alive. Percentages use original totals: 20 original defenders with 5 remaining
        /// gives PeopleKilledPct of 75.
        /// </summary>
        void FinalizeBattleLogRecord()
        {
            if (ActiveBattleLog == null)
            {
                return;
            }

            ActiveBattleLog.Score = Objective.GetWinConditionsMet();

            //Set DeployedUnits data
            for (int i = 0; i < AttackerUserData.CargoTrucks.Count; ++i)
            {
                CargoTruckUserData CurrentCargoTruck = AttackerUserData.CargoTrucks[i];

                // Indexing formerCargoTruckData relies on every current truck having been
                // snapshotted by InitializeBattleLogRecord.
                if (CurrentCargoTruck.PassengerCount < formerCargoTruckData[CurrentCargoTruck].PassengerCount)
                {
                    DeployedUnitRecord deployedUnitRecord = new DeployedUnitRecord();

                    deployedUnitRecord.CargoTruckId = CurrentCargoTruck.Id;
                    deployedUnitRecord.ZombieType = CurrentCargoTruck.PassengerType;
                    deployedUnitRecord.Count = formerCargoTruckData[CurrentCargoTruck].PassengerCount - CurrentCargoTruck.PassengerCount;

                    WorldObject cargoTruckAsWorldObject = GetWorldObjectFromId(CurrentCargoTruck.Id);
                    int deadCount = 0;
                    if (cargoTruckAsWorldObject != null)
                    {
                        // Assumes an object registered under a cargo-truck id is a Pawn, so that
                        // its Passengers list can be read.
                        Pawn cargoTruckAsPawn = cargoTruckAsWorldObject as Pawn;
                        for (int j = 0; j < cargoTruckAsPawn.Passengers.Count; ++j)
                        {
                            string passengerId = cargoTruckAsPawn.Passengers[j].Id;
                            WorldObject passenger = GetWorldObjectFromId(passengerId);
                            if (passenger != null && !passenger.IsAlive())
                            {
                                deadCount++;
                            }
                        }
                    }

                    deployedUnitRecord.DestroyedCount = deadCount;

                    ActiveBattleLog.DeployedUnits.Add(deployedUnitRecord);
                }
            }

            ActiveBattleLog.BuildingsDestroyedPct = 100f * (Objective.GetTotalStrucutres()-Objective.GetRemainingStructures()) / Objective.GetTotalStrucutres();
            ActiveBattleLog.PeopleKilledPct = 100f * (World.TotalOriginalDefenders - GetDefendersRemaining()) / World.TotalOriginalDefenders;
            // Plundered amounts are summed as floats across structures and converted to whole
            // numbers only here.
            ActiveBattleLog.GasPlundered = DataUtil.CastFloatToInt(GetTotalPlunderedResource(Currency.Gas));
            ActiveBattleLog.SupplyPlundered = DataUtil.CastFloatToInt(GetTotalPlunderedResource(Currency.Supply));

            ActiveBattleLog.TrophyReward = Objective.GetTrophyReward(ActiveBattleLog.Score);

            ActiveBattleLog.ReceivedDoubleReward = AttackerUserData.AdInfoUserData.DoubleCombatRewardTicket;
        }

        /// <summary>
        /// Advances exactly one fixed step; there is no variable time step.
        /// </summary>
        public void Update()
        {
            UpdateInternal(WorldEngine.FixedUpdateTime);
        }

        /// <summary>
        /// For example, StepNumber 31 gives 31 × 0.033 = 1.023 seconds. Because the counter starts
        /// at 1, a fresh engine already reports one step.
        /// </summary>
        public TimeSpan GetElapsedGameTime()
        {
            return TimeSpan.FromSeconds(StepNumber * WorldEngine.FixedUpdateTime);
        }

        /// <summary>
        /// One simulation step. The objective updates first, then replay inputs for this StepNumber
        /// are applied, so that recorded commands take effect before any object moves. If those
        /// inputs finished the battle, the rest of the step is skipped. Objects update next,
        /// followed by managers and spawning; the world change check and the two quad trees are
        /// refreshed last, so the next step's queries see this step's positions. The win check and
        /// the StepNumber increment run only while Running.
        /// </summary>
        private void UpdateInternal(float deltaSeconds)
        {
            if (Objective != null)
            {
                Objective.Update(deltaSeconds);
            }

            if (replayController != null)
            {
                replayController.ProcessInputs(StepNumber);
                if (GameState == EngineState.Finished)
                {
                    return;
                }
            }

            UpdatePawns(deltaSeconds);
            UpdateDeadPawns(deltaSeconds);
            UpdateStructures(deltaSeconds);
            if (World.GetWarTruck() != null)
            {
                World.GetWarTruck().Update(deltaSeconds);
            }
            UpdateCombatProcessables(deltaSeconds);

            if (ZombieManager != null)
            {
                ZombieManager.Update(deltaSeconds);
            }

            if (IcecreamTruckManager != null)
            {
                IcecreamTruckManager.Update(deltaSeconds);
            }

            SpawnManager.UpdateSpawning(deltaSeconds);

            World.CheckWorldChanged();
            World.DefenderQuadTree.Update();
            World.AttackerQuadTree.Update();

            if (GameState == EngineState.Running)
            {
                //Check win or loss states
                if (Objective != null)
                {
                    if (Objective.HasWon() || Objective.HasLost() || Objective.IsFinished())
                    {
                        GameState = EngineState.Finished;
                        // The log is finalized as soon as the battle ends, within the same step.
                        FinalizeBattleLogRecord();
                    }
                }

                StepNumber++;
            }
        }

        /// <summary>
        /// Removed pawns keep getting a final update only while their erase countdown is still
        /// positive.
        /// </summary>
        private void UpdateDeadPawns(float deltaSeconds)
        {
            IEnumerator<Pawn> pawns = World.GetRemovedPawns();
            while (pawns.MoveNext())
            {
                if (pawns.Current.EraseCompletlyCountdown > 0)
                {
                    pawns.Current.LastStandingUpdate(deltaSeconds);
                }
            }
        }

        /// <summary>
        /// Dead pawns are collected during the walk and removed afterwards, so the collection
        /// behind the enumerator does not change while it is being walked. For each removed pawn
        /// the world event handler is notified before the combat handler.
        /// </summary>
        private void UpdatePawns(float deltaSeconds)
        {
            List<Pawn> removePawns = new List<Pawn>();
            IEnumerator<Pawn> pawns = World.GetPawns();
            while (pawns.MoveNext())
            {
                if (pawns.Current.IsAlive())
                {
                    pawns.Current.Update(deltaSeconds);
                }
                else
                {
                    removePawns.Add(pawns.Current);
                }
            }
            for (int i = 0; i < removePawns.Count; ++i)
            {
                World.RemovePawn(removePawns[i]);
                worldEventHandler.OnWorldObjectRemoved(removePawns[i], false);
                if (combatEventHandler != null)
                {
                    combatEventHandler.OnWorldObjectRemoved(removePawns[i]);
                }
            }
        }

        /// <summary>
        /// Dead structures are removed in three stages: first from the world, then
        /// OnStructureDestroyed runs, then both handlers are notified.
        /// </summary>
        private void UpdateStructures(float deltaSeconds)
        {
            List<Structure> removeStructures = new List<Structure>();
            IEnumerator<Structure> updateStructures = World.GetStructures();
            while (updateStructures.MoveNext())
            {
                if (updateStructures.Current.IsAlive())
                {
                    updateStructures.Current.Update(deltaSeconds);
                }
                else
                {
                    removeStructures.Add(updateStructures.Current);
                }
            }
            for (int i = 0; i < removeStructures.Count; ++i)
            {
                Structure currentStructure = removeStructures[i];
                World.RemoveStructure(currentStructure);
                currentStructure.OnStructureDestroyed();
                worldEventHandler.OnWorldObjectRemoved(currentStructure, false);
                if (combatEventHandler != null)
                {
                    combatEventHandler.OnWorldObjectRemoved(currentStructure);
                }
            }
        }

        private void UpdateCombatProcessables(float deltaSeconds)
        {
            List<CombatProcessable> removeCombatProcessables = new List<CombatProcessable>();
            List<CombatProcessable> combatProcessables = World.GetCombatProcessables();
            // The count is read before the loop, so processables appended to the list during this
            // pass are not updated until the next step.
            int combatProcessableCount = combatProcessables.Count;
            for (int i = 0; i < combatProcessableCount; ++i)
            {
                combatProcessables[i].Update(deltaSeconds);
                if (combatProcessables[i].ShouldBeRemoved())
                {
                    removeCombatProcessables.Add(combatProcessables[i]);
                }
            }
            for (int i = 0; i < removeCombatProcessables.Count; ++i)
            {
                if (combatEventHandler != null)
                {
                    // The destroyed event is raised while the processable is still in the world,
                    // and it is removed only afterwards.
                    combatEventHandler.OnCombatProcessableDestroyed(removeCombatProcessables[i]);
                }
                World.RemoveCombatProcessable(removeCombatProcessables[i]);
            }
        }

        /// <summary>
        /// Spawns every structure in the user data plus generated walls. Copies of the south wall
        /// end run east along x and copies of the west wall end run north along y, up to the map
        /// size. For example, a south end at x 10 on a 40-wide map adds walls at x 11 to 39.
        /// Generated walls get a null Id, so they are not found through id lookup by user-data id.
        /// </summary>
        private void PopulateFromUserData(UserDataModel userData)
        {
            List<StructureUserData> structuresToSpawn = new List<StructureUserData>(userData.GetAllStructures());

            if (userData.SouthWallEnd != null)
            {
                for (int i = userData.SouthWallEnd.GridPosX + 1; i < (World.SizeX / 1f); i++)
                {
                    StructureUserData newWall = new StructureUserData(userData.SouthWallEnd);
                    newWall.Id = null;
                    newWall.GridPosX = i;
                    structuresToSpawn.Add(newWall);
                }
            }

            if (userData.WestWallEnd != null)
            {
                for (int i = userData.WestWallEnd.GridPosY + 1; i < (World.SizeY / 1f); i++)
                {
                    StructureUserData newWall = new StructureUserData(userData.WestWallEnd);
                    newWall.Id = null;
                    newWall.GridPosY = i;
                    structuresToSpawn.Add(newWall);
                }
            }

            // If there's a quarantine station, don't spawn walls that might be coincident
            for (int i = 0; i < structuresToSpawn.Count; i++)
            {
                if (structuresToSpawn[i].HasTag(StructureTag.QuarantineStation))
                {
                    StructureUserData qStationData = structuresToSpawn[i];
                    StructureData qStationStructData = staticData.GetFirstDataComponent<StructureData>(qStationData.ObjectName, false);

                    for (int j = 0; j < structuresToSpawn.Count; j++)
                    {
                        if (structuresToSpawn[j].HasTag(StructureTag.Wall)
                            && structuresToSpawn[j].GridPosX >= qStationData.GridPosX && structuresToSpawn[j].GridPosX < qStationData.GridPosX + qStationStructData.GridSizeX
                            && structuresToSpawn[j].GridPosY >= qStationData.GridPosY && structuresToSpawn[j].GridPosY < qStationData.GridPosY + qStationStructData.GridSizeY)
                        {
                            // The index is decremented after RemoveAt so that the element shifted
                            // into this slot is checked as well.
                            structuresToSpawn.RemoveAt(j--);
                        }
                    }

                    break;
                }
            }
            
            for (int i = 0; i < structuresToSpawn.Count; ++i)
            {
                StructureUserData structureToSpawn = structuresToSpawn[i];
                StructureData structData = staticData.GetFirstDataComponent<StructureData>(structureToSpawn.ObjectName, true);

                if (structData != null)
                {
                    // Outside Home and Visit, a structure is spawned only if it lies at or beyond
                    // the west wall end's x and the south wall end's y.
                    if (Mode == SimMode.Home || Mode == SimMode.Visit || (structureToSpawn.GridPosX >= userData.WestWallEnd.GridPosX && structureToSpawn.GridPosY >= userData.SouthWallEnd.GridPosY))
                    {
                        SpawnManager.SpawnStructure(structureToSpawn.ObjectName, structureToSpawn.Id, World.NavGrid.GetCenterOfArea(structureToSpawn.GridPosX, structureToSpawn.GridPosY, structData.GridSizeX, structData.GridSizeY), null, true);
                    }
                }
                else
                {
                    logger.LogWarning("Unrecognised object " + structureToSpawn.ObjectName);
                }
            }

            // A spawning pass with zero elapsed time follows the requests. In combat init,
            // AdjustAvailableResources runs next and walks the structures present in the world
            // after this pass.
            SpawnManager.UpdateSpawning(0);
        }

        /// <summary>
        /// Scales the resources the defender's buildings hold in PvP. When the attacker's HQ
        /// outranks the defender's, a reduction from the level-gap list is applied to every
        /// structure's resources. Storage totals per currency are then capped at the max for the
        /// defender's HQ level, also multiplied by the HQ multiplier. If a setting or HQ is
        /// missing, an error is logged and nothing further is changed.
        /// </summary>
        private void AdjustAvailableResources()
        {
            // Get level of the enemy base
            int opponentHqLevel = -1;
            StructureUserData opponentHqUserData = null;
            for (int i = 0; i < combatModel.DefenderData.Buildings.Count; ++i)
            {
                if (combatModel.DefenderData.Buildings[i].HasTag(StructureTag.Headquarters))
                {
                    opponentHqUserData = combatModel.DefenderData.Buildings[i];
                    opponentHqLevel = lockManager.GetEntityLevel(opponentHqUserData.ObjectName);
                    break;
                }
            }
            if (opponentHqUserData == null)
            {
                logger.LogError("Invalid opponent HQ level");
                return;
            }

            // Get level of our base
            int attackerHqLevel = -1;
            for (int i = 0; i < AttackerUserData.Buildings.Count; ++i)
            {
                if (AttackerUserData.Buildings[i].HasTag(StructureTag.Headquarters))
                {
                    attackerHqLevel = lockManager.GetEntityLevel(AttackerUserData.Buildings[i].ObjectName);
                    break;
                }
            }
            if (attackerHqLevel == -1)
            {
                logger.LogError("Invalid user HQ level");
                return;
            }

            List<FloatListData> plunderSettings = staticData.GetDataComponents<FloatListData>(PlunderSettingsEntityName);

            // Get HQ multiplier
            float hqMultiplier = 1.0f;
            if (attackerHqLevel > opponentHqLevel)
            {
                FloatListData hqLevelGapReductions = plunderSettings.Find(floatList => floatList.ListName == HqLevelGapListName);
                if (hqLevelGapReductions == null)
                {
                    logger.LogError("Could not find HQ level gap reductions list");
                    return;
                }

                // For example, with gap list [10, 25, 50], attacker level 5 against defender level
                // 3 uses index 1, giving multiplier 0.75. A gap of 7 is clamped to the last index,
                // giving 0.5.
                int index = Math.Min(attackerHqLevel - opponentHqLevel - 1, hqLevelGapReductions.Floats.Count-1);
                hqMultiplier = 1.0f - (hqLevelGapReductions.Floats[index] / 100.0f);
            }

            IEnumerator<Structure> it = World.GetStructures();
            float supplyStored = 0;
            float gasStored = 0;
            while (it.MoveNext())
            {
                for (int i = 0; i < it.Current.ContainedResources.Count; ++i)
                {
                    Currency currentCurrency = it.Current.ContainedResources[i].Currency;

                    // Amounts are truncated to whole numbers after scaling, and every structure is
                    // scaled, not only storage structures.
                    it.Current.ContainedResources[i].Amount = (int)(it.Current.ContainedResources[i].Amount * hqMultiplier);

                    if (it.Current.HasTag(StructureTag.ResourceStorage))
                    {
                        switch(currentCurrency)
                        {
                            case Currency.Supply:
                                supplyStored += it.Current.ContainedResources[i].Amount;
                            break;
                            case Currency.Gas:
                                gasStored += it.Current.ContainedResources[i].Amount;
                            break;
                            default:
                            break;
                        }
                    }
                }
            }

            FloatListData resMaxList = plunderSettings.Find(floatList => floatList.ListName == HqMaxPlunderListName);
            if (resMaxList == null || opponentHqLevel > resMaxList.Floats.Count)
            {
                logger.LogError("Could not find plunder maximums list or hq level is larger than list");
                return;
            }

            // Uses the defender's HQ level minus one as the index into the maximums list.
            float maxAvailable = resMaxList.Floats[opponentHqLevel - 1] * hqMultiplier;
            if (gasStored > maxAvailable || supplyStored > maxAvailable)
            {
                it.Reset();
                int moddedGas = 0;
                int moddedSupply = 0;
                while (it.MoveNext())
                {
                    for (int i = 0; i < it.Current.ContainedResources.Count; ++i)
                    {
                        if (it.Current.HasTag(StructureTag.ResourceStorage))
                        {
                            switch(it.Current.ContainedResources[i].Currency)
                            {
                                case Currency.Supply:
                                    if (supplyStored > maxAvailable)
                                    {
                                        // Each storage amount is scaled by max / total and
                                        // truncated. For example, with a max of 1000 and two
                                        // storages holding 700 and 800, they become 466 and 533,
                                        // which sum to 999.
                                        it.Current.ContainedResources[i].Amount = (int)(it.Current.ContainedResources[i].Amount * ((float)maxAvailable / supplyStored));
                                        moddedSupply += it.Current.ContainedResources[i].Amount;
                                    }
                                break;
                                case Currency.Gas:
                                    if (gasStored > maxAvailable)
                                    {
                                        it.Current.ContainedResources[i].Amount = (int)(it.Current.ContainedResources[i].Amount * ((float)maxAvailable / gasStored));
                                        moddedGas += it.Current.ContainedResources[i].Amount;
                                    }
                                break;
                                default:
                                break;
                            }
                        }
                    }
                }

                // Comp to nearest integer if modded is slightly less than max
                if ((gasStored > maxAvailable && moddedGas < maxAvailable)
                    || (supplyStored > maxAvailable && moddedSupply < maxAvailable))
                {
                    // Add leftover to the HQ
                    Structure opponentHq = (objectsById[opponentHqUserData.Id]) as Structure;

                    for (int i = 0; i < opponentHq.ContainedResources.Count; ++i)
                    {
                        switch(opponentHq.ContainedResources[i].Currency)
                        {
                            case Currency.Supply:
                                if (supplyStored > maxAvailable && moddedSupply < maxAvailable)
                                {
                                    opponentHq.ContainedResources[i].Amount += (int)(maxAvailable - moddedSupply);
                                }
                            break;
                            case Currency.Gas:
                                if (gasStored > maxAvailable && moddedGas < maxAvailable)
                                {
                                    opponentHq.ContainedResources[i].Amount += (int)(maxAvailable - moddedGas);
                                }
                            break;
                            default:
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the recorder for a live PvP battle and starts it.
        /// </summary>
        void InitializeReplayRecord()
        {
            RecordingReplayData = new ReplayDataManager();
            RecordingReplayData.RecordStart();
        }

        /// <summary>
        /// Sums the plunder of every structure returned by World.GetAllStructures, not
        /// World.GetStructures.
        /// </summary>
        public float GetTotalPlunderedResource(Currency currency)
        {
            float total = 0;
            foreach (Structure structure in World.GetAllStructures())
            {
                total += structure.GetPlunderedResource(currency);
            }

            return total;
        }

        /// <summary>
        /// Measures from the closest point on each structure, not its centre, and compares squared
        /// distances, with the boundary included. For example, radius 3 and a closest point 3 units
        /// away gives 9 &lt;= 9, so that structure is included.
        /// </summary>
        public List<Structure> GetStructuresInArea(Vec2 impactPosition, float radius)
        {
            List<Structure> structuresInArea = new List<Structure>();
            IEnumerator<Structure> pawns = World.GetStructures();
            while (pawns.MoveNext())
            {
                if (pawns.Current.HasTag(StructureTag.Wall))
                {
                    continue; //Walls are too frequent, so they are ignored.
                }

                float targetSqrDist = (pawns.Current.GetClosestPointOnObject(impactPosition) - impactPosition).sqrMagnitude;

                if (targetSqrDist <= Math.Pow(radius, 2)) //radius squared
                {
                    structuresInArea.Add(pawns.Current);
                }
            }

            return structuresInArea;
        }
    }
}
