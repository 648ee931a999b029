using System;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;

namespace Obbenor.Game.UI
{
  /// <summary>
  /// WarTruckRocketUIData inherit from WarTruckAbilityUIData
  /// </summary>
  public class WarTruckRocketUIData : WarTruckAbilityUIData
  {
    #region Field(s)

    /// <summary>
    /// WeaponData to inherit from war truck's static data
    /// </summary>
    protected WeaponData weaponData;

    /// <summary>
    /// Cached static data for attack type description
    /// </summary>
    private const string AttackTypeSplash = "attack_type_splash_for_wartruck";

    #endregion Field(s)

    #region Constructor

    /// <param name="abilityData">
    /// AbilityData of warTruck
    /// <see cref="Obbenor.Game.Data.WarTruckAbilityData"/>
    /// </param>
    public WarTruckRocketUIData(WarTruckAbilityData abilityData) : base(abilityData)
    {
      // Resolves static data directly from MainContext. The base staticData property reaches the
      // same context.
      IStaticDataModel staticData = MainContext.Instance.GetInstance<IStaticDataModel>();
      // Damage and radius below come from this weapon record, not from Data.
      weaponData = staticData.GetFirstDataComponent<WeaponData>(abilityData.Weapon);
    }

    #endregion Constructor

    #region Properties

    #region Public

    /// <summary>
    /// GetUpdatableData method to get war truck Rocket "Damage" value
    /// as a float value
    /// </summary>
    /// <returns>
    /// Float that represent to Damage data
    /// </returns>
    public override float GetUpdatableData()
    {
      // Weapon damage, shown with the plain number format.
      return weaponData.Damage;
    }

    /// <summary>
    /// Method to get capacity from war truck's Rocket.
    /// Since war truck Rocket didn't support capacity, we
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
    /// GetRadiusData method to get Rocket splash damage radius
    /// </summary>
    /// <returns>
    /// Float that represent to splash damage radius
    /// </returns>
    public override float GetRadiusData()
    {
      return weaponData.AreaDamageRadius;
    }

    /// <summary>
    /// Rocket has no first special ability, so we will return zero.
    /// </summary>
    /// <returns>
    /// Float zero
    /// </returns>
    public override float GetFirstSpecialAbilityData()
    {
      return default(float);
    }

    /// <summary>
    /// Rocket has no second special ability, so we will return zero.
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
      // The only shown ability whose updatable name is "damage" rather than "duration".
      return DamageNameDescription;
    }

    /// <summary>
    /// GetUpdatableDataToString method to get Damage as a string format
    /// </summary>
    /// <returns>
    /// String value that represent Damage attribute
    /// </returns>
    public override string GetUpdatableDataToString()
    {
      // "{0:n0}" rounds and groups digits, so 1250.4 gives "1,250".
      return string.Format(NormalValueDescription, GetUpdatableData());
    }

    /// <summary>
    /// GetCapacityDataToString method to get war truck Rocket capacity and return as a string value.
    /// Rocket capacity always returned default value (null)
    /// </summary>
    /// <returns>
    /// Null
    /// </returns>
    public override string GetCapacityDataToString()
    {
      return default(string);
    }

    /// <summary>
    /// Rocket radius is shown through the attack type description, so we will return null.
    /// </summary>
    /// <returns>
    /// Null
    /// </returns>
    public override string GetRadiusDataToString()
    {
      // The radius value appears only inside the attack type text.
      return default(string);
    }
    /// <summary>
    /// Rocket has no first special ability, so we will return null.
    /// </summary>
    /// <returns>
    /// Null
    /// </returns>
    public override string GetFirstSpecialAbilityDataToString()
    {
      return default(string);
    }

    /// <summary>
    /// Rocket has no second special ability, so we will return null.
    /// </summary>
    /// <returns>
    /// Null
    /// </returns>
    public override string GetSecondSpecialAbilityDataToString()
    {
      return default(string);
    }

    /// <summary>
    /// GetAttackTypeDataToString method use to get additional attack type description
    /// </summary>
    /// <returns>
    /// String value type as a splash description
    /// </returns>
    public override string GetAttackTypeDataToString()
    {
      // The localized splash text is the format, with the splash radius as {0}.
      return string.Format(localizationManager.GetString(AttackTypeSplash), GetRadiusData());
    }

    #endregion Public

    #endregion Properties
  }
}
