/*
 * Reads and writes static data and map objective JSON with Json.NET. The static database can be
 * loaded from one JSON text or file holding a Components list. It can also be built from a folder
 * tree of JSON files, each holding an array of components. Both paths use TypeNameHandling.Objects
 * by default, so the "$type" entries choose which concrete StaticDataComponent subclass is
 * created. Map objective data is saved and loaded with the same type handling, so a file written
 * by SaveMapData can be read back by LoadMapDataFile.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using Obbenor.Game.Assets;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;

namespace Obbenor.Game.Data
{
    public class StaticDatabase
    {
        /// <summary>
        /// Project-relative path of the embedded static data that GameStaticDataModel falls back
        /// to.
        /// </summary>
        public const string DefaultStaticDataPath = "Assets/Resources/Data/apo_client.json";
        public const string MapDataDirectoryPath = "Assets/Resources/Data/Maps";

        // Corresponds to all the objects in the Json file's array
        public List<StaticDataComponent> Components;

        // Returns the static data components for the database
        public static StaticDatabase DeserializeFromFile(string fileName, JsonSerializerSettings serializerSettings = null) {
            // Create static data object and return it
            string jsonText = System.IO.File.ReadAllText(fileName);
            return DeserializeFromText(jsonText, serializerSettings);
        }

        /// <summary>
        /// Settings passed in replace the default completely, so they need their own
        /// TypeNameHandling to create the abstract component type.
        /// </summary>
        public static StaticDatabase DeserializeFromText(string jsonText, JsonSerializerSettings serializerSettings = null) {

            if (serializerSettings == null) {
                serializerSettings = new JsonSerializerSettings() {
                    TypeNameHandling = TypeNameHandling.Objects
                };
            }
            return JsonConvert.DeserializeObject<StaticDatabase>(jsonText, serializerSettings);
        }

        /// <summary>
        /// Files are searched in every subdirectory and merged into one list, in the order
        /// Directory.GetFiles returns them.
        /// </summary>
        public static StaticDatabase DeserializeFromSeparateFiles(string path, JsonSerializerSettings serializerSettings = null) 
        {
            if (serializerSettings == null) {
                serializerSettings = new JsonSerializerSettings() {
                    TypeNameHandling = TypeNameHandling.Objects
                };
            }
            List<StaticDataComponent> components = new List<StaticDataComponent>();
            string[] files = Directory.GetFiles(path, "*.json", System.IO.SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; i++)
            {
                string jsonText = System.IO.File.ReadAllText(files[i]);
                // An empty file is logged and skipped, so one blank file does not stop the others
                // from loading.
                if (!string.IsNullOrEmpty(jsonText)) {
                    components.AddRange(JsonConvert.DeserializeObject<List<StaticDataComponent>>(jsonText, serializerSettings));
                } else {
                    MainContext.Instance.GetInstance<ILoggerHandler>(true).LogWarning("JSON file contains no text: " + files[i]);
                }
            }

            return new StaticDatabase(){ Components = components };
        }

        /// <summary>
        /// Writes indented JSON with type names, replacing any file already at filePath.
        /// </summary>
        public static void SaveMapData(ObjectiveData worldPlanData, string filePath) {
            JsonSerializerSettings serializerSettings = new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.Objects
            };

            var jsonText = JsonConvert.SerializeObject(worldPlanData, Formatting.Indented, serializerSettings);

            System.IO.File.WriteAllText(filePath, jsonText);
        }

        /// <summary>
        /// Uses the same type handling as SaveMapData, so the type names written there can be
        /// resolved here.
        /// </summary>
        public static ObjectiveData DeserializeMapData(string mapJson) {
            JsonSerializerSettings serializerSettings = new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.Objects
            };
            return JsonConvert.DeserializeObject<ObjectiveData>(mapJson, serializerSettings);
        }

        public static ObjectiveData LoadMapDataFile(string filePath) {
            string jsonText = System.IO.File.ReadAllText(filePath);
            return DeserializeMapData(jsonText);            
        }
    }
}
