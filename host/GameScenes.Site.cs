// Home's site: the world camera above the site and the limits of its view, the store's building
// preview, the collecting effects, the survivor bonus's HUD and the popups shown on entering Home.
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using UnityEngine;

namespace Obbenor.Host
{
    public static partial class GameScenes
    {
        // The static data's site (PlayerDefault): 80 squares of one unit a side, centred on the
        // origin; its walls run from square 8 to its north and east edges, and the base's
        // buildings stand around its headquarters (square 18), in its south-west corner.
        const float SiteHalfSize = 40f;
        const float BaseCentre = 18.5f - SiteHalfSize;

        // The world camera looks down at the base's centre from ten units away; the limits of its
        // view are at the site's edges.
        static WorldCamera SiteCamera(WorldCamera worldCamera)
        {
            worldCamera.transform.rotation = Quaternion.Euler(60f, 0f, 0f);
            worldCamera.transform.position = new Vector3(BaseCentre, 0f, BaseCentre) + worldCamera.transform.rotation * new Vector3(0f, 0f, -10f);
            worldCamera.LeftViewLimit = ViewLimit("LeftViewLimit", new Vector3(-SiteHalfSize, 0f, 0f));
            worldCamera.RightViewLimit = ViewLimit("RightViewLimit", new Vector3(SiteHalfSize, 0f, 0f));
            worldCamera.TopViewLimit = ViewLimit("TopViewLimit", new Vector3(0f, 0f, SiteHalfSize));
            worldCamera.BottomViewLimit = ViewLimit("BottomViewLimit", new Vector3(0f, 0f, -SiteHalfSize));
            return worldCamera;
        }

        static GameObject ViewLimit(string name, Vector3 position)
        {
            GameObject limit = new GameObject(name);
            limit.transform.position = position;
            return limit;
        }

        // The store's building preview: its accept and cancel buttons, and the canvas that follows
        // the building.
        static GameObject StorePreview()
        {
            GameObject prefab = StandInScenes.NewPrefab("StorePreview");
            prefab.AddComponent<StoreBuildingPreview>();
            CanvasArrangement canvas = StandInScenes.NewPrefab("Canvas", prefab).AddComponent<CanvasArrangement>();
            canvas.CanvasObject = canvas.transform;
            StandInScenes.FillPlaceholders(prefab);
            return prefab;
        }

        // The building's indicator spawns the icons of what is collected from it.
        static void BuildingIndicator(HomeStatusIndicator indicator)
        {
            indicator.CollectingResourcePrefab = CollectingEffect("CollectingResource");
            StandInScenes.FillPlaceholders(indicator);
        }

        // The survivor bonus's HUD, whose info button opens the bonus's popup, and the popups that
        // entering Home shows: the league's promotion (its window is the popup itself) and the
        // survivor bonus's when the bonus is won.
        static void SurvivorBonus(HomeSiteUiManager homeSiteUiManager)
        {
            GameObject popupPrefab = StandInScenes.NewPrefab("SurvivorBonusPopup");
            popupPrefab.AddComponent<SurvivorBonusPopup>().CollectingEffectPrefab = CollectingEffect("SurvivorBonusCollecting");
            StandInScenes.FillPlaceholders(popupPrefab);
            Child<SurvivorBonusHUD>(homeSiteUiManager, "SurvivorBonusHUD").SurvivorBonusInfoPopupPrefab = popupPrefab;
            HomeSiteEnteringPopupHandler enteringPopupHandler = Child<HomeSiteEnteringPopupHandler>(homeSiteUiManager, "EnteringPopupHandler");
            enteringPopupHandler.SurvivorBonusPopupPrefab = popupPrefab;
            enteringPopupHandler.LeaguePromotionPrefab = StandInScenes.NewPrefab("LeaguePromotionPopup");
            enteringPopupHandler.LeaguePromotionPrefab.AddComponent<LeaguePromotionUI>().UIObject = enteringPopupHandler.LeaguePromotionPrefab;
            StandInScenes.FillPlaceholders(enteringPopupHandler.LeaguePromotionPrefab);
            homeSiteUiManager.EnteringPopupHandler = enteringPopupHandler;
        }

        // Icons that fly to the resource bar some at a time.
        static GameObject CollectingEffect(string name)
        {
            GameObject prefab = StandInScenes.NewPrefab(name);
            prefab.AddComponent<CollectingEffectManager>().SpawnNumberPerTime = 1;
            StandInScenes.FillPlaceholders(prefab);
            return prefab;
        }
    }
}
