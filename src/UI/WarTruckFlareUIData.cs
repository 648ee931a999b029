using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;
using Obbenor.Game.Util;

namespace Obbenor.Game.UI
{
  /// <summary>
  /// WarTruckFlareUIData
  /// inherit from WarTruckAbilityUIData
  /// </summary>
  public class WarTruckFlareUIData : WarTruckAbilityUIData
  {
    #region Constructor

    /// <param name="abilityData">
    /// AbilityData of warTruck
    /// <see cref="Obbenor.Game.Data.WarTruckAbilityData"/>
    /// </param>
    public WarTruckFlareUIData(WarTruckAbilityData abilityData) : base(abilityData)
    {
    }

    #endregion Constructor

    #region Properties

    #region Public

    /// <summary>
    /// GetUpdatableData method to get flare duration
    /// as a float value
    /// </summary>
    /// <returns>
    /// Float that represent to duration time
    /// </returns>
    public override float GetUpdatableData()
    {
      return Data.Duration;
    }

    /// <summary>
    /// Method to get capacity from flare.
    /// Since war truck flare didn't support capacity, we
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
    /// GetRadiusData method to get flare radius ability
    /// </summary>
    /// <returns>
    /// Float that represent to radius ability of flare
    /// </returns>
    public override float GetRadiusData()
    {
      // Area of effect radius from Data, also shown through the localized radius text.
      return Data.AreaOfEffectRadius;
    }

    /// <summary>
    /// GetFirstSpecialAbilityData method to get War Flare walk speed increase
    /// </summary>
    /// <returns>
    /// Float that represent to first special ability
    /// </returns>
    public override float GetFirstSpecialAbilityData()
    {
      // Unlike the other stats, this comes from a global constant rather than Data, so it is the
      // same at every flare level.
      return GetWalkSpeedIncrease();
    }

    /// <summary>
    /// Flare has no second special ability, so we will return zero.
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
      // The localized time text is the format, with the duration as {0}.
      return string.Format(localizationManager.GetString(TimeValueDescription), GetUpdatableData());
    }

    /// <summary>
    /// Method to get flare capacity and return as a string value.
    /// Flare capacity always returned default value (null)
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
    /// String value that represent radius of flare
    /// </returns>
    public override string GetRadiusDataToString()
    {
      // The localized radius text is the format, with the radius as {0}.
      return string.Format(localizationManager.GetString(RadiusValueDescription), GetRadiusData());
    }

    /// <summary>
    /// GetFirstSpecialAbilityDataToString method to get flare walk speed ability as a string format
    /// </summary>
    /// <returns>
    /// String value that represent WalkSpeed
    /// </returns>
    public override string GetFirstSpecialAbilityDataToString()
    {
      // Same value as GetFirstSpecialAbilityData, in the "x" speed format.
      return string.Format(SpeedValueDescription, GetWalkSpeedIncrease());
    }

    /// <summary>
    /// Flare has no second special ability, so we will return null.
    /// </summary>
    /// <returns>
    /// Null
    /// </returns>
    public override string GetSecondSpecialAbilityDataToString()
    {
      return default(string);
    }

    /// <summary>
    /// GetWalkSpeedIncrease method to get walk speed increase constant value
    /// </summary>
    /// <returns>
    /// Float value that represent walk speed
    /// </returns>
    private float GetWalkSpeedIncrease()
    {
      float value;
      // The helper's return value is ignored. value holds whatever the helper writes to the out
      // parameter, and 2f is passed alongside the constant name.
      DataUtil.TryGetFloatConstantWithName(staticData, "FlareAttractSpeedUp", out value, 2f);
      return value;
    }

    #endregion Public

    #endregion Properties
  }
}
