using System.Linq;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.UI;
using Obbenor.Game.Util;
using UnityEngine.Purchasing;
using Xunit;

namespace Obbenor.Tests.Jobs {
    // Resources and the store: collecting from a generator, buying with diamonds, buying diamonds
    // with real money (the billing stand-in answers unpaid unless the test sets it to succeed).
    public class StoreTests {
        const string Farm = "FarmLv1_2";

        static CurrencyManager Currencies { get { return GameRun.Get<CurrencyManager>(); } }
        static PurchaseManager Purchases { get { return GameRun.Get<PurchaseManager>(); } }

        // The price the store shows for an item, which the purchase charges.
        static int StorePrice(StoreData.StoreCategory category, string itemName) {
            return Purchases.RequestStoreList()[category].Single(item => item.EntityName == itemName).Cost.Amount;
        }

        [Fact]
        public void FarmSupplyIsCollectedAfterAnHour() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel user = GameRun.UserData;
                // The farm (300 supply an hour) was emptied an hour ago.
                CollectionRecord record = user.CollectionRecords.Single(r => r.BuildingId == Farm);
                record.UpdatedTime = GlobalManager.Instance.GetTime().RoundToSeconds().AddHours(-1);
                record.AmountAtUpdateTime = 0;
                int supply = user.Supply;

                // As the farm's collect button does.
                Assert.True(Currencies.IsStructureResourceCollectable(user, Farm));
                CurrencyAmount collected = Currencies.CollectResourceFromStructure(user, Farm, false);
                game.RunSeconds(1f);

                Assert.Equal(Currency.Supply, collected.Currency);
                Assert.Equal(300, collected.Amount);
                Assert.Equal(supply + 300, user.Supply);
                Assert.Equal(0, Currencies.GetCollectableCurrency(user, Farm).Amount);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void CollectingIsCappedByStorageAndTheRestStaysInTheFarm() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel user = GameRun.UserData;
                // The new player's farm is full (500); the storage has room for 100 more.
                int max = Currencies.GetCurrencyMax(user, Currency.Supply);
                user.Supply = max - 100;

                CurrencyAmount collected = Currencies.CollectResourceFromStructure(user, Farm, false);
                game.RunSeconds(1f);

                Assert.Equal(100, collected.Amount);
                Assert.Equal(max, user.Supply);
                Assert.Equal(400, Currencies.GetCollectableCurrency(user, Farm).Amount);
                // With the storage full the collect button gives nothing more.
                Assert.False(Currencies.IsStructureResourceCollectable(user, Farm));
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void SupplyAndAShieldAreBoughtWithDiamonds() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel user = GameRun.UserData;
                int supply = user.Supply, diamonds = user.Diamond;
                int price = StorePrice(StoreData.StoreCategory.Treasure, "SupplyPack10");
                Assert.True(price > 0);

                // The store's supply pack: 10% of the storage (3000).
                bool purchased = false;
                Purchases.PurchaseResources("SupplyPack10", () => purchased = true);
                game.RunSeconds(1f);
                Assert.True(purchased);
                Assert.Equal(supply + 300, user.Supply);
                Assert.Equal(diamonds - price, user.Diamond);

                // The store's one-day shield, with just its price in diamonds.
                user.Diamond = StorePrice(StoreData.StoreCategory.Shield, "Shield1Day");
                bool shielded = false;
                Purchases.PurchaseShield("Shield1Day", () => shielded = true);
                game.RunSeconds(1f);
                Assert.True(shielded);
                Assert.Equal(0, user.Diamond);
                Assert.True(GameRun.Get<UserDataManager>().CheckShield(user));
                Assert.InRange((user.Shield.ExpirationTime - GlobalManager.Instance.GetTime()).TotalHours, 23.9, 24);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void BuyingWithTooFewDiamondsIsRefused() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel user = GameRun.UserData;
                int supply = user.Supply;
                int shieldPrice = StorePrice(StoreData.StoreCategory.Shield, "Shield1Day");
                int packPrice = StorePrice(StoreData.StoreCategory.Treasure, "SupplyPack10");
                bool purchased = false;

                // One diamond short of the shield.
                user.Diamond = shieldPrice - 1;
                Purchases.PurchaseShield("Shield1Day", () => purchased = true);
                game.RunSeconds(1f);
                Assert.False(purchased);
                Assert.Equal(shieldPrice - 1, user.Diamond);
                Assert.False(GameRun.Get<UserDataManager>().CheckShield(user));

                // One diamond short of the supply pack.
                user.Diamond = packPrice - 1;
                Purchases.PurchaseResources("SupplyPack10", () => purchased = true);
                game.RunSeconds(1f);
                Assert.False(purchased);
                Assert.Equal(packPrice - 1, user.Diamond);
                Assert.Equal(supply, user.Supply);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void DiamondsBoughtWithRealMoneyArriveOnlyWhenPaid() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel user = GameRun.UserData;
                int diamonds = user.Diamond;

                // The store's diamond pack. The billing store answers unpaid: the purchase fails
                // and nothing is given.
                StoreButton pack = GameRun.StoreItem(StoreData.StoreCategory.Treasure, "DiamondPack1");
                pack.OnButtonClick();
                game.RunSeconds(1f);
                Assert.Equal(diamonds, user.Diamond);
                Assert.False(user.HasMadeCashPurchase);

                // Paid: the receipt is verified by the server, then the pack's diamonds arrive.
                StandInStore.PurchasesSucceed = true;
                try {
                    pack.OnButtonClick();
                } finally {
                    StandInStore.PurchasesSucceed = false;
                }
                Assert.True(game.RunUntil(() => user.Diamond != diamonds, 300));
                Assert.Equal(diamonds + 500, user.Diamond);
                Assert.True(user.HasMadeCashPurchase);
                game.RunSeconds(3f);
                Assert.Empty(game.Faults);
            }
        }
    }
}
