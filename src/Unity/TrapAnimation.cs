/*
 * Public hooks for a trap: spawn debris or a special effect at the trap's position with no
 * rotation and no parent, skipping unassigned prefabs, or deactivate the trap object.
 */
using UnityEngine;

namespace Obbenor.Game.Unity
{
    public class TrapAnimation : MonoBehaviour
    {
        public GameObject DebrisPrefab;
        public GameObject SpecialVFX;
         
        public void DoSpawnDebris()
        {
            if (DebrisPrefab != null)
                Instantiate(DebrisPrefab, transform.position, Quaternion.identity);
        }

        public void DoSpawnSpecialVFX()
        {
            if (SpecialVFX != null)
                Instantiate(SpecialVFX, transform.position, Quaternion.identity);
        }

        public void DoHide()
        {
            gameObject.SetActive(false);
        }
    }
}
