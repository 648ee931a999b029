using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using UnityEngine;

namespace Obbenor.Game.Unity
{
    /// <summary>
    /// Shows a cargo truck's load on its model: of the passenger seat objects, the share that the
    /// passengers fill of the truck's capacity is shown. The truck data given is kept, so a copy
    /// keeps showing its passengers after the count in the user data is cleared.
    /// </summary>
    public class CargoTruckPassengerController : MonoBehaviour
    {
        public GameObject[] PassengerSeats;

        private CargoTruckUserData truckData;
        private UserDataModel userData;

        private static Context context { get { return MainContext.Instance; } }
        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(); } }
        private CargoTruckManager cargoTruckManager { get { return context.GetInstance<CargoTruckManager>(); } }

        /// <summary>
        /// The capacity is read from userData, which holds the truck under the same id.
        /// isStartTruck marks the preview of the truck about to be sent into combat; it shows the
        /// same load.
        /// </summary>
        public void SetTruckData(CargoTruckUserData truckData, UserDataModel userData, bool isStartTruck = false)
        {
            this.truckData = truckData;
            this.userData = userData;
        }

        public void Update()
        {
            if (truckData == null)
            {
                return;
            }

            int usedSeats = 0;
            if (!string.IsNullOrEmpty(truckData.PassengerType) && truckData.PassengerCount > 0)
            {
                AttackZombieData zombieData = staticData.GetFirstDataComponent<AttackZombieData>(truckData.PassengerType);
                usedSeats = zombieData.RequiredSeats * truckData.PassengerCount;
            }

            // A part-filled seat object counts as shown, so any passenger shows at least one.
            int capacity = cargoTruckManager.GetTruckCapacity(userData, truckData.Id);
            int shownSeats = capacity > 0 ? Mathf.CeilToInt((float)usedSeats * PassengerSeats.Length / capacity) : 0;
            for (int i = 0; i < PassengerSeats.Length; i++)
            {
                PassengerSeats[i].SetActive(i < shownSeats);
            }
        }
    }
}
