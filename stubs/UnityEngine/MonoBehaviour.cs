// Stand-in for UnityEngine.MonoBehaviour: the engine's messages (Awake, OnEnable, Start, Update,
// LateUpdate, OnDisable, OnDestroy) called in Unity's order through StandInPlayerLoop, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    public class MonoBehaviour : Behaviour {
        internal bool awoken, started, onEnableCalled;

        public bool useGUILayout { get; set; } = true;

        public static void print(object message) { Debug.Log(message); }

        // Awake once, then OnEnable when enabled; Start waits for the next frame.
        internal void Activate() {
            if(destroyed)
                return;
            if(!awoken) {
                awoken = true;
                Message("Awake", null);
                if(destroyed || !gameObject.activeInHierarchy)
                    return;
            }
            if(enabled && !onEnableCalled) {
                onEnableCalled = true;
                StandInPlayerLoop.Register(this);
                Message("OnEnable", null);
            }
        }

        internal void Deactivate(bool objectInactive) {
            if(objectInactive)
                StandInPlayerLoop.StopCoroutines(this);
            if(onEnableCalled) {
                onEnableCalled = false;
                StandInPlayerLoop.Unregister(this);
                Message("OnDisable", null);
            }
        }

        internal override void OnEnabledChanged() {
            if(gameObject == null || !gameObject.activeInHierarchy || !awoken)
                return;
            if(enabled)
                Activate();
            else
                Deactivate(false);
        }

        static readonly Dictionary<Tuple<Type, string>, MethodInfo> methods = new Dictionary<Tuple<Type, string>, MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name) {
            var key = Tuple.Create(type, name);
            MethodInfo found;
            if(methods.TryGetValue(key, out found))
                return found;
            for(Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach(MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if(m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition) {
                        found = m;
                        break;
                    }
            methods[key] = found;
            return found;
        }

        internal bool HasMessage(string name) { return FindMethod(GetType(), name) != null; }

        // Calls the named message if the behaviour has it; an IEnumerator result runs as a coroutine.
        internal void Message(string name, object argument) {
            MethodInfo m = FindMethod(GetType(), name);
            if(m == null)
                return;
            object result;
            try {
                result = m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { argument });
            }
            catch(TargetInvocationException e) {
                Debug.LogException(e.InnerException);
                return;
            }
            if(result is IEnumerator routine)
                StartCoroutine(routine);
        }

        public Coroutine StartCoroutine(IEnumerator routine) {
            if(routine == null)
                throw new NullReferenceException("routine is null");
            if(!gameObject.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return StandInPlayerLoop.StartCoroutine(this, routine, null);
        }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        /// <summary>
        /// Unlike the IEnumerator overload, this one checks neither that the object is active nor
        /// that the method exists. A name with no such method ends in a NullReferenceException
        /// here, where Unity logs an error that the coroutine couldn't be started.
        /// </summary>
        public Coroutine StartCoroutine(string methodName, object value) {
            MethodInfo m = FindMethod(GetType(), methodName);
            IEnumerator routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            return StandInPlayerLoop.StartCoroutine(this, routine, methodName);
        }
        public void StopCoroutine(Coroutine routine) { StandInPlayerLoop.StopCoroutine(this, routine); }
        public void StopCoroutine(IEnumerator routine) { StandInPlayerLoop.StopCoroutine(this, routine); }
        public void StopCoroutine(string methodName) { StandInPlayerLoop.StopCoroutine(this, methodName); }
        public void StopAllCoroutines() { StandInPlayerLoop.StopCoroutines(this); }

        public void Invoke(string methodName, float time) { StandInPlayerLoop.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { StandInPlayerLoop.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { StandInPlayerLoop.CancelInvoke(this, null); }
        public void CancelInvoke(string methodName) { StandInPlayerLoop.CancelInvoke(this, methodName); }
        public bool IsInvoking() { return StandInPlayerLoop.IsInvoking(this, null); }
        public bool IsInvoking(string methodName) { return StandInPlayerLoop.IsInvoking(this, methodName); }
    }
}
