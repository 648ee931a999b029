using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;

namespace Obbenor.Game.UI
{
  /// <summary>
  /// WarTruckBloodBombUIData inherit from WarTruckAbilityUIData
  /// </summary>
  public class WarTruckBloodBombUIData : WarTruckAbilityUIData
  {
    #region Constructor

    /// <param name="abilityData">
    /// AbilityData of warTruck
    /// <see cref="Obbenor.Game.Data.WarTruckAbilityData"/>
    /// </param>
    public WarTruckBloodBombUIData(WarTruckAbilityData abilityData) : base(abilityData)
    {
    }

    #endregion Constructor

    #region Properties

    #region Public

    /// <summary>
    /// GetUpdatableData method to get blood bomb duration
    /// as a float value
    /// </summary>
    /// <returns>
    /// Float that represent to duration time
    /// </returns>
    public override float GetUpdatableData()
    {
      // Duration feeds both the number and the localized time text.
      return Data.Duration;
    }

    /// <summary>
    /// Method to get capacity from blood bomb.
    /// Since war truck blood bomb didn't support capacity ability, we
    /// will return zero.
    /// </summary>
    /// <returns>
    /// Int zero
    /// </returns>
    public override int GetCapacityData()
    {
      return default(int);
    }

    /// <summary>
    /// GetRadiusData method to get blood bomb radius ability
    /// </summary>
    /// <returns>
    /// Float that represent to area of effect radius
    /// </returns>
    public override float GetRadiusData()
    {
      // Radius is returned as a number, but GetRadiusDataToString gives null, so no radius text is
      // produced.
      return Data.AreaOfEffectRadius;
    }

    /// <summary>
    /// Blood bomb has no first special ability, so we will return zero.
    /// </summary>
    /// <returns>
    /// Float zero
    /// </returns>
    public override float GetFirstSpecialAbilityData()
    {
      return default(float);
    }

    /// <summary>
    /// Blood bomb has no second special ability, so we will return zero.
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
    /// Char text
    /// </returns>
    public override string GetUpdatableDataName()
    {
      // A fixed lowercase string, not passed through localization here.
      return DurationNameDescription;
    }

    /// <summary>
    /// GetUpdatableDataToString method to get Duration as a string format
    /// </summary>
    /// <returns>
    /// String value that represent Duration
    /// </returns>
    public override string GetUpdatableDataToString()
    {
      // The localized text for war_truck_ability_time is used as the format string, with the
      // duration as {0}. The translation must contain {0} for the number to appear.
      return string.Format(localizationManager.GetString(TimeValueDescription), GetUpdatableData());
    }

    /// <summary>
    /// Method to get blood bomb capacity and return as a string value.
    /// Blood bomb capacity always returned default value (null)
    /// </summary>
    /// <returns>
    /// Null
    /// </returns>
    public override string GetCapacityDataToString()
    {
      // Null, because this ability has no capacity.
      return default(string);
    }

    /// <summary>
    /// Blood bomb radius is not displayed as a string, so we will return null.
    /// </summary>
    /// <returns>
    /// Null
    /// </returns>
    public override string GetRadiusDataToString()
    {
      // The radius number exists, but its text slot stays empty.
      return default(string);
    }
    /// <summary>
    /// Blood bomb has no first special ability, so we will return null.
    /// </summary>
    /// <returns>
    /// Null
    /// </returns>
    public override string GetFirstSpecialAbilityDataToString()
    {
      return default(string);
    }

    /// <summary>
    /// Blood bomb has no second special ability, so we will return null.
    /// </summary>
    /// <returns>
    /// Null
    /// </returns>
    public override string GetSecondSpecialAbilityDataToString()
    {
      return default(string);
    }

    #endregion Public

    #endregion Properties
  }
}
