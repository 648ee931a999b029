/*
 * Serializable description of one cargo truck and its passengers, with a copy constructor that
 * duplicates all four fields.
 */
using System;

namespace Obbenor.Game.Data
{
    [Serializable]
    public class CargoTruckUserData
    {
        public string Id;
        public string TruckName;
        public string PassengerType;
        public int PassengerCount;

        public CargoTruckUserData()
        {
            
        }

        /// <summary>
        /// Copies field by field into a separate record; other must not be null.
        /// </summary>
        public CargoTruckUserData(CargoTruckUserData other)
        {
            this.Id = other.Id;
            this.TruckName = other.TruckName;
            this.PassengerType = other.PassengerType;
            this.PassengerCount = other.PassengerCount;
        }
    }
}
