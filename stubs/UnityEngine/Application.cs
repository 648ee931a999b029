// Stand-in for UnityEngine.Application, SystemInfo and Handheld. The game runs as its Android
// build. The data folder (persistentDataPath) is the folder named by the environment variable
// OBBENOR_DATA_PATH, or PersistentData in the output folder; the build's own folders are Assets
// and Assets/StreamingAssets in the output folder. The device id is a GUID kept in the data
// folder, so it stays the same for one folder. Opening a URL prints it and pauses the game, resuming
// it on the next frame (the player leaves for another app and comes back); playing a movie does nothing.
using System;
using System.IO;

namespace UnityEngine {
    public enum RuntimePlatform { OSXPlayer, WindowsPlayer, IPhonePlayer, Android }

    public enum FullScreenMovieControlMode { Hidden }

    public static class Application {
        public const string DataPathVariable = "OBBENOR_DATA_PATH";

        public static string version { get { return "1.0.0"; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isPlaying { get { return true; } }

        static string OutputFolder { get { return AppContext.BaseDirectory.TrimEnd('/', '\\').Replace('\\', '/'); } }

        public static string persistentDataPath {
            get {
                string path = Environment.GetEnvironmentVariable(DataPathVariable);
                if(string.IsNullOrEmpty(path))
                    path = OutputFolder + "/PersistentData";
                path = Path.GetFullPath(path).TrimEnd('/', '\\').Replace('\\', '/');
                Directory.CreateDirectory(path);
                return path;
            }
        }
        public static string dataPath { get { return OutputFolder + "/Assets"; } }
        public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }

        // Another app comes to the front: the game pauses, and resumes on the next frame.
        public static void OpenURL(string url) {
            Debug.Log("Open URL " + url);
            StandInPlayerLoop.SendToAll("OnApplicationPause", true);
            StandInPlayerLoop.RunOnMainThread(() => StandInPlayerLoop.SendToAll("OnApplicationPause", false));
        }
    }

    public static class SystemInfo {
        const string DeviceIdFile = "device-id";

        public static string deviceModel { get { return "Stand-in device"; } }
        public static string operatingSystem { get { return "Android"; } }

        public static string deviceUniqueIdentifier {
            get {
                string file = Path.Combine(Application.persistentDataPath, DeviceIdFile);
                if(File.Exists(file))
                    return File.ReadAllText(file).Trim();
                string id = Guid.NewGuid().ToString("N");
                File.WriteAllText(file, id);
                return id;
            }
        }
    }

    public static class Handheld {
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode) { return true; }
    }
}
