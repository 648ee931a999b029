using System.Collections.Generic;
using System.Linq;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using Obbenor.Game.World;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Obbenor.Tests.Jobs {
    // Jobs on the home site: collecting by tapping a building, moving an obstacle.
    public class SiteTests {
        static Structure InWorld(string id) {
            return GameRun.Get<WorldEngine>().World.GetStructuresIncludingNature().FirstOrDefault(structure => structure.Id == id);
        }

        static GameObject Body(string id) {
            return GameRun.Get<SimulationManager>().GetPhysicalObjectForWorldObject(InWorld(id)).gameObject;
        }

        // The player taps the object on the site.
        static void Tap(GameRun game, string id) {
            GameRun.Get<HomeSiteManager>().SelectStructure(Body(id));
            game.RunSeconds(1f);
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
                Tap(game, "FarmLv1_2");
                game.RunSeconds(2f);
                Assert.Equal(supply + held, user.Supply);
                Assert.Equal(0, currencies.GetCollectableCurrency(user, "FarmLv1_2").Amount);
                Assert.Equal(user.Supply, GameRun.Get<HomeSiteUiManager>().SupplyAmountSlider.RealAmount);
                Assert.Null(GameRun.Get<HomeSiteManager>().SelectedStructure);

                // Emptied, the farm is selected by the next tap instead.
                Tap(game, "FarmLv1_2");
                Assert.Equal(supply + held, user.Supply);
                Assert.Equal("FarmLv1_2", GameRun.Get<HomeSiteManager>().SelectedStructure.Id);
                Assert.Empty(game.Faults);
            }
        }

        // The tree dragged three squares south; its move preview's accept opens the payment popup.
        static ReplaceSiteObstaclePopup MoveTree(GameRun game, Vector3 from) {
            HomeSiteManager homeSite = GameRun.Get<HomeSiteManager>();
            Tap(game, "Tree_2");
            homeSite.HandleDrag(from, from + new Vector3(0f, 0f, -3f), new List<GameObject> { Body("Tree_2") });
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
                Vector3 from = Body("Tree_2").transform.position;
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
    }
}
