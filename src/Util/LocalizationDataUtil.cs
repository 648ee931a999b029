/*
 * Loads translation tables and the language list, preferring copies in the app's persistent data
 * folder and falling back to text assets bundled under Resources. The two write methods save JSON
 * to those persistent paths, so later loads use those copies instead of the bundled data.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Obbenor.Game.Data;

namespace Obbenor.Game.Util
{
    public static class LocalizationDataUtil
    {
        private const string LocalizationFolderName = "Localization";
        public const string LanguageListFileName = "LanguageList.json";

        public static void LoadTranslation(Dictionary<string, string> translation, string languageFile)
        {
            string languageData = string.Empty;

            string persistentTranslationPath = GetPersistentLocalizationPrefix() + "/" + languageFile;
            // A persistent file with the same name wins; otherwise the bundled asset must exist,
            // or reading its text fails.
            if (File.Exists(persistentTranslationPath))
            {
                languageData = File.ReadAllText(persistentTranslationPath);
            }
            else
            {
                string programAssetPath = GetEmbeddedLocalizationPathWithoutSlash() + "/" + languageFile;
                string resourcesPath = StaticDataUtil.ConvertProjectPathToResourcesPath(programAssetPath);
                TextAsset languageTextAsset = (TextAsset)Resources.Load(resourcesPath, typeof(TextAsset));
                languageData = languageTextAsset.text;
            }

            // Cleared only after the text is loaded, so a failed load leaves the previous table as
            // it was.
            translation.Clear();
            JsonTextReader translationReader = new JsonTextReader(new StringReader(languageData));

            string currentKey = string.Empty;
            // Scans tokens rather than mapping the JSON, so keys at any depth are collected, only
            // string values are kept and later duplicates overwrite earlier ones:
            // {"a":"x","b":{"c":"y"},"d":3} yields a→x and c→y.
            while (translationReader.Read())
            {
                if (translationReader.TokenType == JsonToken.PropertyName)
                {
                    currentKey = (string)translationReader.Value;
                    if (translationReader.Read() && translationReader.TokenType == JsonToken.String)
                    {
                        translation[currentKey] = (string)translationReader.Value;
                    }
                }
            }
        }

        public static LanguageList LoadLanguageList()
        {
            string languageListJsonData = string.Empty;

            string persistentLanguageListPath = GetPersistentLanguageListPath();
            if (File.Exists(persistentLanguageListPath))
            {
                languageListJsonData = File.ReadAllText(persistentLanguageListPath);
            }
            else
            {
                string resourcesPath = GetEmbeddedLanguageListPath();
                TextAsset languageTextAsset = (TextAsset)Resources.Load(resourcesPath, typeof(TextAsset));
                languageListJsonData = languageTextAsset.text;
            }

            return JsonConvert.DeserializeObject<LanguageList>(languageListJsonData);
        }

        /// <summary>
        /// Overwrites any earlier copy; LoadLanguageList then reads this file instead of the
        /// bundled one.
        /// </summary>
        public static void WritePersistentLanguageList(string jsonData)
        {
            File.WriteAllText(GetPersistentLanguageListPath(), jsonData);
        }

        public static void WritePersistentTranslationFile(string fileName, string jsonData)
        {
            File.WriteAllText(GetPersistentLocalizationPrefix() + "/" + fileName, jsonData);
        }

        /// <summary>
        /// A project path under Assets/Resources; callers convert it with
        /// StaticDataUtil.ConvertProjectPathToResourcesPath before Resources.Load.
        /// </summary>
        public static string GetEmbeddedLocalizationPathWithoutSlash()
        {
            return "Assets/Resources/Data/Localization";
        }

        /// <summary>
        /// Translation files sit directly in the persistent data folder, beside the language list.
        /// </summary>
        private static string GetPersistentLocalizationPrefix()
        {
            return Application.persistentDataPath;
        }

        private static string GetEmbeddedLanguageListPath()
        {
            string languageListProjectPath = (GetEmbeddedLocalizationPathWithoutSlash() + "/" + LanguageListFileName);
            return StaticDataUtil.ConvertProjectPathToResourcesPath(languageListProjectPath);
        }

        private static string GetPersistentLanguageListPath()
        {
            return GetPersistentLocalizationPrefix() + "/" + LanguageListFileName;
        }
    }
}
