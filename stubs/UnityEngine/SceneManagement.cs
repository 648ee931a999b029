// Stand-in for UnityEngine.SceneManagement: the scene an object belongs to, and loading scenes,
// which runs the set-up a host registered for each scene name (see StandInScenes). A load
// happens at the start of the next frame (an asynchronous one once the read time its registration
// gives has passed, while the frames go on); a single load first ends the objects of the scenes
// before, except those kept with DontDestroyOnLoad, and makes the new scene the active one.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode { Single, Additive }

    public struct Scene {
        internal static readonly Scene DontDestroyOnLoadScene = new Scene { name = "DontDestroyOnLoad", handle = -1 };

        public string name { get; internal set; }
        public int handle { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool isLoaded { get { return SceneManager.loaded.Contains(handle); } }
        public bool IsValid() { return handle != 0; }

        public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
        public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
        public override bool Equals(object other) { return other is Scene s && s.handle == handle; }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager {
        static Scene activeScene = new Scene { name = "", handle = 1 };
        static Scene settingUp;
        static int lastHandle = 1;
        internal static readonly HashSet<int> loaded = new HashSet<int> { -1, 1 };

        // After the scene's objects have woken (Awake, OnEnable), before their Start.
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return activeScene; }

        // Objects made while a scene is set up belong to it; others to the active scene.
        internal static Scene SceneForNewObjects { get { return settingUp.IsValid() ? settingUp : activeScene; } }
        internal static bool IsSettingUp(Scene scene) { return settingUp.IsValid() && scene == settingUp; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) {
            if(CanLoad(sceneName))
                StandInPlayerLoop.RunOnMainThread(() => Load(sceneName, mode));
        }

        // Completes on a later frame, once the scene's content is read (the time its
        // registration gives) and allowSceneActivation is true.
        public static AsyncOperation LoadSceneAsync(string sceneName) {
            if(!CanLoad(sceneName))
                return null;
            AsyncOperation operation = new AsyncOperation();
            LoadWhenAllowed(sceneName, LoadSceneMode.Single, operation, Time.unscaledTime + StandInScenes.AsyncLoadSecondsOf(sceneName));
            return operation;
        }
        static void LoadWhenAllowed(string sceneName, LoadSceneMode mode, AsyncOperation operation, float readTime) {
            StandInPlayerLoop.RunOnMainThread(() => {
                if(Time.unscaledTime < readTime || !operation.allowSceneActivation) {
                    if(Time.unscaledTime >= readTime)
                        operation.progress = 0.9f;
                    LoadWhenAllowed(sceneName, mode, operation, readTime);
                    return;
                }
                Load(sceneName, mode);
                operation.Complete();
            });
        }

        static bool CanLoad(string sceneName) {
            if(StandInScenes.SetUpOf(sceneName) != null)
                return true;
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered with StandInScenes.Register.");
            return false;
        }

        static void Load(string sceneName, LoadSceneMode mode) {
            if(mode == LoadSceneMode.Single) {
                // The scene's roots, and the live objects put under a placeholder in no scene, which
                // stands for absent content of the scene.
                foreach(GameObject go in GameObject.All.Where(g => (g.transform.parent == null || !g.transform.parent.gameObject.scene.IsValid()) && g.scene != Scene.DontDestroyOnLoadScene).ToList())
                    StandInPlayerLoop.DestroyNow(go);
                loaded.RemoveWhere(handle => handle != Scene.DontDestroyOnLoadScene.handle);
            }
            Scene scene = new Scene { name = sceneName, handle = ++lastHandle, buildIndex = StandInScenes.BuildIndexOf(sceneName) };
            loaded.Add(scene.handle);
            if(mode == LoadSceneMode.Single)
                activeScene = scene;
            settingUp = scene;
            try {
                StandInScenes.SetUpOf(sceneName)();
            }
            finally {
                settingUp = new Scene();
            }
            List<GameObject> roots = GameObject.All.Where(g => g.scene == scene && g.transform.parent == null).ToList();
            foreach(GameObject root in roots)
                StandInScenes.FillPlaceholders(root);
            foreach(GameObject root in roots)
                GameObject.Wake(root);
            if(mode == LoadSceneMode.Single)
                Time.LevelLoaded();
            sceneLoaded?.Invoke(scene, mode);
        }
    }
}
