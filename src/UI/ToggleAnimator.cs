/*
 * Drives an Animator's Normal, Pressed, Highlighted and Toggled triggers from pointer events and
 * from the toggle's on/off state. The pointer handlers record whether the pointer is held, and
 * OnToggle records whether the toggle is on; hover and exit are ignored while it is on. Every
 * trigger goes through SetTriggerAnimation, which forces Normal whenever the Toggle is not
 * interactable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Obbenor.Game.IOC;
using Obbenor.Game.Data;

namespace Obbenor.Game.UI
{
    public class ToggleAnimator : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public Animator Animator;
        public Toggle Toggle;

        private bool isClicked = false;
        private bool isToggled = false;
        /// <summary>
        /// Last trigger sent; OnPointerUp reads it so it does not resend Toggled.
        /// </summary>
        private string currentAnimation = NormalTrigger;

        private const string NormalTrigger = "Normal";
        private const string PressedTrigger = "Pressed";
        private const string HighlightedTrigger = "Highlighted";
        private const string ToggledTrigger = "Toggled";

        private void Awake()
        {
            Animator.SetTrigger(NormalTrigger);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            isClicked = true;
            SetTriggerAnimation(PressedTrigger);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            isClicked = false;

            // Releasing over a toggle that is on restores Toggled, replacing the Pressed state set
            // on pointer down.
            if (isToggled)
            {
                if (currentAnimation != ToggledTrigger)
                {
                    SetTriggerAnimation(ToggledTrigger);
                }

                return;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!isToggled)
            {
                if (!isClicked)
                {
                    SetTriggerAnimation(HighlightedTrigger);
                }
                else
                {
                    SetTriggerAnimation(PressedTrigger);
                }
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!isToggled)
            {
                SetTriggerAnimation(NormalTrigger);
            }
        }

        private void SetTriggerAnimation(string triggerName)
        {
            // A non-interactable toggle always shows Normal, whatever was asked for, and records
            // Normal as current.
            if (Toggle.interactable)
            {
                currentAnimation = triggerName;
                Animator.SetTrigger(triggerName);
                // Advances the animator by 0.05 seconds at once, so the transition starts now
                // rather than on the next frame's update.
                Animator.Update(.05f);
            }
            else
            {
                currentAnimation = NormalTrigger;
                Animator.SetTrigger(NormalTrigger);
                Animator.Update(.05f);
            }
        }

        public void OnToggle(bool value)
        {
            isToggled = value;
            if (!value)
            {
                SetTriggerAnimation(NormalTrigger);
                return;
            }
            
            SetTriggerAnimation(ToggledTrigger);
        }
    }
}
