using Obbenor.Game.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Obbenor.Tests.Jobs {
    // The news the game shows on entering Home, once the tutorial is over.
    public class NewsTests {
        [Fact]
        public void NewsShowsOnEnteringHomeUntilThePlayerAsksNotToSeeItAgain() {
            using(GameRun game = new GameRun()) {
                // The new player's Home, in the tutorial: no news.
                game.StartUpToHome();
                Assert.Null(Object.FindObjectOfType<NewsPopupUI>());

                // The next start: the welcome news with its image, which the player asks not to
                // see again.
                game.Close();
                game.StartUpToHome();
                NewsPopupUI news = Object.FindObjectOfType<NewsPopupUI>();
                Assert.Equal("Welcome", news.TitleText.text);
                Assert.NotNull(news.NewsImage.sprite);
                news.DontShowAgainToggle.isOn = true;
                news.DontShowAgainClick();
                game.RunSeconds(0.5f);
                Assert.Null(Object.FindObjectOfType<NewsPopupUI>());

                game.Close();
                game.StartUpToHome();
                Assert.Null(Object.FindObjectOfType<NewsPopupUI>());
                Assert.Empty(game.Faults);
            }
        }
    }
}
