using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;

namespace Obbenor.Game.UI
{
  /// <summary>
  /// WarTruckChemicalBombUIData inherit from
  /// <see cref="Obbenor.Game.UI.WarTruckAbilityUIData"/>
  /// </summary>
  public class WarTruckChemicalBombUIData : WarTruckAbilityUIData
  {
    #region Constructor

    /// <param name="abilityData">
    /// AbilityData of warTruck
    /// <see cref="Obbenor.Game.Data.WarTruckAbilityData"/>
    /// </param>
    public WarTruckChemicalBombUIData(WarTruckAbilityData abilityData) : base(abilityData)
    {
    }

    #endregion Constructor

    #region Properties

    #region Public

    /// <summary>
    /// GetUpdatableData method to get chemical bomb duration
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
    /// Method to get capacity from chemical bomb.
    /// Since war truck chemical bomb didn't support capacity ability, we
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
    /// GetRadiusData method to get chemical bomb radius ability
    /// </summary>
    /// <returns>
    /// Float that represent to area of effect radius
    /// </returns>
    public override float GetRadiusData()
    {
      return Data.AreaOfEffectRadius;
    }

    /// <summary>
    /// GetFirstSpecialAbilityData method to get chemical bomb is enraged speed
    /// </summary>
    /// <returns>
    /// Float that represent to first special ability
    /// </returns>
    public override float GetFirstSpecialAbilityData()
    {
      // The raw rage speed multiplier, shown as "x..." by the first special text.
      return Data.RageSpeedMultiplier;
    }

    /// <summary>
    /// GetSecondSpecialAbilityData method to get chemical bomb damage when
    /// affected by chemical bomb with enraged ability 
    /// </summary>
    /// <returns>
    /// Float that represent to second special ability
    /// </returns>
    public override float GetSecondSpecialAbilityData()
    {
      // Rage damage divided by the reload term. For example, 1.5 / (2 - 1.25) = 2, shown as "x2".
      // RageReloadMultiplier must stay below 2: at 2 the result is infinity, and above 2 it turns
      // negative.
      return Data.RageDamageMultiplier / (2 - Data.RageReloadMultiplier);
    }

    /// <summary>
    /// Method to get name of updatable ability value
    /// </summary>
    /// <returns>
    /// Char text
    /// </returns>
    public override string GetUpdatableDataName()
    {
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
      // The localized text for war_truck_ability_time is the format, with the duration as {0}.
      return string.Format(localizationManager.GetString(TimeValueDescription), GetUpdatableData());
    }

    /// <summary>
    /// Method to get chemical bomb capacity and return as a string value.
    /// Chemical bomb capacity always returned default value (null)
    /// </summary>
    /// <returns>
    /// Null
    /// </returns>
    public override string GetCapacityDataToString()
    {
      return default(string);
    }

    /// <summary>
    /// GetRadiusDataToString method to get radius and return as a string format
    /// </summary>
    /// <returns>
    /// String value that represent radius of chemical bomb
    /// </returns>
    public override string GetRadiusDataToString()
    {
      // The localized text for war_truck_ability_radius is the format, with the radius as {0}.
      return string.Format(localizationManager.GetString(RadiusValueDescription), GetRadiusData());
    }
    /// <summary>
    /// GetFirstSpecialAbilityDataToString method to get chemical bomb walk speed ability as a string format
    /// </summary>
    /// <returns>
    /// String value that represent WalkSpeed
    /// </returns>
    public override string GetFirstSpecialAbilityDataToString()
    {
      // Same "x" speed format as the catapult, so 1.5 shows as "x1.5".
      return string.Format(SpeedValueDescription, GetFirstSpecialAbilityData());
    }

    /// <summary>
    /// GetSecondSpecialAbilityDataToString method to get chemical bomb damage ability as a string format
    /// </summary>
    /// <returns>
    /// String value that represent enraged damage
    /// </returns>
    public override string GetSecondSpecialAbilityDataToString()
    {
      // DPSValueDescription uses the same pattern as the speed format, so 2 shows as "x2".
      return string.Format(DPSValueDescription, GetSecondSpecialAbilityData());
    }

    #endregion Public

    #endregion Properties
  }
}
