/*
 * Locates, reads, writes and deletes the static game data and its version file, both in the
 * persistent data folder and in the project's Resources data folder, and hashes data files. The
 * version JSON is deserialised into StaticDataVersionModel, and the entry for the data file name
 * supplies a version number and a hash. Each version lookup that fails reports -1 and an empty
 * hash with a false return. Embedded files are read through Resources.Load, so their project paths
 * are first stripped of the Resources prefix and the extension.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Newtonsoft.Json;
using UnityEngine;
using System;
using Object = UnityEngine.Object;

namespace Obbenor.Game.Util
{
    public class StaticDataUtil
    {
        public const string ApoStaticDataFileName = "apo_client.json";
        public const string ApoCompressedStaticDataFileName = "apo_client.json.zip";
        public const string StaticDataVersionFileName = "apo_client_ver.json";
        public const string StaticDataExcelFileName = "apo_static_data.xls";

        /// <summary>
        /// Project-relative folders; the first lies under Resources so its files can be loaded at
        /// run time.
        /// </summary>
        public const string EmbeddedDataFileDirectory = "Assets/Resources/Data/";
        public const string UploadDataFileDirectory = "Assets/Data/Upload/";

        private static Context context
        {
            get { return MainContext.Instance; }
        }

        private static ILoggerHandler logger
        {
            get { return context.GetInstance<ILoggerHandler>(); }
        }

        public static string GetPersistentVersionFilePath()
        {
            return Application.persistentDataPath + "/" + StaticDataVersionFileName;
        }

        public static string GetPersistentStaticDataFilePath()
        {
            return Application.persistentDataPath + "/" + ApoStaticDataFileName;
        }

        public static string GetEmbeddedVersionFilePath()
        {
            return EmbeddedDataFileDirectory + StaticDataVersionFileName;
        }

        public static string GetEmbeddedStaticDataFilePath()
        {
            return EmbeddedDataFileDirectory + ApoStaticDataFileName;
        }

        /// <summary>
        /// Logs an error when the embedded version asset is absent, while the persistent variant
        /// below returns false without logging. Example of the path conversion:
        /// Assets/Resources/Data/apo_client_ver.json becomes Data/apo_client_ver.
        /// </summary>
        public static bool GetEmbeddedStaticDataVersionAndHash(out int staticDataVersion, out string fileHash)
        {
            var embeddedVersionFilePath = GetEmbeddedVersionFilePath();
            embeddedVersionFilePath = ConvertProjectPathToResourcesPath(embeddedVersionFilePath);

            var versionTextAsset = (TextAsset)Resources.Load(embeddedVersionFilePath, typeof(TextAsset));

            if (versionTextAsset != null)
            {
                return GetFileVersionFromVersionInfoJson(ApoStaticDataFileName, versionTextAsset.text, out staticDataVersion, out fileHash);
            }

            logger.LogError("Static data version file not found");
            staticDataVersion = -1;
            fileHash = string.Empty;
            return false;
        }

        public static bool GetPersistentStaticDataVersionAndHash(out int staticDataVersion, out string fileHash)
        {
            var persistentVersionFilePath = GetPersistentVersionFilePath();

            if (File.Exists(persistentVersionFilePath))
            {
                var fileText = File.ReadAllText(persistentVersionFilePath);

                return GetFileVersionFromVersionInfoJson(ApoStaticDataFileName, fileText, out staticDataVersion, out fileHash);
            }

            staticDataVersion = -1;
            fileHash = string.Empty;
            return false;
        }

        public static void DeletePersistentVersionFile()
        {
            if (File.Exists(GetPersistentVersionFilePath()))
            {
                File.Delete(GetPersistentVersionFilePath());
            }
        }

        public static void DeletePersistentStaticData()
        {
            if (File.Exists(GetPersistentStaticDataFilePath()))
            {
                File.Delete(GetPersistentStaticDataFilePath());
            }
        }

        /// <summary>
        /// Deletes each .json file in the persistent folder except the first one whose full path
        /// contains userdata.json in any letter case. The match is a substring test, so a name that
        /// merely ends in UserData.json also counts.
        /// </summary>
        public static void DeleteAllPersistentJsonDataExceptUserData()
        {
            var filesInDir = new List<string>(Directory.GetFiles(Application.persistentDataPath, "*.json"));

            for (var i = 0; i < filesInDir.Count; i++)
            {
                if (filesInDir[i].ToLower().Contains("UserData.json".ToLower()))
                {
                    filesInDir.RemoveAt(i);
                    break;
                }
            }

            foreach (var file in filesInDir)
            {
                File.Delete(file);
            }
        }

        #region file methods

        /// <summary>
        /// Writes to a project-relative path, which is resolved against the current working
        /// directory, and replaces any existing file; the persistent writers below also overwrite.
        /// </summary>
        public static void WriteEmbeddedVersionFile(string contents)
        {
            File.WriteAllText(GetEmbeddedVersionFilePath(), contents);
        }

        public static void WritePersistentVersionFile(string contents)
        {
            File.WriteAllText(GetPersistentVersionFilePath(), contents);
        }

        public static void WritePersistentStaticData(string contents)
        {
            File.WriteAllText(GetPersistentStaticDataFilePath(), contents);
        }
        
        /// <summary>
        /// Returns false without logging when the JSON has no entry for fileName. Any exception
        /// thrown while deserialising or looking up the entry is logged together with the raw JSON
        /// and also yields false.
        /// </summary>
        public static bool GetFileVersionFromVersionInfoJson(string fileName, string versionInfoJson, out int fileVersion, out string fileHash)
        {
            try
            {
                var versionDataModel = JsonConvert.DeserializeObject<StaticDataVersionModel>(versionInfoJson);

                var selectedVersionInfo = versionDataModel.GetDataForFileName(fileName);

                if (selectedVersionInfo != null)
                {
                    fileVersion = selectedVersionInfo.Version;
                    fileHash = selectedVersionInfo.Hash;
                    return true;
                }
                else
                {
                    fileVersion = -1;
                    fileHash = string.Empty;
                    return false;
                }
            }
            catch (Exception versionLoadException)
            {
                logger.LogError(string.Format("Could not get file version from JSON. Message: {0}\n JSON:\n{1}", versionLoadException.Message, versionInfoJson));
                fileVersion = -1;
                fileHash = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// Returns the raw JSON text of the persistent data file, or false with an empty string
        /// when the file does not exist.
        /// </summary>
        public static bool LoadPersistentData(out string loadedJson)
        {
            if (File.Exists(GetPersistentStaticDataFilePath()))
            {
                loadedJson = File.ReadAllText(GetPersistentStaticDataFilePath());
                return true;
            }
            else
            {
                loadedJson = string.Empty;
                return false;
            }
        }
        #endregion

        #region Utility functions

        /// <summary>
        /// Strips the Resources prefix and every occurrence of the path's extension. Example:
        /// Assets/Resources/Data/apo_client.json becomes Data/apo_client, while for a .json.zip
        /// path only .zip is removed.
        /// </summary>
        public static string ConvertProjectPathToResourcesPath(string projectPath)
        {
            return projectPath.Replace("Assets/Resources/", string.Empty).Replace(Path.GetExtension(projectPath), string.Empty);
        }

        /// <summary>
        /// Returns the MD5 of the file text as 32 uppercase hex characters. The text is encoded as
        /// ASCII, where each non-ASCII character becomes '?', so files that differ only in such
        /// characters hash the same.
        /// </summary>
        public static string GetDataFileHash(string filePath)
        {
            var textToEncode = File.ReadAllText(filePath);
            var md5 = MD5.Create();
            var encodedText = Encoding.ASCII.GetBytes(textToEncode);
            var hashArray = md5.ComputeHash(encodedText);

            var sb = new StringBuilder();

            for (var i = 0; i < hashArray.Length; i++)
            {
                sb.Append(hashArray[i].ToString("X2"));
            }

            return sb.ToString();
        }
        #endregion
    }
}
