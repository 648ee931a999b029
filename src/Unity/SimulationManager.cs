/*
 * Connects the WorldEngine simulation to Unity GameObjects for the three scene modes: combat, home
 * site and visit. Start copies the mode into the engine and collects the ids of the structures
 * that must appear before the scene-enter task is completed. It then initializes the engine, the
 * UI and the site prefabs for that mode. Each world object passed to OnNewWorldObject gets a
 * loaded prefab wrapped in a PhysicalObject, kept in worldGameObjects, and projectiles get one or
 * more visual copies in physicalProjectiles. Update spends real time in fixed 0.033 s engine steps
 * and then syncs the visuals. In combat it also checks for the Finished state, where
 * CheckGameState settles plunder, trophies, logs, tracking and the result screen.
 */
using Obbenor.Game.AI;
using Obbenor.Game.Assets;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Network;
using Obbenor.Game.Tutorial;
using Obbenor.Game.UI;
using Obbenor.Game.Util;
using Obbenor.Game.World;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Obbenor.Game.Unity
{
    public class SimulationManager : UnitySingleton
    {
        /// <summary>
        /// Copied into WorldEngine.SimMode by Start. It also selects the user data, the UI and site
        /// managers, and the PhysicalObject prefabs that are used.
        /// </summary>
        public enum SimMode
        {
            Combat,
            Home,
            Visit
        }

        private static Context context
        {
            // Every dependency below is looked up in this shared context. The property getters
            // repeat the lookup on each access.
            get { return MainContext.Instance; }
        }

        private ILoggerHandler logger
        {
            get { return context.GetInstance<ILoggerHandler>(true); }
        }

        private TaskManager taskManager
        {
            get { return context.GetInstance<TaskManager>(true); }
        }

        private AssetLoader assetLoader
        {
            get { return context.GetInstance<AssetLoader>(true); }
        }

        /// <summary>
        /// Unlike the surrounding properties, this field and currencyManager are resolved once,
        /// when the component is constructed. MainContext must therefore already hold these
        /// instances when the component is created, and the field keeps the instance it found then.
        /// </summary>
        private WorldEngine worldEngine = context.GetInstance<WorldEngine>(true);

        private CombatModel combatModel
        {
            get { return context.GetInstance<CombatModel>(true); }
        }
        
        private UserDataManager userDataManager
        {
            get { return context.GetInstance<UserDataManager>(true); }
        }
        
        private IStaticDataModel staticData
        {
            get { return context.GetInstance<IStaticDataModel>(true); }
        }

        private SceneNavigationManager sceneNavigationManager
        {
            get { return context.GetInstance<SceneNavigationManager>(true); }
        }

        private CurrencyManager currencyManager = context.GetInstance<CurrencyManager>(true);

        private CombatPrefabModel combatPrefabModel
        {
            get { return context.GetInstance<CombatPrefabModel>(true); }
        }

        private HomePrefabModel homePrefabModel
        {
            get { return context.GetInstance<HomePrefabModel>(true); }
        }

        private CampaignManager campaignManager
        {
            get { return context.GetInstance<CampaignManager>(true); }
        }
        
        private CombatUIManager combatUIManager
        {
            get { return context.GetInstance<CombatUIManager>(true); }
        }

        private HomeSiteUiManager homeUIManager
        {
            get { return context.GetInstance<HomeSiteUiManager>(true); }
        }

        private VisitUIManager visitUIManager
        {
            get { return context.GetInstance<VisitUIManager>(true); }
        }

        private HomeSiteManager homeSiteManager
        {
            get { return context.GetInstance<HomeSiteManager>(true); }
        }

        private VisitSiteManager visitSiteManager
        {
            get { return context.GetInstance<VisitSiteManager>(true); }
        }

        private UserRefugeeManager userRefugeeManager
        {
            get { return context.GetInstance<UserRefugeeManager>(true); }
        }

        private AchievementManager achievementManager
        {
            get { return context.GetInstance<AchievementManager>(true); }
        }

        private CombatAudioManager combatAudioManager
        {
            get { return context.GetInstance<CombatAudioManager>(true); }
        }

        private AudioManager audioManager
        {
            get { return context.GetInstance<AudioManager>(true); }
        }

        public int MaxSpeedMultiplier = 4;

        /// <summary>
        /// Sets how many engine steps run per 0.033 s slice of real time, and the speed given to
        /// animators. ToggleWorldSpeed switches it between 1 and 2.
        /// </summary>
        public int WorldSpeedMultiplier = 1;


        private AssignmentManager assignmentManager
        {
            get { return context.GetInstance<AssignmentManager>(true); }
        }

        private TutorialManager tutorialManager
        {
            get { return context.GetInstance<TutorialManager>(true); }
        }

        private GameNotificationManager gameNotificationManager
        {
            get { return context.GetInstance<GameNotificationManager>(true); }
        }

        private HomeSiteZombieManager homeSiteZombieManager
        {
            get { return context.GetInstance<HomeSiteZombieManager>(true); }
        }

        private AdvertisementManager advertisementManager
        {
            get { return context.GetInstance<AdvertisementManager>(true); }
        }

        private LeagueManager leagueManager
        {
            get { return context.GetInstance<LeagueManager>(true); }
        }

        private GuideMissionManager guideMissionManager
        {
            get { return context.GetInstance<GuideMissionManager>(true); }
        }

        public bool IsEditMode { get; private set; }

        private const float WallSizeIncrease = 1.5f;
        private const float WallCornerSizeIncrease = 2.5f;
        private const float ProjectileHeightOffset = 0.7f;

        private const float WalkSoundInterval = 3f;
        private const float DelaySecsAfterReplayEnds = 3f;
        private const float DefaultMeshHeightReduction = 0.6f;
        private const float DefaultMinColliderHeight = 1f;
        private const float DefaultMaxColliderHeight = 5f;

        /// <summary>
        /// Names of float constants that InitializeSimulation passes to
        /// DataUtil.TryGetFloatConstantWithName, together with the matching Default value above.
        /// </summary>
        private const string MeshHeightReductionConstName = "MeshHeightReduction";
        private const string MinColliderHeightConstName = "MinColliderHeight";
        private const string MaxColliderHeightConstName = "MaxColliderHeight";

        /// <summary>
        /// Refugees walk back into their buildings at twice their base speed during unscattering
        /// (see UpdateScatteredPeople).
        /// </summary>
        private const float UnscatterMoveSpeedMultiplier = 2f;
        
        public SimMode Mode = SimMode.Combat;
        public bool WorldPaused = false;

        /// <summary>
        /// Maps each simulation object to its Unity visual. Entries are added by
        /// InitWorldObjectPrefab and LinkNewWorldObjectToOldPhysicalObject, both with Add, so a
        /// world object can be registered only once. OnWorldObjectRemoved removes entries.
        /// </summary>
        private Dictionary<WorldObject, PhysicalObject> worldGameObjects;
        /// <summary>
        /// One simulation projectile can own several visuals: CreateAndTrackProjectile adds one per
        /// active weapon point of the attacker.
        /// </summary>
        private Dictionary<Projectile, List<VisualProjectile>> physicalProjectiles;

        /// <summary>
        /// Real time not yet consumed by engine steps. Update adds Time.deltaTime to it and
        /// subtracts 0.033 for each batch it runs.
        /// </summary>
        private float realTimeExcess;
        /// <summary>
        /// walkSoundTimer counts up to WalkSoundInterval. walkSoundIndex moves round-robin through
        /// the list of walk sounds still audible.
        /// </summary>
        private float walkSoundTimer;
        private int walkSoundIndex;

        /// <summary>
        /// Created only for non-replay combat in InitializeWorldAndMission. The logging setters and
        /// UpdateCombatAchievements dereference it.
        /// </summary>
        private AdditionalBattleLogRecord additionalBattleLog;

        public float MeshHeightReduction;
        public float MinColliderHeight;
        public float MaxColliderHeight;

        /// <summary>
        /// Both are invoked directly and checked for null first. OnQuarantineStationSpawn fires
        /// only for quarantine-station structures created in home or visit mode.
        /// </summary>
        public Action<bool> OnEditModeChangeEvent;
        public Action<PhysicalObject> OnQuarantineStationSpawn;

        /// <summary>
        /// Ids of the structures that must be attempted before the scene-enter task is completed.
        /// Filled in InitializeSimulation and emptied by OnCreateStructureAttempted.
        /// </summary>
        private List<string> initialBuildingsToInstantiate;

        /// <summary>
        /// Parallel lists: removedWallGameObject[i] is the debris object built for removedWall[i].
        /// Entries are only ever appended, never removed, so the indices stay aligned.
        /// </summary>
        private List<Structure> removedWall;
        private List<GameObject> removedWallGameObject;

        const float halfRotation = 180f;

        const float quaterRotation = 90f;

        /// <summary>
        /// True only while UpdatePhysicalObjects runs. During that window the currency getters read
        /// the per-frame caches instead of asking CurrencyManager.
        /// </summary>
        bool SiteCurrencyCalculated = false;
        Dictionary<Core.Currency, int> MaxCurrenciesThisFrame;
        Dictionary<string, CurrencyAmount> CollectableCurrenciesThisFrame;

        /// <summary>
        /// Registers a pending scene-enter task before anything loads. Only
        /// OnCreateStructureAttempted and NotifySimulationReadyAfterDelay complete it, once every
        /// id in initialBuildingsToInstantiate has been attempted.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            sceneNavigationManager.NotifySceneEnterTaskPending();
        }

        protected void Start()
        {
            // The dictionaries must exist before InitializeSimulation. Site and world-object
            // prefabs load through callbacks that register into them.
            worldGameObjects = new Dictionary<WorldObject, PhysicalObject>();
            physicalProjectiles = new Dictionary<Projectile, List<VisualProjectile>>();
            MaxCurrenciesThisFrame = new Dictionary<Core.Currency, int>();
            CollectableCurrenciesThisFrame = new Dictionary<string, CurrencyAmount>();

            // Keeps the engine's own mode enum in step with this component's inspector-set Mode
            // before the engine is initialized.
            switch (Mode)
            {
                case SimMode.Combat:
                    worldEngine.Mode = WorldEngine.SimMode.Combat;
                    break;
                case SimMode.Home:
                    worldEngine.Mode = WorldEngine.SimMode.Home;
                    break;
                case SimMode.Visit:
                    worldEngine.Mode = WorldEngine.SimMode.Visit;
                    break;
            }
            
            // With false this only informs OnEditModeChangeEvent listeners. The pawn despawn
            // branch runs only when entering edit mode.
            SetGlobalEditMode(false);

            InitializeSimulation();
        }

        private void InitializeSimulation()
        {
            // The three lists are created fresh here, so a second call would discard any pending
            // ids and wall debris bookkeeping.
            initialBuildingsToInstantiate = new List<string>();
            removedWall = new List<Structure>();
            removedWallGameObject = new List<GameObject>();

            // The collider limits and the mesh height reduction come from static data, with the
            // constants above as defaults.
            DataUtil.TryGetFloatConstantWithName(staticData, MinColliderHeightConstName, out MinColliderHeight, DefaultMinColliderHeight);
            DataUtil.TryGetFloatConstantWithName(staticData, MaxColliderHeightConstName, out MaxColliderHeight, DefaultMaxColliderHeight);
            DataUtil.TryGetFloatConstantWithName(staticData, MeshHeightReductionConstName, out MeshHeightReduction, DefaultMeshHeightReduction);

            UserDataModel currentUserData = GetCurrentUserData();
            // In combat every building id of the defender is waited for. In home and visit modes
            // only buildings and nature objects that have StructureData are listed, so entries
            // without such data never hold up the scene-enter task.
            if (Mode == SimMode.Combat)
            {
                initialBuildingsToInstantiate.AddRange(currentUserData.Buildings.ConvertAll(delegate(StructureUserData building) { return building.Id; }));

                InitializeWorldAndMission(combatModel.StartCombat);
            }
            else
            {
                for (int i = 0; i < currentUserData.Buildings.Count; i++)
                {
                    if (staticData.GetFirstDataComponent<StructureData>(currentUserData.Buildings[i].ObjectName, false) != null)
                    {
                        initialBuildingsToInstantiate.Add(currentUserData.Buildings[i].Id);
                    }
                }
                
                for (int i = 0; i < currentUserData.Nature.Count; i++)
                {
                    if (staticData.GetFirstDataComponent<StructureData>(currentUserData.Nature[i].ObjectName, false) != null)
                    {
                        initialBuildingsToInstantiate.Add(currentUserData.Nature[i].Id);
                    }
                }

                if (Mode == SimMode.Home)
                {
                    InitializeHomeSite();
                }
                else
                {
                    InitializeVisitSite();    
                }
            }
        }
        
        private void InitializeHomeSite()
        {
            // The home site is built from the local user's own data, then its UI, then the site's
            // scenery prefabs.
            worldEngine.InitWorldEngineForHomeSite(userDataManager.GetLocalUserData());

            homeUIManager.Initialize();

            LoadSitePrefabs(worldEngine.SiteUserData.SiteName);
        }

        private void InitializeVisitSite()
        {
            // A visited site is built from the defender data in combatModel through the same
            // engine initializer as the home site. The visit manager is told the sim has started
            // only after the UI and site prefabs are requested.
            worldEngine.InitWorldEngineForHomeSite(combatModel.DefenderData);

            visitUIManager.Initialize();

            LoadSitePrefabs(worldEngine.SiteUserData.SiteName);

            visitSiteManager.OnSimStarted();
        }

        public void InitializeWorldAndMission(bool startCombat)
        {
            // Scatter state is reset on every call. Update reads it while the engine is Preparing.
            scatteredPeople = new List<Pawn>();
            unscatterPaths = new Dictionary<Pawn, List<NavNode>>();

            worldEngine.InitWorldEngineForCombat(startCombat);

            // When no refugees will scatter, marking scattering as started lets Update move the
            // engine from Preparing to Waiting on its first frame, because scatteredPeople is
            // empty.
            if (!ShouldScatterRefugees())
            {
                scatteringStarted = true;
            }

            LoadSitePrefabs(worldEngine.SiteUserData.SiteName);
            
            // Only live battles get an additional battle log. Replays switch the combat UI into
            // replay mode instead, before the UI is initialized for combat.
            if (!combatModel.IsReplay)
            {
                additionalBattleLog = new AdditionalBattleLogRecord();
            }
            else
            {
                combatUIManager.SetReplayMode();
            }

            combatUIManager.InitializeForCombat(startCombat);

            SetCombatStartTracking(startCombat);

            // CombatModel으로 판단
            StartCoroutine(CheckTutorialTrigger());
        }

        /// <summary>
        /// Yields one frame before checking, then fires the tutorial trigger only for the PvE stage
        /// named Small_Creek.
        /// </summary>
        private IEnumerator CheckTutorialTrigger()
        {
            yield return null;
            
            if (!combatModel.IsPvp()
                && combatModel.PveStageName == "Small_Creek")
            {
                tutorialManager.OnTrigger(TutorialManager.TutorialTrigger.SecondPveStageStarted);
            }            
        }
        
        /// <summary>
        /// True only for a live, non-replay PvP combat in the engine's combat mode that has not yet
        /// started. Refugees are scattered only in that pre-battle phase.
        /// </summary>
        private bool ShouldScatterRefugees()
        {
            return worldEngine.Mode == WorldEngine.SimMode.Combat
                   && !combatModel.IsReplay
                   && combatModel.IsPvp()
                   && !combatModel.StartCombat;
        }

        private void LoadSitePrefabs(string siteName)
        {
            // Picks the first SiteData whose SiteName matches. Each of its prefabs is instantiated
            // unparented, at the prefab's own pose, when its asynchronous load completes. An
            // unknown name only logs an error.
            SiteData currentSiteData = staticData.GetAllDataComponents<SiteData>().Find(delegate(SiteData siteDataEntry) { return siteDataEntry.SiteName == siteName; });
            if (currentSiteData != null)
            {
                for (int i = 0; i < currentSiteData.SitePrefabs.Count; i++)
                {
                    assetLoader.Load(currentSiteData.SitePrefabs[i], delegate(UnityEngine.Object loadedObject)
                    {
                        Instantiate(loadedObject);
                    });
                }
            }
            else
            {
                logger.LogError("Could not load data for site with name: " + siteName);
            }
        }

        private void SetCombatStartTracking(bool startCombat)
        {
            // Start-of-combat tracking is pushed only when all three hold: combat has started, it
            // is not a replay, and it is PvE.
            if (!startCombat)
            {
                return;
            }

            if (combatModel.IsReplay)
            {
                return;
            }

            if (combatModel.IsPvp())
            {
                return;
            }

            TrackingEventListener.Instance.PushForZombieCorpsCountForCombatStart(combatModel);
            GoogleAnalyticsManager.Instance.PushForZombieCorpsCountForCombatStart(combatModel);
        }

        /// <summary>
        /// Flips between 1 and 2 only, then reapplies animator speeds to every registered visual.
        /// </summary>
        public void ToggleWorldSpeed()
        {
            WorldSpeedMultiplier = WorldSpeedMultiplier == 1 ? 2 : 1;
            SetAnimatorSpeeds(WorldSpeedMultiplier);
        }

        public void TogglePause()
        {
            TogglePause(!WorldPaused);
        }

        public void TogglePause(bool pause)
        {
            // WorldPaused must be set before SetAnimatorSpeeds, because SetAnimationMultiplier
            // reads the fields rather than its argument. Paused objects get speed 0 and resumed
            // ones get WorldSpeedMultiplier.
            WorldPaused = pause;
            SetAnimatorSpeeds(WorldPaused ? 0 : WorldSpeedMultiplier);
        }

        public void EndCombat(bool quitRequested = false)
        {
            // For PvP, combat counts as started if the engine was Running and this is not a
            // replay. For PvE that value is replaced by whether the combat UI recorded engagement.
            bool hadCombatStarted = worldEngine.GameState == WorldEngine.EngineState.Running && !combatModel.IsReplay;

            if (!combatModel.IsPvp())
            {
                hadCombatStarted = combatUIManager.CombatEngaged;
            }

            // The state is forced to Finished before CheckGameState, whose first test returns
            // early for any other state.
            worldEngine.EndCombat();
            worldEngine.GameState = WorldEngine.EngineState.Finished;
            CheckGameState(true, quitRequested, hadCombatStarted);
        }
        
        public void Update()
        {
            // Nothing runs when finished, when the world is absent, or when paused. The return
            // comes before realTimeExcess grows, so paused time is never caught up later.
            if (worldEngine.GameState == WorldEngine.EngineState.Finished || worldEngine.World == null || WorldPaused)
            {
                return;
            }

            // While Preparing, the engine moves to Waiting only once scattering has begun and
            // every scattered pawn has arrived. Until then the refugees are walked one step per
            // frame.
            if (worldEngine.GameState == WorldEngine.EngineState.Preparing)
            {
                bool unscatteringJustFinished = (scatteringStarted && scatteredPeople.Count == 0);
                if (unscatteringJustFinished)
                {
                    worldEngine.GameState = WorldEngine.EngineState.Waiting;
                }
                else
                {
                    UpdateScatteredPeople();
                }
            }

            bool didSimulationUpdate = false;
            realTimeExcess += Time.deltaTime;
            // At most one batch of steps runs per frame, and any leftover carries over. With 0.02
            // s frames: after frame 1 the excess is 0.02, so nothing runs. After frame 2 it is
            // 0.04, so one batch runs and 0.007 remains.
            if (realTimeExcess > 0.033f)
            {
                for (int i = 0; i < WorldSpeedMultiplier; i++)
                {
                    worldEngine.Update();
                }

                didSimulationUpdate = true;
                realTimeExcess -= 0.033f;
            }

            if (didSimulationUpdate)
            {
                if (Mode == SimMode.Combat)
                {
                    // Replays pass hadCombatStarted as false, so their end is handled by the
                    // not-started branch of CheckGameState.
                    CheckGameState(false, false, !combatModel.IsReplay);
                }

                // Visuals advance by the simulated time just consumed, for example 0.066 s at
                // double speed.
                UpdatePhysicalObjects(0.033f * WorldSpeedMultiplier);

                // Site selection is unblocked after each simulation step in home and visit modes.
                if (Mode != SimMode.Combat)
                {
                    if (Mode == SimMode.Home)
                    {
                        homeSiteManager.SelectionBlocked = false;
                    }
                    else
                    {
                        visitSiteManager.SelectionBlocked = false;
                    }
                }
            }

            if (Mode == SimMode.Combat)
            {
                // Every WalkSoundInterval seconds in combat, one walk sound from the distinct
                // sounds still audible is played. The index wraps to 0 when it runs past the end,
                // for example when the list shrinks from three sounds to two while the index is 2.
                walkSoundTimer += Time.deltaTime;
                if (walkSoundTimer >= WalkSoundInterval)
                {
                    walkSoundTimer = 0;

                    List<AudioDataType> walkSoundList = GetWalkerSoundsRemainingInside();
                    if (walkSoundList.Count > 0)
                    {
                        if (walkSoundIndex > (walkSoundList.Count - 1))
                        {
                            walkSoundIndex = 0;
                        }
                        audioManager.PlayOneShot(CustomAudioSource.Type.Effect, walkSoundList[walkSoundIndex]);
                        ++walkSoundIndex;
                    }                    
                }
            }
        }

        public List<AudioDataType> GetWalkerSoundsRemainingInside()
        {
            // Collects distinct walk sounds of attacking, non-refugee pawns whose position is past
            // the building min point on both x and y. A pawn counts only if it has a visual, a
            // WalkSound other than Max, and a positive velocity.
            var enumerator = worldEngine.World.GetPawns();

            List<AudioDataType> remainingWalkerSounds = new List<AudioDataType>();

            Vec2 buildingMinPoint = worldEngine.GetBuildingMinPoint();

            while (enumerator.MoveNext())
            {
                if (enumerator.Current.Team != WorldObject.GameTeam.Attack || enumerator.Current.IsRefugee)
                {
                    continue;
                }

                if (enumerator.Current.Position.x > buildingMinPoint.x && enumerator.Current.Position.y > buildingMinPoint.y)
                {
                    if (remainingWalkerSounds.Count == 0 || !remainingWalkerSounds.Contains(enumerator.Current.WalkSound))
                    {
                        PhysicalObject physicalPart = GetPhysicalObjectForWorldObject(enumerator.Current);
                        if (physicalPart == null || enumerator.Current.WalkSound == AudioDataType.Max || physicalPart.Velocity <= 0)
                        {
                            continue;
                        }

                        remainingWalkerSounds.Add(enumerator.Current.WalkSound);
                    }
                }
            }
            return remainingWalkerSounds;
        }

        public PhysicalObject GetPhysicalObjectForWorldObject(WorldObject worldObject)
        {
            // Returns null for a null object or one that has no registered visual.
            PhysicalObject physicalPart = null;
            if (worldObject != null)
            {
                worldGameObjects.TryGetValue(worldObject, out physicalPart);
            }
            return physicalPart;
        }

        public GameObject GetPhysicalObjectForProjectile(Projectile projectile)
        {
            // Returns the first visual only; a projectile with several visuals exposes just that
            // one here. Unknown or empty entries log a warning and return null.
            if (physicalProjectiles.ContainsKey(projectile))
            {
                List<VisualProjectile> visualProjectiles = physicalProjectiles[projectile];
                if (visualProjectiles.Count > 0)
                {
                    return visualProjectiles[0].ProjectileObject;
                }
            }
            logger.LogWarning("Could not get physical object for projectile");
            return null;
        }

        public void CreateAndTrackProjectile(Projectile projectile)
        {
            // Projectiles whose weapon has no prefab get no visual and are never tracked.
            if (projectile.SourceWeapon.ProjectilePrefab.IsNull())
            {
                return;
            }

            assetLoader.Load(projectile.SourceWeapon.ProjectilePrefab, delegate(UnityEngine.Object loadedObject)
            {
                if (loadedObject == null)
                {
                    return;
                }

                PhysicalObject physicalPart;
                Vector3 startPosition;
                Vector3 travelDirection;
                GameObject projectileInstance;

                // Without a registered attacker visual or weapon points, one visual starts at the
                // simulated source and faces the simulated travel direction.
                if (!worldGameObjects.TryGetValue(projectile.Attacker, out physicalPart) || physicalPart.weaponPoints == null)
                {
                    startPosition = projectile.SourceLocation.Vector3();
                    travelDirection = projectile.travelDirection.Vector3();
                    projectileInstance = (GameObject)Instantiate(loadedObject, startPosition, Quaternion.FromToRotation(Vector3.forward, travelDirection));
                    AddProjectile(projectile, new VisualProjectile(projectileInstance, startPosition));
                    return;
                }

                // Otherwise each weapon fire transform active in the hierarchy spawns its own
                // visual, aimed from that point at the destination. If none are active, nothing is
                // tracked.
                for (int i = 0; i < physicalPart.weaponPoints.Length; i++)
                {
                    if (physicalPart.weaponPoints[i].WeaponFireTranform.gameObject.activeInHierarchy)
                    {
                        startPosition = physicalPart.weaponPoints[i].WeaponFireTranform.position;
                        travelDirection = projectile.Destination.Vector3() - startPosition;
                        projectileInstance = (GameObject)Instantiate(loadedObject, startPosition, Quaternion.FromToRotation(Vector3.forward, travelDirection));
                        AddProjectile(projectile, new VisualProjectile(projectileInstance, startPosition));
                    }
                }
            });
        }

        private void AddProjectile(Projectile projectile, VisualProjectile visualProjectile)
        {
            // Creates the list on first use, so every tracked projectile has at least one visual.
            if (physicalProjectiles.ContainsKey(projectile))
            {
                physicalProjectiles[projectile].Add(visualProjectile);
            }
            else
            {
                physicalProjectiles.Add(projectile, new List<VisualProjectile>());
                physicalProjectiles[projectile].Add(visualProjectile);
            }
        }

        private void RemoveProjectile(Projectile projectile)
        {
            // Destroys every visual of the projectile before dropping its entry.
            if (physicalProjectiles.ContainsKey(projectile))
            {
                List<VisualProjectile> visualProjectiles = physicalProjectiles[projectile];
                for (int i = visualProjectiles.Count - 1; i >= 0; i--)
                {
                    Destroy(visualProjectiles[i].ProjectileObject);
                }
                physicalProjectiles.Remove(projectile);
            }
        }

        public void OnNewWorldObject(WorldObject newWorldObject)
        {
            LoadPrefabForNewWorldObject(newWorldObject);
        }

        public void OnWorldObjectRemoved(WorldObject removedWorldObject, bool keepPhysicalObject = false)
        {
            // keepPhysicalObject leaves the GameObject alive, but the mapping is removed either
            // way. LinkNewWorldObjectToOldPhysicalObject can then register that visual under
            // another world object.
            if (worldGameObjects.ContainsKey(removedWorldObject))
            {
                if (!keepPhysicalObject)
                {
                    PhysicalObject physicalPart = worldGameObjects[removedWorldObject];

                    // Combat-only side effects come before Die. Destroyed walls get debris, and
                    // losing a user-spawned pawn that has a skill refreshes the spawn toggles.
                    if (worldEngine.Mode == WorldEngine.SimMode.Combat)
                    {
                        if (removedWorldObject.IsStructure())
                        {
                            Structure structure = removedWorldObject as Structure;
                            if (structure.IsWall())
                            {
                                // Debris of earlier removed walls at squared distance 1 is rebuilt
                                // now that this wall is gone. For example, removing a wall at
                                // (3,4) rebuilds the debris of a wall removed earlier at (3,5).
                                for (int i = 0; i < removedWall.Count; i++)
                                {
                                    if (Mathf.Approximately((removedWall[i].Position - structure.Position).sqrMagnitude - 1, 0f))
                                    {
                                        Destroy(removedWallGameObject[i]);
                                        GameObject debrisObject = WallUtil.GetDebrisForDestroyedWall(removedWall[i], worldEngine.World, combatPrefabModel.WallDebrisPrefabs);
                                        removedWallGameObject[i] = debrisObject;
                                    }
                                }

                                // The wall's own debris comes from WallUtil, and SetNoDebris is
                                // called on its visual beforehand.
                                removedWall.Add(structure);
                                physicalPart.SetNoDebris();
                                GameObject removedDebrisObject = WallUtil.GetDebrisForDestroyedWall(structure, worldEngine.World, combatPrefabModel.WallDebrisPrefabs);
                                removedWallGameObject.Add(removedDebrisObject);
                            }
                        }

                        if (removedWorldObject.IsPawn() && !removedWorldObject.IsWartruck())
                        {
                            Pawn pawn = (Pawn)removedWorldObject;
                            // Toggles are refreshed only for pawns the user spawned that have a
                            // skill and are not safe from attack; only toggles flagged as spawn
                            // toggles update.
                            if (pawn.IsSpawnedByUser && pawn.Skill != null && !pawn.IsSafeFromAttack(true))
                            {
                                for (int j = 0; j < combatUIManager.SpawnTogglePanel.ZombieList.Length; j++)
                                {
                                    if (combatUIManager.SpawnTogglePanel.ZombieList[j].IsSpawnToggle)
                                    {
                                        combatUIManager.SpawnTogglePanel.ZombieList[j].UpdateSkillAvailable();
                                    }
                                }
                            }                            
                        }
                    }

                    physicalPart.Die();
                }
            }

            worldGameObjects.Remove(removedWorldObject);
        }

        public void LinkNewWorldObjectToOldPhysicalObject(WorldObject worldObject, PhysicalObject physicalObject)
        {
            worldGameObjects.Add(worldObject, physicalObject);
        }

        private void SetAnimatorSpeeds(int speed)
        {
            // Keys are copied first; the loop then only reads the dictionary.
            List<WorldObject> keyList = new List<WorldObject>(worldGameObjects.Keys);
            for (int i = 0; i < keyList.Count; i++)
            {
                SetAnimationMultiplier(worldGameObjects[keyList[i]]);
            }
        }

        public void OnSimulationInput(RaycastHit[] hits)
        {
            // Input is ignored while the engine is Preparing, that is, while refugees are still
            // unscattering.
            if (worldEngine.GameState == WorldEngine.EngineState.Preparing)
            {
                return;
            }
            
            if (Mode == SimMode.Combat)
            {
                // Combat uses only the first hit point, while the home and visit managers receive
                // every hit as a list.
                if (hits.Length > 0)
                {
                    combatUIManager.HandleLocationChosen(hits[0].point);
                }
            }
            else if (Mode == SimMode.Home)
            {
                homeSiteManager.HandleLocationChosen(new List<RaycastHit>(hits));
            }
            else if (Mode == SimMode.Visit)
            {
                visitSiteManager.HandleLocationChosen(new List<RaycastHit>(hits));
            }
        }

        public bool OnSimulationDrag(Vector3 previousDragWorldPos, Vector3 currentDragWorldPos, List<GameObject> startingDragOnObjects)
        {
            // Only the home site handles drags; other modes report false.
            if (Mode == SimMode.Home)
            {
                return homeSiteManager.HandleDrag(previousDragWorldPos, currentDragWorldPos, startingDragOnObjects);
            }
            return false;
        }

        public void OnSimulationEndDrag()
        {
            if (Mode == SimMode.Home)
            {
                homeSiteManager.OnEndDrag();
            }
        }
        
        void SetAnimationMultiplier(PhysicalObject physObject)
        {
            // Sets every child Animator and the first AnimationSpeedScaler found to 0 when paused,
            // otherwise to WorldSpeedMultiplier.
            Animator[] animators = physObject.GetComponentsInChildren<Animator>();
            for (int i = 0; i < animators.Length; i++)
            {
                if (animators[i] != null)
                {
                    animators[i].speed = WorldPaused ? 0 : WorldSpeedMultiplier;
                }
            }

            AnimationSpeedScaler animSpeedScaler = physObject.GetComponentInChildren<AnimationSpeedScaler>();
            if (animSpeedScaler != null)
            {
                animSpeedScaler.SetWorldSpeedMultiplier(WorldPaused ? 0 : WorldSpeedMultiplier);
            }
        }

        void CacheCurrencyInfo()
        {
            // Caches the site maximum for the Currency values 0 and 1, then the collectable amount
            // of each resource-generating building that has a collection record.
            for (int i = 0; i < 2; ++i)
            {
                Core.Currency currency = (Core.Currency)i;
                if (MaxCurrenciesThisFrame.ContainsKey(currency))
                {
                    MaxCurrenciesThisFrame[currency] = currencyManager.GetCurrencyMax(worldEngine.SiteUserData, currency);
                }
                else
                {
                    MaxCurrenciesThisFrame.Add(currency, currencyManager.GetCurrencyMax(worldEngine.SiteUserData, currency));
                }           
            }
            for (int i = 0; i < worldEngine.SiteUserData.Buildings.Count; ++i)
            {
                if (worldEngine.SiteUserData.Buildings[i].HasTag(StructureTag.ResourceGeneration))
                {
                    string buildingId = worldEngine.SiteUserData.Buildings[i].Id;

                    // Buildings without a CollectionRecord are not cached. Reading one through
                    // GetCollectableCurrencyForBuilding while the cache is active throws
                    // KeyNotFoundException.
                    if (worldEngine.SiteUserData.CollectionRecords.Find(delegate (CollectionRecord record) { return record.BuildingId == buildingId; }) == null)
                    {
                        continue;
                    }

                    if (CollectableCurrenciesThisFrame.ContainsKey(buildingId))
                    {
                        CollectableCurrenciesThisFrame[buildingId] = currencyManager.GetCollectableCurrency(worldEngine.SiteUserData, buildingId);
                    }
                    else
                    {
                        CollectableCurrenciesThisFrame.Add(buildingId, currencyManager.GetCollectableCurrency(worldEngine.SiteUserData, buildingId));
                    }                   
                }
            }
        }

        public int GetMaxCurrencyForSite(Core.Currency currency)
        {
            // Inside UpdatePhysicalObjects the cached value is used. At any other time
            // CurrencyManager is asked directly.
            if (SiteCurrencyCalculated)
            {
                return MaxCurrenciesThisFrame[currency];
            }
            else
            {
                return currencyManager.GetCurrencyMax(worldEngine.SiteUserData, currency);
            }
        }

        public CurrencyAmount GetCollectableCurrencyForBuilding(string buildingId)
        {
            if (SiteCurrencyCalculated)
            {
                return CollectableCurrenciesThisFrame[buildingId];
            }
            else
            {
                return currencyManager.GetCollectableCurrency(worldEngine.SiteUserData, buildingId);
            }
        }

        public bool IsSiteStructureResourceCollectable(string structureId)
        {
            // Collectable while the stored amount of the building's currency is below the site
            // maximum.
            Core.Currency currency = GetCollectableCurrencyForBuilding(structureId).Currency;
            return currencyManager.GetCurrencyAmount(worldEngine.SiteUserData, currency) < GetMaxCurrencyForSite(currency);
        }

        public CurrencyAmount GetSiteStorableCollectableCurrency(string structureId)
        {
            CurrencyAmount collectable = GetCollectableCurrencyForBuilding(structureId);
            // Caps the amount at the free space. With a maximum of 1000, 950 stored and 80
            // collectable, spaceLeft is 50, so 50 is returned. If the stored amount exceeds the
            // maximum, spaceLeft and the returned amount are negative.
            int spaceLeft = GetMaxCurrencyForSite(collectable.Currency) - currencyManager.GetCurrencyAmount(worldEngine.SiteUserData, collectable.Currency);
            if (spaceLeft < collectable.Amount)
            {
                collectable.Amount = spaceLeft;
            }
            return collectable;
        }

        private void UpdatePhysicalObjects(float deltaSeconds)
        {
            // The currency cache lives only for the duration of this method and is cleared at its
            // end.
            CacheCurrencyInfo();
            SiteCurrencyCalculated = true;

            // Only world objects that already have a loaded visual are updated. Objects whose
            // prefab is still loading are skipped until they register.
            var enumerator = worldEngine.World.GetWorldObjects(true);
            while (enumerator.MoveNext())
            {
                if ((worldGameObjects.ContainsKey(enumerator.Current)))
                {
                    PhysicalObject physicalObject = worldGameObjects[enumerator.Current];
                    physicalObject.UpdateFromWorldObject(deltaSeconds, Mode == SimMode.Combat);
                }
            }

            // Keys are copied because RemoveProjectile edits the dictionary inside the loop.
            List<Projectile> projectiles = new List<Projectile>(physicalProjectiles.Keys);
            for (int i = 0; i < projectiles.Count; i++)
            {
                Projectile projectile = projectiles[i];
                if (projectile.ShouldBeRemoved() == false)
                {
                    List<VisualProjectile> projectileInstances = physicalProjectiles[projectile];
                    for (int j = 0; j < projectileInstances.Count; j++)
                    {
                        Vector3 projectileOldOriginalVisualLocation = projectile.SourceLocation.Vector3();
                        Vector3 projectilePosition = projectile.Position.Vector3();

                        // When a visual starts away from the simulated source, such as at a weapon
                        // point, its position is re-anchored. With the source at the origin, the
                        // destination at (10,0,0) and a visual start of (-2,0,0): the ratio is
                        // 144/100 = 1.44, so 5 units travelled places the visual at -2 + 7.2 =
                        // 5.2.
                        if (projectileOldOriginalVisualLocation != projectileInstances[j].OriginalVisualLocation)
                        {
                            Vector3 newOriginalLocation = projectileInstances[j].OriginalVisualLocation;
                            projectileOldOriginalVisualLocation = newOriginalLocation;
                            Vector3 newTravelDirection = projectile.Destination.Vector3() - newOriginalLocation;
                            float newRemainingDistance = newTravelDirection.sqrMagnitude;
                            float oldRemainingDistance = (projectile.Destination - projectile.SourceLocation).sqrMagnitude;
                            float remainingRatio = newRemainingDistance / oldRemainingDistance;
                            float distanceTravelled = (projectile.Position - projectile.SourceLocation).magnitude;
                            projectilePosition = newOriginalLocation + newTravelDirection.normalized * distanceTravelled * remainingRatio;
                        }

                        float heightOffset = 0;
                        // Lobbed projectiles follow a parabola over the visual path. At the start
                        // the ratio is 1, so the offset is 0; at the midpoint it is 0, so the
                        // offset is total/4. An 8-unit shot peaks 2 units up. FinishingHeight adds
                        // a linear rise toward the destination.
                        if (!projectile.FiresStraight)
                        {
                            Vector3 travelDirection = projectile.Destination.Vector3() - projectileOldOriginalVisualLocation;
                            Vector3 progressDirection = projectilePosition - projectileOldOriginalVisualLocation;
                            float totalMagnitude = travelDirection.magnitude;
                            float travelledMagnitude = progressDirection.magnitude;
                            float negativeRemainingRatio = Math.Abs(((2 * travelledMagnitude) / totalMagnitude) - 1);
                            heightOffset = ((1f - (float)Math.Pow(negativeRemainingRatio, 2)) * 0.5f) * totalMagnitude / 2;

                            // adjust for destination's zero height
                            if (projectile.FinishingHeight > 0)
                            {
                                heightOffset += projectile.FinishingHeight * travelledMagnitude / totalMagnitude;
                            }
                        }

                        // The arc is added on top of the projectile's own simulated height.
                        heightOffset += projectilePosition.y;

                        GameObject projectileInstance = projectileInstances[j].ProjectileObject;
                        Vector3 oldVisualPosition = projectileInstance.transform.position;

                        projectilePosition.y = heightOffset;
                        projectileInstance.transform.position = projectilePosition;
                        // Each visual faces the direction it moved this step, from its previous
                        // transform position.
                        projectileInstance.transform.localRotation = Quaternion.FromToRotation(Vector3.forward, projectilePosition - oldVisualPosition);
                    }
                }
                else
                {
                    RemoveProjectile(projectile);
                }
            }

            MaxCurrenciesThisFrame.Clear();
            CollectableCurrenciesThisFrame.Clear();
            SiteCurrencyCalculated = false;
        }
        
        private void FinishAnimation(RewardRefugeeResult rewardRefugeeResult)
        {
            gameNotificationManager.ClearNotifications();

            // Both percentages default to 100 when their totals are zero, which avoids division by
            // zero.
            int combatPercentage = 100;
            int spawnPercentage = 100;
            int trophyReward = worldEngine.Objective.GetTrophyReward(worldEngine.Objective.GetWinConditionsMet());
            int totalStructures = worldEngine.Objective.GetTotalStrucutres();

            if (totalStructures > 0)
            {
                // For example, with 40 structures of which 10 remain, 100 - 25 gives 75 percent.
                combatPercentage = (int)(100d - ((100d * worldEngine.Objective.GetRemainingStructures()) / worldEngine.Objective.GetTotalStrucutres()));
            }

            if (worldEngine.World.TotalOriginalDefenders > 0)
            {
                spawnPercentage = (int)(100d - ((100d * worldEngine.GetDefendersRemaining()) / worldEngine.World.TotalOriginalDefenders));
            }

            if (combatAudioManager != null)
            {
                combatAudioManager.TriggerFadeOut();
            }

            // The result screen shows the battle log, both percentages, the trophy reward for the
            // win conditions met, and the refugee reward state.
            combatUIManager.DisplayResult(worldEngine.ActiveBattleLog, combatPercentage, spawnPercentage, trophyReward, rewardRefugeeResult);
            tutorialManager.OnTrigger(TutorialManager.TutorialTrigger.CombatResultScreenDisplayed);
        }

        private void FinishAnimationDefault()
        {
            FinishAnimation(RewardRefugeeResult.NotEligible);
        }

        private void FinishAnimationWithRewardRefugee()
        {
            FinishAnimation(RewardRefugeeResult.EligibleAndReceived);
        }

        private void CheckGameState(bool leaveImmediatelyOnFinished, bool quitRequested = false, bool hadCombatStarted = true)
        {
            // Update calls this after every combat step, but it acts only once the engine is
            // Finished. Update stops running at Finished, so its call settles the result once.
            if (worldEngine.GameState != WorldEngine.EngineState.Finished)
            {
                return;
            }

            int winConditionsMet = worldEngine.Objective.GetWinConditionsMet();
            int totalWinConditions = worldEngine.Objective.GetTotalWinConditions();
            // Meeting any win condition counts as a win. For example, 1 of 3 is a win but not the
            // full win required for the review popup.
            bool isWin = winConditionsMet > 0;

            // A started battle pays out plunder and records results. A battle that never started,
            // or any replay coming from Update, goes to the else branch.
            if (hadCombatStarted)
            {
                // get finalized destruction data
                List<StoragePlunderedRecord> finalizedDestructionList = GetFinalizedBuildingDestructionList(worldEngine.World.GetAllStructures().GetEnumerator());
                
                // count total plundered resource
                double plunderedSupply = 0;
                double plunderedGas = 0;
                // Sums plunder over all structures, then truncates it to int for the attacker's
                // credit.
                for (int i = 0; i < finalizedDestructionList.Count; ++i)
                {
                    plunderedSupply += finalizedDestructionList[i].SupplyTaken;
                    plunderedGas += finalizedDestructionList[i].GasTaken;
                }

                CurrencyAmount supplyCurrencyAmount = new CurrencyAmount(Core.Currency.Supply, (int)plunderedSupply);
                CurrencyAmount gasCurrencyAmount = new CurrencyAmount(Core.Currency.Gas, (int)plunderedGas);

                combatAudioManager.PlayBattleResultSound(isWin);

                currencyManager.Receive(worldEngine.AttackerUserData, supplyCurrencyAmount.Currency, supplyCurrencyAmount.Amount, false, true);
                currencyManager.Receive(worldEngine.AttackerUserData, gasCurrencyAmount.Currency, gasCurrencyAmount.Amount, false, true);

                // Adds the battle log entry only for live PvP; the call is made for every started
                // battle.
                RegisterFinalBattleLogRecord();

                bool receivedRefugee = false;

                if (combatModel.IsPvp())
                {
                    // The end time is StartTime plus steps × 0.033 s, so 900 steps end 29.7 s
                    // after the start. The recording is captured before being reset.
                    worldEngine.RecordingReplayData.RecordEndCombatTime(combatModel.StartTime + TimeSpan.FromSeconds(worldEngine.StepNumber * 0.033f));

                    ReplayData recordedBattle = worldEngine.RecordingReplayData.GetRecordedBattle();
                    worldEngine.RecordingReplayData.ResetRecording();

                    // Trophies never drop below zero. With 10 trophies and a reward of -15 the
                    // total is clamped to 0.
                    worldEngine.AttackerUserData.Trophy += worldEngine.ActiveBattleLog.TrophyReward;
                    if (worldEngine.AttackerUserData.Trophy < 0)
                    {
                        worldEngine.AttackerUserData.Trophy = 0;
                    }
                    leagueManager.UpdateLocalUserLeague();
                    leagueManager.ReceiveBonusCombatReward(worldEngine.ActiveBattleLog.Score);

                    userDataManager.AddSurvivorBonusStar(worldEngine.AttackerUserData, winConditionsMet);
                    guideMissionManager.UpdatePvPGuideMission(worldEngine.ActiveBattleLog, recordedBattle);
                    UpdateCombatAchievements(isWin);
                    
                    // Recovery data is filled before the command is built, because the command and
                    // the local path both carry EnemySiteRecoveryData.
                    RegisterSiteRecoveryData();

                    // Non-local PvP sends the result to the server with SetBattleLogId as the
                    // callback. Local combat stores the recovery data on the attacker instead.
                    if (!combatModel.LocalCombat)
                    {
                        EndPvpCombatCommand endPvpCombatCommand = new EndPvpCombatCommand(
                            quitRequested,
                            combatModel.DefenderData.Name,
                            winConditionsMet,
                            worldEngine.ActiveBattleLog.DeployedUnits,
                            worldEngine.ActiveBattleLog.BuildingsDestroyedPct,
                            worldEngine.ActiveBattleLog.PeopleKilledPct,
                            finalizedDestructionList,
                            recordedBattle,
                            worldEngine.EnemySiteRecoveryData,
                            SetBattleLogId
                        );
                        endPvpCombatCommand.Send();
                    }
                    else
                    {
                        worldEngine.AttackerUserData.RecoveryData = worldEngine.EnemySiteRecoveryData;
                    }

                    // With a double-reward ticket, the advertisement manager receives the
                    // plundered gas and supply amounts.
                    if (worldEngine.AttackerUserData.AdInfoUserData.DoubleCombatRewardTicket)
                    {
                        advertisementManager.ReceiveCombatReward(worldEngine.AttackerUserData, gasCurrencyAmount.Amount, supplyCurrencyAmount.Amount);
                    }
                    SetTrackingPvPResult(combatModel, recordedBattle, isWin, quitRequested);

                    if (isWin && winConditionsMet >= totalWinConditions)
                    {
                        Context context = MainContext.Instance;
                        context.GetInstance<ReviewAndRatingPopupController>(true).TryToShowPopup(combatModel);
                    }

                    TrackingEventListener.Instance.PushForResourceSpent(combatModel.AttackerData, supplyCurrencyAmount.Currency, supplyCurrencyAmount.Amount, "PvP", true);
                    TrackingEventListener.Instance.PushForResourceSpent(combatModel.AttackerData, gasCurrencyAmount.Currency, gasCurrencyAmount.Amount, "PvP", true);
                    GoogleAnalyticsManager.Instance.PushForResourceSpent(combatModel.AttackerData, supplyCurrencyAmount.Currency, supplyCurrencyAmount.Amount, "PvP", true);
                    GoogleAnalyticsManager.Instance.PushForResourceSpent(combatModel.AttackerData, gasCurrencyAmount.Currency, gasCurrencyAmount.Amount, "PvP", true);

                    TrackingEventListener.Instance.PushForResourceStatus(combatModel.AttackerData, supplyCurrencyAmount.Currency, worldEngine.ActiveBattleLog.SupplyPlundered, "PvP Raid", true);
                    TrackingEventListener.Instance.PushForResourceStatus(combatModel.AttackerData, gasCurrencyAmount.Currency, worldEngine.ActiveBattleLog.GasPlundered, "PvP Raid", true);
                    GoogleAnalyticsManager.Instance.PushForResourceStatus(combatModel.AttackerData, supplyCurrencyAmount.Currency, worldEngine.ActiveBattleLog.SupplyPlundered, "PvP Raid", true);
                    GoogleAnalyticsManager.Instance.PushForResourceStatus(combatModel.AttackerData, gasCurrencyAmount.Currency, worldEngine.ActiveBattleLog.GasPlundered, "PvP Raid", true);
                }
                else
                {
                    var userData = userDataManager.GetLocalUserData();
                    var stageRewardRefugeeId = campaignManager.GetStageRewardRefugeeId(combatModel.PveStageName);

                    // The review popup is tried only after the tutorial is complete, and only for
                    // a live PvE battle with every win condition met.
                    if (tutorialManager.HasTutorialBeenCompleted()
                        && !combatModel.IsReplay
                        && !combatModel.IsPvp() && isWin && winConditionsMet >= totalWinConditions)
                    {
                        Context context = MainContext.Instance;
                        context.GetInstance<ReviewAndRatingPopupController>(true).TryToShowPopup(combatModel);
                    }

                    // A refugee reward requires live PvE, exactly five win conditions met, a
                    // non-empty reward id for the stage, and that the local user has not yet
                    // received this stage's refugee.
                    receivedRefugee = !combatModel.IsPvp() &&
                        !combatModel.IsReplay &&
                        worldEngine.Objective.GetWinConditionsMet() == 5 &&
                        stageRewardRefugeeId.Length > 0 &&
                        !campaignManager.HasReceivedRefugeeFromStage(userData, combatModel.PveStageName);

                    // The PvE result uses current and removed structures, whereas the plunder
                    // credited above came from GetAllStructures.
                    List<StoragePlunderedRecord> plunderedStructures = GetFinalizedBuildingDestructionList(worldEngine.World.GetStructures());
                    plunderedStructures.AddRange(GetFinalizedBuildingDestructionList(worldEngine.World.GetRemovedStructures()));

                    campaignManager.RegisterResult(
                        combatModel.PveStageName,
                        quitRequested,
                        winConditionsMet,
                        plunderedStructures,
                        worldEngine.ActiveBattleLog.DeployedUnits,
                        receivedRefugee);

                    guideMissionManager.UpdatePvEGuideMission(combatModel.PveStageName);


                    if (!combatModel.IsReplay && !combatModel.IsPvp())
                    {
                        SetTrackingPveResult(combatModel, isWin);
                        TrackingEventListener.Instance.PushForResourceSpent(combatModel.AttackerData, supplyCurrencyAmount.Currency, supplyCurrencyAmount.Amount, "PvE", true);
                        TrackingEventListener.Instance.PushForResourceSpent(combatModel.AttackerData, gasCurrencyAmount.Currency, gasCurrencyAmount.Amount, "PvE", true);
                        GoogleAnalyticsManager.Instance.PushForResourceSpent(combatModel.AttackerData, supplyCurrencyAmount.Currency, supplyCurrencyAmount.Amount, "PvE", true);
                        GoogleAnalyticsManager.Instance.PushForResourceSpent(combatModel.AttackerData, gasCurrencyAmount.Currency, gasCurrencyAmount.Amount, "PvE", true);

                        TrackingEventListener.Instance.PushForResourceStatus(combatModel.AttackerData, supplyCurrencyAmount.Currency, worldEngine.ActiveBattleLog.SupplyPlundered, "Raid", true);
                        TrackingEventListener.Instance.PushForResourceStatus(combatModel.AttackerData, gasCurrencyAmount.Currency, worldEngine.ActiveBattleLog.GasPlundered, "Raid", true);
                        GoogleAnalyticsManager.Instance.PushForResourceStatus(combatModel.AttackerData, supplyCurrencyAmount.Currency, worldEngine.ActiveBattleLog.SupplyPlundered, "Raid", true);
                        GoogleAnalyticsManager.Instance.PushForResourceStatus(combatModel.AttackerData, gasCurrencyAmount.Currency, worldEngine.ActiveBattleLog.GasPlundered, "Raid", true);

                        if (receivedRefugee)
                        {
                            TrackingEventListener.Instance.PushForPvEReward(combatModel, "Refugee", 1);
                            GoogleAnalyticsManager.Instance.PushForPvEReward(combatModel, "Refugee", 1);
                        }
                    }
                }

                // Chooses what runs after the score events finish: the refugee reward popup
                // followed by the result screen, or the result screen alone.
                Action trigger;
                if (receivedRefugee)
                {
                    trigger = GetRewardRefugee;
                }
                else
                {
                    trigger = FinishAnimationDefault;
                }

                combatUIManager.CheckForCurrentProgress(-1, -1);

                combatUIManager.CombatConditionMessageUI.FinishAllScoreEvent(trigger);

                combatUIManager.UpdateCommonUI();

                // combatModel.Reset is deferred to just before the scene change. ResetCombatData
                // then reports that pre-change step as complete.
                sceneNavigationManager.PreSceneChangeActions.Enqueue(ResetCombatData);
                SetTrackingView(combatModel.IsPvp(), isWin, hadCombatStarted);
            }
            else
            {

                // A battle that never started, or one that was quit, stops the music and goes
                // home. A replay that ends on its own plays the result sound and either returns
                // home after a delay or shows the result screen.
                if (!combatModel.IsReplay || quitRequested)
                {
                    combatAudioManager.StopCombatBGM();

                    sceneNavigationManager.LoadScene(Scene.Home);
                }
                else
                {
                    if (combatModel.IsReplay)
                    {
                        combatAudioManager.PlayBattleResultSound(isWin);
                        TrackingEventListener.Instance.PushForReplay(userDataManager.GetLocalUserData(), combatModel.AttackerData.Name, false);
                        GoogleAnalyticsManager.Instance.PushForReplay(userDataManager.GetLocalUserData(), combatModel.AttackerData.Name, false);
                    }

                    if (combatModel.SkipScore && combatModel.IsReplay)
                    {
                        StartCoroutine(ReturnHomeAfterDelay());
                    }
                    else
                    {
                        FinishAnimationDefault();
                    }

                }

                SetTrackingView(combatModel.IsPvp(), false, hadCombatStarted);

                // In this branch the model is reset immediately rather than before the scene
                // change.
                combatModel.Reset();
            }
        }

        private void GetRewardRefugee()
        {
            // Fires the refugee tutorial trigger, then shows the reward info, which finishes with
            // the result screen marked as received.
            tutorialManager.OnTrigger(TutorialManager.TutorialTrigger.RefugeeRewardPopup);
            combatUIManager.ShowRewardRefugeeInfo(FinishAnimationWithRewardRefugee);
        }

        private void ResetCombatData()
        {
            combatModel.Reset();
            sceneNavigationManager.NotifyPreSceneChangeStepComplete();
        }

        private void SetBattleLogId(string battleLogId)
        {
            // Called with the server's battle log id; marks the log's replay as available and
            // saves local user data.
            worldEngine.ActiveBattleLog.ReplayAvailable = true;
            worldEngine.ActiveBattleLog.BattleLogId = battleLogId;
            userDataManager.SaveLocalUserData();
        }

        private IEnumerator ReturnHomeAfterDelay()
        {
            // Used when a replay skips scoring; waits DelaySecsAfterReplayEnds seconds before
            // loading Home.
            yield return new WaitForSeconds(DelaySecsAfterReplayEnds);
            sceneNavigationManager.LoadScene(Scene.Home);
        }

        private List<StoragePlunderedRecord> GetFinalizedBuildingDestructionList(IEnumerator<Structure> structures)
        {
            List<StoragePlunderedRecord> destructionList = new List<StoragePlunderedRecord>();
            // Only structures holding resources get a record. Plundered amounts are converted with
            // DataUtil.CastFloatToInt, and negative results are logged but still kept.
            while (structures.MoveNext())
            {
                if (structures.Current.ContainedResources.Count > 0)
                {
                    StoragePlunderedRecord record = new StoragePlunderedRecord
                    {
                        BuildingId = structures.Current.Id,
                        IsGenerateBuilding = structures.Current.HasTag(StructureTag.ResourceGeneration),
                        SupplyTaken = 0,
                        GasTaken = 0
                    };

                    record.SupplyTaken = DataUtil.CastFloatToInt(structures.Current.GetPlunderedResource(Core.Currency.Supply));
                    record.GasTaken = DataUtil.CastFloatToInt(structures.Current.GetPlunderedResource(Core.Currency.Gas));
                    if (record.SupplyTaken < 0 || record.GasTaken < 0)
                    {
                        logger.LogWarning($"Plundered resouces is less than 0! Suppy : {record.SupplyTaken}, Gas : {record.GasTaken}");
                    }

                    destructionList.Add(record);
                }
            }

            return destructionList;
        }

        private void RegisterFinalBattleLogRecord()
        {
            if (combatModel.IsPvp() && !combatModel.IsReplay)
            {
                worldEngine.AttackerUserData.BattleLog.Insert(0, worldEngine.ActiveBattleLog);
                userDataManager.AddNewBattleLogEntry(worldEngine.ActiveBattleLog);
            }
        }

        private void RegisterSiteRecoveryData()
        {
            // Runs only for live PvP. Every damaged structure is recorded, walls by position and
            // all others by id, each with its remaining health.
            if (!combatModel.IsPvp() || combatModel.IsReplay)
            {
                return;
            }

            var structures = worldEngine.World.GetAllStructures().GetEnumerator();
            while (structures.MoveNext())
            {
                var structure = structures.Current;
                if (structure.Health < structure.MaxHealth)
                {
                    if (structure.HasTag(StructureTag.Wall))
                    {
                        var siteRecoveryWall = new SiteRecoveryWall(structure.Position, structure.Health);
                        worldEngine.EnemySiteRecoveryData.WallData.Add(siteRecoveryWall);
                    }
                    else
                    {
                        var siteRecoveryStructure = new SiteRecoveryStructure(structure.Id, structure.Health);
                        worldEngine.EnemySiteRecoveryData.StructureData.Add(siteRecoveryStructure);
                    }
                }
            }
        }

        private void SetTrackingView(bool isPvP, bool isWin, bool hadCombatStarted)
        {
            string isPvPText = isPvP ? "PvP" : "PvE";
            // The result is "None" when combat never started, otherwise "Win" or "Lose".
            string resultText = hadCombatStarted ? (isWin ? "Win" : "Lose") : "None";
            TrackingEventListener.Instance.PushForContentview(new string[] { isPvPText, resultText });
            GoogleAnalyticsManager.Instance.PushForContentview(new string[] { isPvPText, resultText });
        }

        private void SetTrackingPveResult(CombatModel combatModel, bool isWin)
        {
            // Each event goes to both tracking sinks, using the win conditions met as read at call
            // time.
            int winConditionsMet = worldEngine.Objective.GetWinConditionsMet();
            TrackingEventListener.Instance.PushForPveCombatResult(combatModel, winConditionsMet, isWin);
            TrackingEventListener.Instance.PushForNumberOfUsedZombiesData(combatModel, worldEngine.ActiveBattleLog.DeployedUnits, isWin, winConditionsMet);
            GoogleAnalyticsManager.Instance.PushForPveCombatResult(combatModel, winConditionsMet, isWin);
            GoogleAnalyticsManager.Instance.PushForNumberOfUsedZombiesData(combatModel, worldEngine.ActiveBattleLog.DeployedUnits);
        }

        private void SetTrackingPvPResult(CombatModel combatModel, ReplayData replayData, bool isWin, bool isLeaveBattle)
        {
            int winConditionsMet = worldEngine.Objective.GetWinConditionsMet();
            TrackingEventListener.Instance.PushForPvPCombatComplete(combatModel, winConditionsMet, isWin, isLeaveBattle, worldEngine.Objective.IsCombatTimeout());
            TrackingEventListener.Instance.PushForPvPDamageResult(combatModel, winConditionsMet);
            TrackingEventListener.Instance.PushForNumberOfUsedZombieWhenPvPCombatComplete(combatModel, worldEngine.ActiveBattleLog.DeployedUnits, isWin);
            // Ability usage is counted from the recorded replay's combat inputs, so replayData
            // must be the battle just captured.
            TrackingEventListener.Instance.PushForNumberOfUsedAbilitiesWhenPvPCombatComplete(combatModel, replayData.CombatInputs, isWin);
            GoogleAnalyticsManager.Instance.PushForPvPCombatComplete(combatModel, winConditionsMet, isWin, isLeaveBattle, worldEngine.Objective.IsCombatTimeout());
            GoogleAnalyticsManager.Instance.PushForPvPDamageResult(combatModel, winConditionsMet);
            GoogleAnalyticsManager.Instance.PushForNumberOfUsedZombieWhenPvPCombatComplete(combatModel, worldEngine.ActiveBattleLog.DeployedUnits, isWin);
            GoogleAnalyticsManager.Instance.PushForNumberOfUsedAbilitiesWhenPvPCombatComplete(combatModel, replayData.CombatInputs, isWin);

            if (isWin)
            {
                TrackingEventListener.Instance.PushForPvPAttackWon(combatModel.AttackerData);
                GoogleAnalyticsManager.Instance.PushForPvPAttackWon(combatModel.AttackerData);
            }
            else
            {
                TrackingEventListener.Instance.PushForPvPAttackLost(combatModel.AttackerData);
                GoogleAnalyticsManager.Instance.PushForPvPAttackLost(combatModel.AttackerData);
            }
        }

        public void SetLoggingThrowingZombiesCount(int count)
        {
            // Adds to the running count rather than replacing it; requires additionalBattleLog,
            // which exists only outside replays.
            additionalBattleLog.ThrowingZombiesCount += count;
        }

        public void SetLoggingDestroyedBuilding(string buildingName)
        {
            additionalBattleLog.DestroyedBuildings.Add(buildingName);
        }

        private void UpdateCombatAchievements(bool isWin)
        {
            if (isWin)
            {
                achievementManager.SetWinBattle(1);
            }
            achievementManager.SetPlunderResouces(Core.Currency.Gas, worldEngine.ActiveBattleLog.GasPlundered);
            achievementManager.SetPlunderResouces(Core.Currency.Supply, worldEngine.ActiveBattleLog.SupplyPlundered);
            // Kills are counted as original defenders minus those remaining. For example, 30
            // originals with 12 left report 18.
            achievementManager.SetKillEnemy(worldEngine.World.TotalOriginalDefenders - worldEngine.GetDefendersRemaining());
            achievementManager.SetShootZombiesHomeSite(additionalBattleLog.ThrowingZombiesCount);

            // Each destroyed building name is reported separately, with a count of 1, so
            // duplicates are reported more than once.
            for (int i = 0; i < additionalBattleLog.DestroyedBuildings.Count; i++)
            {
                achievementManager.SetDestroyBuilding(additionalBattleLog.DestroyedBuildings[i], 1);
            }

            achievementManager.SetClashTruck(worldEngine.ActiveBattleLog.DeployedUnits.Count);
        }

        private void LoadPrefabForNewWorldObject(WorldObject worldObject)
        {
            // Missing static data logs an error and returns, so the object gets no visual. Because
            // it never reaches OnCreateStructureAttempted, a listed id stays pending.
            var worldObjectData = staticData.GetFirstDataComponent<WorldObjectData>(worldObject.Name);
            if (worldObjectData == null)
            {
                logger.LogError("Data not found for world object: " + worldObject.Name);
                return;
            }

            AssetLink assetPath = worldObjectData.Prefab;
            if (worldObject.IsStructure())
            {
                Structure structObj = worldObject as Structure;
                // Walls pick their prefab through WallUtil from the wall data and the surrounding
                // world. A wall without WallPrefabData returns early.
                if (structObj.IsWall())
                {
                    WallPrefabData wallPrefabData = staticData.GetFirstDataComponent<WallPrefabData>(structObj.Name);
                    if (wallPrefabData == null)
                    {
                        logger.LogError("No wall data for wall object "+ structObj.Name);
                        return;
                    }
                    assetPath = WallUtil.GetPrefabForWall(structObj, worldEngine.World, wallPrefabData);
                }
            }
            else if (worldObject.IsPawn())
            {
                bool isRefugee, isKeeper, isResting;
                assignmentManager.GetPersonStatus(worldEngine.SiteUserData, worldObject.Id, out isRefugee, out isKeeper, out isResting);
                // Only refugees, keepers and resting people switch prefabs. Home and visit always
                // use the refugee prefab. Combat prefers assigned over resting over refugee.
                if (isKeeper || isResting || isRefugee)
                {
                    PeopleVariantsData peopleVariantsData = staticData.GetFirstDataComponent<PeopleVariantsData>(worldObject.Name);
                    if (peopleVariantsData != null)
                    {
                        if(worldEngine.Mode == WorldEngine.SimMode.Home || worldEngine.Mode == WorldEngine.SimMode.Visit)
                        {
                            assetPath = peopleVariantsData.RefugeePrefab;
                        }
                        else if (isKeeper)
                        {
                            assetPath = peopleVariantsData.AssignedPrefab;                                
                        }
                        else if (isResting)
                        {
                            assetPath = peopleVariantsData.RestingPrefab;
                        }
                        else
                        {
                            assetPath = peopleVariantsData.RefugeePrefab;
                        }
                    }
                    else
                    {
                        logger.LogError("Person has no PeopleVariantsData to properly choose prefab: " + worldObject.Id);
                    }
                }
            }

            assetLoader.Load(assetPath, delegate(UnityEngine.Object loadedObject)
            {
                GameObject worldObjectPrefab;
                WorldObject capturedWorldObject = worldObject;
                // A failed load is logged, but the world object is still initialized, with a null
                // mesh prefab.
                if (loadedObject == null)
                {
                    logger.LogError("Prefab could not be loaded");
                    worldObjectPrefab = null;
                }
                else
                {
                    worldObjectPrefab = (GameObject)loadedObject;
                }

                bool constructionSiteLoaded = false;

                if (capturedWorldObject.IsStructure())
                {
                    // The cast requires that a structure's WorldObjectData is a StructureData.
                    StructureData structData = (StructureData)worldObjectData;
                    if (structData != null && !string.IsNullOrEmpty(structData.UnderConstructionStructureName))
                    {
                        StructureData constructionSiteData = staticData.GetFirstDataComponent<StructureData>(structData.UnderConstructionStructureName);
                        // The construction prefab loads, then the optional debris prefab.
                        // InitWorldObjectPrefab runs only in the innermost callback, so the object
                        // appears after all its assets have arrived.
                        assetLoader.Load(constructionSiteData.Prefab, delegate(UnityEngine.Object constructionObject)
                        {
                            if (!structData.DebrisPrefab.IsNull())
                            {
                                assetLoader.Load(structData.DebrisPrefab, delegate(UnityEngine.Object debrisObject)
                                {
                                    InitWorldObjectPrefab(capturedWorldObject, worldObjectPrefab, capturedWorldObject.Position.Vector3(), (GameObject)constructionObject, (GameObject)debrisObject);
                                });
                            }
                            else
                            {
                                InitWorldObjectPrefab(capturedWorldObject, worldObjectPrefab, capturedWorldObject.Position.Vector3(), (GameObject)constructionObject);
                            }
                        });

                        // Set as soon as the nested load begins, so the plain initialization below
                        // does not run as well.
                        constructionSiteLoaded = true;
                    }
                }

                if (!constructionSiteLoaded)
                {
                    InitWorldObjectPrefab(capturedWorldObject, worldObjectPrefab, capturedWorldObject.Position.Vector3());
                }
            });
        }
        
        private void InitWorldObjectPrefab(WorldObject worldObject, GameObject prefab, Vector3 position,
            GameObject constructionSitePrefab = null, GameObject debrisPrefab = null)
        {
            if (worldObject.IsStructure())
            {
                Structure structure = worldObject as Structure;
                // A non-nature structure that is no longer current in the world gets no visual.
                // Its id still counts as attempted: it may be the last one the list waits for.
                if (!structure.HasTag(StructureTag.Nature) && !worldEngine.World.IsStructureCurrent(structure))
                {
                    // remove from list
                    OnCreateStructureAttempted(worldObject.Id);
                    // Returns before any GameObject is created or registered.
                    return;
                }
            }

            // choosing physical object (appearance)
            GameObject physicalObjectPrefab = null;
            // The wrapper prefab depends on the mode. Combat uses one for buildings and traps, one
            // for defenders and one for everything else. Home and visit use one for structures and
            // one for pawns.
            if (Mode == SimMode.Combat)
            {
                Structure structureObj = worldObject as Structure;
                if (structureObj != null && (structureObj.IsBuilding(true) || structureObj.HasTag(StructureTag.Trap)))
                {
                    physicalObjectPrefab = combatPrefabModel.CombatBuildingPhysicalObjectPrefab;
                }
                else if (worldObject.Team == WorldObject.GameTeam.Defense)
                {
                    physicalObjectPrefab = combatPrefabModel.EnemyPhysicalObjectPrefab;
                }
                else
                {
                    physicalObjectPrefab = combatPrefabModel.StandardPhysicalObjectPrefab;
                }
            }
            else if (Mode == SimMode.Home)
            {
                if (worldObject.IsStructure())
                {
                    physicalObjectPrefab = homePrefabModel.StandardBuildingPhysicalObjectPrefab;
                }
                else
                {
                    physicalObjectPrefab = homePrefabModel.StandardPawnPhysicalObjectPrefab;
                }
            }
            else if (Mode == SimMode.Visit)
            {
                if (worldObject.IsStructure())
                {
                    physicalObjectPrefab = visitSiteManager.VisitBuildingPhysicalObjectPrefab;
                }
                else
                {
                    physicalObjectPrefab = visitSiteManager.StandardPawnPhysicalObjectPrefab;
                }
            }

            GameObject newPhysicalObject = Instantiate(physicalObjectPrefab, position, Quaternion.identity);
            newPhysicalObject.name = worldObject.Name;
            PhysicalObject physicalObject = newPhysicalObject.GetComponent<PhysicalObject>();
            physicalObject.CreateMeshAndStatusIndicator(worldObject, prefab, constructionSitePrefab, debrisPrefab);
            // Only home and visit objects get colliders. Structures are sized by their grid
            // footprint from StructureData, and pawns are 1×1.
            if (Mode == SimMode.Home || Mode == SimMode.Visit)
            {
                if (worldObject.IsStructure())
                {
                    StructureData structureData = staticData.GetFirstDataComponent<StructureData>(worldObject.Name);
                    int spaceX = structureData.GridSizeX;
                    int spaceY = structureData.GridSizeY;
                    physicalObject.CreateCollider(spaceX, spaceY);
                    
                    Structure structure = (Structure)worldObject;
                    if (structure.HasAnyTag(StructureTag.QuarantineStation))
                    {
                        if (OnQuarantineStationSpawn != null)
                        {
                            OnQuarantineStationSpawn(physicalObject);
                        }
                    }
                }
                else
                {
                    int spaceX = 1;
                    int spaceY = 1;

                    // HomeSiteZombie에 대해서는 기본 collider를 적용하지 않고 별도로 생성함.
                    if (homeSiteZombieManager.IsHomeSiteZombie(worldObject))
                    {
                        // Home site zombies get a 2×2 collider instead of 1×1.
                        spaceX = 2;
                        spaceY = 2;
                    }

                    physicalObject.CreateCollider(spaceX, spaceY);
                }
            }

            // The true argument keeps the world position set at instantiation when parenting to
            // this object's parent.
            newPhysicalObject.transform.SetParent(gameObject.transform.parent, true);

            // Registration uses Add, so a second initialization of the same world object throws.
            worldGameObjects.Add(worldObject, physicalObject);

            SetAnimationMultiplier(physicalObject);
            // Registration must come first: the animation speed and initial animation need the
            // visual in place, and the dead-people ids are passed in for the initial animation.
            physicalObject.CheckForInitialAnimation(Mode, GetAllDeadPeople());

            if (worldObject.IsStructure())
            {
                physicalObject.SetDefaultStructureRotation();
                physicalObject.SetStructureInitialEffects(GetCurrentUserData());
            }

            if (worldObject.IsPawn())
            {
                Pawn pawn = (Pawn)worldObject;
                Structure occupyingObject = (Structure)pawn.OccupyingObject;
                
                // Only during pre-battle PvP scattering are pawns pulled out of the structure they
                // occupy. Any occupant of an ordinary building scatters, but in a quarantine
                // station only assigned occupants do.
                if (occupyingObject != null && ShouldScatterRefugees())
                {
                    if (occupyingObject.AssignedOccupants.Contains(pawn) || !occupyingObject.HasTag(StructureTag.QuarantineStation))
                    {
                        scatteredPeople.Add(pawn);
                        PhysicalObject body = GetPhysicalObjectForWorldObject(pawn);
                        // The body is marked disembodied and moved to the scatter spot. An A* path
                        // back to the entrance then uses the pawn's own traversal cost multiplier.
                        body.IsDisembodied = true;
                        body.transform.position = occupyingObject.GetOccupantScatterLocation().Vector3();
                        body.SetVisualObjectActive(true);

                        List<NavNode> path = AStarSolver.FindPath(worldEngine.World.NavGrid, body.transform.position.Vec2(), occupyingObject.GetEntrancePosition(), pawn.PawnController.NavManager.TraversalCostMultiplier);
                        unscatterPaths.Add(pawn, path);
                        scatteringStarted = true;
                    }
                }

                RefugeeData refugeeData = userRefugeeManager.GetRefugeeData(worldObject.Id, false);
                // Pawns with refugee data get a body built from their grade, race and level.
                if (refugeeData != null)
                {
                    SetupRefugeeModel(refugeeData, newPhysicalObject);
                }

                if (Mode == SimMode.Combat)
                {
                    // An attacking pawn whose id matches a cargo truck record gets the record's
                    // passengers shown. The controller receives a new CargoTruckUserData built
                    // from the record before PassengerCount on the stored record is zeroed.
                    CargoTruckUserData cargoTruckData = worldEngine.AttackerUserData.CargoTrucks.Find(delegate(CargoTruckUserData truckData) { return truckData.Id == worldObject.Id; });
                    if (cargoTruckData != null)
                    {
                        CargoTruckPassengerController passengerController = newPhysicalObject.GetComponentInChildren<CargoTruckPassengerController>();
                        if (passengerController != null)
                        {
                            passengerController.SetTruckData(new CargoTruckUserData(cargoTruckData), worldEngine.AttackerUserData, isStartTruck: false);
                        }
                        else
                        {
                            logger.LogWarning("No passenger controller for cargo truck");
                        }

                        cargoTruckData.PassengerCount = 0;
                    }
                }
            }


            // Only non-pawns count toward the initial structure list; pawns never complete the
            // scene-enter task.
            if (!worldObject.IsPawn())
            {
                OnCreateStructureAttempted(worldObject.Id);
            }

        }

        /// <summary>
        /// Every structure that reaches this point removes its id from the pending list, also one
        /// that InitWorldObjectPrefab skips.
        /// </summary>
        public void OnCreateStructureAttempted(string structureId)
        {
            // Removing an id that is not listed does nothing, so unlisted structures only re-check
            // the count. Once the list is empty, every later call runs the notification again.
            initialBuildingsToInstantiate.Remove(structureId);
            // When the last initial structure is done and no transition is showing, the ready
            // notice is delayed by 0.5 s. If a transition is showing, it is completed at once.
            if (initialBuildingsToInstantiate.Count == 0 && !sceneNavigationManager.IsShowingTransition())
            {
                StartCoroutine(NotifySimulationReadyAfterDelay());
            }
            else if (initialBuildingsToInstantiate.Count == 0)
            {
                sceneNavigationManager.NotifySceneEnterTaskComplete();
            }
        }

        private IEnumerator NotifySimulationReadyAfterDelay()
        {
            // The half-second wait runs only when no transition is showing.
            yield return new WaitForSeconds(0.5f);
            sceneNavigationManager.NotifySceneEnterTaskComplete();
        }

        private List<String> GetAllDeadPeople()
        {
            // Flattens the dead inhabitant ids from every refugee arrival on the site.
            List<string> deadPeopleIds = new List<string>();
            for (int i = 0; i < worldEngine.SiteUserData.RefugeeArrivals.Count; i++)
            {
                deadPeopleIds.AddRange(worldEngine.SiteUserData.RefugeeArrivals[i].DeadInhabitants);
            }

            return deadPeopleIds;
        }

        public void SetGlobalEditMode(bool isEdit)
        {
            IsEditMode = isEdit;
            if (OnEditModeChangeEvent != null)
            {
                OnEditModeChangeEvent(isEdit);
            }

            // Entering edit mode despawns every pawn except home site zombies. Leaving edit mode
            // restores nothing here.
            if (isEdit)
            {
                var pawns = worldEngine.World.GetAllPawns().GetEnumerator();
                while (pawns.MoveNext())
                {
                    if (!homeSiteZombieManager.IsHomeSiteZombie(pawns.Current))
                    {
                        worldEngine.SpawnManager.DespawnPawn(pawns.Current);
                    }
                }
            }
        }

        private UserDataModel GetCurrentUserData()
        {
            // Home uses the local user's data; combat and visit both use combatModel.DefenderData.
            return Mode == SimMode.Home ? userDataManager.GetLocalUserData() : combatModel.DefenderData;
        }

        public static void SetupRefugeeModel(RefugeeData refugeeData, GameObject gameObject)
        {
            BodyRandomizer bodyRandomizer = gameObject.GetComponentInChildren<BodyRandomizer>();
            if (bodyRandomizer != null)
            {
                // Grades not matched below keep the Senior default. Race A maps to White and every
                // other race to Black.
                BodyRandomizer.CharacterClass characterClass = BodyRandomizer.CharacterClass.Senior;
                switch (refugeeData.Grade)
                {
                    case GradeEnum.Junior:
                        characterClass = BodyRandomizer.CharacterClass.Junior;
                        break;
                    case GradeEnum.Senior:
                        characterClass = BodyRandomizer.CharacterClass.Senior;
                        break;
                    case GradeEnum.Elite:
                        characterClass = BodyRandomizer.CharacterClass.Elite;
                        break;
                    case GradeEnum.Hero:
                        characterClass = BodyRandomizer.CharacterClass.Hero;
                        break;
                }
                bodyRandomizer.SetUpBody(refugeeData.Level, characterClass, refugeeData.Race == 
                    Data.CharacterRace.A ? BodyRandomizer.CharacterRace.White : BodyRandomizer.CharacterRace.Black, refugeeData.BodyPartNumber);
            }
        }

        // unscattering
        private List<Pawn> scatteredPeople;

        /// <summary>
        /// The remaining path of each scattered pawn. UpdateScatteredPeople removes nodes from the
        /// front as they are reached.
        /// </summary>
        private Dictionary<Pawn, List<NavNode>> unscatterPaths;

        /// <summary>
        /// Passed to the result screen to say whether a stage refugee was awarded.
        /// </summary>
        public enum RewardRefugeeResult
        {
            NotEligible,
            EligibleAndReceived,
        }

        /// <summary>
        /// Set once a pawn scatters, or immediately when no scattering applies. Update needs it
        /// before it lets Preparing end.
        /// </summary>
        bool scatteringStarted;

        private void UpdateScatteredPeople()
        {
            // Runs once per Unity frame while Preparing, so each pawn moves a fixed distance per
            // frame regardless of Time.deltaTime.
            for(int i = 0; i < scatteredPeople.Count; i++)
            {
                PhysicalObject physicalObject = GetPhysicalObjectForWorldObject(scatteredPeople[i]);
                List<NavNode> pathToGo = unscatterPaths[scatteredPeople[i]];
                Vector3 destination = pathToGo[0].Position.Vector3();
                Vector3 direction = destination - physicalObject.transform.position;
                // For a base speed of 3, each frame moves the pawn 3 × 2 × 0.033 = 0.198 units.
                float speed = scatteredPeople[i].GetBaseSpeed() * UnscatterMoveSpeedMultiplier * 0.033f;
                Vector3 normalized = direction.normalized;
                Vector3 oldPosition = physicalObject.transform.position;
                // Within one step of the node, the pawn snaps to it and the node is dropped. After
                // the last node the pawn is embodied again, and i is decremented so the next pawn
                // is not skipped.
                if (direction.sqrMagnitude < Math.Pow(speed, 2))
                {
                    physicalObject.transform.position = destination;
                    pathToGo.RemoveAt(0);
                    if (pathToGo.Count == 0)
                    {
                        physicalObject.IsDisembodied = false;
                        scatteredPeople.RemoveAt(i--);
                    }
                }
                else
                {
                    Vector3 velocity = normalized * speed;
                    physicalObject.transform.position += velocity;
                }
                // Facing is updated only when the direction is not near zero, which avoids a
                // degenerate LookRotation.
                if (normalized.sqrMagnitude > 0.0001f)
                {
                    physicalObject.VisualObject.transform.rotation = Quaternion.LookRotation(normalized);
                }
                // The animation speed is the distance moved this frame divided by 0.033, so a snap
                // to a nearby node yields a slower animation.
                physicalObject.SetMoveAnimationSpeed((physicalObject.transform.position - oldPosition).magnitude / 0.033f);
            }
        }
    }
}
