// The stand-in's blank placeholders for absent scene content, prefabs and assets (used by
// StandInScenes, Resources and AssetBundle). A placeholder GameObject is like a prefab asset:
// active, in no scene, never woken and not found by the Find functions; Instantiate makes a live
// copy of it. It answers GetComponent<T>() and GetComponentInChildren<T>() with a new blank T
// when it has none, since the absent prefab would have held that component. A component's empty
// transform field, and a prefab's empty object or component field, gets a placeholder child of the
// component's object instead (Part).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    static class Placeholders {
        static readonly Assembly standInAssembly = typeof(Object).Assembly;
        // The components being filled, innermost last: a field of the type of one of them gets
        // that one, so that filling ends.
        static readonly List<Component> filling = new List<Component>();

        // A blank object of the type: a GameObject, a GameObject holding the component, or an
        // asset. Abstract types and interfaces give null.
        internal static Object Make(Type type) {
            if(type == typeof(GameObject) || type == typeof(Object))
                return NewObject("Placeholder");
            if(type.IsAbstract || type.IsInterface || !typeof(Object).IsAssignableFrom(type))
                return null;
            if(typeof(Component).IsAssignableFrom(type)) {
                Component outer = filling.LastOrDefault(c => c.GetType() == type);
                return outer ?? AddBlank(NewObject(type.Name), type);
            }
            Object asset = NewAsset(type);
            if(asset != null && asset.GetType().Assembly != standInAssembly)
                FillFields(asset);
            return asset;
        }

        // A component's transform field stands for a part of its own object (a slot, a parent, a
        // point), and a prefab's (in no scene) object and component fields for its own parts, which
        // each copy holds its own of: a blank child, in the object's scene, that goes with the object.
        static bool IsPart(Component owner, Type type) {
            return typeof(Transform).IsAssignableFrom(type) || !owner.gameObject.scene.IsValid() && !type.IsAbstract
                && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) && !filling.Any(c => c.GetType() == type));
        }

        static Object Part(Component owner, Type type) {
            GameObject part = NewObject(type.Name);
            part.transform.SetParentRaw(owner.transform);
            GameObject.Adopt(part, owner.gameObject.scene);
            return type == typeof(GameObject) ? part : AddBlank(part, type);
        }

        internal static GameObject NewObject(string name) {
            GameObject go = new GameObject(name, true);
            GameObject.All.Remove(go);
            go.scene = new SceneManagement.Scene();
            go.isPlaceholder = true;
            return go;
        }

        // Assets with no constructor without parameters are made with the shortest other one,
        // given default values.
        static Object NewAsset(Type type) {
            ConstructorInfo constructor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(c => c.GetParameters().All(p => p.ParameterType != type))
                .OrderBy(c => c.GetParameters().Length).FirstOrDefault();
            if(constructor == null)
                return null;
            object[] arguments = constructor.GetParameters()
                .Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
            return (Object)constructor.Invoke(arguments);
        }

        // Adds a blank component of the type to the placeholder, its fields filled before it wakes.
        internal static Component AddBlank(GameObject go, Type type) {
            if(type.IsAbstract || type.IsInterface || !typeof(Component).IsAssignableFrom(type))
                return null;
            if(typeof(Transform).IsAssignableFrom(type))
                return type.IsInstanceOfType(go.transform) ? go.transform : go.ReplaceTransform(type);
            Component c = go.AddComponentSilently(type);
            Fill(c);
            go.WakeComponent(c);
            return c;
        }

        internal static void Fill(Component component) {
            if(component.GetType().Assembly == standInAssembly || filling.Contains(component))
                return;
            filling.Add(component);
            try {
                FillFields(component);
            }
            finally {
                filling.Remove(component);
            }
        }

        // The serialized fields declared by the game's types, not the stand-in's.
        static void FillFields(object target) {
            for(Type t = target.GetType(); t != null && t.Assembly != standInAssembly; t = t.BaseType)
                foreach(FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if(Object.Copier.IsSerialized(f))
                        FillField(target, f);
        }

        static void FillField(object target, FieldInfo f) {
            Type type = f.FieldType;
            object value = f.GetValue(target);
            if(typeof(Object).IsAssignableFrom(type)) {
                if(ReferenceEquals(value, null))
                    f.SetValue(target, Named(target is Component owner && IsPart(owner, type) ? Part(owner, type) : Make(type), f.Name));
                return;
            }
            Type element = type.IsArray ? type.GetElementType()
                : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if(element != null) {
                if(value == null)
                    f.SetValue(target, type.IsArray ? Array.CreateInstance(element, 0) : Activator.CreateInstance(type));
                else if(value != null)
                    FillList((IList)value, element, f.Name);
                return;
            }
            if(!IsPlainSerializable(type))
                return;
            // Unity's serializer gives a serializable class's field an instance.
            if(value == null && type.GetConstructor(Type.EmptyTypes) != null)
                f.SetValue(target, value = Activator.CreateInstance(type));
            if(value != null)
                FillFields(value);
        }

        static void FillList(IList list, Type element, string name) {
            for(int i = 0; i < list.Count; i++) {
                if(typeof(Object).IsAssignableFrom(element)) {
                    if(ReferenceEquals(list[i], null))
                        list[i] = Named(Make(element), name);
                }
                else if(list[i] != null && IsPlainSerializable(element))
                    FillFields(list[i]);
            }
        }

        // A class of the game's serialized by value inside a component.
        static bool IsPlainSerializable(Type type) {
            return type.IsClass && type != typeof(string) && type.Assembly != standInAssembly && type.IsDefined(typeof(SerializableAttribute), false);
        }

        static Object Named(Object o, string name) {
            if(o != null && !(o is Component))
                o.name = name;
            else if(o is Component c && c.gameObject.isPlaceholder && c.gameObject.name == c.GetType().Name)
                c.gameObject.name = name;
            return o;
        }
    }
}
