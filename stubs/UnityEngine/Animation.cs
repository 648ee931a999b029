// Stand-in for UnityEngine's animation types: Animator, its state info, StateMachineBehaviour and
// the legacy Animation. Plain: nothing animates; parameters and the played state keep what the
// callers set and read back. An Animator has no controller, so it declares no parameters.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine {
    public class AnimatorControllerParameter {
        public string name { get; set; }
    }

    public struct AnimatorStateInfo {
        internal int hash;
        internal float time;

        public int shortNameHash { get { return hash; } }
        public float normalizedTime { get { return time; } }
        public float length { get { return 0f; } }
        public bool IsName(string name) { return hash != 0 && hash == Animator.StringToHash(name); }
    }

    public class Animator : Behaviour {
        Dictionary<int, object> values = new Dictionary<int, object>();
        AnimatorStateInfo state;

        public float speed { get; set; } = 1f;
        public bool logWarnings { get; set; } = true;
        public bool isInitialized { get { return isActiveAndEnabled; } }
        public AnimatorControllerParameter[] parameters { get { return new AnimatorControllerParameter[0]; } }

        // A stable hash of the name (FNV-1a of its UTF-8 bytes), the same in every run.
        public static int StringToHash(string name) {
            uint hash = 2166136261;
            foreach(byte b in Encoding.UTF8.GetBytes(name ?? ""))
                hash = (hash ^ b) * 16777619;
            return (int)hash;
        }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { values[id] = true; }
        public void ResetTrigger(string name) { values.Remove(StringToHash(name)); }
        public void SetBool(string name, bool value) { values[StringToHash(name)] = value; }
        public void SetInteger(string name, int value) { values[StringToHash(name)] = value; }
        public void SetFloat(string name, float value) { values[StringToHash(name)] = value; }
        // A trigger reads as a bool that is true while it is set.
        public bool GetBool(string name) {
            object v;
            return values.TryGetValue(StringToHash(name), out v) && v is bool b && b;
        }
        public float GetFloat(string name) {
            object v;
            return values.TryGetValue(StringToHash(name), out v) && v is float f ? f : 0f;
        }

        // The played state is what GetCurrentAnimatorStateInfo reports afterwards.
        public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash, int layer, float normalizedTime) {
            state.hash = stateNameHash;
            state.time = normalizedTime;
        }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return state; }

        public void Update(float deltaTime) { }

        // A copy made by Instantiate keeps its own parameter values.
        internal override void CopyFrom(Object original) { values = new Dictionary<int, object>(values); }
    }

    // Called by an Animator's state machine; with nothing animating, only a host or test calls these.
    public abstract class StateMachineBehaviour : Object {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    // The legacy animation component.
    public class Animation : Behaviour { }
}
