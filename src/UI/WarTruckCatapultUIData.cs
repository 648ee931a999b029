using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;

namespace Obbenor.Game.UI
{
  /// <summary>
  /// WarTruckCatapultUIData
  /// inherit from WarTruckAbilityUIData
  /// </summary>
  public class WarTruckCatapultUIData : WarTruckAbilityUIData
  {
    #region Constructor

    /// <param name="abilityData">
    /// AbilityData of warTruck
    /// <see cref="Obbenor.Game.Data.WarTruckAbilityData"/>
    /// </param>
    public WarTruckCatapultUIData(WarTruckAbilityData abilityData) : base(abilityData)
    {
    }

    #endregion Constructor

    #region Properties

    #region Public

    /// <summary>
    /// GetUpdatableData method for War Truck Catapult
    /// since War Truck Catapult didn't support Amount Processing, so we
    /// will just return the same as GetCapacityData
    /// </summary>
    /// <returns>
    /// Float that same as MaxZombies (War Truck Catapult didn't support Amount Processing)
    /// </returns>
    public override float GetUpdatableData()
    {
      // MaxZombies doubles as the updatable value, converted from int to float.
      return Data.MaxZombies;
    }

    /// <summary>
    /// Method to get capacity from War Truck Catapult
    /// </summary>
    /// <returns>
    /// Int that represent to war truck deploy zombie amount
    /// </returns>
    public override int GetCapacityData()
    {
      // Same source as GetUpdatableData, so both always match.
      return Data.MaxZombies;
    }

    /// <summary>
    /// War Truck Catapult has no radius ability, so we will return zero.
    /// </summary>
    /// <returns>
    /// Float zero
    /// </returns>
    public override float GetRadiusData()
    {
      return default(float);
    }

    /// <summary>
    /// War Truck Catapult has no first special ability, so we will return zero.
    /// </summary>
    /// <returns>
    /// Float zero
    /// </returns>
    public override float GetFirstSpecialAbilityData()
    {
      return default(float);
    }

    /// <summary>
    /// War Truck Catapult has no second special ability, so we will return zero.
    /// </summary>
    /// <returns>
    /// Float zero
    /// </returns>
    public override float GetSecondSpecialAbilityData()
    {
      return default(float);
    }

    /// <summary>
    /// Method to get name of updatable ability value
    /// </summary>
    /// <returns>
    /// Null
    /// </returns>
    public override string GetUpdatableDataName()
    {
      // Name and updatable text are null. The count is shown only through the capacity text.
      return default(string);
    }

    /// <summary>
    /// War Truck Catapult has no updatable data string, so we will return null.
    /// </summary>
    /// <returns>
    /// Null
    /// </returns>
    public override string GetUpdatableDataToString()
    {
      return default(string);
    }

    /// <summary>
    /// Method to get War Truck Catapult capacity and return as a string value
    /// </summary>
    /// <returns>
    /// String value that represent to MaxZombies
    /// </returns>
    public override string GetCapacityDataToString()
    {
      // "{0:n0}" rounds to a whole number with group separators from the current culture, so 1200
      // gives "1,200".
      return string.Format(NormalValueDescription, GetCapacityData());
    }

    /// <summary>
    /// War Truck Catapult has no radius ability, so we will return null.
    /// </summary>
    /// <returns>
    /// Null
    /// </returns>
    public override string GetRadiusDataToString()
    {
      return default(string);
    }

    /// <summary>
    /// War Truck Catapult has no first special ability, so we will return null.
    /// </summary>
    /// <returns>
    /// Null
    /// </returns>
    public override string GetFirstSpecialAbilityDataToString()
    {
      return default(string);
    }

    /// <summary>
    /// War Truck Catapult has no second special ability, so we will return null.
    /// </summary>
    /// <returns>
    /// Null
    /// </returns>
    public override string GetSecondSpecialAbilityDataToString()
    {
      return default(string);
    }

    /// <summary>
    /// GetSubAbilityData method use to get additional sub ability data
    /// </summary>
    /// <returns>
    /// Float value which can be anything such as speed multiplier
    /// </returns>
    public override float GetSubAbilityData()
    {
      // Requires a SubAbilityName on the ability data. Without one, SubData is null and this
      // throws NullReferenceException.
      return SubData.TruckMovementSpeedRate;
    }

    /// <summary>
    /// GetSubAbilityDataToString method use to get additional sub ability data as a string format
    /// </summary>
    /// <returns>
    /// String value which can be anything such as speed multiplier
    /// </returns>
    public override string GetSubAbilityDataToString()
    {
      // The speed format keeps at most one decimal and wraps it in a rich-text color tag, so 1.5
      // gives "x1.5" and 2 gives "x2".
      return string.Format(SpeedValueDescription, GetSubAbilityData());
    }

    #endregion Public

    #endregion Properties
  }
}
