// Home's ad truck: the handler that brings it, the HUD's truck button, the site's entrances it
// drives through, the overlay of its body that offers the ad, and the ad's popup.
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Obbenor.Host
{
    public static partial class GameScenes
    {
        // One gate: the truck comes from south of the site to a free square inside the south wall.
        // (squares 19,11 and 19,1).
        static readonly Vector3 InsideEntrance = new Vector3(19f - SiteHalfSize, 0f, 11f - SiteHalfSize);
        static readonly Vector3 OutsideEntrance = new Vector3(19f - SiteHalfSize, 0f, 1f - SiteHalfSize);

        static void AdTruck(HomeSiteManager homeSiteManager, HomePrefabModel homePrefabModel)
        {
            homeSiteManager.HomeSiteAdvertisementHandler = Root<HomeSiteAdvertisementHandler>("HomeSiteAdvertisementHandler");
            AdvertisementHUD advertisementHUD = Root<AdvertisementHUD>("AdvertisementHUD");
            advertisementHUD.UIObject = Hidden(advertisementHUD, "UIObject");
            // The tapped button is the event system's selected object.
            Root<EventSystem>("EventSystem");

            // The site's environment: its Start hands it to the site manager.
            EnvironmentHandler environmentHandler = Root<EnvironmentHandler>("Environment");
            environmentHandler.InsideEntrances = new[] { ViewLimit("InsideEntrance", InsideEntrance).transform };
            environmentHandler.OutsideEntrances = new[] { ViewLimit("OutsideEntrance", OutsideEntrance).transform };

            // A pawn's body holds the overlay that shows the truck's ad button, arranged above the
            // body.
            HomeSitePawnIndicator pawnIndicator = homePrefabModel.StandardPawnPhysicalObjectPrefab.AddComponent<HomeSitePawnIndicator>();
            pawnIndicator.CanvasArrangement = StandInScenes.NewPrefab("Canvas", homePrefabModel.StandardPawnPhysicalObjectPrefab).AddComponent<CanvasArrangement>();
            pawnIndicator.CanvasArrangement.CanvasObject = pawnIndicator.CanvasArrangement.transform;
            StandInScenes.FillPlaceholders(pawnIndicator);

            // The ad's popup: a currency reward's icons fly to the resource bar some at a time.
            GameObject popupPrefab = StandInScenes.NewPrefab("AdvertisementConfirmPopup");
            popupPrefab.AddComponent<AdvertisementConfirmPopup>().CollectingRewardPrefab = UICollectingEffect("CollectingReward");
            StandInScenes.FillPlaceholders(popupPrefab);
            homePrefabModel.AdvertisementConfirmPopup = popupPrefab;
        }
    }
}
