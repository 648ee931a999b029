using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Newtonsoft.Json;
using Obbenor.Game.Data;
using Obbenor.Game.Util;

namespace Obbenor.Game.Network
{
    /// <summary>
    /// Steps NetworkManager through the extra files one at a time: the language list, each
    /// language's translation file, then the news images. Each downloaded file is written to its
    /// persistent path, where LocalizationDataUtil and the news UI read it back.
    /// </summary>
    public class ExtraFileDownloadHelper
    {
        public enum HelperState
        {
            READY_TO_DOWNLOAD,
            WAITING_FOR_RESPONSE,
            RESPONSE_RECEIVED,
            DONE,
        }

        private const string JsonExtension = ".json";

        private List<string> files = new List<string>();
        private int currentFileIndex;

        public HelperState State { get; private set; }

        public bool LastDownloadSuccessful { get; private set; }

        public ExtraFileDownloadHelper(LanguageList languageList, List<string> imageUrls)
        {
            AddFile(LocalizationDataUtil.LanguageListFileName);
            AddLanguageFiles(languageList);
            for (int i = 0; i < imageUrls.Count; i++)
            {
                AddFile(imageUrls[i]);
            }

            State = HelperState.READY_TO_DOWNLOAD;
        }

        /// <summary>
        /// The language list and the translation files are JSON and go beside the static data;
        /// every other file is a news image.
        /// </summary>
        public static string GetPersistentExtraFilePath(string file)
        {
            if (IsJsonFile(file))
            {
                return Application.persistentDataPath + "/" + file;
            }

            return MonobehaviourUtil.GetPersistentNewsPath(file);
        }

        public string GetCurrentDownloadFile()
        {
            return files[currentFileIndex];
        }

        public bool GetCurrentDownloadIsImage()
        {
            return !IsJsonFile(GetCurrentDownloadFile());
        }

        public void WaitForResponse()
        {
            State = HelperState.WAITING_FOR_RESPONSE;
        }

        /// <summary>
        /// A downloaded language list also adds the files of languages that the list loaded before
        /// did not have. An empty reply is no file and is not written.
        /// </summary>
        public void OnResponse(byte[] bytes, int bytesDownloaded)
        {
            if (bytesDownloaded == 0)
            {
                OnNoResponse();
                return;
            }

            string file = GetCurrentDownloadFile();
            if (GetCurrentDownloadIsImage())
            {
                string path = GetPersistentExtraFilePath(file);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (FileStream stream = File.Create(path))
                {
                    stream.Write(bytes, 0, bytesDownloaded);
                }
            }
            else
            {
                string json = Encoding.UTF8.GetString(bytes, 0, bytesDownloaded);
                if (file == LocalizationDataUtil.LanguageListFileName)
                {
                    LocalizationDataUtil.WritePersistentLanguageList(json);
                    AddLanguageFiles(JsonConvert.DeserializeObject<LanguageList>(json));
                }
                else
                {
                    LocalizationDataUtil.WritePersistentTranslationFile(file, json);
                }
            }

            LastDownloadSuccessful = true;
            State = HelperState.RESPONSE_RECEIVED;
        }

        public void OnNoResponse()
        {
            LastDownloadSuccessful = false;
            State = HelperState.RESPONSE_RECEIVED;
        }

        public void PrepareForNextDownload()
        {
            currentFileIndex++;
            State = currentFileIndex < files.Count ? HelperState.READY_TO_DOWNLOAD : HelperState.DONE;
        }

        private void AddLanguageFiles(LanguageList languageList)
        {
            for (int i = 0; i < languageList.Languages.Count; i++)
            {
                AddFile(languageList.Languages[i].File);
            }
        }

        private void AddFile(string file)
        {
            if (!files.Contains(file))
            {
                files.Add(file);
            }
        }

        private static bool IsJsonFile(string file)
        {
            return Path.GetExtension(file) == JsonExtension;
        }
    }
}
