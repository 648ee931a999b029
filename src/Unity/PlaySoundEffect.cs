using Obbenor.Game.IOC;
using Obbenor.Game.Core;
using Obbenor.Game.Data;

namespace Obbenor.Game.Unity {
	
	/// <summary>
	/// This script basically make use of AudioManager global helper to play certain sound effect
	/// </summary>
	public class PlaySoundEffect : UnityEngine.MonoBehaviour {

        /// <summary>
        /// The context is looked up on every access, so nothing is cached between calls to this
        /// component.
        /// </summary>
        protected static Context context { get { return MainContext.Instance; } }

        protected AudioManager audioManager { get { return context.GetInstance<AudioManager>(); } }

        /// <summary>
        /// Play one shot audio according to audio data type
        /// </summary>
		public void PlaySound(AudioDataType audioDataType)
        {
            // Plays at volume 1 and passes an empty string as the object id.
            this.audioManager.PlayOneShot(CustomAudioSource.Type.Effect, audioDataType, 1, string.Empty);
        }

	}

}
