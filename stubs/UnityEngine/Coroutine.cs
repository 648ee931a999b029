// Stand-in for UnityEngine's coroutine and yield instruction types; StandInPlayerLoop resumes them.
using System;
using System.Collections;

namespace UnityEngine {
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Routine;
        internal readonly string MethodName;
        internal object Waiting;
        internal float ResumeTime;
        internal int YieldFrame;
        internal bool Done;
        internal Coroutine Parent, Child;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
            Owner = owner;
            Routine = routine;
            MethodName = methodName;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }

    public class AsyncOperation : YieldInstruction {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        /// <summary>
        /// A handler added after Complete is never called in this stub, unlike Unity, which calls
        /// it at once when the operation is already done.
        /// </summary>
        public event Action<AsyncOperation> completed;

        internal void Complete() {
            isDone = true;
            progress = 1f;
            completed?.Invoke(this);
        }
    }
}
