// Stand-in for UnityEngine.SceneManagement: the scene an object belongs to. Loading scenes
// runs the set-up a host registered for each scene name.
namespace UnityEngine.SceneManagement {
    public struct Scene {
        internal static readonly Scene DontDestroyOnLoadScene = new Scene { name = "DontDestroyOnLoad", handle = -1 };

        public string name { get; internal set; }
        public int handle { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool isLoaded { get { return handle != 0; } }
        public bool IsValid() { return handle != 0; }

        public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
        public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
        public override bool Equals(object other) { return other is Scene s && s.handle == handle; }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager {
        static Scene activeScene = new Scene { name = "", handle = 1 };

        public static Scene GetActiveScene() { return activeScene; }
    }
}
