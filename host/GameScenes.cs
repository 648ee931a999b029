// The scenes' content, which is absent: for each scene name the game loads, the root objects that
// scene holds, with the values the game's code needs and the placeholders do not give (every
// serialized UnityEngine.Object field left empty gets a blank placeholder when the scene loads).
using System;
using System.Collections.Generic;
using System.Linq;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Tutorial;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using UnityEngine;

namespace Obbenor.Host
{
    public static partial class GameScenes
    {
        /// <summary>
        /// Seconds the intro narrative's animation runs before it moves on to Home (the animation is
        /// absent; its length is the host's choice).
        /// </summary>
        public const float NarrativeSeconds = 10f;

        /// <summary>
        /// Seconds the world camera's initial movement runs before the player has the camera (the
        /// animation is absent; its length is the host's choice).
        /// </summary>
        public const float CameraIntroSeconds = 1f;

        /// <summary>
        /// Seconds each UI clip runs before its event (the scene transition's, a combat star's; the
        /// animations are absent, their length is the host's choice).
        /// </summary>
        public const float ClipSeconds = 0.5f;

        /// <summary>
        /// Seconds an asynchronous load of Home takes to read its content (the content is absent;
        /// the time is the host's choice). Meanwhile the frames go on, as the asset loads do.
        /// </summary>
        public const float HomeLoadSeconds = 1f;

        // The static data's MaxCargoTrucks, and its wall levels.
        const int MaxCargoTrucks = 4;
        const int WallLevels = 2;

        public static void RegisterAll()
        {
            StandInScenes.Register(Scene.Loading.ToString(), SetUpLoading);
            StandInScenes.Register("Persistent", SetUpPersistent);
            StandInScenes.Register(Scene.Intro.ToString(), SetUpIntro);
            StandInScenes.Register(Scene.Intro_Narrative.ToString(), SetUpIntroNarrative);
            StandInScenes.Register(Scene.Home.ToString(), SetUpHome, HomeLoadSeconds);
            StandInScenes.Register(Scene.Mission.ToString(), SetUpMission);
            StandInScenes.Register(Scene.Visit.ToString(), SetUpVisit);
            RegisterTools();

            // The quarantine station's model holds its front and back doors, each under the part
            // whose Animator opens it.
            GameObject quarantineStation = StandInScenes.NewPrefab("QuarantineStation");
            StandInScenes.NewPrefab("FrontDoor", StandInScenes.NewPrefab("FrontDoorHinge", quarantineStation)).AddComponent<Door>().IsFront = true;
            StandInScenes.NewPrefab("BackDoor", StandInScenes.NewPrefab("BackDoorHinge", quarantineStation)).AddComponent<Door>();
            StandInScenes.FillPlaceholders(quarantineStation);
            StandInAssets.Register("QuarantineStation", quarantineStation);

            // A person's model holds one head and one body, which suit every refugee.
            foreach (string person in new[] { "PeopleMale", "PeopleFemale" })
            {
                GameObject personPrefab = StandInScenes.NewPrefab(person);
                BodyRandomizer bodyRandomizer = personPrefab.AddComponent<BodyRandomizer>();
                bodyRandomizer.Heads = new List<BodyRandomizer.OptionalPart> { BodyPart(personPrefab, "Head") };
                bodyRandomizer.Bodies = new List<BodyRandomizer.OptionalPart> { BodyPart(personPrefab, "Body") };
                bodyRandomizer.Accessories = new List<BodyRandomizer.OptionalPart>();
                StandInScenes.FillPlaceholders(personPrefab);
                StandInAssets.Register(person, personPrefab);
            }

            // The PvE stage's map is a text asset of the asset bundles; its file is kept under
            // Resources/Data/Maps.
            StandInAssets.Register("Old_Farm", Resources.Load("Data/Maps/Old_Farm", typeof(TextAsset)));
            RegisterNewsPopup();
        }

        static BodyRandomizer.OptionalPart BodyPart(GameObject prefab, string name)
        {
            return new BodyRandomizer.OptionalPart { Item = StandInScenes.NewPrefab(name, prefab), Class = BodyRandomizer.CharacterClass.Any };
        }

