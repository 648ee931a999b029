// Stand-in for UnityEngine's Android bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaProxy,
// AndroidJavaRunnable): no Java plugins exist, so calls do nothing and return defaults; a result
// of type AndroidJavaObject is a blank object whose calls do nothing in turn, so chained calls
// (activity.Call(...)) don't throw.
namespace UnityEngine {
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject {
        public AndroidJavaObject(string className, params object[] args) {
        }

        public void Call(string methodName, params object[] args) {
        }

        public T Call<T>(string methodName, params object[] args) {
            return Blank<T>();
        }

        public void CallStatic(string methodName, params object[] args) {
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
    }
}
