// The stand-in's own asset calls (not a Unity API). The asset bundles' content is absent, so a
// bundle gives a blank placeholder for each asset asked of it; a host can give an asset's content
// instead (a prefab made with StandInScenes.NewPrefab), registered under the asset's name.
using System.Collections.Generic;

namespace UnityEngine {
    public static class StandInAssets {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        // Registering a name again replaces its asset.
        public static void Register(string assetName, Object asset) { assets[assetName] = asset; }

        internal static Object Find(string assetName) {
            Object asset;
            return assetName != null && assets.TryGetValue(assetName, out asset) ? asset : null;
        }
    }
}
