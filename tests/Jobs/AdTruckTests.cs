using System.Linq;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;

namespace Obbenor.Tests.Jobs {
    // The ad truck: it drives into the site after its interval, its HUD button offers the ad, and
    // the ad's popup gives the reward once watched, or nothing once declined.
    public class AdTruckTests {
        static HomeSiteAdvertisementHandler Handler { get { return GameRun.Get<HomeSiteManager>().HomeSiteAdvertisementHandler; } }

        // Frames until the truck has arrived inside the site; then the HUD's truck button offers
        // its ad.
        static AdvertisementConfirmPopup TruckOffersItsAd(GameRun game) {
            Assert.True(game.RunUntil(() => Handler.IsIcecreamSpawned() && Handler.ArrivedInSite, 3000), "the truck did not arrive");
            Object.FindObjectOfType<AdvertisementHUD>().OnAdvertisementClick();
            return Object.FindObjectOfType<AdvertisementConfirmPopup>();
        }

        [Fact]
        public void TruckArrivesAndItsWatchedAdGivesTheRewardOfItsType() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel user = GameRun.UserData;
                int supply = user.Supply;

                // The first truck comes at once; its ad is the HQ's supply reward.
                AdvertisementConfirmPopup popup = TruckOffersItsAd(game);
                Assert.Equal(AdRewardType.Supply, Handler.RewardType);
                EventSystem.current.SetSelectedGameObject(popup.WatchButtonObject);
                popup.OnWatchButtonClick();
                Assert.True(game.RunUntil(() => popup.AcceptButtonObject.activeSelf, 300), "the ad did not end");
                popup.OnAcceptButtonClick();
                Assert.True(game.RunUntil(() => user.Supply == supply + 200, 300), "no reward");
                Assert.Equal(1, GameRun.Get<AdvertisementManager>().GetAdvertisementUserData(AdRewardType.Supply).Count);
                Assert.True(game.RunUntil(() => !Handler.IsIcecreamSpawned(), 300), "the truck stayed");

                // The next truck comes after the interval.
                game.RunSeconds(1f);
                Assert.False(Handler.IsIcecreamSpawned());
                GameRun.PassTime(GameRun.Get<AdvertisementManager>().GetAdvertisementElementData().IntervalTime);
                Assert.True(game.RunUntil(Handler.IsIcecreamSpawned, 300), "no truck after the interval");
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void DecliningTheTrucksAdGivesNothingAndTheTruckLeaves() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel user = GameRun.UserData;
                int supply = user.Supply;

                TruckOffersItsAd(game).OnCancelButtonClick();
                Assert.True(game.RunUntil(() => game.Server.Answered("/ad/reject/1").Count == 1, 300), "the refusal was not sent");
                Assert.True(game.RunUntil(() => !Handler.IsIcecreamSpawned(), 3000), "the truck stayed");
                Assert.Equal(supply, user.Supply);
                Assert.Equal(0, GameRun.Get<AdvertisementManager>().GetCurrentAdvertisementCount());
                Assert.Empty(game.Faults);
            }
        }
    }
}
