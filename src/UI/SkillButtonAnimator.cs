/*
 * Plays a skill button's animation states by firing Animator triggers. The trigger hashes are
 * computed once per instance. After setting its trigger, each method steps the animator at once so
 * the change shows without waiting for the frame's normal update. Awake starts every button in the
 * WarmUp state.
 */
using UnityEngine;
namespace Obbenor.Game.UI
{
    public class SkillButtonAnimator : MonoBehaviour
    {
        public Animator Animator;

        const string NormalTrigger = "Normal";
        private int normalHash = Animator.StringToHash(NormalTrigger);

        const string WarmUpTrigger = "WarmUp";
        private int warmUpHash = Animator.StringToHash(WarmUpTrigger);

        const string BlinkingTrigger = "Blinking";
        private int blinkingHash = Animator.StringToHash(BlinkingTrigger);

        const string AlarmingTrigger = "Alarming";
        private int alarmingHash = Animator.StringToHash(AlarmingTrigger);

        const string PressedTrigger = "Pressed";
        private int pressedHash = Animator.StringToHash(PressedTrigger);

        const string ExitTrigger = "Exit";
        private int exitHash = Animator.StringToHash(ExitTrigger);

        private void Awake()
        {
            // This replaces any Animator assigned in the inspector, so an Animator must sit on
            // this same GameObject.
            Animator = GetComponent<Animator>();
            Animator.SetTrigger(warmUpHash);
            // A manual step of 0.1 s applies the WarmUp trigger immediately; the other states step
            // 0.05 s.
            Animator.Update(0.1f);
        }

        public void SkillButtonWarmUp()
        {
            Animator.SetTrigger(warmUpHash);
            Animator.Update(0.1f);
        }

        public void SkillButtonNormal()
        {
            Animator.SetTrigger(normalHash);
            Animator.Update(0.05f);
        }

        public void Pressed()
        {
            Animator.SetTrigger(pressedHash);
            Animator.Update(0.05f);
        }

        public void SkillButtonExit()
        {
            Animator.SetTrigger(exitHash);
            Animator.Update(0.05f);
        }

        public void SkillButtonBlinking()
        {
            Animator.SetTrigger(blinkingHash);
            Animator.Update(0.05f);
            // Blinking sets its own trigger, steps, and then fires Alarming in the same call.
            SkillButtonAlarming();
        }

        public void SkillButtonAlarming()
        {
            Animator.SetTrigger(alarmingHash);
            Animator.Update(0.05f);
        }
    }
}
