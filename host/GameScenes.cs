// The scenes' content, which is absent: for each scene name the game loads, the root objects that
// scene holds, with the values the game's code needs and the placeholders do not give (every
// serialized UnityEngine.Object field left empty gets a blank placeholder when the scene loads).
using System;
using System.Collections.Generic;
using System.Linq;
using Obbenor.Game.Core;
using Obbenor.Game.Tutorial;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using UnityEngine;

namespace Obbenor.Host
{
    public static class GameScenes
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

        public static void RegisterAll()
        {
            StandInScenes.Register(Scene.Loading.ToString(), SetUpLoading);
            StandInScenes.Register("Persistent", SetUpPersistent);
            StandInScenes.Register(Scene.Intro.ToString(), SetUpIntro);
            StandInScenes.Register(Scene.Intro_Narrative.ToString(), SetUpIntroNarrative);
            StandInScenes.Register(Scene.Home.ToString(), SetUpHome);
            StandInScenes.Register(Scene.Mission.ToString(), SetUpMission);
            StandInScenes.Register(Scene.Visit.ToString(), SetUpVisit);

            // The quarantine station's model holds its front and back doors, each under the part
            // whose Animator opens it.
            GameObject quarantineStation = StandInScenes.NewPrefab("QuarantineStation");
            StandInScenes.NewPrefab("FrontDoor", StandInScenes.NewPrefab("FrontDoorHinge", quarantineStation)).AddComponent<Door>().IsFront = true;
            StandInScenes.NewPrefab("BackDoor", StandInScenes.NewPrefab("BackDoorHinge", quarantineStation)).AddComponent<Door>();
            StandInScenes.FillPlaceholders(quarantineStation);
            StandInAssets.Register("QuarantineStation", quarantineStation);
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
            StandInScenes.FillPlaceholders(prefab.AddComponent<PhysicalObject>());
            prefab.GetComponent<PhysicalObject>().VisualObject = null;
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
            Child<TutorialManager>(globalManager, "TutorialManager");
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
            homeSiteManager.WorldCamera = Root<WorldCamera>("WorldCamera");
            homeSiteManager.WorldCamera.tag = "MainCamera";
            homeSiteManager.WorldCamera.gameObject.AddComponent<Camera>();
            homeSiteManager.WorldCamera.gameObject.AddComponent<CameraZoomAnimation>().Seconds = CameraIntroSeconds;
            Root<HomeSiteUiManager>("HomeSiteUiManager");
            HomePrefabModel homePrefabModel = Root<HomePrefabModel>("HomePrefabModel");
            homePrefabModel.StandardBuildingPhysicalObjectPrefab = PhysicalObjectPrefab("StandardBuildingPhysicalObject");
            // The building body holds the status indicator that the body initializes with its building.
            StandInScenes.FillPlaceholders(homePrefabModel.StandardBuildingPhysicalObjectPrefab.AddComponent<HomeStatusIndicator>());
            homePrefabModel.StandardPawnPhysicalObjectPrefab = PhysicalObjectPrefab("StandardPawnPhysicalObject");
            Root<HomeSiteZombieManager>("HomeSiteZombieManager");
            Root<HomeSiteAudioManager>("HomeSiteAudioManager");
            Root<HomeSitePoolManager>("HomeSitePoolManager");
            Root<PlayerInfoUIManager>("PlayerInfoUIManager");
            // One badge for each store tab that shows one: buildings, defence, attack, people.
            StoreUIManager storeUIManager = Root<StoreUIManager>("StoreUIManager");
            storeUIManager.StoreBadgeList = new BadgeUI[4];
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
            Root<PeopleManagementManager>("PeopleManagementManager");
            Root<BuildingInfoPopupManager>("BuildingInfoPopupManager");
            Root<PeopleInfoUIManager>("PeopleInfoUIManager");
            Root<MissionUIManager>("MissionUIManager");
            Root<WorldMapManager>("WorldMapManager");
            Root<WorldMapAudioManager>("WorldMapAudioManager");
            Root<ReinforceZombieUIManager>("ReinforceZombieUIManager");
            Root<QuarantineStationManager>("QuarantineStationManager");
            Root<ZombieInfoUIManager>("ZombieInfoUIManager");
            Root<ZLabUIManager>("ZLabUIManager");
            Root<WarTruckGarageUIManager>("WarTruckGarageUIManager");
            Root<SettingNewsUIManager>("SettingNewsUIManager");
            Root<RefugeePackUI>("RefugeePackUI");
            Root<OldBattleLogManager>("OldBattleLogManager");
            Root<LeagueUIManager>("LeagueUIManager");
            Root<BunkerManager>("BunkerManager");
        }

        static void SetUpMission()
        {
            SimulationManager simulationManager = Root<SimulationManager>("SimulationManager");
            simulationManager.Mode = SimulationManager.SimMode.Combat;
            Root<CombatUIManager>("CombatUIManager");
            CombatPrefabModel combatPrefabModel = Root<CombatPrefabModel>("CombatPrefabModel");
            combatPrefabModel.StandardPhysicalObjectPrefab = PhysicalObjectPrefab("StandardPhysicalObject");
            combatPrefabModel.CombatBuildingPhysicalObjectPrefab = PhysicalObjectPrefab("CombatBuildingPhysicalObject");
            combatPrefabModel.EnemyPhysicalObjectPrefab = PhysicalObjectPrefab("EnemyPhysicalObject");
            Root<CombatAudioManager>("CombatAudioManager");
            Root<PlayerInfoUIManager>("PlayerInfoUIManager");
        }

        static void SetUpVisit()
        {
            SimulationManager simulationManager = Root<SimulationManager>("SimulationManager");
            simulationManager.Mode = SimulationManager.SimMode.Visit;
            VisitSiteManager visitSiteManager = Root<VisitSiteManager>("VisitSiteManager");
            visitSiteManager.VisitBuildingPhysicalObjectPrefab = PhysicalObjectPrefab("VisitBuildingPhysicalObject");
            visitSiteManager.StandardPawnPhysicalObjectPrefab = PhysicalObjectPrefab("StandardPawnPhysicalObject");
            Root<VisitUIManager>("VisitUIManager");
            Root<HomeSiteAudioManager>("HomeSiteAudioManager");
            Root<PlayerInfoUIManager>("PlayerInfoUIManager");
            Root<VisitSitePoolManager>("VisitSitePoolManager");
        }
    }
}
