using System.Collections.Generic;
using Obbenor.Game.World;
using UnityEngine;

namespace Obbenor.Game.Unity
{
    /// <summary>
    /// Spawns and tracks the visual effects of one object by type. Prefabs come from the object's
    /// own list first, then from the scene's PrefabModel. Persistent effects are kept by a stop of
    /// all effects that is not forced; stopping an effect lets its particles fade out unless it is
    /// stopped immediately.
    /// </summary>
    public class EffectHandler : MonoBehaviour
    {
        public List<EffectPrefab> Prefabs = new List<EffectPrefab>();

        private string ownerId;

        private Dictionary<Effects, List<GameObject>> activeEffects = new Dictionary<Effects, List<GameObject>>();
        private List<GameObject> persistentEffects = new List<GameObject>();

        /// <summary>
        /// Set for handlers made by CreateNewEffect, which remove themselves once their effects
        /// are gone.
        /// </summary>
        private bool destroyWhenEmpty;

        public void Initialize(WorldObject worldObject)
        {
            Initialize(worldObject.Id);
        }

        /// <summary>
        /// A handler taken over by another owner drops the effects of the previous one.
        /// </summary>
        public void Initialize(string ownerId)
        {
            if (this.ownerId != null && this.ownerId != ownerId)
            {
                StopAllEffects(true, true);
            }

            this.ownerId = ownerId;
        }

        /// <summary>
        /// The on/off form used for status effects: on adds one persistent instance unless one is
        /// present, off stops every effect of the type.
        /// </summary>
        public void AddEffect(Effects effect, bool active, bool useEffectSocket)
        {
            if (active)
            {
                AddEffect(effect, useEffectSocket, false, true, false, true);
            }
            else
            {
                StopEffectsByType(effect);
            }
        }

        public void AddEffect(Effects effect, bool useEffectSocket = false, bool useNullParent = false, bool allowOnlySingleInstance = false, bool tryDestroyPresentEffect = false, bool persistent = false, int variantIndex = 0)
        {
            AddEffect(effect, useEffectSocket, useNullParent, allowOnlySingleInstance, tryDestroyPresentEffect, -1f, persistent, variantIndex);
        }

        /// <summary>
        /// variantIndex picks among the prefabs listed for the type, in list order. With
        /// useNullParent the effect stays where it appeared instead of following this object. A
        /// positive duration destroys the effect after that many seconds.
        /// </summary>
        public void AddEffect(Effects effect, bool useEffectSocket, bool useNullParent, bool allowOnlySingleInstance, bool tryDestroyPresentEffect, float duration, bool persistent, int variantIndex)
        {
            GameObject prefab = GetPrefab(effect, variantIndex);
            if (prefab == null)
            {
                return;
            }

            if (tryDestroyPresentEffect)
            {
                StopEffects(effect, true);
            }
            else if (allowOnlySingleInstance && IsEffectPresent(effect))
            {
                return;
            }

            Transform parent = transform;
            if (useEffectSocket)
            {
                // The model's EffectSocket marks where such effects appear; without one they
                // appear on this object.
                EffectSocket effectSocket = GetComponentInChildren<EffectSocket>();
                if (effectSocket != null)
                {
                    parent = effectSocket.transform;
                }
            }

            GameObject effectObject = useNullParent
                ? Instantiate(prefab, parent.position, parent.rotation * prefab.transform.localRotation)
                : Instantiate(prefab, parent.position, parent.rotation * prefab.transform.localRotation, parent);

            Track(effect, effectObject, persistent);

            if (duration > 0f)
            {
                Destroy(effectObject, duration);
            }
        }

        /// <summary>
        /// Adds the effect beside this object, under its parent, so it is not moved or hidden with
        /// this object's animation.
        /// </summary>
        public void AddAnimationEffectAtParent(Effects effect)
        {
            GameObject prefab = GetPrefab(effect, 0);
            if (prefab == null)
            {
                return;
            }

            Transform parent = transform.parent != null ? transform.parent : transform;
            GameObject effectObject = Instantiate(prefab, transform.position, transform.rotation * prefab.transform.localRotation, parent);

            Track(effect, effectObject, false);
        }

        public bool IsEffectPresent(Effects effect)
        {
            return GetEffects(effect).Count > 0;
        }

        public void StopEffectsByType(Effects effect)
        {
            StopEffects(effect, false);
        }

        /// <summary>
        /// Without force, persistent effects keep playing.
        /// </summary>
        public void StopAllEffects(bool force, bool stopImmediately)
        {
            List<Effects> effectTypes = new List<Effects>(activeEffects.Keys);
            for (int i = 0; i < effectTypes.Count; i++)
            {
                List<GameObject> effectObjects = GetEffects(effectTypes[i]);
                for (int j = effectObjects.Count - 1; j >= 0; j--)
                {
                    if (force || !persistentEffects.Contains(effectObjects[j]))
                    {
                        StopEffect(effectObjects[j], stopImmediately);
                        Untrack(effectTypes[i], effectObjects[j]);
                    }
                }
            }
        }

        /// <summary>
        /// Lets the effects of the type fade out and be destroyed after destroyTime seconds.
        /// </summary>
        public void SetUpdateEffect(Effects effect, float destroyTime)
        {
            List<GameObject> effectObjects = GetEffects(effect);
            for (int i = 0; i < effectObjects.Count; i++)
            {
                StopParticles(effectObjects[i]);
                Destroy(effectObjects[i], destroyTime);
            }
        }

