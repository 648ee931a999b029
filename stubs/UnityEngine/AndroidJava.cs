// Stand-in for UnityEngine's Android bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaProxy,
// AndroidJavaRunnable). Of the Java side only the game's own two plugins are stood in, as a plain
// device: the notification plugin (StandInNotifications) keeps and prints the notifications set and
// cancelled, the push plugin (StandInPush) answers GetToken with this device's token through the
// callback proxy given to Initialize. Other calls do nothing and return defaults; a result of type
// AndroidJavaObject is a blank object whose calls do nothing in turn, so chained calls
// (activity.Call(...)) don't throw.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine {
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject {
        readonly string className;

        public AndroidJavaObject(string className, params object[] args) {
            this.className = className;
        }

        public void Call(string methodName, params object[] args) {
        }

        public T Call<T>(string methodName, params object[] args) {
            return Blank<T>();
        }

        public void CallStatic(string methodName, params object[] args) {
            if(className == StandInNotifications.PluginClass)
                StandInNotifications.Call(methodName, args);
            else if(className == StandInPush.PluginClass)
                StandInPush.Call(methodName, args);
        }

        public T GetStatic<T>(string fieldName) {
            return Blank<T>();
        }

        static T Blank<T>() {
            if(typeof(T) == typeof(AndroidJavaObject))
                return (T)(object)new AndroidJavaObject("");
            return default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject {
        public AndroidJavaClass(string className) : base(className) {
        }
    }

    public class AndroidJavaProxy {
        public AndroidJavaProxy(string javaInterface) {
        }

        // The Java side calling the interface's method: the proxy's method of that name.
        internal void Invoke(string methodName, params object[] args) {
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, args);
        }
    }

    // The game's notification plugin: the notifications scheduled on the device (set with an id
    // already scheduled replaces it, as the alarm of that id is replaced).
    public static class StandInNotifications {
        internal const string PluginClass = "com.obbenor.notificationPlugins.UnityNotificationManager";

        public class Notification {
            public int Id;
            public int DelaySeconds;
            public string Title;
            public string Text;
        }

        public static readonly List<Notification> Scheduled = new List<Notification>();

        // SetNotification(id, delay, title, message, ticker, sound, vibrate, lights, bigIcon, icon, activity),
        // CancelNotification(id), CancelAll().
        internal static void Call(string methodName, object[] args) {
            if(methodName == "SetNotification") {
                var n = new Notification { Id = (int)args[0], DelaySeconds = (int)args[1], Title = (string)args[2], Text = (string)args[3] };
                Scheduled.RemoveAll(s => s.Id == n.Id);
                Scheduled.Add(n);
                Debug.Log("Notification " + n.Id + " set in " + n.DelaySeconds + " s: " + n.Title + ": " + n.Text);
            }
            else if(methodName == "CancelNotification") {
                Scheduled.RemoveAll(s => s.Id == (int)args[0]);
                Debug.Log("Notification " + args[0] + " cancelled");
            }
            else if(methodName == "CancelAll") {
                Scheduled.Clear();
                Debug.Log("All notifications cancelled");
            }
        }
    }

    // The game's push plugin: this device's token, made once and kept in the data folder beside the
    // device id, given to the callback proxy that Initialize(senderId, callback) received.
    public static class StandInPush {
        internal const string PluginClass = "com.obbenor.gcmplugin.GcmManager";
        const string TokenFile = "device-token";

        static AndroidJavaProxy callback;

        public static string Token {
            get {
                string file = Path.Combine(Application.persistentDataPath, TokenFile);
                if(File.Exists(file))
                    return File.ReadAllText(file).Trim();
                string token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
                File.WriteAllText(file, token);
                return token;
            }
        }

        internal static void Call(string methodName, object[] args) {
            if(methodName == "Initialize")
                callback = (AndroidJavaProxy)args[1];
            else if(methodName == "GetToken" && callback != null)
                callback.Invoke("OnGotToken", Token);
        }
    }
}
