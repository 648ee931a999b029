/*
 * Holds inspector references to a weapon's fire point and an object to hide.
 */
using UnityEngine;

namespace Obbenor.Game.Unity
{
    public class WeaponFirePosition : MonoBehaviour
    {
        public Transform WeaponFireTranform;
        public GameObject ObjectToHideOnConstruction;
    }
}
