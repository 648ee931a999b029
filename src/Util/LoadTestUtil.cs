/*
 * Records a play session's commands to a JSON file and reads them back for load tests. AddPayload
 * appends each command with its game time, EndSessionRecord rebases the times and writes the file,
 * and LoadRecordedTestData replaces TestPayloads with the file's contents. The list is static, so
 * recording and replay share it within one process.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Network;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Obbenor.Game.Util
{
    public class LoadTestUtil
    {
        private const string RecordFileName = "LoadTestSessionRecord.json";

        public static bool IsRecordingPlayTest = false;

        public class LoadTestPayload
        {
            public float SendTime;
            public string Url;
            public CommandPayload Payload;
        }
        public static List<LoadTestPayload> TestPayloads { get; private set; }

        public static void AddPayload(float gameTime, string url, CommandPayload payLoad)
        {
            if (TestPayloads == null)
            {
                TestPayloads = new List<LoadTestPayload>();
            }
            TestPayloads.Add(new LoadTestPayload
            {
                SendTime = gameTime,
                Url = url,
                Payload = payLoad
            });
        }

        public static void EndSessionRecord()
        {
            // First make the times relative to the first event
            for (int i = TestPayloads.Count - 1; i >= 0; i--)
            {
                // Runs backwards so index 0, the reference time, is rebased last: times 12.0, 13.5
                // and 20.0 become 0, 1.5 and 8.0. TestPayloads must exist, so at least one
                // AddPayload call must come first.
                TestPayloads[i].SendTime -= TestPayloads[0].SendTime;
            }

            string fileContents = JsonConvert.SerializeObject(TestPayloads, Formatting.Indented, GetSerializerSettings());
            File.WriteAllText(GetRecordFilePath(), fileContents);
        }

        public static void LoadRecordedTestData()
        {
            string recordedData = File.ReadAllText(GetRecordFilePath());
            TestPayloads = JsonConvert.DeserializeObject<List<LoadTestPayload>>(recordedData, GetSerializerSettings());
        }

        /// <summary>
        /// TypeNameHandling.All writes each payload's concrete type into the file so the subclass
        /// returns on load; writing and reading both use these settings.
        /// </summary>
        public static JsonSerializerSettings GetSerializerSettings()
        {
            return new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.All,
                ContractResolver = new RecordContractResolver()
            };
        }

        // A recorded payload is read back without its constructor, which takes the game's network
        // manager; its fields are then set as written.
        private class RecordContractResolver : DefaultContractResolver
        {
            /// <summary>
            /// Covers CommandPayload and each subclass. Skipping the constructor also skips field
            /// initializers, so fields absent from the file keep default values.
            /// </summary>
            protected override JsonObjectContract CreateObjectContract(System.Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                if (typeof(CommandPayload).IsAssignableFrom(objectType))
                {
                    contract.DefaultCreator = () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
                }
                return contract;
            }
        }

        private static string GetRecordFilePath()
        {
            return Application.persistentDataPath + "/" + RecordFileName;
        }
    }
}
