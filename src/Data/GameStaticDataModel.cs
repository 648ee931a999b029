/*
 * Loads the game's static data from JSON and indexes it for lookup by component type and by entity
 * name. The public LoadData first tries a persistently stored copy and falls back to the JSON
 * embedded in Resources. It then deserializes the text into a StaticDatabase and rebuilds both
 * indexes. Finally it reports its bootstrap step as complete. LoadDataForSimulator reads a plain
 * file path and rewrites some text before using the same indexing path. The query methods read
 * only the two dictionaries, so they work only after one of the load methods has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Obbenor.Game.Util;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;
using Obbenor.Game.Data;

namespace Obbenor.Game.Data
{
    public class GameStaticDataModel : ISingleton, IStaticDataModel
    {
        /// <summary>
        /// Keeps the deserialized database, whose Components list is the source both indexes are
        /// built from.
        /// </summary>
        StaticDatabase database;
        /// <summary>
        /// Keyed by each component's exact runtime type, not its base types, so queries for a base
        /// type must scan the keys.
        /// </summary>
        Dictionary<System.Type, List<StaticDataComponent>> componentsByType;
        /// <summary>
        /// Groups every component that shares an EntityName, in file order, whatever its type.
        /// </summary>
        Dictionary<string, List<StaticDataComponent>> componentsByEntity;

        static Context context { get { return MainContext.Instance; } }
        /// <summary>
        /// Resolved from the context on every access rather than cached.
        /// </summary>
        ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(true); } }

        /// <summary>
        /// Indexing runs before the bootstrap notification, so anything that waits on that step can
        /// query the model safely.
        /// </summary>
        public void LoadData()
        {
            string jsonText = String.Empty;
            if (StaticDataUtil.LoadPersistentData(out jsonText)) {
                Context.DefaultLogger.Log("Loaded static data from persistent path");
            } else {
                string jsonPath = StaticDataUtil.ConvertProjectPathToResourcesPath(StaticDatabase.DefaultStaticDataPath);
                // If no TextAsset exists at that path, the cast yields null and reading text
                // throws a NullReferenceException.
                TextAsset jsonFile = (TextAsset)Resources.Load(jsonPath, typeof(TextAsset));
                jsonText = jsonFile.text;
                Context.DefaultLogger.Log("Loaded embedded static data");
            }

            LoadData(jsonText);
            context.GetInstance<BootstrapManager>(true).NotifyBootstrapStepComplete();
        }

        /// <summary>
        /// Each call builds new dictionaries, so a reload replaces earlier indexes instead of
        /// merging into them. Example: components A (WeaponData, "Rifle"), B (SkillData, "Rifle")
        /// and C (WeaponData, "Pistol") give byType {WeaponData: [A, C], SkillData: [B]} and
        /// byEntity {Rifle: [A, B], Pistol: [C]}.
        /// </summary>
        void LoadData(string jsonText)
        {
            database = StaticDatabase.DeserializeFromText(jsonText);
            Context.DefaultLogger.Log("Loaded static data components: " + this.database.Components.Count);

            componentsByType = new Dictionary<System.Type, List<StaticDataComponent>>();
            componentsByEntity = new Dictionary<string, List<StaticDataComponent>>();

            for (int i = 0; i < this.database.Components.Count; i++)
            {
                StaticDataComponent newComponent = this.database.Components[i];
                if (!componentsByType.ContainsKey(newComponent.GetType())) {
                    componentsByType.Add(newComponent.GetType(), new List<StaticDataComponent>());
                }
                componentsByType[newComponent.GetType()].Add(newComponent);

                // A component with a null EntityName makes ContainsKey throw
                // ArgumentNullException, which stops the indexing.
                if (!componentsByEntity.ContainsKey(newComponent.EntityName)) {
                    componentsByEntity.Add(newComponent.EntityName, new List<StaticDataComponent>());
                }
                componentsByEntity[newComponent.EntityName].Add(newComponent);
            }
        }

        public void LoadDataForSimulator(string filePath)
        {
            // Setup the static data model in a generic way
            string jsonText = System.IO.File.ReadAllText(filePath);
            // Swaps every occurrence of this text for the name of this class's assembly, so type
            // names written into the JSON resolve against the assembly that is actually loaded.
            jsonText = jsonText.Replace("Assembly-CSharp", typeof(GameStaticDataModel).Assembly.GetName().Name);
            // Deletes this text anywhere it appears in the JSON, in keys and values alike.
            jsonText = jsonText.Replace("AssetType", String.Empty);
            this.LoadData(jsonText);
        }

        public List<T> GetAllDataComponents<T>() where T : StaticDataComponent
        {
            // Keys are exact types, so the filter keeps every key that T is assignable from.
            // Asking for WorldObjectData therefore also collects the StructureData and
            // WarTruckData buckets.
            List<System.Type> assemblyTypes = new List<System.Type>(componentsByType.Keys);
            assemblyTypes = assemblyTypes.FindAll(delegate (System.Type type) {
                return typeof(T).IsAssignableFrom(type);
            });

            // Results come grouped by type bucket; file order is kept only within a single type.
            List<T> list = new List<T>();
            for (int i = 0; i < assemblyTypes.Count; i++)
            {
                list.AddRange(componentsByType[assemblyTypes[i]].ConvertAll<T>(delegate (StaticDataComponent comp) {
                    return (T)comp;
                }));
            }

            return list;
        }

        public List<T> GetDataComponents<T>(string entityName) where T : StaticDataComponent
        {
            // A null or unknown entity is logged and yields an empty list, never null.
            if (entityName == null || !componentsByEntity.ContainsKey(entityName)) {
                Context.DefaultLogger.LogWarning("Invalid static data entity: " + entityName);
                return new List<T>();
            }

            return componentsByEntity[entityName].FindAll(delegate (StaticDataComponent comp) {
                return typeof(T).IsAssignableFrom(comp.GetType());
            }).ConvertAll<T>(delegate (StaticDataComponent comp) {
                return (T)comp;
            });
        }

        /// <summary>
        /// Returns the first matching component in file order; `as T` also matches subclasses of T.
        /// </summary>
        public T GetFirstDataComponent<T>(string entityName, bool errorOnFail = false) where T : StaticDataComponent
        {
            // An unknown entity always warns and returns null, whatever errorOnFail is.
            if (entityName == null || !componentsByEntity.ContainsKey(entityName))
            {
                Context.DefaultLogger.LogWarning("Invalid static data entity: " + entityName);
                return null;
            }

            List<StaticDataComponent> components = componentsByEntity[entityName];
            for (int i = 0; i < components.Count; i++) {
                T output = components[i] as T;
                if (output != null) {
                    return output;
                }
            }

            // errorOnFail adds a warning only when the entity exists but has no component of type
            // T.
            if (errorOnFail) {
                logger.LogWarning("StaticDataIsMissing: " + entityName);
            }
            return null;
        }
    }
}
