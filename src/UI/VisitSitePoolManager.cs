/*
 * Registers only the cargo truck indicator prefab with the shared UI pool for the visit site.
 */
using UnityEngine;

namespace Obbenor.Game.UI
{
    public class VisitSitePoolManager : UIPoolManager
    {
        public GameObject CargoTruckIndicatorPrefab;

        protected override void Initialize()
        {            
            this.AddPoolPrefab(typeof(CargoTruckIndicatorUI), this.CargoTruckIndicatorPrefab);
        }
    }
}
