using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using UnityEngine;

namespace Obbenor.Game.Unity
{
    /// <summary>
    /// Plays a worker's hammer sounds from the hammer-strike event of its work animation: the
    /// sounds of the list in turn, one a strike, from the cargo-truck list while the worker builds
    /// a truck. Resetting the count starts the list again from its first sound.
    /// </summary>
    public class WorkerEventHandler : MonoBehaviour
    {
        public AudioDataType[] HammerSounds;
        public AudioDataType[] CargoHammerSounds;

        private bool buildingCargo;
        private int hammerCount;

        private static Context context { get { return MainContext.Instance; } }
        private AudioManager audioManager { get { return context.GetInstance<AudioManager>(); } }

        public void SwitchToBuildingCargoEffect(bool buildingCargo)
        {
            this.buildingCargo = buildingCargo;
            hammerCount = 0;
        }

        public void ResetHammerCount()
        {
            hammerCount = 0;
        }

        /// <summary>
        /// Animation event at each hammer strike.
        /// </summary>
        public void OnHammerStrike()
        {
            AudioDataType[] sounds = buildingCargo ? CargoHammerSounds : HammerSounds;
            if (sounds.Length == 0)
            {
                return;
            }

            audioManager.PlayOneShot(CustomAudioSource.Type.Effect, sounds[hammerCount % sounds.Length]);
            hammerCount++;
        }
    }
}
