using Obbenor.Game.Core;
using Obbenor.Game.IOC;
using UnityEngine;

namespace Obbenor.Game.Unity
{
    /// <summary>
    /// One pooled engine audio source with the sound type, owner id and clip name it plays for.
    /// A playing source that is stopped records its position with the AudioManager, so the clip
    /// can later resume from there.
    /// </summary>
    public class CustomAudioSource
    {
        public enum Type
        {
            None,
            BGM,
            Effect
        }

        public AudioSource audioSource;

        public Type SoundType;
        public string Id;
        public string ClipName;

        private static Context context { get { return MainContext.Instance; } }
        private AudioManager audioManager { get { return context.GetInstance<AudioManager>(); } }

        public AudioClip clip
        {
            get { return audioSource.clip; }
            set { audioSource.clip = value; }
        }

        public bool loop
        {
            get { return audioSource.loop; }
            set { audioSource.loop = value; }
        }

        public bool mute
        {
            get { return audioSource.mute; }
            set { audioSource.mute = value; }
        }

        public float volume
        {
            get { return audioSource.volume; }
            set { audioSource.volume = value; }
        }

        public bool IsPlaying
        {
            get { return audioSource.isPlaying; }
        }

        /// <summary>
        /// From the previous position, the clip starts where it was last stopped, or from the
        /// beginning when no position was recorded.
        /// </summary>
        public void Play(bool fromPreviousPosition)
        {
            audioSource.time = fromPreviousPosition ? audioManager.PopRecordedTime(ClipName) : 0f;
            audioSource.Play();
        }

        public void PlayAtTime(float timePoint)
        {
            audioSource.time = timePoint;
            audioSource.Play();
        }

        public void PlayOneShot(AudioClip oneShotClip, float volumeScale)
        {
            audioSource.PlayOneShot(oneShotClip, volumeScale);
        }

        public void Stop()
        {
            if (audioSource.isPlaying)
            {
                audioManager.RecordPausedTime(ClipName, audioSource.time);
            }

            audioSource.Stop();
        }
    }
}
