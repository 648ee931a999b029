/*
 * Destroys its object once the particle system and its children are no longer alive, or when
 * disabled if asked to.
 */
using UnityEngine;

namespace Obbenor.Game.Unity
{
    public class ParticleAutoDestroyer : MonoBehaviour
    {
        public ParticleSystem particle;
        public bool DestroyOnDisable;

        void OnDisable()
        {
            if (DestroyOnDisable) Destroy(gameObject);
        }

        void Update()
        {
            if(!particle.IsAlive(true)) Destroy(gameObject);
        }
    }
}
