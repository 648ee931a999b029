// Stand-in for UnityEngine.EventSystems: UIBehaviour, EventSystem (no input reaches it, so nothing is
// under the pointer and a raycast hits nothing), the event data, the handler interfaces the game
// implements (plain interfaces; a caller or test calls them), ExecuteEvents and EventTrigger.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems {
    // The base of the UI components: the engine's messages as overridable methods.
    public abstract class UIBehaviour : MonoBehaviour {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }

        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    // The last enabled EventSystem is the current one.
    public class EventSystem : UIBehaviour {
        public static EventSystem current { get; set; }

        GameObject selected;

        public GameObject currentSelectedGameObject { get { return selected; } }
        /// <summary>
        /// Only stores the object. Unity's EventSystem also sends deselect to the old selection and
        /// select to the new one, and does nothing when the object is already selected.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) { this.selected = selected; }

        /// <summary>
        /// Each enable here takes over current. In Unity, the EventSystem enabled first stays
        /// current until it is disabled.
        /// </summary>
        protected override void OnEnable() { current = this; }
        protected override void OnDisable() {
            // Disabling the current one leaves current null even while other EventSystems are
            // enabled, whereas Unity falls back to another enabled one.
            if(current == this)
                current = null;
        }

        public bool IsPointerOverGameObject(int pointerId) { return false; }
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { raycastResults.Clear(); }
    }

    public class BaseEventData {
        readonly EventSystem eventSystem;

        public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }
    }

    public class PointerEventData : BaseEventData {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
        public bool dragging { get; set; }
    }

    public struct RaycastResult {
        public GameObject gameObject { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    // Sends an event to the handlers on one object.
    public static class ExecuteEvents {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<ISubmitHandler> submitHandler { get; } = (handler, eventData) => handler.OnSubmit(eventData);

        // Calls every active handler of T on the target; false if it has none.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler {
            if(target == null || !target.activeInHierarchy)
                return false;
            bool handled = false;
            foreach(Component c in target.GetComponents<Component>()) {
                if(!(c is T handler) || (c is Behaviour b && !b.isActiveAndEnabled))
                    continue;
                // An exception from a handler ends the loop and reaches the caller, so later
                // handlers on the target are skipped; Unity logs it and goes on to the next
                // handler.
                functor(handler, eventData);
                handled = true;
            }
            return handled;
        }
    }

    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, BeginDrag, EndDrag }

    // Hands each pointer event on to the entries set up for its type.
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler,
        IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler {
        [System.Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [System.Serializable]
        public class Entry {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        // A copy keeps the entries but not the listeners added at run time.
        internal override void CopyFrom(Object original) {
            var copies = new List<Entry>();
            foreach(Entry entry in triggers)
                copies.Add(new Entry { eventID = entry.eventID });
            triggers = copies;
        }

        void Execute(EventTriggerType id, BaseEventData eventData) {
            foreach(Entry entry in triggers.ToArray())
                if(entry.eventID == id && entry.callback != null)
                    entry.callback.Invoke(eventData);
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { Execute(EventTriggerType.PointerEnter, eventData); }
        public virtual void OnPointerExit(PointerEventData eventData) { Execute(EventTriggerType.PointerExit, eventData); }
        public virtual void OnPointerDown(PointerEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }
        public virtual void OnPointerUp(PointerEventData eventData) { Execute(EventTriggerType.PointerUp, eventData); }
        public virtual void OnPointerClick(PointerEventData eventData) { Execute(EventTriggerType.PointerClick, eventData); }
        public virtual void OnBeginDrag(PointerEventData eventData) { Execute(EventTriggerType.BeginDrag, eventData); }
        public virtual void OnDrag(PointerEventData eventData) { Execute(EventTriggerType.Drag, eventData); }
        public virtual void OnEndDrag(PointerEventData eventData) { Execute(EventTriggerType.EndDrag, eventData); }
    }
}