        static T Root<T>(string name) where T : Component
        {
            return new GameObject(name).AddComponent<T>();
        }

        static T Child<T>(Component parent, string name) where T : Component
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child.AddComponent<T>();
        }

        // A body prefab for world objects: its model (VisualObject) is made at run time from the
        // world object's own prefab, so the authored field is empty.
        static GameObject PhysicalObjectPrefab(string name)
        {
            GameObject prefab = StandInScenes.NewPrefab(name);
            PhysicalObject physicalObject = prefab.AddComponent<PhysicalObject>();
            StandInScenes.FillPlaceholders(physicalObject);
            UnityEngine.Object.DestroyImmediate(physicalObject.VisualObject);
            physicalObject.VisualObject = null;
            return prefab;
        }

        // The first scene: the loading screen, whose manager runs the start-up.
        static void SetUpLoading()
        {
            LoadingManager loadingManager = Root<LoadingManager>("LoadingManager");
            // The tips are localisation keys; the data holds one.
            loadingManager.Tips = new List<string> { "loading_tip_1" };
            LoadingProgress loadingProgress = Child<LoadingProgress>(loadingManager, "LoadingProgress");
            // The loading text's authored text is its localisation key.
            loadingProgress.LoadingText = Child<UnityEngine.UI.Text>(loadingProgress, "LoadingText");
            loadingProgress.LoadingText.text = "loading";
            loadingManager.LoadingObject = loadingProgress;
            loadingManager.UnderAttackUI = UnderAttackScreen(loadingManager);
        }

        // Loaded additively by the loading screen and kept: the global manager and the services
        // it registers from its children, the analytics and notification components, the ads and the
        // billing store's listener.
        static void SetUpPersistent()
        {
            GlobalManager globalManager = Root<GlobalManager>("GlobalManager");
            // The popup container's prefab holds one popup prefab for each GlobalPopupType.
            GameObject globalPopupPrefab = StandInScenes.NewPrefab("GlobalPopupList");
            globalPopupPrefab.AddComponent<GlobalPopupList>().PopupPrefabs = new GameObject[Enum.GetValues(typeof(GlobalPopupType)).Length];
            StandInScenes.FillPlaceholders(globalPopupPrefab);
            globalManager.GlobalPopupPrefab = globalPopupPrefab;
            Tutorial(Child<TutorialManager>(globalManager, "TutorialManager"));
            // The scene change's overlay, whose clips' events move the navigation on.
            SceneTransitionAnimation sceneTransition = Child<SceneTransitionAnimation>(globalManager, "SceneTransitionAnimation");
            sceneTransition.SceneTransitionAnimator = sceneTransition.gameObject.AddComponent<Animator>();
            ClipEvent.Add(sceneTransition.SceneTransitionAnimator, "OnLeaveScene", ClipSeconds, sceneTransition.OnLeaveSceneFinished);
            ClipEvent.Add(sceneTransition.SceneTransitionAnimator, "OnEnterScene", ClipSeconds, sceneTransition.OnEnterSceneFinished);
            Child<GameNotificationManager>(globalManager, "GameNotificationManager");
            Child<RemoteNotificationManager>(globalManager, "RemoteNotificationManager");
            Child<LocalNotificationManager>(globalManager, "LocalNotificationManager");
            Child<TrackingeEventComponent>(globalManager, "TrackingEventComponent");
            Child<UISpriteLoader>(globalManager, "UISpriteLoader");
            Child<GoogleAnalyticsManager>(globalManager, "GoogleAnalyticsManager");
            Child<GameAnalyticsManager>(globalManager, "GameAnalyticsManager");
            Child<CrashlysticManager>(globalManager, "CrashlysticManager");
            Child<IronSourceManager>(globalManager, "IronSourceManager");
            Child<AndroidInAppPurchase>(globalManager, "AndroidInAppPurchase");
        }

        static void SetUpIntro()
        {
            Root<IntroStartBGM>("IntroStartBGM");
        }

        // The narrative for a new player: its animation ends by moving on to Home.
        static void SetUpIntroNarrative()
        {
            Root<IntroStartBGM>("IntroStartBGM");
            Root<NarrativeAnimation>("NarrativeAnimation").Seconds = NarrativeSeconds;
        }