        /// <summary>
        /// Makes a handler object at the position that shows one effect from the given prefab.
        /// </summary>
        public static EffectHandler CreateNewEffect(Effects effect, GameObject prefab, Vector3 position, Quaternion rotation)
        {
            GameObject handlerObject = new GameObject(effect.ToString());
            handlerObject.transform.position = position;
            handlerObject.transform.rotation = rotation;

            EffectHandler effectHandler = handlerObject.AddComponent<EffectHandler>();
            effectHandler.destroyWhenEmpty = true;
            effectHandler.Prefabs.Add(new EffectPrefab { type = effect, prefab = prefab });
            effectHandler.AddEffect(effect);

            return effectHandler;
        }

        /// <summary>
        /// Null when the scene's PrefabModel has no prefab for the effect.
        /// </summary>
        public static EffectHandler CreateNewEffect(Effects effect, Vector3 position, Quaternion rotation)
        {
            GameObject prefab = GetScenePrefab(effect, 0);
            if (prefab == null)
            {
                return null;
            }

            return CreateNewEffect(effect, prefab, position, rotation);
        }

        /// <summary>
        /// The guessed duration of the scene's prefab for the effect; -1 when there is none.
        /// </summary>
        public static float GetEffectDuration(Effects effect)
        {
            return TryGuessEffectDuration(GetScenePrefab(effect, 0), -1f);
        }

        /// <summary>
        /// The longest duration plus start lifetime among the effect's particle systems, the time
        /// its last particle dies; defaultDuration when it has none.
        /// </summary>
        public static float TryGuessEffectDuration(GameObject effectObject, float defaultDuration)
        {
            if (effectObject == null)
            {
                return defaultDuration;
            }

            ParticleSystem[] particleSystems = effectObject.GetComponentsInChildren<ParticleSystem>(true);
            if (particleSystems.Length == 0)
            {
                return defaultDuration;
            }

            float duration = 0f;
            for (int i = 0; i < particleSystems.Length; i++)
            {
                ParticleSystem.MainModule main = particleSystems[i].main;
                float lifetime = 0f;
                if (main.startLifetime.mode == ParticleSystemCurveMode.Constant)
                {
                    lifetime = main.startLifetime.constant;
                }
                else if (main.startLifetime.mode == ParticleSystemCurveMode.TwoConstants)
                {
                    lifetime = main.startLifetime.constantMax;
                }

                duration = Mathf.Max(duration, main.duration + lifetime);
            }

            return duration;
        }

        private void Update()
        {
            if (!destroyWhenEmpty)
            {
                return;
            }

            foreach (Effects effect in activeEffects.Keys)
            {
                if (GetEffects(effect).Count > 0)
                {
                    return;
                }
            }

            Destroy(gameObject);
        }

        private void Track(Effects effect, GameObject effectObject, bool persistent)
        {
            List<GameObject> effectObjects;
            if (!activeEffects.TryGetValue(effect, out effectObjects))
            {
                effectObjects = new List<GameObject>();
                activeEffects.Add(effect, effectObjects);
            }

            effectObjects.Add(effectObject);
            if (persistent)
            {
                persistentEffects.Add(effectObject);
            }
        }

        private void Untrack(Effects effect, GameObject effectObject)
        {
            activeEffects[effect].Remove(effectObject);
            persistentEffects.Remove(effectObject);
        }

        /// <summary>
        /// The tracked effects of the type that still exist.
        /// </summary>
        private List<GameObject> GetEffects(Effects effect)
        {
            List<GameObject> effectObjects;
            if (!activeEffects.TryGetValue(effect, out effectObjects))
            {
                return new List<GameObject>();
            }

            effectObjects.RemoveAll(effectObject => effectObject == null);
            persistentEffects.RemoveAll(effectObject => effectObject == null);

            return effectObjects;
        }

        private void StopEffects(Effects effect, bool stopImmediately)
        {
            List<GameObject> effectObjects = GetEffects(effect);
            for (int i = effectObjects.Count - 1; i >= 0; i--)
            {
                StopEffect(effectObjects[i], stopImmediately);
                Untrack(effect, effectObjects[i]);
            }
        }

        private static void StopEffect(GameObject effectObject, bool stopImmediately)
        {
            if (stopImmediately)
            {
                Destroy(effectObject);
                return;
            }

            StopParticles(effectObject);
            Destroy(effectObject, TryGuessEffectDuration(effectObject, 0f));
        }

        private static void StopParticles(GameObject effectObject)
        {
            ParticleSystem[] particleSystems = effectObject.GetComponentsInChildren<ParticleSystem>(true);
            for (int i = 0; i < particleSystems.Length; i++)
            {
                particleSystems[i].Stop();
            }
        }

        private GameObject GetPrefab(Effects effect, int variantIndex)
        {
            GameObject prefab = FindPrefab(Prefabs, effect, variantIndex);

            return prefab != null ? prefab : GetScenePrefab(effect, variantIndex);
        }

        private static GameObject GetScenePrefab(Effects effect, int variantIndex)
        {
            PrefabModel prefabModel = FindObjectOfType<PrefabModel>();

            return prefabModel != null ? FindPrefab(prefabModel.effects, effect, variantIndex) : null;
        }

        /// <summary>
        /// The variantIndex-th prefab listed for the type; null when there are fewer.
        /// </summary>
        private static GameObject FindPrefab(List<EffectPrefab> effectPrefabs, Effects effect, int variantIndex)
        {
            int variant = 0;
            for (int i = 0; i < effectPrefabs.Count; i++)
            {
                if (effectPrefabs[i].type == effect)
                {
                    if (variant == variantIndex)
                    {
                        return effectPrefabs[i].prefab;
                    }

                    variant++;
                }
            }

            return null;
        }
    }
}
