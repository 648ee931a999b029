// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent, whose Invoke calls the
// listeners added at run time, in the order they were added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    // The listeners of an event; a copy is walked, so a listener may add or remove listeners.
    [Serializable]
    public abstract class UnityEventBase {
        [NonSerialized]
        readonly List<Delegate> listeners = new List<Delegate>();

        internal void Add(Delegate listener) { listeners.Add(listener); }
        internal void Remove(Delegate listener) { listeners.Remove(listener); }
        internal Delegate[] Listeners { get { return listeners.ToArray(); } }

        public void RemoveAllListeners() { listeners.Clear(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() {
            foreach(Delegate d in Listeners)
                ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) {
            foreach(Delegate d in Listeners)
                ((UnityAction<T0>)d)(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase {
        public void AddListener(UnityAction<T0, T1> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }
        public void Invoke(T0 arg0, T1 arg1) {
            foreach(Delegate d in Listeners)
                ((UnityAction<T0, T1>)d)(arg0, arg1);
        }
    }
}
