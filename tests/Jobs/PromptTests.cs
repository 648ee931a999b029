using Obbenor.Game.Tutorial;
using Obbenor.Game.UI;
using UnityEngine;
using Xunit;

namespace Obbenor.Tests.Jobs {
    // What the game offers the player on entering Home once the tutorial is done: the rating
    // prompt.
    public class PromptTests {
        const string RatingPrompt = "ReviewAndRatingPopup";

        // The player has ended the tutorial (its skip button) and starts the game again.
        static void StartAfterTheTutorial(GameRun game) {
            game.StartUpToHome();
            GameRun.Get<TutorialManager>().SkipTutorial();
            game.Close();
        }

        // A rating prompt that an earlier session could not show (a PvP win's, queued while in
        // the combat) is kept on the device and shown on entering Home.
        static GameObject StartWithAQueuedRatingPrompt(GameRun game) {
            PlayerPrefs.SetInt("ReviewQueuedPromptType", (int)ReviewAndRatingPopupController.ReviewDisplayType.PvP);
            game.StartUpToHome();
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
