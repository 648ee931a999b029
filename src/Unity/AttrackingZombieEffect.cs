/*
 * Spawns the effect prefab under parentTransform and destroys it once a countdown of
 * attractionTime seconds runs out; StopAttrackingEffect zeroes the countdown so the coroutine ends
 * on its next frame. Every play starts its own coroutine, but all of them share leftEffectTime, so
 * a new play also extends any earlier effect and a stop ends them all.
 */
using System.Collections;
using UnityEngine;

namespace Obbenor.Game.Unity
{
    public class AttrackingZombieEffect : MonoBehaviour
    {
        public GameObject EffectPrefab;
        public Transform parentTransform;
        private float leftEffectTime;
        
        public void PlayAttrackingEffect(float attractionTime)
        {
            StartCoroutine(PlayEffect(attractionTime));
        }

        public void StopAttrackingEffect()
        {
            leftEffectTime = 0;
        }
        
        private IEnumerator PlayEffect(float attractionTime)
        {
            var effectObject = GameObject.Instantiate(EffectPrefab);
            effectObject.transform.SetParent(parentTransform);
            effectObject.transform.localPosition = Vector3.zero;
            leftEffectTime = attractionTime;

            while (leftEffectTime > 0)
            {
                leftEffectTime -= Time.deltaTime;
                yield return null;
            }
            
            Destroy(effectObject);
        }
    }
}
