// The stand-in's own player loop (not a Unity API): what the engine does each frame. A host calls
// RunFrame once a frame: Start for new behaviours, Update, Invoke timers, coroutines, LateUpdate,
// end-of-frame coroutines, then the objects destroyed during the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public static class StandInPlayerLoop {
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Tuple<Object, float>> pendingDestroys = new List<Tuple<Object, float>>();
        static readonly List<InvokeTimer> invokes = new List<InvokeTimer>();
        static readonly List<Action> mainThreadActions = new List<Action>();

        class InvokeTimer {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
            public float Repeat;
        }

        // Runs one frame that lasted deltaTime seconds.
        public static void RunFrame(float deltaTime) {
            Time.BeginFrame(deltaTime);
            RunQueuedActions();
            foreach(MonoBehaviour b in behaviours.ToList())
                if(!b.started && b.isActiveAndEnabled && !b.destroyed) {
                    b.started = true;
                    b.Message("Start", null);
                }
            // FixedUpdate is called exactly once per frame here, whatever deltaTime and
            // fixedDeltaTime are. Unity instead calls it zero or more times per frame, once for
            // each fixedDeltaTime step that the frame's time has covered.
            CallEach("FixedUpdate");
            CallEach("Update");
            RunInvokes();
            ResumeCoroutines(false);
            CallEach("LateUpdate");
            ResumeCoroutines(true);
            ProcessDestroys();
        }

        // Queues work from another thread (a finished download) to run on the frame loop.
        public static void RunOnMainThread(Action action) {
            lock(mainThreadActions)
                mainThreadActions.Add(action);
        }
        static void RunQueuedActions() {
            List<Action> actions;
            lock(mainThreadActions) {
                actions = mainThreadActions.ToList();
                mainThreadActions.Clear();
            }
            foreach(Action a in actions)
                a();
        }

        static void CallEach(string message) {
            foreach(MonoBehaviour b in behaviours.ToList())
                if(b.started && b.isActiveAndEnabled && !b.destroyed)
                    b.Message(message, null);
        }

        // Sends a message to every active and enabled behaviour (the application paused or resumed).
        internal static void SendToAll(string message, object argument) {
            foreach(MonoBehaviour b in behaviours.ToList())
                if(b.isActiveAndEnabled && !b.destroyed)
                    b.Message(message, argument);
        }

        internal static void Register(MonoBehaviour b) {
            if(!behaviours.Contains(b))
                behaviours.Add(b);
        }
        internal static void Unregister(MonoBehaviour b) { behaviours.Remove(b); }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
            Coroutine c = new Coroutine(owner, routine, methodName);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine) {
            if(routine != null && routine.Owner == owner)
                Stop(routine);
        }
        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine) {
            foreach(Coroutine c in coroutines.Where(c => c.Owner == owner && c.Routine == routine).ToList())
                Stop(c);
        }
        internal static void StopCoroutine(MonoBehaviour owner, string methodName) {
            foreach(Coroutine c in coroutines.Where(c => c.Owner == owner && c.MethodName == methodName).ToList())
                Stop(c);
        }
        internal static void StopCoroutines(MonoBehaviour owner) {
            foreach(Coroutine c in coroutines.Where(c => c.Owner == owner).ToList())
                Stop(c);
        }
        static void Stop(Coroutine c) {
            c.Done = true;
            coroutines.Remove(c);
            if(c.Child != null)
                Stop(c.Child);
        }

        // Runs the coroutine to its next yield and records what it waits for.
        static void Step(Coroutine c) {
            while(true) {
                bool more;
                try {
                    more = c.Routine.MoveNext();
                }
                catch(Exception e) {
                    Debug.LogException(e);
                    more = false;
                }
                if(c.Done)
                    return;
                if(!more) {
                    c.Done = true;
                    coroutines.Remove(c);
                    if(c.Parent != null && !c.Parent.Done) {
                        c.Parent.Child = null;
                        Step(c.Parent);
                    }
                    return;
                }
                object current = c.Routine.Current;
                c.Waiting = current;
                c.YieldFrame = Time.frameCount;
                if(current is WaitForSeconds wait)
                    c.ResumeTime = Time.time + wait.Seconds;
                else if(current is IEnumerator nested && !(current is CustomYieldInstruction)) {
                    Coroutine child = new Coroutine(c.Owner, nested, null);
                    child.Parent = c;
                    c.Child = child;
                    c.Waiting = child;
                    coroutines.Add(child);
                    Step(child);
                    return;
                }
                else if(current is Coroutine other) {
                    if(other.Done)
                        continue;
                    if(other.Parent == null && other.Child != c) {
                        other.Parent = c;
                        c.Child = other;
                    }
                }
                return;
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame) {
            object w = c.Waiting;
            if(w is WaitForEndOfFrame)
                return endOfFrame;
            if(endOfFrame)
                return false;
            if(w is WaitForSeconds)
                return Time.time >= c.ResumeTime;
            if(w is Coroutine other)
                return other.Done;
            if(w is CustomYieldInstruction custom)
                return !custom.keepWaiting;
            if(w is AsyncOperation operation)
                return operation.isDone;
            return Time.frameCount > c.YieldFrame;
        }

        // True while the frame resumes its coroutines.
        internal static bool ResumingCoroutines { get; private set; }
        static void ResumeCoroutines(bool endOfFrame) {
            ResumingCoroutines = true;
            foreach(Coroutine c in coroutines.ToList())
                if(!c.Done && c.Child == null && Ready(c, endOfFrame))
                    Step(c);
            ResumingCoroutines = false;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat) {
            invokes.Add(new InvokeTimer { Owner = owner, Method = method, Time = Time.time + time, Repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour owner, string method) {
            invokes.RemoveAll(i => i.Owner == owner && (method == null || i.Method == method));
        }
        internal static bool IsInvoking(MonoBehaviour owner, string method) {
            return invokes.Any(i => i.Owner == owner && (method == null || i.Method == method));
        }
        static void RunInvokes() {
            foreach(InvokeTimer i in invokes.ToList()) {
                if(i.Owner.destroyed) {
                    invokes.Remove(i);
                    continue;
                }
                if(Time.time < i.Time || !invokes.Contains(i))
                    continue;
                if(i.Repeat > 0f)
                    i.Time += i.Repeat;
                else
                    invokes.Remove(i);
                i.Owner.Message(i.Method, null);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay) {
            pendingDestroys.Add(Tuple.Create(obj, Time.time + delay));
        }
        static void ProcessDestroys() {
            foreach(Tuple<Object, float> d in pendingDestroys.ToList())
                if(d.Item2 <= Time.time) {
                    pendingDestroys.Remove(d);
                    if(d.Item1)
                        DestroyNow(d.Item1);
                }
        }

        internal static void DestroyNow(Object obj) {
            if(obj is GameObject go) {
                foreach(Transform child in go.transform.children.ToList())
                    DestroyNow(child.gameObject);
                foreach(Component c in go.components.ToList())
                    EndComponent(c);
                go.destroyed = true;
                go.transform.SetParentRaw(null);
                GameObject.All.Remove(go);
            }
            else if(obj is Transform t)
                DestroyNow(t.gameObject);
            else if(obj is Component c) {
                EndComponent(c);
                c.gameObject.components.Remove(c);
            }
            else
                obj.destroyed = true;
        }
        static void EndComponent(Component c) {
            if(c is MonoBehaviour mb) {
                mb.Deactivate(true);
                CancelInvoke(mb, null);
                if(mb.awoken)
                    mb.Message("OnDestroy", null);
            }
            c.destroyed = true;
        }
    }
}
