using System.Collections.Generic;
using System.Linq;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using Obbenor.Game.World;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Obbenor.Tests.Jobs {
    // Jobs on the home site: collecting by tapping a building, moving an obstacle, the survivor
    // bonus, a bunker's windows.
    public class SiteTests {
        static Structure InWorld(string id) {
            return GameRun.Get<WorldEngine>().World.GetStructuresIncludingNature().FirstOrDefault(structure => structure.Id == id);
        }

        [Fact]
        public void TappingAFarmThatHoldsSupplyCollectsItIntoTheResourceBar() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel user = GameRun.UserData;
                CurrencyManager currencies = GameRun.Get<CurrencyManager>();
                int supply = user.Supply;
                int held = currencies.GetCollectableCurrency(user, "FarmLv1_2").Amount;
                Assert.True(held > 0);

                // The tap collects; the icons reach the resource bar, which shows the new amount.
                game.Tap("FarmLv1_2");
                game.RunSeconds(2f);
                Assert.Equal(supply + held, user.Supply);
                Assert.Equal(0, currencies.GetCollectableCurrency(user, "FarmLv1_2").Amount);
                Assert.Equal(user.Supply, GameRun.Get<HomeSiteUiManager>().SupplyAmountSlider.RealAmount);
                Assert.Null(GameRun.Get<HomeSiteManager>().SelectedStructure);

                // Emptied, the farm is selected by the next tap instead.
                game.Tap("FarmLv1_2");
                Assert.Equal(supply + held, user.Supply);
                Assert.Equal("FarmLv1_2", GameRun.Get<HomeSiteManager>().SelectedStructure.Id);
                Assert.Empty(game.Faults);
            }
        }

        // The tree dragged three squares south; its move preview's accept opens the payment popup.
        static ReplaceSiteObstaclePopup MoveTree(GameRun game, Vector3 from) {
            HomeSiteManager homeSite = GameRun.Get<HomeSiteManager>();
            game.Tap("Tree_2");
            homeSite.HandleDrag(from, from + new Vector3(0f, 0f, -3f), new List<GameObject> { GameRun.Body("Tree_2") });
            homeSite.OnEndDrag();
            game.RunSeconds(0.5f);
            Assert.Equal(26 - 3, GameRun.UserData.Nature.Single(nature => nature.Id == "Tree_2").GridPosY);
            Object.FindObjectOfType<ReplaceObstaclePreview>().Accept();
            return GameRun.Get<HomeSiteUiManager>().ReplaceSiteObstaclePopup;
        }

        static void AssertTreeAt(Vector3 position) {
            StructureUserData tree = GameRun.UserData.Nature.Single(nature => nature.Id == "Tree_2");
            Assert.Equal((26, 26), (tree.GridPosX, tree.GridPosY));
            Assert.Equal(new Vec2(position.x, position.z), InWorld("Tree_2").Position);
        }

        [Fact]
        public void ObstacleMoveClosedOrRefusedLeavesTheObstacleWhereItWas() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                Vector3 from = GameRun.Body("Tree_2").transform.position;
                int diamonds = GameRun.UserData.Diamond;

                // The payment popup closed.
                MoveTree(game, from).OnClose();
                game.RunSeconds(0.5f);
                AssertTreeAt(from);

                // The payment refused: no diamonds.
                GameRun.UserData.Diamond = 0;
                MoveTree(game, from).OnNormalReplace();
                game.RunSeconds(0.5f);
                AssertTreeAt(from);
                Assert.Empty(game.Server.Answered("/obstacles/move/1"));
                Assert.Empty(game.Faults);
            }
        }
    

        // A PvP match from the world map's opponent preview, one truck dropped, played to its result
        // and left for Home (as CombatTests does).
        static void PlayPvpMatch(GameRun game) {
            WorldEngine engine = GameRun.Get<WorldEngine>();
            GameRun.Get<WorldMapManager>().PreviewRandomOpponent();
            Assert.True(game.RunUntil(() => SceneManager.GetActiveScene().name == "Mission" && engine.GameState == WorldEngine.EngineState.Waiting), "no opponent");
            CombatTests.Drop(CombatTests.InBase(7f, 3f));
            CombatResultScreenUI result = GameRun.Get<CombatUIManager>().ResultUI;
            Assert.True(game.RunUntil(() => result.ResultUIObject.activeSelf), "no result");
            result.LeaveMission();
            Assert.True(game.RunUntil(GameRun.HomeHoldsTheBuildings), "not back home");
        }

        [Fact]
        public void SurvivorBonusWonWithFiveCombatStarsIsCollected() {
            using(GameRun game = new GameRun()) {
                // The opponent: this device's player, with its people taken in and no defence
                // building (against a rival's tower the outcome is chance); the attacker plays on
                // another device.
                game.StartUpToHome();
                CombatDefenceTests.TakeInTheWaitingRefugees();
                CombatDefenceTests.StartOn(game, CombatDefenceTests.OtherDevice(game));
                UserDataModel user = GameRun.UserData;
                // A player past the tutorial: the popups on entering Home wait for it.
                user.TutorialFlags.Add("_SKIP_TUTORIAL");

                // The HUD's info button: no stars yet, the first headquarters' rewards.
                Object.FindObjectOfType<SurvivorBonusHUD>().OnInfoButtonClick();
                SurvivorBonusPopup popup = Object.FindObjectOfType<SurvivorBonusPopup>();
                Assert.Equal("0/5", popup.StarText.text);
                Assert.Equal(("300", "300", "5"), (popup.SupplyText.text, popup.GasText.text, popup.DiamondText.text));
                popup.OnClose();

                // A match won with five stars: back home, after the league's promotion, the bonus's
                // popup shows them filled and its reward button gives the rewards.
                PlayPvpMatch(game);
                Assert.Equal(5, GameRun.Get<WorldEngine>().ActiveBattleLog.Score);
                LeaguePromotionUI promotion = null;
                Assert.True(game.RunUntil(() => (promotion = Object.FindObjectOfType<LeaguePromotionUI>()) != null, 100), "no promotion");
                promotion.OnCloseClick();
                Assert.True(game.RunUntil(() => (popup = Object.FindObjectOfType<SurvivorBonusPopup>()) != null, 100), "no bonus popup");
                Assert.Equal("5/5", popup.StarText.text);
                int supply = user.Supply, gas = user.Gas, diamonds = user.Diamond;
                popup.OnRewardClick();
                game.RunSeconds(2f);
                Assert.Equal((supply + 300, gas + 300, diamonds + 5), (user.Supply, user.Gas, user.Diamond));

                // Until the next bonus the HUD counts down, and its info button opens nothing.
                SurvivorBonusHUD hud = Object.FindObjectOfType<SurvivorBonusHUD>();
                Assert.NotEqual("0/5", hud.UIText.text);
                hud.OnInfoButtonClick();
                Assert.Null(Object.FindObjectOfType<SurvivorBonusPopup>());
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void BunkerBoughtInTheStoreShowsItsSavingsAndItsProtection() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                // A worker to build it, then the store's bunker, placed where it is offered.
                GameRun.Get<PurchaseManager>().PurchasePerson("WorkerList", new PaymentContent(), false);
                GameRun.StoreItem(StoreData.StoreCategory.Buildings, "BunkerLv1").OnButtonClick();
                GameRun.Get<HomeSiteManager>().SelectedGameObject.GetComponent<StoreBuildingPreview>().Accept();
                game.RunSeconds(1f);
                HomeStatusIndicator indicator = GameRun.Body("BunkerLv1_8").GetComponent<HomeStatusIndicator>();
                BunkerManager bunker = GameRun.Get<BunkerManager>();

                // The banking button: nothing banked of what it holds, no cooldown.
                game.Tap("BunkerLv1_8");
                indicator.OnBunkerBankingClick();
                Assert.True(bunker.SavingUIObject.activeSelf);
                Assert.Equal("0/500", bunker.BankedSupplyText.text);
                Assert.Equal("0/500", bunker.BankedGasText.text);
                Assert.False(bunker.CooldownText.gameObject.activeSelf);

                // The protect button, in place of the savings: the protection's rate and cost, none running.
                indicator.OnBunkerProtectionClick();
                Assert.False(bunker.SavingUIObject.activeSelf);
                Assert.True(bunker.ProtectionUIObject.activeSelf);
                Assert.Equal("20%", bunker.ProtectionRateText.text);
                Assert.Equal("10", bunker.ProtectionCostText.text);
                Assert.False(bunker.ProtectionRemainingText.gameObject.activeSelf);
                bunker.CloseUI();
                Assert.False(bunker.ProtectionUIObject.activeSelf);
                Assert.Empty(game.Faults);
            }
        }
    }
}
