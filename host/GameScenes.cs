// The scenes' content, which is absent: for each scene name the game loads, the root objects that
// scene holds, with the values the game's code needs and the placeholders do not give (every
// serialized UnityEngine.Object field left empty gets a blank placeholder when the scene loads).
using System;
using System.Collections.Generic;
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
            Root<HomeSiteManager>("HomeSiteManager");
            // The world's camera, which the buildings' indicators follow.
            GameObject worldCamera = Root<Camera>("Main Camera").gameObject;
            worldCamera.tag = "MainCamera";
            worldCamera.AddComponent<WorldCamera>();
            Root<HomeSiteUiManager>("HomeSiteUiManager");
            HomePrefabModel homePrefabModel = Root<HomePrefabModel>("HomePrefabModel");
            homePrefabModel.StandardBuildingPhysicalObjectPrefab = PhysicalObjectPrefab("StandardBuildingPhysicalObject");
            // A building's body holds its status indicator, which the body initializes with the building.
            StandInScenes.FillPlaceholders(homePrefabModel.StandardBuildingPhysicalObjectPrefab.AddComponent<HomeStatusIndicator>());
            homePrefabModel.StandardPawnPhysicalObjectPrefab = PhysicalObjectPrefab("StandardPawnPhysicalObject");
            Root<HomeSiteZombieManager>("HomeSiteZombieManager");
            Root<HomeSiteAudioManager>("HomeSiteAudioManager");
            Root<HomeSitePoolManager>("HomeSitePoolManager");
            Root<PlayerInfoUIManager>("PlayerInfoUIManager");
            // One badge for each store tab that shows one: buildings, defence, attack, people.
            Root<StoreUIManager>("StoreUIManager").StoreBadgeList = new BadgeUI[4];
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
