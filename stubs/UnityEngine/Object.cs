// Stand-in for UnityEngine.Object: identity, names, the "== null" of destroyed objects,
// Destroy, DontDestroyOnLoad, Instantiate (a real copy) and the Find functions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    [Flags]
    public enum HideFlags {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public class Object {
        static int nextInstanceId;
        readonly int instanceId = ++nextInstanceId;
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return instanceId; }
        public override int GetHashCode() { return instanceId; }
        public override bool Equals(object other) { return this == (other as Object) && (other is Object || other == null); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b) {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if(aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) {
            if(!IsNull(obj))
                StandInPlayerLoop.ScheduleDestroy(obj, t);
        }
        public static void DestroyObject(Object obj) { Destroy(obj, 0f); }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        /// <summary>
        /// allowDestroyingAssets is ignored, so a placeholder prefab or asset is destroyed like any
        /// other object. Unity refuses, with an error, to destroy an asset immediately unless this
        /// argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) {
            if(!IsNull(obj))
                StandInPlayerLoop.DestroyNow(obj);
        }
        public static void DontDestroyOnLoad(Object target) {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if(go != null)
                go.transform.root.gameObject.scene = SceneManagement.Scene.DontDestroyOnLoadScene;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type type) {
            var found = new List<Object>();
            foreach(GameObject go in GameObject.All.ToList()) {
                if(!go.activeInHierarchy)
                    continue;
                if(type.IsInstanceOfType(go))
                    found.Add(go);
                foreach(Component c in go.components)
                    if(type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled))
                        found.Add(c);
            }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Copier.Copy(original, null, false, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object {
            return (T)Copier.Copy(original, parent, instantiateInWorldSpace, null);
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
            return (T)Copier.Copy(original, null, true, Tuple.Create(position, rotation));
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object {
            return (T)Copier.Copy(original, parent, true, Tuple.Create(position, rotation));
        }
        public static Object Instantiate(Object original) { return Copier.Copy(original, null, false, null); }
        public static Object Instantiate(Object original, Transform parent) { return Copier.Copy(original, parent, false, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
            return Copier.Copy(original, null, true, Tuple.Create(position, rotation));
        }

        // Called on an object made by Instantiate, once its fields hold the original's values.
        internal virtual void CopyFrom(Object original) { }

        // The copy Instantiate makes: the object with its children, the components' serialized
        // field values (and every field of the stand-in's own components), references into the
        // original's hierarchy pointing into the copy.
        internal static class Copier {
            public static Object Copy(Object original, Transform parent, bool worldSpace, Tuple<Vector3, Quaternion> placement) {
                if(IsNull(original))
                    throw new ArgumentException("The Object you want to instantiate is null.");
                GameObject sourceRoot = original as GameObject ?? (original as Component)?.gameObject;
                if(sourceRoot == null) {
                    Object plain = (Object)Activator.CreateInstance(original.GetType(), true);
                    var plainMap = new Dictionary<Object, Object>();
                    CopyFields(original, plain, plainMap);
                    plain.name = original.name + "(Clone)";
                    plain.CopyFrom(original);
                    return plain;
                }
                var map = new Dictionary<Object, Object>();
                GameObject copyRoot = CloneTree(sourceRoot, map);
                foreach(KeyValuePair<Object, Object> pair in map.ToList())
                    if(pair.Key is Component)
                        CopyFields(pair.Key, pair.Value, map);
                foreach(KeyValuePair<Object, Object> pair in map.ToList())
                    pair.Value.CopyFrom(pair.Key);
                copyRoot.name = sourceRoot.name + "(Clone)";
                Transform t = copyRoot.transform;
                if(placement != null) {
                    if(parent != null)
                        t.SetParent(parent, true);
                    t.position = placement.Item1;
                    t.rotation = placement.Item2;
                }
                else if(parent != null)
                    t.SetParent(parent, worldSpace);
                copyRoot.scene = parent != null ? parent.gameObject.scene : SceneManagement.SceneManager.SceneForNewObjects;
                GameObject.Wake(copyRoot);
                return map[original];
            }

            static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map) {
                GameObject copy = new GameObject(source.name, true);
                copy.activeSelfValue = source.activeSelf;
                copy.tag = source.tag;
                copy.layer = source.layer;
                copy.isPlaceholder = source.isPlaceholder;
                map[source] = copy;
                foreach(Component c in source.components) {
                    Component cc = c is Transform ? copy.transform : copy.AddComponentSilently(c.GetType());
                    if(c is Transform) {
                        if(c.GetType() != copy.transform.GetType())
                            cc = copy.ReplaceTransform(c.GetType());
                        ((Transform)cc).CopyLocal((Transform)c);
                    }
                    map[c] = cc;
                }
                foreach(Transform child in source.transform.children.ToList()) {
                    GameObject childCopy = CloneTree(child.gameObject, map);
                    childCopy.transform.SetParentRaw(copy.transform);
                }
                return copy;
            }

            static readonly Assembly standInAssembly = typeof(Object).Assembly;

            static void CopyFields(object from, object to, Dictionary<Object, Object> map) {
                for(Type t = from.GetType(); t != null && t != typeof(Object) && t != typeof(Component)
                    && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform) && t != typeof(object); t = t.BaseType) {
                    bool standIn = t.Assembly == standInAssembly;
                    foreach(FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        if(!standIn && !IsSerialized(f))
                            continue;
                        f.SetValue(to, CopyValue(f.GetValue(from), map, standIn));
                    }
                }
            }

            internal static bool IsSerialized(FieldInfo f) {
                if(f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
                    return false;
                return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
            }

            static object CopyValue(object value, Dictionary<Object, Object> map, bool shallow) {
                // A null field of a [Serializable] class stays null in the copy. Unity's
                // serializer gives such a field a new instance.
                if(value == null)
                    return null;
                if(value is Object o) {
                    Object mapped;
                    return map.TryGetValue(o, out mapped) ? mapped : o;
                }
                if(shallow && !(value is IList))
                    return value;
                Type type = value.GetType();
                if(type.IsArray) {
                    Array source = (Array)value;
                    Array copy = Array.CreateInstance(type.GetElementType(), source.Length);
                    for(int i = 0; i < source.Length; i++)
                        copy.SetValue(CopyValue(source.GetValue(i), map, shallow), i);
                    return copy;
                }
                if(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
                    IList copy = (IList)Activator.CreateInstance(type);
                    foreach(object item in (IList)value)
                        copy.Add(CopyValue(item, map, shallow));
                    return copy;
                }
                if(type.IsClass && type != typeof(string) && type.IsDefined(typeof(SerializableAttribute), false)
                    && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) {
                    object copy = Activator.CreateInstance(type, true);
                    for(Type t = type; t != null && t != typeof(object); t = t.BaseType)
                        foreach(FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            if(IsSerialized(f))
                                f.SetValue(copy, CopyValue(f.GetValue(value), map, false));
                    return copy;
                }
                // A reference of any other type, such as a Dictionary or a class without
                // [Serializable] held in a public or [SerializeField] field, is shared with the
                // original. Unity does not serialize such fields, so its copy keeps what its own
                // construction put there.
                return value;
            }
        }
    }
}