        static void SetUpHome()
        {
            SimulationManager simulationManager = Root<SimulationManager>("SimulationManager");
            simulationManager.Mode = SimulationManager.SimMode.Home;
            HomeSiteManager homeSiteManager = Root<HomeSiteManager>("HomeSiteManager");
            // The site's world camera is the scene's main camera.
            homeSiteManager.WorldCamera = SiteCamera(Root<WorldCamera>("WorldCamera"));
            homeSiteManager.WorldCamera.tag = "MainCamera";
            homeSiteManager.WorldCamera.gameObject.AddComponent<Camera>();
            homeSiteManager.WorldCamera.gameObject.AddComponent<CameraZoomAnimation>().Seconds = CameraIntroSeconds;
            homeSiteManager.GuideMissionCotroller = GuideMissions(Child<GuideMissionUIController>(homeSiteManager, "GuideMissionUIController"));
            CargoTruckSpaces(homeSiteManager);
            HomeSiteUiManager homeSiteUiManager = Root<HomeSiteUiManager>("HomeSiteUiManager");
            RefillPopup(homeSiteUiManager);
            SurvivorBonus(homeSiteUiManager);
            HomePrefabModel homePrefabModel = Root<HomePrefabModel>("HomePrefabModel");
            homePrefabModel.StandardBuildingPhysicalObjectPrefab = PhysicalObjectPrefab("StandardBuildingPhysicalObject");
            // The building body holds the status indicator that the body initializes with its building.
            BuildingIndicator(homePrefabModel.StandardBuildingPhysicalObjectPrefab.AddComponent<HomeStatusIndicator>());
            homePrefabModel.StandardPawnPhysicalObjectPrefab = PhysicalObjectPrefab("StandardPawnPhysicalObject");
            homePrefabModel.StorePreviewPrefab = StorePreview();
            homePrefabModel.FacebookConfirmPopup = FacebookLikePopup();
            AdTruck(homeSiteManager, homePrefabModel);
            // A killed site zombie's reward message spawns the icons that fly to the resource bar
            // some at a time.
            GameObject rewardMessagePrefab = StandInScenes.NewPrefab("RewardMessage");
            rewardMessagePrefab.AddComponent<CollectingEffectManager>().SpawnNumberPerTime = 1;
            StandInScenes.FillPlaceholders(rewardMessagePrefab);
            Root<HomeSiteZombieManager>("HomeSiteZombieManager").RewardMessagePrefab = rewardMessagePrefab;
            Root<HomeSiteAudioManager>("HomeSiteAudioManager");
            Root<HomeSitePoolManager>("HomeSitePoolManager");
            PlayerInfo(Root<PlayerInfoUIManager>("PlayerInfoUIManager"));
            // One badge for each store tab that shows one: buildings, defence, attack, people.
            StoreUIManager storeUIManager = Window<StoreUIManager>("StoreUIManager", (m, w) => m.StoreUIObject = w);
            storeUIManager.StoreBadgeList = new BadgeUI[4];
            // A diamond purchase's reward icons fly to the resource bar.
            storeUIManager.CollectingRewardPrefab = UICollectingEffect("CollectingReward");
            // One tab for each store category, in the categories' order, each telling the manager
            // when it is switched on.
            Action<bool>[] tabClicks = { storeUIManager.OnBuildingsTapClick, storeUIManager.OnDefenseTapClick, storeUIManager.OnAttackTapClick,
                storeUIManager.OnPeopleTapClick, storeUIManager.OnTreasureTapClick, storeUIManager.OnShieldTapClick };
            storeUIManager.StoreTapList = tabClicks.Select(tabClick =>
            {
                UnityEngine.UI.Toggle tab = Child<UnityEngine.UI.Toggle>(storeUIManager, "StoreTab");
                tab.onValueChanged.AddListener(tabClick.Invoke);
                return tab;
            }).ToArray();
            storeUIManager.EditorStoreUI = EditorStore(Child<EditorStoreManager>(storeUIManager, "EditorStoreUI"));
            RefugeePackStore(storeUIManager);
            PeopleManagement(Root<PeopleManagementManager>("PeopleManagementManager"));
            BuildingInfoPopup(Root<BuildingInfoPopupManager>("BuildingInfoPopupManager"));
            PeopleInfo(Root<PeopleInfoUIManager>("PeopleInfoUIManager"));
            Missions(Root<MissionUIManager>("MissionUIManager"));
            // The home UI's world map button opens the scene's world map.
            homeSiteUiManager.HomeWorldMapManager = Root<WorldMapManager>("WorldMapManager");
            WorldMap(homeSiteUiManager.HomeWorldMapManager);
            Root<WorldMapAudioManager>("WorldMapAudioManager");
            ReinforcePopup(Root<ReinforceZombieUIManager>("ReinforceZombieUIManager"));
            QuarantineStation(Root<QuarantineStationManager>("QuarantineStationManager"));
            Window<ZombieInfoUIManager>("ZombieInfoUIManager", (m, w) => m.ZombieInfoUIObject = w);
            ZLab(Root<ZLabUIManager>("ZLabUIManager"));
            WarTruckGarage(Root<WarTruckGarageUIManager>("WarTruckGarageUIManager"));
            SettingNews(Window<SettingNewsUIManager>("SettingNewsUIManager", (m, w) => m.UIObject = w));
            RefugeePack(Root<RefugeePackUI>("RefugeePackUI"));
            Root<OldBattleLogManager>("OldBattleLogManager");
            BattleLog(Root<BattleLogManager>("BattleLogManager"));
            League(Root<LeagueUIManager>("LeagueUIManager"));
            Leaderboard(Root<LeaderboardUIManager>("LeaderboardUIManager"));
            Window<BunkerManager>("BunkerManager", (m, w) => m.SavingUIObject = w, (m, w) => m.ProtectionUIObject = w);
        }

