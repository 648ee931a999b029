// Stand-in for UnityEngine's asset bundles and their cache: plain. The bundles are absent, so a
// bundle holds a blank placeholder for every asset asked of it, or the content a host gave for
// that asset's name (StandInAssets).
using System;

namespace UnityEngine {
    public struct Hash128 { }

    public class AssetBundle : Object {
        public Object LoadAsset(string name, Type type) {
            Object registered = StandInAssets.Find(name);
            if(registered != null && type.IsInstanceOfType(registered))
                return registered;
            Object asset = Placeholders.Make(type == typeof(Object) ? typeof(GameObject) : type);
            if(asset != null)
                asset.name = name;
            return asset;
        }

        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public class AssetBundleManifest : Object {
        public Hash128 GetAssetBundleHash(string assetBundleName) { return new Hash128(); }
    }

    public static class Caching {
        public static bool ClearCache() { return true; }
    }
}
