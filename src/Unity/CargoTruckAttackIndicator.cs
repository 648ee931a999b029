/*
 * Only holds scalers for a west and a south indicator and adds no behaviour of its own.
 */
using UnityEngine;

namespace Obbenor.Game.Unity
{
    public class CargoTruckAttackIndicator : MonoBehaviour
    {
        public AnimBasedScaler WestIndicatorScaler;
        public AnimBasedScaler SouthIndicatorScaler;
    }
}
