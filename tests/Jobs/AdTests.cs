using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Util;
using Xunit;

namespace Obbenor.Tests.Jobs {
    // Rewarded video ads: the server picks the reward, the ad network (the IronSource stand-in)
    // shows the video, the server confirms it, and the player takes the reward.
    public class AdTests {
        static AdvertisementManager Ads { get { return GameRun.Get<AdvertisementManager>(); } }

        // The ice cream truck's ad as Home runs it: the handler requests an ad, the truck's popup
        // shows it and, once watched, its accept button gives the reward of the requested type.
        static AdRewardType WatchAd(GameRun game) {
            bool? requested = null;
            AdRewardType type = default;
            int rewardIndex = -1;
            Ads.RequestAdvertisement((result, adType, index) => { requested = result; type = adType; rewardIndex = index; });
            Assert.True(game.RunUntil(() => requested != null, 300), "the ad request was not answered");
            Assert.True(requested);

            AdRewardData rewardData = Ads.GetAdvertisementRewardData(Ads.GetAdvertisementElementData(), type);
            CurrencyAmount reward = rewardData.ResourcesAmountList[rewardIndex];
            bool? watched = null, withoutAd = null;
            AdEventListener.Instance.ShowAdvertising(AdEventType.OnIceCreamTruck, (entity, noAd) => { watched = true; withoutAd = noAd; }, () => watched = false);
            Assert.True(game.RunUntil(() => watched != null, 300), "the ad did not end");
            Assert.True(watched);
            Assert.False(withoutAd, "the reward came without the video");
            Ads.ReceiveResourceReward(type, reward);
            return type;
        }

        [Fact]
        public void ARewardedVideoGivesItsReward() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel user = GameRun.UserData;
                int supply = user.Supply;

                // The HQ's first ad reward: 200 supply.
                Assert.Equal(AdRewardType.Supply, WatchAd(game));
                Assert.Equal(supply + 200, user.Supply);
                Assert.Equal(1, Ads.GetAdvertisementUserData(AdRewardType.Supply).Count);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void NoAdIsOfferedOnceTheDaysAdsAreWatched() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                AdvertisementElement table = Ads.GetAdvertisementElementData();
                int perDay = Ads.GetAdvertisementRewardData(table, AdRewardType.Supply).TimePerDay;

                // All the day's ads but one supply ad were watched: the truck still comes.
                foreach(AdRewardData reward in table.RewardList)
                    Ads.GetAdvertisementUserData(reward.AdType).Count = reward.TimePerDay;
                Ads.GetAdvertisementUserData(AdRewardType.Supply).Count = perDay - 1;
                Assert.True(Ads.AvailableAdvertisement(table));

                WatchAd(game);
                Assert.Equal(perDay, Ads.GetAdvertisementUserData(AdRewardType.Supply).Count);
                Assert.False(Ads.AvailableAdvertisement(table));
                Assert.Empty(game.Faults);
            }
        }
    }
}
