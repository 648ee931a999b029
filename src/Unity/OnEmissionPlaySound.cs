/*
 * Plays a sound effect on a repeating timer while the world engine is not finished. The interval
 * is the particle system's constant emission rate, read once at start, times Multiplier; a rate of
 * 2 with a multiplier of 0.5 gives one sound per second. The timer starts at zero, so the first
 * sound plays on the first Update.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.World;
using UnityEngine;

namespace Obbenor.Game.Unity
{
    /// <summary>
    /// Play Spawn Sound Effect
    /// </summary>
    public class OnEmissionPlaySound : MonoBehaviour
    {
        public ParticleSystem BaseParticleSystem;
        public AudioDataType AudioType;
        public float Multiplier;
        private float rateConstant;
        private float timer;

        private static Obbenor.Game.IOC.Context context { get { return Obbenor.Game.IOC.MainContext.Instance; } }
        private AudioManager audioManager { get { return context.GetInstance<AudioManager>(); } }
        private WorldEngine worldEngine { get { return context.GetInstance<WorldEngine>(); } }

        void Start()
        {
            rateConstant = BaseParticleSystem.emission.rateOverTime.constant;
        }

        void Update()
        {
            if (worldEngine.GameState == WorldEngine.EngineState.Finished) return;
            timer -= Time.deltaTime;
            if (timer <= 0)
            {
                timer = rateConstant * Multiplier;
                audioManager.Play(CustomAudioSource.Type.Effect, AudioType, gameObject.name);
            }
        }
    }
}
