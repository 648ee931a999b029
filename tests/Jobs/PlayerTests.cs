/*
 * Drives the player's name and language through a fresh game run started up to Home, calling the
 * same methods the home UI's and settings' buttons call. After each action the run advances
 * frames, then the tests check the user data, the localized strings and the requests the run's
 * server answered on the two routes below. Renaming goes through one shared helper that opens the
 * popup, types and confirms. The language test waits for Home to be torn down and rebuilt before
 * reading the Spanish strings. Every test ends by requiring that the run recorded no faults.
 */
using Obbenor.Game.Core;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using Xunit;
using Object = UnityEngine.Object;

namespace Obbenor.Tests.Jobs {
    // Player settings: the player's name, the language.
    public class PlayerTests {
        /// <summary>
        /// Routes looked up in the server's answers: a rename or language change that reaches the
        /// server leaves an answer here, and a refused one leaves none.
        /// </summary>
        const string SetNameUrl = "/user/setname/1";
        const string SetLanguageUrl = "/user/set_langcd/1";

        // The home UI's rename popup: the player types a name and confirms.
        internal static ChangeNamePopup Rename(string name) {
            GameRun.Get<HomeSiteUiManager>().OnTryToChangeName(false);
            ChangeNamePopup popup = Object.FindObjectOfType<ChangeNamePopup>();
            popup.InputNameField.text = name;
            // The popup is returned so that a caller can read its state text and retry other names
            // while it stays open.
            popup.OnConfirmButtonClick();
            return popup;
        }

        [Fact]
        public void NewNameIsSetByTheServerAndShownAsTheTownName() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                // The new player starts with the default name, so the check passes before the
                // rename and fails after it.
                Assert.True(GameRun.Get<UserDataManager>().CheckDefaultUserName());

                Rename("Zed");
                // The name changes only once the server has answered, so the test runs frames
                // until it does instead of checking right after the confirm.
                Assert.True(game.RunUntil(() => GameRun.UserData.Name == "Zed"));
                // Exactly one set-name request is expected, and its answer carries the new name
                // under UserName.
                Assert.Equal("Zed", (string)Assert.Single(game.Server.Answered(SetNameUrl))["UserName"]);
                Assert.False(GameRun.Get<UserDataManager>().CheckDefaultUserName());
                Assert.Equal("Zed", GameRun.Get<HomeSiteUiManager>().NameDisplayText.text);
                // Half a second gives the popup time to close after the name is set.
                game.RunSeconds(0.5f);
                Assert.Null(Object.FindObjectOfType<ChangeNamePopup>());
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void DefaultNameAndNamesOfWrongLengthOrCharactersAreRefusedBeforeTheServer() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                LocalizationManager localization = GameRun.Get<LocalizationManager>();
                // "Survivor" is the default name, which stays the player's name at the end of this
                // test; confirming it only sets the popup's state text.
                ChangeNamePopup popup = Rename("Survivor");
                Assert.Equal(localization.GetString("default_name_illegal"), popup.StateText.text);
                // One name too short, one of thirteen characters, and one with a character that is
                // not allowed; only the message for the last one, "Zed+", is checked.
                foreach(string name in new[] { "Z", "ThirteenChars", "Zed+" }) {
                    popup.InputNameField.text = name;
                    popup.OnConfirmButtonClick();
                }
                Assert.Equal(localization.GetString("name_invalid_characters"), popup.StateText.text);

                // After a second no set-name request has reached the server, the name is unchanged
                // and the popup is still open.
                game.RunSeconds(1f);
                Assert.Empty(game.Server.Answered(SetNameUrl));
                Assert.Equal("Survivor", GameRun.UserData.Name);
                Assert.NotNull(Object.FindObjectOfType<ChangeNamePopup>());
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void LanguageChosenInTheSettingsIsSavedAndTheGameRestartsInIt() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                Assert.Equal("Farm", GameRun.Get<LocalizationManager>().GetString("farm"));

                // The settings' language page, then the Spanish button: the game restarts.
                GameRun.Get<SettingNewsUIManager>().SettingUI.OnChangeToSpanishLanguage();
                Assert.Equal("Spanish", GameRun.UserData.Language);
                // Home first loses its buildings as the game restarts, then holds them again.
                // Waiting for both steps keeps the check below from passing on the Home from
                // before the restart.
                Assert.True(game.RunUntil(() => !GameRun.HomeHoldsTheBuildings()));
                Assert.True(game.RunUntil(GameRun.HomeHoldsTheBuildings));
                Assert.Equal("Granja", GameRun.Get<LocalizationManager>().GetString("farm"));
                Assert.Equal("Spanish", GameRun.Get<LocalizationManager>().GetCurrentLanguage().Name);
                Assert.Equal("Spanish", GameRun.UserData.Language);
                // The first answer on the language route carries the language that was sent.
                Assert.Equal("Spanish", (string)game.Server.Answered(SetLanguageUrl)[0]["NewLanguage"]);

                // The HUD's people button: the capacity tooltip is in Spanish too.
                PeopleManagementManager people = GameRun.Get<PeopleManagementManager>();
                people.OnPeopleManagementButtonClicked();
                Assert.Equal("Supervivientes asignados en todos los edificios", people.PeopleCapacityUI.CapacityTooltips[0].DescriptionText.Text.text);
                Assert.Empty(game.Faults);
            }
        }
    }
}
