using System;
using System.Collections.Generic;
using UnityEngine;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Network;
using Obbenor.Game.Util;

namespace Obbenor.Game.Core
{
    /// <summary>
    /// Translated texts of the chosen language, looked up by key. The language list and the
    /// translation files come through LocalizationDataUtil: the persistent copy downloaded with the
    /// extra files when there is one, otherwise the copy embedded in Resources.
    /// </summary>
    public class LocalizationManager : ISingleton
    {
        public Action OnLanguageUpdated;

        private LanguageList languageList = new LanguageList { Languages = new List<LanguageData>() };
        private LanguageData currentLanguage;
        private Dictionary<string, string> translation = new Dictionary<string, string>();

        private static Context context { get { return MainContext.Instance; } }
        private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(true); } }
        private UserDataManager userDataManager { get { return context.GetInstance<UserDataManager>(true); } }

        /// <summary>
        /// Called by the loading screen before the bootstrap starts, so that it is translated too.
        /// False when the files could not be loaded; GetString then gives the keys back.
        /// </summary>
        public bool InitializeBeforeLoadingScreen()
        {
            return LoadFiles();
        }

        /// <summary>
        /// Bootstrap step after the extra files are downloaded: loads the language list and the
        /// translation again, from the persistent copies where they are now.
        /// </summary>
        public void LateLoadFiles()
        {
            LoadFiles();
            context.GetInstance<BootstrapManager>(true).NotifyBootstrapStepComplete();
        }

        /// <summary>
        /// Bootstrap step after sign-in: the player's data records the language this device shows,
        /// and the server is told when it differs.
        /// </summary>
        public void Initialize()
        {
            UserDataModel userData = userDataManager.GetLocalUserData();
            if (currentLanguage != null && userData.Language != currentLanguage.Name)
            {
                userData.Language = currentLanguage.Name;
                new SetLanguageCommand(currentLanguage.Name).Send();
            }

            context.GetInstance<BootstrapManager>(true).NotifyBootstrapStepComplete();
        }

        /// <summary>
        /// A key without a translation is given back as it is, so file names and URLs that are not
        /// localised pass through, and texts show their key before the files are loaded.
        /// </summary>
        public string GetString(string key)
        {
            string text;
            return translation.TryGetValue(key, out text) ? text : key;
        }

        /// <summary>
        /// Stored in the player preferences, where the restart that follows reads it, and in the
        /// player's data on the server.
        /// </summary>
        public void SetLanguage(string languageName)
        {
            LanguageData language = GetLanguage(languageName);
            if (language == null)
            {
                logger.LogError("Unknown language " + languageName);
                return;
            }

            currentLanguage = language;
            PlayerPrefs.SetString(Constants.LanguagePlayerPrefName, languageName);
            PlayerPrefs.Save();

            userDataManager.GetLocalUserData().Language = languageName;
            new SetLanguageCommand(languageName).Send();

            LoadTranslation();
            if (OnLanguageUpdated != null)
            {
                OnLanguageUpdated();
            }
        }

        /// <summary>
        /// Null when the language list has no language of that name.
        /// </summary>
        public LanguageData GetLanguage(string languageName)
        {
            return languageList.Languages.Find(language => language.Name == languageName);
        }

        public LanguageData GetCurrentLanguage()
        {
            return currentLanguage;
        }

        public void LoadTranslation()
        {
            LocalizationDataUtil.LoadTranslation(translation, currentLanguage.File);
        }

        /// <summary>
        /// The language chosen in the player preferences, or English when none is chosen or the
        /// list no longer has it.
        /// </summary>
        private bool LoadFiles()
        {
            try
            {
                languageList = LocalizationDataUtil.LoadLanguageList();

                string languageName = PlayerPrefs.HasKey(Constants.LanguagePlayerPrefName) ?
                    PlayerPrefs.GetString(Constants.LanguagePlayerPrefName) : Constants.EnglishLanguageName;
                currentLanguage = GetLanguage(languageName) ?? GetLanguage(Constants.EnglishLanguageName);

                LoadTranslation();
                return true;
            }
            catch (Exception exception)
            {
                logger.LogError("Could not load the localization files: " + exception.Message);
                return false;
            }
        }
    }
}
