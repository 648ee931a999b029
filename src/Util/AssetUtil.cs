using System;
using Obbenor.Game;
using Obbenor.Game.Assets;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using UnityEngine;

namespace Obbenor.Game.Util
{
    /// <summary>
    /// Static helpers that resolve their services from the main context on every access, so they
    /// follow whatever instance the context holds at call time.
    /// </summary>
    public class AssetUtil
    {
        private const string JsonExtension = ".json";

        private static Context context
        {
            get { return MainContext.Instance; }
        }

        private static ILoggerHandler logger
        {
            get { return context.GetInstance<ILoggerHandler>(); }
        }

        private static UserDataManager userDataManager
        {
            get { return context.GetInstance<UserDataManager>(); }
        }

        /// <summary>
        /// Loads the user data file and converts the string to a UserDataModel.
        /// </summary>
        /// <param name="userDataPath">User data path.</param>
        /// <param name="assetLoader">Asset loader.</param>
        /// <param name="callback">Callback that gets the UserDataModel returned.</param>
        public static void LoadAndDeserialiseUserData(string userDataPath, AssetLoader assetLoader, Action<UserDataModel> callback)
        {
            // The loader is always asked for a path ending in ".json"; a path already ending in it
            // is left unchanged, so "worlds/home" and "worlds/home.json" both load
            // "worlds/home.json".
            if (!userDataPath.EndsWith(JsonExtension))
            {
                userDataPath += JsonExtension;
            }
            AssetLink assetLink = new AssetLink {AssetPath = userDataPath, AssetType = typeof(TextAsset)};

            assetLoader.Load(assetLink, (userDataObject) =>
                {
                    // Anything that is not a TextAsset is treated as a failed load: the error is
                    // logged and the callback is never called, so callers must not wait on it.
                    if (userDataObject != null &&(userDataObject as TextAsset) != null)
                    {
                        UserDataModel userData = userDataManager.GetDataModelFromJson((userDataObject as TextAsset).text);
                        callback(userData);
                    }
                    else
                    {
                        logger.LogError("Failed to load world from object");
                    }
                }
                , true);
        }

        /// <summary>
        /// Loads the refugee prefab matching the refugee's gender. Uses the onLoadCallback to return the prefab once loaded.
        /// </summary>
        /// <param name="refugeeData">Data of the refugee to load.</param>
        /// <param name="onLoadCallback">Callback that gets called when the prefab is loaded.</param>
        public static void LoadRefugeeByID(RefugeeData refugeeData, IStaticDataModel staticData, AssetLoader assetLoader, AssetLoader.AssetLoadedCallback onLoadCallback)
        {
            // The pawn entity is chosen from the refugee list by gender; any gender other than
            // Male gets the female pawn.
            RefugeeDataListComponent refugeeDataList = staticData.GetFirstDataComponent<RefugeeDataListComponent>(DataUtil.GetRefugeeDataListName());

            string pawnName = refugeeData.Gender == GenderEnum.MALE ? refugeeDataList.MalePawnEntityName : refugeeDataList.FemalePawnEntityName;
            PawnData pawnData = staticData.GetFirstDataComponent<PawnData>(pawnName);
            assetLoader.Load(pawnData.Prefab, onLoadCallback);
        }
    }
}
