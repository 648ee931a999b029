using System;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;

namespace Obbenor.Game.UI
{
  /// <summary>
  /// WarTruckAbilityUIData refer to abstract class for WarTruck's ability
  /// </summary>
  public abstract class WarTruckAbilityUIData
  {
    #region Field(s)

    /// <summary>
    /// Cached static data for duration name value
    /// </summary>
    protected const string DurationNameDescription = "duration";

    /// <summary>
    /// Cached static data for damage name value
    /// </summary>
    protected const string DamageNameDescription = "damage";

    /// <summary>
    /// Cached static data for normal value description
    /// </summary>
    protected const string NormalValueDescription = "{0:n0}";

    /// <summary>
    /// Cached static data for time X description
    /// </summary>
    protected const string TimeValueDescription = "war_truck_ability_time";

    /// <summary>
    /// Cached static data for radius value description
    /// </summary>
    protected const string RadiusValueDescription = "war_truck_ability_radius";

    /// <summary>
    /// Cached static data for multiply format description "<color=#4F9994FF>x{0:#,##0.#}</color>"
    /// </summary>
    protected const string SpeedValueDescription = "<color=#4F9994FF>x{0:#,##0.#}</color>";

    /// <summary>
    /// Cached static data for multiply format description "<color=#4F9994FF>x{0:#,##0.#}</color>"
    /// </summary>
    protected const string DPSValueDescription = "<color=#4F9994FF>x{0:#,##0.#}</color>";

    #endregion Field(s)

    #region Constructor

    /// <param name="abilityData">
    /// AbilityData of warTruck
    /// <see cref="Obbenor.Game.Data.WarTruckAbilityData"/>
    /// </param>
    public WarTruckAbilityUIData(WarTruckAbilityData abilityData)
    {
      // Each subclass maps one ability onto fixed slots: updatable value, capacity, radius and two
      // special values, each with a number and a text form. Slots an ability does not show return
      // 0 or null.
      Data = abilityData;
      // SubData stays null when the ability has no SubAbilityName, and any override that reads
      // SubData then throws.
      if (!string.IsNullOrEmpty(abilityData.SubAbilityName))
      {
        // Goes through the staticData property, so MainContext must hold an IStaticDataModel
        // before any UI data object is built.
        SubData = staticData.GetFirstDataComponent<WarTruckSubAbilityData>(abilityData.SubAbilityName);
      }
    }

    #endregion Constructor

    #region Independencies

    /// <summary>
    /// IOC context to mapping between class and interface
    /// See <see cref="Game.IOC.MainContext"/>
    /// </summary>
    protected Context context
    {
      get
      {
        // Every dependency is looked up through MainContext.Instance on each access. Nothing is
        // cached, so the instances registered at call time are the ones used.
        return MainContext.Instance;
      }
    }

    /// <summary>
    /// StaticDataModel
    /// <see cref="Obbenor.Game.Data.IStaticDataModel"/>
    /// </summary>
    protected IStaticDataModel staticData
    {
      get
      {
        // A fresh lookup on every call, including calls made from constructors.
        return context.GetInstance<IStaticDataModel>();
      }
    }

    /// <summary>
    /// LocalizationManager to get localization text
    /// <see cref="Obbenor.Game.Core.LocalizationManager"/>
    /// </summary>
    protected LocalizationManager localizationManager
    {
      get
      {
        // Resolved when a ToString method runs, not at construction.
        return context.GetInstance<LocalizationManager>();
      }
    }

    #endregion Independencies

    #region Properties

    #region Public

    /// <summary>
    /// Data for ability which stored at WarTruck prefabs and
    /// inspector variable with type (WarTruckAbilityData)
    /// </summary>
    public WarTruckAbilityData Data { get; protected set; }

    /// <summary>
    /// SubData that stored additional data about ability's features
    /// </summary>
    public WarTruckSubAbilityData SubData { get; protected set; }

    #endregion Public

    #endregion Properties

    #region Methods(s)

    #region Public

    /// <summary>
    /// GetUpdatableData method to get ability value
    /// Example: Damage (Rocket), Projectile Count (Zombie deploy)
    /// </summary>
    /// <returns>
    /// A float value which can be anything such as amount, damage, or whatever.
    /// </returns>
    public abstract float GetUpdatableData();

    /// <summary>
    /// GetCapacityData is additional data as a value that represent as amount.
    /// Example: Amount of Zombie deploy in War Truck Catapult
    /// </summary>
    /// <returns>
    /// Int value that represent amount or count value
    /// </returns>
    public abstract int GetCapacityData();

