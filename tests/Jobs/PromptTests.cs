using System.Linq;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Tutorial;
using Obbenor.Game.UI;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Obbenor.Tests.Jobs {
    // What the game asks of the player: the like of its page for a reward, rating the app.
    public class PromptTests {
        const string RatingPrompt = "ReviewAndRatingPopup";

        // The store's treasure tab, then the like's item.
        static void ClickFacebookLike() {
            GameRun.StoreItem(StoreData.StoreCategory.Treasure, "FacebookLike").OnButtonClick();
        }

        [Fact]
        public void LikingThePageGivesItsDiamondsOnReturningToTheGame() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel user = GameRun.UserData;
                int diamonds = user.Diamond;

                // The popup's like button opens the page; the reward comes when the player is back.
                ClickFacebookLike();
                Object.FindObjectOfType<FacebookLikePopup>().OnFacebookLikeButtonClick();
                Assert.True(game.RunUntil(() => user.FacebookLike, 300), "no like reward");
                Assert.Equal(diamonds + 10, user.Diamond);
                game.RunSeconds(1f);
                Assert.Null(Object.FindObjectOfType<FacebookLikePopup>());

                // Liked once: the treasure tab no longer shows the item.
                StoreUIManager store = GameRun.Get<StoreUIManager>();
                store.CloseStore();
                store.OpenStoreUI(StoreData.StoreCategory.Treasure);
                Assert.DoesNotContain(store.storeButtonList, button => button.gameObject.activeSelf && button.StoreItem.EntityName == "FacebookLike");
                Assert.Single(game.Server.Answered("/reward/likeFacebook/1"));
                Assert.Empty(game.Faults);
            }
        }

        // The player has ended the tutorial (its skip button) and starts the game again.
        static void StartAfterTheTutorial(GameRun game) {
            game.StartUpToHome();
            GameRun.Get<TutorialManager>().SkipTutorial();
            game.Close();
        }

        // A rating prompt that an earlier session could not show (a PvP win's, queued while in
        // the combat) is kept on the device and shown on entering Home, once the player has
        // closed the news shown first.
        static GameObject StartWithAQueuedRatingPrompt(GameRun game) {
            PlayerPrefs.SetInt("ReviewQueuedPromptType", (int)ReviewAndRatingPopupController.ReviewDisplayType.PvP);
            game.StartUpToHome();
            Object.FindObjectOfType<NewsPopupUI>().CloseUI();
            game.RunSeconds(0.5f);
            return GameObject.Find(RatingPrompt);
        }

        [Fact]
        public void RatingTheAppFromThePromptEndsThePrompts() {
            using(GameRun game = new GameRun()) {
                StartAfterTheTutorial(game);
                GameObject prompt = StartWithAQueuedRatingPrompt(game);
                Assert.NotNull(prompt);

                // The native dialog's rate button reaches the prompt by its object's name.
                prompt.SendMessage("OnOpenStore", string.Empty);
                game.RunSeconds(0.5f);
                Assert.True(GameRun.UserData.RatingAppStore);
                Assert.Single(game.Server.Answered("/reward/rateAppStore/1"));
                Assert.Null(GameObject.Find(RatingPrompt));

                game.Close();
                Assert.Null(StartWithAQueuedRatingPrompt(game));
                Assert.Empty(game.Faults);
            }
        }
    }
}
