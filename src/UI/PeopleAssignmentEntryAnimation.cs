/*
 * Plays press and release animations for a PeopleAssignmentEntry from pointer events, picking the
 * animator from the entry's state: the plus button for a paid slot, the empty-slot animator for
 * empty or unclickable slots, and the people animator for an occupied one. isClicked remembers a
 * held pointer, so leaving and re-entering the slot while held shows the press again. Each trigger
 * is applied with an immediate animator update.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Obbenor.Game.IOC;

namespace Obbenor.Game.UI
{
    public class PeopleAssignmentEntryAnimation : MonoBehaviour
    {
        // Components
        public PeopleAssignmentEntry PeopleAssignmentEntry;
        public Animator EmptySlotAnimator;
        public Animator PeopleSlotAnimator;
        public Animator PlusButtonAnimator;

        private bool isClicked;

        private const string PressedTrigger = "Pressed";
        private const string NormalTrigger = "Normal";

        // Properties
        private static Context context { get { return MainContext.Instance; } }
        private PeopleManagementManager peopleManagementManager { get { return context.GetInstance<PeopleManagementManager>(true); } }

        // SndEvt / Event Trigger types: https://docs.unity3d.com/ScriptReference/EventSystems.EventTriggerType.html
        public void OnPointerDown(BaseEventData eventData)
        {
            var pointerEventData = eventData as PointerEventData;
            isClicked = true;

            // No press look starts during a drag or on an unclickable slot, though isClicked is
            // still set.
            if (!pointerEventData.dragging && PeopleAssignmentEntry.SlotButtonClickable)
            {
                PlayButtonAnimation(PressedTrigger);
            }
        }

        // SndEvt / Event Trigger types: https://docs.unity3d.com/ScriptReference/EventSystems.EventTriggerType.html
        public void OnPointerUp(BaseEventData eventData)
        {
            isClicked = false;
            PlayButtonAnimation(NormalTrigger);
        }

        // SndEvt / Event Trigger types: https://docs.unity3d.com/ScriptReference/EventSystems.EventTriggerType.html
        public void OnPointerEnter(BaseEventData eventData)
        {
            // While the people management screen is open, entering never shows the press, even
            // with the pointer held.
            if (peopleManagementManager != null && peopleManagementManager.IsOpened())
            {
                PlayButtonAnimation(NormalTrigger);
            }
            else if(isClicked && PeopleAssignmentEntry.SlotButtonClickable)
            {
                PlayButtonAnimation(PressedTrigger);
            }
        }

        // SndEvt / Event Trigger types: https://docs.unity3d.com/ScriptReference/EventSystems.EventTriggerType.html
        public void OnPointerExit(BaseEventData eventData)
        {
            PlayButtonAnimation(NormalTrigger);
        }

        private void PlayButtonAnimation(string triggerName)
        {
            // PayCost is checked first, so a buy-more slot animates its plus button even though it
            // is locked. An unclickable slot is forced back to Normal whatever trigger was asked
            // for.
            if (PeopleAssignmentEntry.PayCost)
            {
                SetTriggerAnimation(PlusButtonAnimator, triggerName);
            }
            else if (!PeopleAssignmentEntry.SlotButtonClickable)
            {
                SetTriggerAnimation(EmptySlotAnimator, NormalTrigger);
            }
            else
            {
                if (PeopleAssignmentEntry.IsEmptyEntry())
                {
                    SetTriggerAnimation(EmptySlotAnimator, triggerName);
                }
                else
                {
                    SetTriggerAnimation(PeopleSlotAnimator, triggerName);
                }
            }
        }

        private void SetTriggerAnimation(Animator animator, string triggerName)
        {
            animator.SetTrigger(triggerName);
            // Advances the animator by 0.05 seconds right away so the new trigger takes effect
            // without waiting for the next regular animator update.
            animator.Update(0.05f);
        }
    }
}
