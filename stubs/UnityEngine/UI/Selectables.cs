// Stand-in for UnityEngine.UI's controls: Selectable, Button, Toggle and ToggleGroup, Slider,
// ScrollRect and InputField. They keep their values and invoke their events' listeners when a
// value changes or when they are clicked or submitted; no input reaches them but a caller's.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public class Selectable : UIBehaviour {
        public bool interactable { get; set; } = true;
        public Animator animator { get { return GetComponent<Animator>(); } }

        /// <summary>
        /// Only the flag counts here; Unity also returns false when a parent CanvasGroup blocks
        /// interaction.
        /// </summary>
        public virtual bool IsInteractable() { return interactable; }
        public virtual void Select() {
            if(EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler {
        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        // A copy has none of the listeners added at run time.
        internal override void CopyFrom(Object original) { onClick = new ButtonClickedEvent(); }

        void Press() {
            if(IsActive() && IsInteractable())
                onClick.Invoke();
        }
        /// <summary>
        /// Any click presses. Unity's Button and Toggle ignore clicks made with a mouse button
        /// other than the left, and this PointerEventData has no such field.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { Press(); }
        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }

    // On becoming on, a toggle in a group turns the group's other toggles off; the last toggle
    // on stays on unless the group allows switching off.
    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler {
        [System.Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        bool isOnValue;
        ToggleGroup groupValue;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        internal override void CopyFrom(Object original) { onValueChanged = new ToggleEvent(); }

        public bool isOn { get { return isOnValue; } set { Set(value, true); } }

        public ToggleGroup group { get { return groupValue; } set { SetToggleGroup(value, true); } }

        void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue) {
            if(groupValue != null)
                groupValue.UnregisterToggle(this);
            if(setMemberValue)
                groupValue = newGroup;
            if(newGroup != null && IsActive()) {
                newGroup.RegisterToggle(this);
                if(isOnValue)
                    newGroup.NotifyToggleOn(this);
            }
        }

        protected override void OnEnable() { SetToggleGroup(groupValue, false); }
        protected override void OnDisable() { SetToggleGroup(null, false); }

        internal void Set(bool value, bool sendCallback) {
            if(isOnValue == value)
                return;
            isOnValue = value;
            // Unlike Unity, the group itself is not checked for being active and enabled. Its
            // other members are switched off with their listeners called even when sendCallback is
            // false, where Unity passes sendCallback on.
            if(groupValue != null && IsActive() && (isOnValue || (!groupValue.AnyTogglesOn() && !groupValue.allowSwitchOff))) {
                isOnValue = true;
                groupValue.NotifyToggleOn(this);
            }
            if(sendCallback)
                onValueChanged.Invoke(isOnValue);
        }

        void Flip() {
            if(IsActive() && IsInteractable())
                isOn = !isOn;
        }
        public virtual void OnPointerClick(PointerEventData eventData) { Flip(); }
        public virtual void OnSubmit(BaseEventData eventData) { Flip(); }
    }

    public class ToggleGroup : UIBehaviour {
        readonly List<Toggle> toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        // The members register themselves when enabled, so a copy starts with none.
        internal override void CopyFrom(Object original) { toggles.Clear(); }

        public void RegisterToggle(Toggle toggle) {
            if(!toggles.Contains(toggle))
                toggles.Add(toggle);
        }
        public void UnregisterToggle(Toggle toggle) { toggles.Remove(toggle); }

        // Turns the other members off, calling their listeners.
        public void NotifyToggleOn(Toggle toggle) {
            foreach(Toggle t in toggles.ToArray())
                if(t != toggle)
                    t.isOn = false;
        }
        public bool AnyTogglesOn() { return toggles.Exists(t => t.isOn); }
    }

    // value stays within minValue..maxValue; a change calls onValueChanged.
    public class Slider : Selectable {
        [System.Serializable]
        public class SliderEvent : UnityEvent<float> { }

        float minValueField;
        float maxValueField = 1f;
        float valueField;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        internal override void CopyFrom(Object original) { onValueChanged = new SliderEvent(); }

        public float minValue {
            get { return minValueField; }
            set {
                if(minValueField == value)
                    return;
                minValueField = value;
                Set(valueField);
            }
        }
        public float maxValue {
            get { return maxValueField; }
            set {
                if(maxValueField == value)
                    return;
                maxValueField = value;
                Set(valueField);
            }
        }

        public float value { get { return valueField; } set { Set(value); } }

        public float normalizedValue {
            get { return Mathf.Approximately(minValueField, maxValueField) ? 0f : Mathf.Clamp01((valueField - minValueField) / (maxValueField - minValueField)); }
            set { this.value = Mathf.Lerp(minValueField, maxValueField, value); }
        }

        void Set(float input) {
            float newValue = minValueField < maxValueField ? Mathf.Clamp(input, minValueField, maxValueField) : Mathf.Clamp(input, maxValueField, minValueField);
            if(valueField == newValue)
                return;
            valueField = newValue;
            onValueChanged.Invoke(newValue);
        }
    }

    // Keeps the scroll position it is given; nothing moves.
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
        public RectTransform content { get; set; }
        public float horizontalNormalizedPosition { get; set; }
        public float verticalNormalizedPosition { get; set; }

        public void StopMovement() { }

        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }

    public class InputField : Selectable {
        string textValue = "";

        /// <summary>
        /// Setting only stores the text, with null kept as empty. Unity's InputField also applies
        /// its character limit and content type and calls onValueChanged.
        /// </summary>
        public string text { get { return textValue; } set { textValue = value ?? ""; } }
    }
}
