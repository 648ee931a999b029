/*
 * Registers the home-site indicator prefabs with the shared UI pool under their component types,
 * so GetObject<T> can create and reuse them, and exposes each type's pooled list to callers that
 * walk it.
 */
using System.Collections.Generic;
using UnityEngine;
using Obbenor.Game.IOC;

namespace Obbenor.Game.UI
{
    public class HomeSitePoolManager : UIPoolManager
    {        
        public GameObject BuildingBasicIndicatorPrefab;
        public GameObject QuickButtonIndicatorPrefab;
        public GameObject BuildingChangePreviewUIPrefab;
        public GameObject HealthIndicatorPrefab;
        public GameObject CargoTruckIndicatorPrefab;

        protected override void Initialize()
        {
            this.AddPoolPrefab(typeof(BuildingBasicIndicatorUI), this.BuildingBasicIndicatorPrefab);
            this.AddPoolPrefab(typeof(QuickButtonIndicatorUI), this.QuickButtonIndicatorPrefab);
            this.AddPoolPrefab(typeof(BuildingChangePreviewUI), this.BuildingChangePreviewUIPrefab);
            this.AddPoolPrefab(typeof(HealthIndicator), this.HealthIndicatorPrefab);
            this.AddPoolPrefab(typeof(CargoTruckIndicatorUI), this.CargoTruckIndicatorPrefab);
        }

        /// <summary>
        /// Returns null until the first GetObject for that type has created a pooled instance; the
        /// list returned is the live one that the pool and its cleaner modify.
        /// </summary>
        public List<IUIPool> GetPoolList(System.Type type)
        {
            return TryGetPoolList(type);
        }
    }
}
