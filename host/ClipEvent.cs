// Stands in for an absent animation clip's event: when the clip's Animator is triggered, the clip
// runs its length and then its event is called, as the clip's event would be.
using System;
using UnityEngine;

namespace Obbenor.Host
{
    public class ClipEvent : MonoBehaviour
    {
        public Animator Animator;
        public string Trigger;
        public float Seconds;
        public Action Event;

        private bool playing;
        private float startTime;

        public static void Add(Animator animator, string trigger, float seconds, Action clipEvent)
        {
            ClipEvent added = animator.gameObject.AddComponent<ClipEvent>();
            added.Animator = animator;
            added.Trigger = trigger;
            added.Seconds = seconds;
            added.Event = clipEvent;
        }

        private void Update()
        {
            if (Animator.GetBool(Trigger))
            {
                Animator.ResetTrigger(Trigger);
                playing = true;
                startTime = Time.time;
            }
            if (playing && Time.time - startTime >= Seconds)
            {
                playing = false;
                Event();
            }
        }
    }
}
