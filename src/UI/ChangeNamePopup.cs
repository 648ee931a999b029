/*
 * Runs a rename popup. Initialize resets the input and the prompt. When the rename is forced, it
 * also hides the close button, so the only way out is a successful rename. Confirming checks the
 * text locally in a fixed order (too long, too short, a default name, disallowed characters)
 * before handing it to UserDataManager.SetName. The server result comes back through
 * OnResponseFromServer. On success it invokes the stored callback and destroys the popup;
 * otherwise it reports the error and re-enables the confirm button that the submit disabled. The
 * showErrorMessage flag links SetErrorMessageText to OnContentChanged, so the prompt returns on
 * the next edit.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using Obbenor.Game.Data;
using Obbenor.Game.Core;
using Obbenor.Game.Unity;

namespace Obbenor.Game.UI
{
    public class ChangeNamePopup : MonoBehaviour
    {
        /// <summary>
        /// Localization keys; each one is looked up through LocalizationManager when shown rather
        /// than displayed as is.
        /// </summary>
        private const string TypeNameDescription = "name_input_description";
        private const string ErrorLessWordDescription = "name_too_short";
        private const string ErrorMoreWordDescription = "name_too_long";
        private const string ErrorInvalidCharactersDescription = "name_invalid_characters";
        private const string ErrorDefaultNameDescription = "default_name_illegal";
        private const string ErrorFromServer = "name_server_rejected";

        private const string InvalidSiteNameNotificationString = "invalid_name_notification";
        private const string SiteNameNotUnique = "name_not_unique";

        public InputField InputNameField;
        /// <summary>
        /// Inclusive bounds on name length, counted in UTF-16 chars: with 2 and 12, "A" is rejected
        /// as too short, 12 chars pass and 13 are too long.
        /// </summary>
        public int LimitMinLength = 2;
        public int LimitMaxLength = 12;

        public Text StateText;
        public Color BasicColor;
        public Color ErrorTextColor;
        public UIColorScaler ConfirmButtonColorScaler;
        public GameObject CloseButton;
        public Button ConfirmButton;

        /// <summary>
        /// Services are resolved from MainContext on every access rather than cached, so each
        /// property returns whatever instance the context holds at call time.
        /// </summary>
        private static Context context { get { return MainContext.Instance; } }
        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(); } }
        private UserDataModel userDataModel { get { return context.GetInstance<UserDataManager>().GetLocalUserData(); } }
        private UserDataManager userDataManager { get { return context.GetInstance<UserDataManager>(); } }
        private HomeSiteUiManager homeUiManager { get { return context.GetInstance<HomeSiteUiManager>(); } }
        private AudioManager audioManager { get { return context.GetInstance<AudioManager>(); } }
        private GameNotificationManager gameNotificationManager { get { return context.GetInstance<GameNotificationManager>(); } }
        private LocalizationManager localizationManager { get { return context.GetInstance<LocalizationManager>(); } }
        private SimulationManager simulationManager { get { return context.GetInstance<SimulationManager>(); } }

        private Action onChangedNameCallback;

        /// <summary>
        /// Set by Initialize; while true the close button is hidden and OnCloseButtonClick does
        /// nothing.
        /// </summary>
        private bool changeNameForcibly;
        /// <summary>
        /// Set when an error is shown, so that the next edit restores the prompt once instead of on
        /// every keystroke.
        /// </summary>
        private bool showErrorMessage;

        public void Initialize(bool force, Action onChangedName = null)
        {
            changeNameForcibly = force;

            CloseButton.SetActive(!changeNameForcibly);

            InputNameField.text = string.Empty;
            ConfirmButtonColorScaler.ChangeColor(true);

            onChangedNameCallback = onChangedName;

            StateText.color = BasicColor;
            // The prompt receives the minimum and maximum lengths as format arguments 0 and 1.
            StateText.text = string.Format(localizationManager.GetString(TypeNameDescription), LimitMinLength, LimitMaxLength);

            TrackingEventListener.Instance.PushForContentview("Rename");
            GoogleAnalyticsManager.Instance.PushForContentview("Rename");

            InputNameField.Select();
        }

        public void OnContentChanged(string name)
        {
            if (showErrorMessage == true)
            {
                StateText.color = BasicColor;
                StateText.text = string.Format(localizationManager.GetString(TypeNameDescription), LimitMinLength, LimitMaxLength);
                showErrorMessage = false;
            }

            // Passes true when the typed text equals the current name; Initialize also passes true
            // for the emptied field.
            ConfirmButtonColorScaler.ChangeColor(userDataModel.Name == name);
        }

        public void OnConfirmButtonClick()
        {
            audioManager.PlayOneShot(CustomAudioSource.Type.Effect, AudioDataType.Tap_Icon);

            string changedName = InputNameField.text;

            // The checks run in this order and stop at the first failure, so a 13-character
            // default name reports only the length error.
            if (changedName.Length > LimitMaxLength)
            {
                gameNotificationManager.ShowMessage(localizationManager.GetString(InvalidSiteNameNotificationString), GameNotificationManager.InGameMessageType.Alert);
                SetErrorMessageText(string.Format(localizationManager.GetString(ErrorMoreWordDescription), LimitMaxLength));

                return;
            }
            else if (changedName.Length < LimitMinLength)
            {
                gameNotificationManager.ShowMessage(localizationManager.GetString(InvalidSiteNameNotificationString), GameNotificationManager.InGameMessageType.Alert);
                SetErrorMessageText(string.Format(localizationManager.GetString(ErrorLessWordDescription), LimitMinLength));

                return;
            }
            else if (userDataManager.CheckDefaultUserName(changedName))
            {
                gameNotificationManager.ShowMessage(localizationManager.GetString(InvalidSiteNameNotificationString), GameNotificationManager.InGameMessageType.Alert);
                SetErrorMessageText(localizationManager.GetString(ErrorDefaultNameDescription));

                return;
            }

            char[] nameMatrix = changedName.ToCharArray();
            // Stays true only while every char is a letter, digit, punctuation mark or whitespace,
            // and drops to false at the first other char; true is what lets the name be sent.
            bool containsInvalidChar = true;

            for (int i = 0; i < nameMatrix.Length; ++i)
            {
                // Math and currency symbols such as '+' or '$' fail all three tests, so "Bob+1" is
                // rejected. Each half of a surrogate pair also fails, so characters outside the
                // Basic Multilingual Plane are rejected too.
                if (Char.IsLetterOrDigit(nameMatrix[i]) == false && 
                    Char.IsPunctuation(nameMatrix[i]) == false &&
                    Char.IsWhiteSpace(nameMatrix[i]) == false)
                {
                    containsInvalidChar = false;
                    break;
                }
            }

            if (containsInvalidChar == true)
            {
                // The result arrives later through OnResponseFromServer; the edit-mode flag from
                // SimulationManager is passed along as is.
                userDataManager.SetName(changedName, OnResponseFromServer, simulationManager.IsEditMode);
                // Stays disabled until the response arrives, so a second click cannot submit again
                // while one is pending.
                ConfirmButton.interactable = false;
            }
            else
            {
                gameNotificationManager.ShowMessage(localizationManager.GetString(InvalidSiteNameNotificationString), GameNotificationManager.InGameMessageType.Alert);
                SetErrorMessageText(localizationManager.GetString(ErrorInvalidCharactersDescription));
            }
        }

        public void OnResponseFromServer(string newName, int result)
        {
            // Result 0 is the success path: the callback runs before Destroy is called on this
            // popup.
            if (result == 0)
            {
                if (onChangedNameCallback != null)
                {
                    onChangedNameCallback.Invoke();
                }

                Destroy(gameObject);

                return;
            }
            else if (result == 3)
            {
                gameNotificationManager.ShowMessage(localizationManager.GetString(SiteNameNotUnique), GameNotificationManager.InGameMessageType.Alert);
            }
            else if (result == 2)
            {
                gameNotificationManager.ShowMessage(localizationManager.GetString(InvalidSiteNameNotificationString), GameNotificationManager.InGameMessageType.Alert);
            }
            else
            {
                SetErrorMessageText(localizationManager.GetString(ErrorFromServer));
            }

            // Every failing result re-enables the button that OnConfirmButtonClick disabled, so
            // the user can edit and retry.
            ConfirmButton.interactable = true;
        }

        public void OnCloseButtonClick()
        {
            if (changeNameForcibly == false)
            {
                Destroy(gameObject);
            }
        }

        public void OnPlayButtonSound()
        {
            if (audioManager != null)
            {
                audioManager.PlayOneShot(CustomAudioSource.Type.Effect, AudioDataType.Tap_Icon);
            }
        }

        private void SetErrorMessageText(string context)
        {
            showErrorMessage = true;

            StateText.color = ErrorTextColor;
            StateText.text = context;
        }
    }
}