        static void SetUpMission()
        {
            // The combat UI updates before the simulation: it starts a replay's combat before the
            // engine plays the replay's first inputs.
            CombatUIManager combatUIManager = Root<CombatUIManager>("CombatUIManager");
            SimulationManager simulationManager = Root<SimulationManager>("SimulationManager");
            simulationManager.Mode = SimulationManager.SimMode.Combat;
            // One spawn slot for each cargo truck the player may own, one ability slot for each
            // war truck ability. The combat's spawn panel is shown outside a replay, the replay's
            // inside one.
            combatUIManager.CombatUIObjects = Child<RectTransform>(combatUIManager, "CombatUIObjects").gameObject;
            combatUIManager.ReplayUIObjects = Hidden(combatUIManager, "ReplayUIObjects");
            combatUIManager.SpawnTogglePanel = SpawnPanel(combatUIManager.CombatUIObjects, "SpawnTogglePanel", true);
            combatUIManager.AbilitiesTogglePanel = Child<WarTruckAbilityPanel>(combatUIManager, "AbilitiesTogglePanel");
            combatUIManager.AbilitiesTogglePanel.AbilityList = new WarTruckAbilityToggleUI[AbilityKinds];
            // The stars of the score; each star's clip reports its end.
            combatUIManager.CombatConditionMessageUI = Stars(combatUIManager, "CombatConditionMessageUI");
            foreach (Animator star in combatUIManager.CombatConditionMessageUI.StarAnimator)
            {
                ClipEvent.Add(star, "Play", ClipSeconds, combatUIManager.CombatConditionMessageUI.OnAnimationFinish);
            }
            // The result screens and the reward refugee's popup are hidden until they are shown.
            combatUIManager.ResultUI = Child<CombatResultScreenUI>(combatUIManager, "ResultUI");
            combatUIManager.ResultUI.ResultUIObject = Hidden(combatUIManager.ResultUI, "ResultUIObject");
            combatUIManager.ResultUI.ResultScoreUI = Child<CombatResultScore>(combatUIManager.ResultUI, "ResultScoreUI");
            combatUIManager.ResultUI.ResultScoreUI.StarList = new GameObject[CampaignManager.MaxStars];
            combatUIManager.RefugeeRewardUI = Child<PeopleInfoUIManager>(combatUIManager, "RefugeeRewardUI");
            combatUIManager.RefugeeRewardUI.PeopleInfoUIObject = Hidden(combatUIManager.RefugeeRewardUI, "PeopleInfoUIObject");
            combatUIManager.ReplayUIManager = Child<ReplayUIManager>(combatUIManager, "ReplayUIManager");
            combatUIManager.ReplayUIManager.SpawnedZombiePanel = SpawnPanel(combatUIManager.ReplayUIObjects, "SpawnedZombiePanel", false);
            combatUIManager.ReplayUIManager.ReplayResultScreen = Child<ReplayResultScreenUI>(combatUIManager.ReplayUIManager, "ReplayResultScreen");
            combatUIManager.ReplayUIManager.ReplayResultScreen.ResultUIObject = Hidden(combatUIManager.ReplayUIManager.ReplayResultScreen, "ResultUIObject");
            combatUIManager.ReplayUIManager.ReplayResultScreen.ReplayResultPointUI = Stars(combatUIManager.ReplayUIManager.ReplayResultScreen, "ReplayResultPointUI");
            CombatPrefabModel combatPrefabModel = Root<CombatPrefabModel>("CombatPrefabModel");
            combatPrefabModel.StandardPhysicalObjectPrefab = PhysicalObjectPrefab("StandardPhysicalObject");
            combatPrefabModel.CombatBuildingPhysicalObjectPrefab = PhysicalObjectPrefab("CombatBuildingPhysicalObject");
            combatPrefabModel.EnemyPhysicalObjectPrefab = PhysicalObjectPrefab("EnemyPhysicalObject");
            // One debris piece of each kind for each wall level.
            GameObject wallDebrisPrefab = StandInScenes.NewPrefab("WallDebris");
            WallDebris wallDebris = wallDebrisPrefab.AddComponent<WallDebris>();
            wallDebris.BrokenWallBetweenIntactWalls = new List<GameObject>(new GameObject[WallLevels]);
            wallDebris.BrokenWallBetweenBrokenWalls = new List<GameObject>(new GameObject[WallLevels]);
            wallDebris.BrokenWallHoleLeftIntactWallRight = new List<GameObject>(new GameObject[WallLevels]);
            wallDebris.BrokenWallHoleRightIntactWallLeft = new List<GameObject>(new GameObject[WallLevels]);
            StandInScenes.FillPlaceholders(wallDebrisPrefab);
            combatPrefabModel.WallDebrisPrefabs = wallDebris;
            Root<CombatAudioManager>("CombatAudioManager");
            PlayerInfo(Root<PlayerInfoUIManager>("PlayerInfoUIManager"));
        }

