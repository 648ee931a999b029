// Stand-in for UnityEngine.GameObject: components, active state with the engine's messages,
// and the static Find functions. Every live object is kept in All for the Find functions and scenes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public sealed class GameObject : Object {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool wasActiveInHierarchy;
        // Made by the stand-in for absent scene content or assets (see Placeholders).
        internal bool isPlaceholder;
        Transform transformValue;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { Wake(this); }
        public GameObject(string name, params Type[] components) : this(name, false) {
            foreach(Type t in components)
                if(typeof(Transform).IsAssignableFrom(t))
                    ReplaceTransform(t);
            Wake(this);
            foreach(Type t in components)
                if(!typeof(Transform).IsAssignableFrom(t))
                    AddComponent(t);
        }
        // A copy being built by Instantiate: no messages until it is woken.
        internal GameObject(string name, bool silent) {
            this.name = name;
            transformValue = new Transform();
            transformValue.gameObjectValue = this;
            components.Add(transformValue);
            scene = SceneManagement.SceneManager.SceneForNewObjects;
            All.Add(this);
        }

        public Transform transform { get { return transformValue; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is taken as a tag in this stub, unlike Unity, which throws when the tag is
        /// not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public SceneManagement.Scene scene { get; internal set; }

        public bool activeSelf { get { return activeSelfValue; } }
        public bool activeInHierarchy {
            get { return !destroyed && activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// A tag that is not defined just gives false in this stub, unlike Unity, which logs an
        /// error.
        /// </summary>
        public bool CompareTag(string tag) { return this.tag == tag; }

        public void SetActive(bool value) {
            if(activeSelfValue == value)
                return;
            activeSelfValue = value;
            Refresh(this);
        }

        // The new transform takes the old one's place, values, parent and children.
        internal Transform ReplaceTransform(Type type) {
            Transform t = (Transform)Activator.CreateInstance(type, true);
            t.gameObjectValue = this;
            components[components.IndexOf(transformValue)] = t;
            t.TakeOver(transformValue);
            transformValue = t;
            return t;
        }

        // Brings the hierarchy's behaviours to its active state: Awake and OnEnable on becoming
        // active, OnDisable (and the end of its coroutines) on becoming inactive.
        internal static void Refresh(GameObject go) {
            // A scene being set up wakes when its set-up is done.
            if(SceneManagement.SceneManager.IsSettingUp(go.scene))
                return;
            bool active = go.activeInHierarchy;
            if(active != go.wasActiveInHierarchy) {
                go.wasActiveInHierarchy = active;
                foreach(Component c in go.components.ToList()) {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if(mb == null || c.destroyed)
                        continue;
                    if(active)
                        mb.Activate();
                    else
                        mb.Deactivate(true);
                }
            }
            foreach(Transform child in go.transform.children.ToList())
                Refresh(child.gameObject);
        }

        internal static void Wake(GameObject go) { Refresh(go); }

        // A placeholder (in no scene) put under an object of a scene becomes part of that scene.
        internal static void Adopt(GameObject go, SceneManagement.Scene scene) {
            if(!scene.IsValid())
                return;
            if(!go.scene.IsValid()) {
                go.scene = scene;
                if(!All.Contains(go))
                    All.Add(go);
            }
            foreach(Transform child in go.transform.children)
                Adopt(child.gameObject, scene);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        /// <summary>
        /// A Transform subtype passed here is added beside the existing transform rather than
        /// swapped in, unlike Unity, where adding a RectTransform replaces the Transform.
        /// </summary>
        public Component AddComponent(Type componentType) {
            Component c = AddComponentSilently(componentType);
            WakeComponent(c);
            return c;
        }
        internal void WakeComponent(Component c) {
            if(c is MonoBehaviour mb && activeInHierarchy && wasActiveInHierarchy)
                mb.Activate();
        }
        internal Component AddComponentSilently(Type componentType) {
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObjectValue = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        // A placeholder gives a blank component of the type when it has none.
        public Component GetComponent(Type type) {
            Component found = components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
            return found == null && isPlaceholder ? Placeholders.AddBlank(this, type) : found;
        }
        public Component GetComponent(string type) { return components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type); }
        public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public Component[] GetComponents(Type type) { return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        /// <summary>
        /// With no match anywhere below, a placeholder gets the blank component on itself; Unity
        /// gives null.
        /// </summary>
        public Component GetComponentInChildren(Type type, bool includeInactive) {
            Component found = GetComponentsInChildren(type, includeInactive).FirstOrDefault();
            return found == null && isPlaceholder ? Placeholders.AddBlank(this, type) : found;
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) {
            var found = new List<Component>();
            Collect(this, type, includeInactive, found);
            return found.ToArray();
        }
        static void Collect(GameObject go, Type type, bool includeInactive, List<Component> found) {
            if(!includeInactive && !go.activeInHierarchy)
                return;
            found.AddRange(go.GetComponents(type));
            foreach(Transform child in go.transform.children)
                Collect(child.gameObject, type, includeInactive, found);
        }

        public T GetComponentInParent<T>() { return GetComponentsInParent<T>(false).FirstOrDefault(); }
        public Component GetComponentInParent(Type type) { return GetComponentsInParent(type, false).FirstOrDefault(); }
        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public Component[] GetComponentsInParent(Type type, bool includeInactive) {
            var found = new List<Component>();
            for(Transform t = transform; t != null; t = t.parent)
                if(includeInactive || t.gameObject.activeInHierarchy)
                    found.AddRange(t.gameObject.GetComponents(type));
            return found.ToArray();
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        /// <summary>
        /// The options are ignored in this stub, unlike Unity, where RequireReceiver logs an error
        /// when no component has the method.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options) {
            foreach(Component c in components.ToList())
                if(c is MonoBehaviour mb)
                    mb.Message(methodName, value);
        }
        /// <summary>
        /// The options are ignored here as well.
        /// </summary>
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
            foreach(MonoBehaviour mb in GetComponentsInChildren<MonoBehaviour>())
                mb.Message(methodName, parameter);
        }

        public static GameObject Find(string name) {
            foreach(GameObject go in All.ToList()) {
                if(!go.activeInHierarchy)
                    continue;
                if(name.Contains("/")) {
                    string path = name.TrimStart('/');
                    int slash = path.IndexOf('/');
                    if(go.transform.parent == null && go.name == path.Substring(0, slash)) {
                        Transform t = go.transform.Find(path.Substring(slash + 1));
                        if(t != null && t.gameObject.activeInHierarchy)
                            return t.gameObject;
                    }
                }
                else if(go.name == name)
                    return go;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) { return All.Where(g => g.activeInHierarchy && g.tag == tag).ToArray(); }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