    /// <summary>
    /// GetRadiusData use to get radius value of ability that affecting (such as Cloud Radius)
    /// </summary>
    /// <returns>
    /// A float value that represent value about radius
    /// </returns>
    public abstract float GetRadiusData();

    /// <summary>
    /// GetFirstSpecialAbilityData method used to get first special ability's ability
    /// <see cref="Game.UI.WarTruckChemicalBombUIData"/>
    /// <see cref="Game.UI.WarTruckFlareUIData"/>
    /// </summary>
    /// <returns>
    /// Float value that represent ability with specific property
    /// </returns>
    /// <example>
    /// Flare - will represent a slow reduce property.
    /// </example>
    public abstract float GetFirstSpecialAbilityData();

    /// <summary>
    /// GetSecondSpecialAbilityData method used to get second special ability's ability
    /// <see cref="Game.UI.WarTruckChemicalBombUIData"/>
    /// </summary>
    /// <returns>
    /// Float value that represent ability with specific property
    /// </returns>
    /// <example>
    /// ChemicalBomb - will represent a damage that deal when enraged.
    /// </example>
    public abstract float GetSecondSpecialAbilityData();

    /// <summary>
    /// GetUpdatableDataName method used to get QcAbilityData as string value
    /// </summary>
    /// <returns>
    /// String value that represent QcAbilityData as string value
    /// </returns>
    public abstract string GetUpdatableDataName();

    /// <summary>
    /// GetUpdatableDataToString method used to get QcAbilityData as string value
    /// </summary>
    /// <returns>
    /// String value that represent QcAbilityData as string value
    /// </returns>
    public abstract string GetUpdatableDataToString();

    /// <summary>
    /// GetCapacityDataToString method used to get QcCapacityValue as string value
    /// </summary>
    /// <returns>
    /// String value that represent QcCapacityValue as string value
    /// </returns>
    public abstract string GetCapacityDataToString();

    /// <summary>
    /// GetRadiusDataToString method used to get radius value of ability that affecting (such as Cloud Radius) 
    /// and return as string
    /// </summary>
    /// <returns>
    /// A string value that represent ability's radius
    /// </returns>
    public abstract string GetRadiusDataToString();

    /// <summary>
    /// GetFirstSpecialAbilityData method used to get first special ability's ability and return as a string value
    /// <see cref="Game.UI.WarTruckChemicalBombUIData"/>
    /// <see cref="Game.UI.WarTruckFlareUIData"/>
    /// </summary>
    /// <returns>
    /// Float value that represent ability with specific property
    /// </returns>
    /// <example>
    /// Flare - will represent a slow reduce property.
    /// </example>
    public abstract string GetFirstSpecialAbilityDataToString();

    /// <summary>
    /// GetSecondSpecialAbilityData method used to get second special ability's ability and return as a string value
    /// <see cref="Game.UI.WarTruckChemicalBombUIData"/>
    /// </summary>
    /// <returns>
    /// Float value that represent ability with specific property
    /// </returns>
    /// <example>
    /// ChemicalBomb - will represent a damage that deal when enraged.
    /// </example>
    public abstract string GetSecondSpecialAbilityDataToString();

    #endregion Public

    #region Virtual

    /// <summary>
    /// GetSubAbilityData method use to get additional sub ability data
    /// </summary>
    /// <returns>
    /// Float value which can be anything such as speed multiplier
    /// </returns>
    public virtual float GetSubAbilityData()
    {
      // The default for abilities without sub-ability data is 0.
      return default(float);
    }

    /// <summary>
    /// GetSubAbilityDataToString method use to get additional sub ability data as a string format
    /// </summary>
    /// <returns>
    /// String value that can be anything such as speed multiplier
    /// </returns>
    public virtual string GetSubAbilityDataToString()
    {
      // Null is the default, the same convention the ToString overrides use for stats an ability
      // does not show.
      return default(string);
    }

    /// <summary>
    /// GetAttackTypeDataToString method use to get additional attack type description
    /// </summary>
    /// <returns>
    /// String value that can be anything such as speed multiplier
    /// </returns>
    public virtual string GetAttackTypeDataToString()
    {
      // The default is null. Only abilities with an attack type text override this.
      return default(string);
    }

    #endregion Virtual

    #endregion Method(s)
  }
}
