/*
 * Keeps a catapult projectile's shadow on the ground under it and scales the shadow by the number
 * of zombies carried. Initialize sets the scale, and Update moves the shadow every frame.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Obbenor.Game.Unity
{
    public class WarTruckCatapultProjectile : MonoBehaviour
    {
        [System.Serializable]
        public class CatapultShadowScaleElement
        {
            public int Count;
            public float ScaleRate;
        }

        public Transform ProjectileTransform;
        public Transform CatapultShadowTransform;
        
        public Vector3 CatapultShadowBaseScale;
        public List<CatapultShadowScaleElement> ScaleInfoList;

        public float CatapultShadowHeight;
        public Vector3 CatapultShadowRotation;

        public void Initialize(int zombieCount)
        {
            SetShadow(zombieCount);
        }

        /// <summary>
        /// Takes the first entry whose Count is at least zombieCount, or else the last entry. With
        /// counts 1, 3 and 5, four zombies use 5 and seven zombies also use 5. An empty list leaves
        /// the scale unchanged.
        /// </summary>
        private void SetShadow(int zombieCount)
        {
            CatapultShadowScaleElement scaleElement = null;

            for (int i = 0, length = ScaleInfoList.Count; i < length; i++)
            {
                if (zombieCount <= ScaleInfoList[i].Count)
                {
                    scaleElement = ScaleInfoList[i];
                    break;
                }
                else if (i == length - 1)
                {
                    scaleElement = ScaleInfoList[i];
                }
            }

            if (scaleElement == null)
            {
                return;
            }

            CatapultShadowTransform.localScale = CatapultShadowBaseScale * scaleElement.ScaleRate;
        }

        private void Update()
        {
            if(CatapultShadowTransform != null && ProjectileTransform != null)
            {
                Vector3 shadowPosition = CatapultShadowTransform.position;
                shadowPosition.x = ProjectileTransform.position.x;
                shadowPosition.z = ProjectileTransform.position.z;
                // Only x and z follow the projectile; the height and rotation are fixed, so the
                // shadow stays flat.
                shadowPosition.y = CatapultShadowHeight;
                CatapultShadowTransform.position = shadowPosition;
                CatapultShadowTransform.rotation = Quaternion.Euler(CatapultShadowRotation);
            }
        }
    }
}