        // A panel of truck slots, laid out in a grid; each slot's toggle tells the slot when it is
        // switched, and takes taps only in the combat's panel (the replay's shows the trucks).
        static ZombieSpawnPanel SpawnPanel(GameObject parent, string name, bool takesTaps)
        {
            ZombieSpawnPanel panel = Child<ZombieSpawnPanel>(parent.transform, name);
            panel.ZombieList = new ZombieSpawnToggleUI[MaxCargoTrucks];
            for (int i = 0; i < panel.ZombieList.Length; i++)
            {
                ZombieSpawnToggleUI slot = Child<ZombieSpawnToggleUI>(panel, "ZombieSpawnToggle" + (i + 1));
                slot.Toggle = slot.gameObject.AddComponent<UnityEngine.UI.Toggle>();
                slot.Toggle.onValueChanged.AddListener(slot.OnClick);
                slot.Toggle.interactable = takesTaps;
                panel.ZombieList[i] = slot;
            }
            panel.gameObject.AddComponent<UnityEngine.UI.GridLayoutGroup>();
            return panel;
        }

        // A score's stars: one for each win condition.
        static CombatConditionMessageUI Stars(Component parent, string name)
        {
            CombatConditionMessageUI stars = Child<CombatConditionMessageUI>(parent, name);
            stars.StarAnimator = new Animator[CampaignManager.MaxStars];
            for (int i = 0; i < stars.StarAnimator.Length; i++)
            {
                stars.StarAnimator[i] = Child<Animator>(stars, "Star" + (i + 1));
            }
            return stars;
        }

