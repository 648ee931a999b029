/*
 * Groups a list of cargo-versus-wall entries with one set of ramming settings. Each entry has Min
 * and Max bounds, a spawn distance, a daze time and walk-speed and reload percentages. The ramming
 * data holds a max speed, a distance before speeding up, multipliers for before and after, and an
 * acceleration flag.
 */
namespace Obbenor.Game.Data
{
	using System.Collections.Generic;

    public class CargoVersusWallListComponent : StaticDataComponent
    {
        public List<CargoVersusWallData> CargoVersusWallInformation;
        public RammingData RammingDataInformation;
    }

    [System.Serializable]
    public class CargoVersusWallData
    {
        public float Min;
        public float Max;
        public float FarDistanceFromSpawnPoint;
        public float DazeTime;
        public float WalkSpeedPercentage;
        public float ReloadTimePercentage;
    }

    [System.Serializable]
    public class RammingData
    {
        public float MaxSpeed;
        public float MetersBeforeSpeedUp;
        public float SpeedMultiplierBefore;
        public float SpeedMultiplierAfter;
        public bool Acceleration;
    }
}
