// Stand-in for UnityEngine.Resources: text assets are the files under Assets/Resources in the
// output folder (Application.dataPath), found by their path without extension (tried as .json,
// .txt, .bytes, then as named). Other assets are absent and load as blank placeholders; a load
// with no type is a prefab unless a text file is there. Async loads complete on the next frame.
using System;
using System.IO;
using System.Text;

namespace UnityEngine {
    public class TextAsset : Object {
        internal TextAsset() : this(new byte[0]) { }
        internal TextAsset(byte[] bytes) { this.bytes = bytes; }

        public byte[] bytes { get; private set; }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
    }

    public class ResourceRequest : AsyncOperation {
        public Object asset { get; internal set; }
    }

    public static class Resources {
        static readonly string[] extensions = { ".json", ".txt", ".bytes", "" };

        static TextAsset LoadText(string path) {
            string basePath = Path.Combine(Application.dataPath, "Resources", path);
            foreach(string extension in extensions)
                if(File.Exists(basePath + extension))
                    return new TextAsset(File.ReadAllBytes(basePath + extension)) { name = Path.GetFileName(path) };
            return null;
        }

        public static Object Load(string path, Type systemTypeInstance) {
            if(systemTypeInstance == typeof(TextAsset))
                return LoadText(path);
            if(systemTypeInstance == typeof(Object)) {
                TextAsset text = LoadText(path);
                if(text != null)
                    return text;
                systemTypeInstance = typeof(GameObject);
            }
            Object placeholder = Placeholders.Make(systemTypeInstance);
            if(placeholder != null)
                placeholder.name = Path.GetFileName(path);
            return placeholder;
        }

        public static ResourceRequest LoadAsync(string path) {
            ResourceRequest request = new ResourceRequest();
            StandInPlayerLoop.RunOnMainThread(() => {
                request.asset = Load(path, typeof(Object));
                request.Complete();
            });
            return request;
        }

        public static AsyncOperation UnloadUnusedAssets() {
            AsyncOperation operation = new AsyncOperation();
            StandInPlayerLoop.RunOnMainThread(operation.Complete);
            return operation;
        }

        public static void UnloadAsset(Object assetToUnload) { }
    }
}
