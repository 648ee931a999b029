// The stand-in's own scene calls (not a Unity API). The scenes' content is absent, so a host
// registers, for each scene name, a set-up that makes the objects that scene holds;
// SceneManager.LoadScene and LoadSceneAsync run it. The objects made during a set-up wake
// (Awake, OnEnable) only when it is done, so the set-up can give them their field values first,
// as Unity's loader does; before they wake, every serialized field the set-up left empty gets a
// blank placeholder (FillPlaceholders).
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public static class StandInScenes {
        static readonly Dictionary<string, Action> setUps = new Dictionary<string, Action>();
        static readonly List<string> names = new List<string>();
        static readonly Dictionary<string, float> readSeconds = new Dictionary<string, float>();

        // Registering a name again replaces its set-up. asyncLoadSeconds: the time Unity would take
        // to read the scene's (absent) content in an asynchronous load, while the frames go on.
        public static void Register(string sceneName, Action setUp, float asyncLoadSeconds = 0f) {
            if(!names.Contains(sceneName))
                names.Add(sceneName);
            setUps[sceneName] = setUp;
            readSeconds[sceneName] = asyncLoadSeconds;
        }

        internal static Action SetUpOf(string sceneName) {
            Action setUp;
            return sceneName != null && setUps.TryGetValue(sceneName, out setUp) ? setUp : null;
        }
        internal static int BuildIndexOf(string sceneName) { return names.IndexOf(sceneName); }
        internal static float AsyncLoadSecondsOf(string sceneName) { return readSeconds[sceneName]; }

        // Gives each serialized field of the game's components in the object and its children
        // (public or [SerializeField], not [NonSerialized], of a UnityEngine.Object type, or a
        // list or array of them) that is still null a blank placeholder, as Unity's loader would
        // give the authored object: a blank GameObject for a GameObject field, a blank GameObject
        // holding the component for a component field (on a prefab, and for a transform field, a
        // blank child of the component's object), a blank asset for an asset field. A null
        // list or array becomes an empty one; null entries get placeholders. A null list or array
        // of the game's [Serializable] classes becomes an empty one too, as Unity loads it. The
        // placeholders' own components are filled the same way.
        public static void FillPlaceholders(GameObject root) {
            foreach(Component c in root.GetComponentsInChildren<Component>(true))
                FillPlaceholders(c);
        }
        public static void FillPlaceholders(Component component) { Placeholders.Fill(component); }

        // A prefab asset that a set-up gives part of its content (components and their values):
        // like a placeholder, it is in no scene and never woken, Instantiate makes live copies of
        // it, and it answers GetComponent<T>() with a new blank T for the content it lacks. The
        // set-up fills its empty fields with FillPlaceholders once it has given its values.
        public static GameObject NewPrefab(string name) { return Placeholders.NewObject(name); }
        // A part of such a prefab, under the given part of it.
        public static GameObject NewPrefab(string name, GameObject parent) {
            GameObject part = Placeholders.NewObject(name);
            part.transform.SetParentRaw(parent.transform);
            return part;
        }
    }
}