        // The world map's window, shown once its background image has loaded, and its stage
        // markers: the one stage of the static data's stage list.
        static void WorldMap(WorldMapManager worldMapManager)
        {
            worldMapManager.WorldMapRoot = Hidden(worldMapManager, "WorldMapRoot");
            worldMapManager.WorldMapBackground = Child<DynamicImage>(worldMapManager.WorldMapRoot.transform, "WorldMapBackground");
            worldMapManager.WorldMapBackground.ImagePrefabPath = "UI/WorldMap";
            WorldMapIndicator worldMapIndicator = Child<WorldMapIndicator>(worldMapManager.WorldMapRoot.transform, "WorldMapIndicator");
            worldMapIndicator.WorldMapManager = worldMapManager;
            // The map's canvas is drawn by a UI camera; its scroll view moves the map's content.
            worldMapIndicator.Canvas = Child<Canvas>(worldMapIndicator, "Canvas");
            worldMapIndicator.Canvas.worldCamera = Child<Camera>(worldMapIndicator, "UICamera");
            worldMapIndicator.WorldMapScroll = ScrollView(worldMapIndicator, "WorldMapScroll");
            // The markers' object names carry the stage's number, which the tracking reads.
            CampaignStageView stage = Child<CampaignStageView>(worldMapIndicator, "Stage1");
            stage.StageNumber = 1;
            stage.StageName = "Old_Farm";
            stage.Stars = new List<UnityEngine.UI.Image>(new UnityEngine.UI.Image[CampaignManager.MaxStars]);
            worldMapIndicator.CampaignList = new[] { stage };
            worldMapManager.WorldMapIndicator = worldMapIndicator;
        }

        // The battle log's window, hidden until opened, its list of entries (one cell prefab) and
        // one star for each win condition.
        static void BattleLog(BattleLogManager battleLogManager)
        {
            battleLogManager.UIObject = Hidden(battleLogManager, "UIObject");
            BattleLogScrollRect list = Child<BattleLogScrollRect>(battleLogManager.UIObject.transform, "BattleLogList");
            list.ScrollRectUI = ScrollView(list, "ScrollRect");
            GameObject cellPrefab = StandInScenes.NewPrefab("BattleLogEntry");
            list.CellPrefab = cellPrefab.AddComponent<BattleLogEntry>();
            StandInScenes.FillPlaceholders(cellPrefab);
            battleLogManager.battleLogScrollController = list;
            battleLogManager.StarArray = new GameObject[CampaignManager.MaxStars];
        }

        static GameObject Hidden(Component parent, string name)
        {
            GameObject hidden = new GameObject(name);
            hidden.transform.SetParent(parent.transform);
            hidden.SetActive(false);
            return hidden;
        }

        static UnityEngine.UI.ScrollRect ScrollView(Component parent, string name)
        {
            UnityEngine.UI.ScrollRect scrollRect = Child<UnityEngine.UI.ScrollRect>(parent, name);
            GameObject content = new GameObject("Content", typeof(RectTransform));
            content.transform.SetParent(scrollRect.transform);
            scrollRect.content = (RectTransform)content.transform;
            return scrollRect;
        }

        static void SetUpVisit()
        {
            SimulationManager simulationManager = Root<SimulationManager>("SimulationManager");
            simulationManager.Mode = SimulationManager.SimMode.Visit;
            VisitSiteManager visitSiteManager = Root<VisitSiteManager>("VisitSiteManager");
            visitSiteManager.VisitBuildingPhysicalObjectPrefab = PhysicalObjectPrefab("VisitBuildingPhysicalObject");
            visitSiteManager.StandardPawnPhysicalObjectPrefab = PhysicalObjectPrefab("StandardPawnPhysicalObject");
            VisitSite(visitSiteManager);
            Root<VisitUIManager>("VisitUIManager");
            Root<HomeSiteAudioManager>("HomeSiteAudioManager");
            PlayerInfo(Root<PlayerInfoUIManager>("PlayerInfoUIManager"));
            Root<VisitSitePoolManager>("VisitSitePoolManager");
        }
    }
}
