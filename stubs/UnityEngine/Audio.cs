// Stand-in for UnityEngine's audio: plain. Sources keep their clip and settings; nothing plays.
namespace UnityEngine {
    public class AudioClip : Object {
        public bool preloadAudioData { get; set; } = true;
        public bool LoadAudioData() { return true; }
        public bool UnloadAudioData() { return true; }
    }

    public class AudioSource : Behaviour {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        /// <summary>
        /// Always false, even after Play, unlike Unity, where a playing clip makes it true.
        /// </summary>
        public bool isPlaying { get { return false; } }
        public float time { get; set; }
        public void Play() { }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() { }
    }
}
