// The scenes' content for visiting another player's base, the leaderboards, the leagues and the
// player info window's zombie and ability entries.
using System.Linq;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using UnityEngine;

namespace Obbenor.Host
{
    public static partial class GameScenes
    {
        // The static data's leagues and their sub-leagues.
        const int Leagues = 3;
        const int SubLeagues = 3;

        // What the visited site reads as Home has it: the world camera (the scene's main camera,
        // handed to the player after its initial movement), the site zombies, the building info
        // popup (hidden until a building is chosen, with its upgrade panel) and the status indicator
        // on the building body.
        static void VisitSite(VisitSiteManager visitSiteManager)
        {
            visitSiteManager.WorldCamera = Root<WorldCamera>("WorldCamera");
            visitSiteManager.WorldCamera.tag = "MainCamera";
            visitSiteManager.WorldCamera.gameObject.AddComponent<Camera>();
            visitSiteManager.WorldCamera.gameObject.AddComponent<CameraZoomAnimation>().Seconds = CameraIntroSeconds;
            Root<HomeSiteZombieManager>("HomeSiteZombieManager");
            BuildingInfoPopupManager buildingInfoPopup = Root<BuildingInfoPopupManager>("BuildingInfoPopupManager");
            buildingInfoPopup.PopupUIObject = Hidden(buildingInfoPopup, "PopupUIObject");
            UpgradePanel(buildingInfoPopup);
            StandInScenes.FillPlaceholders(visitSiteManager.VisitBuildingPhysicalObjectPrefab.AddComponent<VisitStatusIndicator>());
        }

        // The leaderboard's window, hidden until opened: the global tab's list (one cell prefab)
        // and the tabs, each telling the manager when it is switched on, one of them on at a time.
        static void Leaderboard(LeaderboardUIManager leaderboardUIManager)
        {
            leaderboardUIManager.UIObject = Hidden(leaderboardUIManager, "UIObject");
            leaderboardUIManager.GlobalContainer = Child<GeneralLeaderboardUI>(leaderboardUIManager.UIObject.transform, "GlobalContainer");
            LeaderboardScrollRect list = Child<LeaderboardScrollRect>(leaderboardUIManager.GlobalContainer, "LeaderboardList");
            list.ScrollRectUI = ScrollView(list, "ScrollRect");
            GameObject cellPrefab = StandInScenes.NewPrefab("LeaderboardEntry");
            LeaderboardEntry cell = cellPrefab.AddComponent<LeaderboardEntry>();
            // Each row's own texts: its rank, name and trophies.
            cell.RankingText = StandInScenes.NewPrefab("RankingText", cellPrefab).AddComponent<UnityEngine.UI.Text>();
            cell.UserNameText = StandInScenes.NewPrefab("UserNameText", cellPrefab).AddComponent<UnityEngine.UI.Text>();
            cell.TrophyText = StandInScenes.NewPrefab("TrophyText", cellPrefab).AddComponent<UnityEngine.UI.Text>();
            StandInScenes.FillPlaceholders(cellPrefab);
            list.CellPrefab = cell;
            leaderboardUIManager.GlobalContainer.ScrollRect = list;
            leaderboardUIManager.GlobalLeaderboardTap = Child<UnityEngine.UI.Toggle>(leaderboardUIManager.UIObject.transform, "GlobalTab");
            leaderboardUIManager.GlobalLeaderboardTap.onValueChanged.AddListener(leaderboardUIManager.OnGlobalRankingClicked);
            leaderboardUIManager.FriendLeaderboardTap = Child<UnityEngine.UI.Toggle>(leaderboardUIManager.UIObject.transform, "FriendTab");
            leaderboardUIManager.FriendLeaderboardTap.onValueChanged.AddListener(leaderboardUIManager.OnFriendRankingClicked);
            UnityEngine.UI.ToggleGroup tabs = leaderboardUIManager.UIObject.AddComponent<UnityEngine.UI.ToggleGroup>();
            leaderboardUIManager.GlobalLeaderboardTap.group = tabs;
            leaderboardUIManager.FriendLeaderboardTap.group = tabs;
        }

        // The league screen, hidden until opened: an entry for each league, with a text for each
        // sub-league.
        static void League(LeagueUIManager leagueUIManager)
        {
            leagueUIManager.UIObject = Hidden(leagueUIManager, "UIObject");
            leagueUIManager.LeagueEntries = Enumerable.Range(1, Leagues).Select(league =>
            {
                LeagueEntryUI entry = Child<LeagueEntryUI>(leagueUIManager.UIObject.transform, "League" + league);
                entry.SubLeagueTexts = new UnityEngine.UI.Text[SubLeagues];
                return entry;
            }).ToArray();
        }

        // The player info window's war truck and zombie sections: an entry for each ability and
        // each zombie.
        static void PlayerInfoEntries(PlayerInfoUIManager playerInfoUIManager)
        {
            playerInfoUIManager.WarTruckInfoEntry = Child<PlayerInfoWarTruckEntry>(playerInfoUIManager, "WarTruckInfoEntry");
            playerInfoUIManager.WarTruckInfoEntry.AbilityEntries = new WarTruckAbilityInfoEntry[AbilityKinds];
            playerInfoUIManager.ZombieInfoEntry = Child<PlayerInfoZombieEntry>(playerInfoUIManager, "ZombieInfoEntry");
            playerInfoUIManager.ZombieInfoEntry.zombieEntries = new ExpendedZombieEntry[ZombieKinds];
        }
    }
}
