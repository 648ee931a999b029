using Obbenor.Game.UI;
using UnityEngine.UI;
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

        [Fact]
        public void SettingsNewsTabListsTheNewsWhileItIsOn() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                SettingNewsUIManager settings = GameRun.Get<SettingNewsUIManager>();
                settings.OpenSettingNewsUI();
                settings.UIObject.transform.Find("NewsTab").GetComponent<Toggle>().isOn = true;
                game.RunSeconds(1f);
                NewsUI news = Object.FindObjectOfType<NewsUI>();
                NewsElementUI[] elements = news.ElementPanel.GetComponentsInChildren<NewsElementUI>();
                Assert.Equal(2, elements.Length);
                Assert.All(elements, element => Assert.NotNull(element.BackgroundImage.material.mainTexture));

                // The settings tab hides the news.
                settings.SettingTap.isOn = true;
                Assert.False(news.UIObject.activeSelf);
                Assert.Empty(game.Faults);
            }
        }
    }
}
