/*
 * Static helpers that read game balance values from the static data model and reshape player data
 * for the rest of the game. Each dependency (logger, static data, user data, managers, time
 * source) is resolved from MainContext.Instance on every access, so the class keeps no state of
 * its own apart from the LogExchangeRates flag. Callers use it to look up named constants with
 * fallbacks and to place a user model into a site with its walls and nature. It also builds
 * default combat objectives from the defender's HQ level, computes tiered exchange costs, formats
 * localized names with level text, and parses or rewrites the numeric suffixes of entity ids.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.World;
using System.IO;
using Obbenor.Game.UI;
using static Obbenor.Game.World.Objective;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace Obbenor.Game.Util
{
  public static class DataUtil
  {
    /// <summary>
    /// Default site for SetUserInSite; GetNewPlayerData places every new player here by calling it
    /// with no site argument.
    /// </summary>
    public const string UserSiteName = "PlayerDefault";
    private const string ConstantsEntityName = "Constants";
    private const string CombatZombiesConstantsEntityName = "CombatZombies";
    private const string DefaultMinRefugeesConstName = "DefaultMinRefugees";
    private const string DefaultInitialRefugeesConstName = "DefaultInitialRefugees";
    private const string CargoVersusWallName = "CargoVersusWall";
    private const string MaxSpeedRammingName = "MaxSpeedRamming";
    private const string RefugeeDataListName = "RefugeeList";
    private const string RefugeePortraitListName = "RefugeePortraitList";
    private const string RefugeeDescriptiontName = "RefugeeDescription";
    private const string RefugeeNamesObjectName = "RefugeeNames";
    private const string GreatZombieAttackDataName = "GreatZombieAttacksData";
    private const string UIOrderConstantName = "UIOrder";
    private const string CancelBuildingActionCostName = "CancelBuildingActionCostPct";
    private const string LevelFormat = "level_format";
    /// <summary>
    /// Rich-text template: {0} is the name size, {1} the name, {2} the level-text size and {3} the
    /// level text, with a space before the level inside the second size tag.
    /// </summary>
    private const string DisplayNameWithResizedLevelText = @"<size={0}>{1}</size><size={2}> {3}</size>";
    /// <summary>
    /// Two-line variant used by GetDisplayNameOnBuilding, which fills the first line with the level
    /// text and the second with the name, so its placeholder roles differ from the one-line
    /// template.
    /// </summary>
    private const string DisplayNameOnBuildingText =      "<size={0}>{1}</size>\n" + 
                                                          "<size={2}>{3}</size>";
    private const string DisplayNameWithLevel = "{0} {1}";
    private const string BasicPortratName = "Basic";
    private const string WarTruckPortraitName = "WarTruck";
    private const string ShieldDataName = "ShieldData";
    private const string MaxAudioSourcesName = "MaxAudioSources";
    private const string BGMFadeOutTimeName = "BGMFadeOutTime";
    private const string ButtonHoldTimeName = "ButtonHoldTime";
    private const string AdvertisementTruckDataName = "IcecreamTruck";
    /// <summary>
    /// Roman numerals returned by GetSubLeagueName for sub-league numbers 1 to 3.
    /// </summary>
    private const string ThirdSubLeague = "III";
    private const string SecondSubLeague = "II";
    private const string FirstSubLeague = "I";
    private const string DiamondRewardHQUpgradeDataName = "DiamondRewardHQUpgrade";
    private const string PvERetryReinforceCostPctDataName = "PvERetryReinforceCostPct";
    private const string SurvivorBonusDataName = "SurvivorBonusData";

    private const string GuideMissionDataName = "GuideMissionData";
    /// <summary>
    /// Appended to an entity's object name to form the localization key read by
    /// GetLegendaryAbilityTextWithDisplayNameData.
    /// </summary>
    private const string LegendaryAbilitySubfix = "_legendary_ability";

    /// <summary>
    /// Each accessor below looks its service up through the main context every time it is read, so
    /// nothing is cached in this class between calls.
    /// </summary>
    private static Context context
    {
      get
      {
        return MainContext.Instance;
      }
    }

    private static ILoggerHandler logger
    {
      get
      {
        return context.GetInstance<ILoggerHandler>(true);
      }
    }

    private static IStaticDataModel staticData
    {
      get
      {
        return context.GetInstance<IStaticDataModel>(true);
      }
    }

    /// <summary>
    /// Resolves the manager and returns its local user model on each access rather than holding a
    /// reference.
    /// </summary>
    private static UserDataModel userData
    {
      get
      {
        return context.GetInstance<UserDataManager>(true).GetLocalUserData();
      }
    }

    private static UserDataManager userDataManager
    {
      get
      {
        return context.GetInstance<UserDataManager>(true);
      }
    }

    private static UserSiteManager userSiteManager
    {
      get
      {
        return context.GetInstance<UserSiteManager>(true);
      }
    }

    private static LockManager lockManager
    {
      get
      {
        return context.GetInstance<LockManager>(true);
      }
    }

    private static LocalizationManager localizationManager
    {
      get
      {
        return context.GetInstance<LocalizationManager>(true);
      }
    }

    private static ITimeSource timeSource
    {
      get
      {
        return context.GetInstance<ITimeSource>(true);
      }
    }

    /// <summary>
    /// Linear scan over every FloatConstantData of every entity, and the first entry whose
    /// ConstantName matches wins. When none matches, a warning is logged, floatValue gets
    /// defaultValue and false is returned, so the out value is always usable.
    /// </summary>
    public static bool TryGetFloatConstantWithName(IStaticDataModel data, string floatName, out float floatValue, float defaultValue = 0)
    {
      var floatData = data.GetAllDataComponents<FloatConstantData>();

      for (int i = 0; i < floatData.Count; i++)
      {
        if (floatData[i].ConstantName == floatName)
        {
          floatValue = floatData[i].Value;
          return true;
        }
      }

      logger.LogWarning("Could not find data constant with name " + floatName);
      floatValue = defaultValue;
      return false;
    }

    /// <summary>
    /// Same search as the float version over IntConstantData: first match, otherwise a warning and
    /// defaultValue.
    /// </summary>
    public static bool TryGetIntConstantWithName(IStaticDataModel data, string intName, out int intValue, int defaultValue = 0)
    {
      var intData = data.GetAllDataComponents<IntConstantData>();

      for (int i = 0; i < intData.Count; i++)
      {
        if (intData[i].ConstantName == intName)
        {
          intValue = intData[i].Value;
          return true;
        }
      }

      logger.LogWarning("Could not find data constant with name " + intName);
      intValue = defaultValue;
      return false;
    }

    /// <summary>
    /// Same search over BoolConstantData, falling back to defaultValue (false unless given) with a
    /// warning.
    /// </summary>
    public static bool TryGetBoolConstantWithName(IStaticDataModel data, string boolName, out bool boolValue, bool defaultValue = false)
    {
      var boolData = data.GetAllDataComponents<BoolConstantData>();

      for (int i = 0; i < boolData.Count; i++)
      {
        if (boolData[i].ConstantName == boolName)
        {
          boolValue = boolData[i].Value;
          return true;
        }
      }

      logger.LogWarning("Could not find data constant with name " + boolName);
      boolValue = defaultValue;
      return false;
    }

    /// <summary>
    /// Unlike the TryGet methods, searches only the components of entityName, takes the first
    /// UIOrder constant found and stays silent when there is none, returning defaultValue.
    /// </summary>
    public static int GetUIOrderData(IStaticDataModel data, string entityName, int defaultValue)
    {
      int uiOrder = defaultValue;
      var intData = data.GetDataComponents<IntConstantData>(entityName);

      for (int i = 0; i < intData.Count; i++)
      {
        if (intData[i].ConstantName == UIOrderConstantName)
        {
          uiOrder = intData[i].Value;
          break;
        }
      }

      return uiOrder;
    }

    /// <summary>
    /// The site name is stored before the lookup, so it is set even when the site is not found; in
    /// that case only an error is logged and walls and nature are left untouched.
    /// </summary>
    public static void SetUserInSite(UserDataModel userDataModel, string siteName = UserSiteName, bool preserveNature = false)
    {
      userDataModel.SiteName = siteName;

      var site = staticData.GetAllDataComponents<SiteData>().Find(siteData => siteData.SiteName == siteName);

      if (site != null)
      {
        // A wall end is copied only when the site gives it an object name; an empty name leaves
        // that end null, which skips the corner object and fixes the band chosen by
        // GetRandomPositionOutsideTown.
        userDataModel.WestWallEnd = !string.IsNullOrEmpty(site.WestWallEnd.ObjectName) ? new StructureUserData(site.WestWallEnd) : null;
        userDataModel.SouthWallEnd = !string.IsNullOrEmpty(site.SouthWallEnd.ObjectName) ? new StructureUserData(site.SouthWallEnd) : null;
        
        // With preserveNature the user's existing nature list is kept and the site's own nature
        // entries are not added again further down.
        if (!preserveNature)
        {
          userDataModel.Nature.Clear();
        }
        
        // The corner object sits where the walls meet, X from the west wall end and Y from the
        // south wall end, uses its object name as its id, and is added whether or not
        // preserveNature is set.
        if(userDataModel.WestWallEnd != null &&
           userDataModel.SouthWallEnd != null &&
          !string.IsNullOrEmpty(site.CornerNatureObject))
        {
          userDataModel.Nature.Add(new StructureUserData
          {
            ObjectName = site.CornerNatureObject,
            Id = site.CornerNatureObject,
            GridPosX = userDataModel.WestWallEnd.GridPosX,
            GridPosY = userDataModel.SouthWallEnd.GridPosY,
            Tags = new List<StructureTag>()
            {
              StructureTag.Nature
            }
          });
        }
        
        if (!preserveNature)
        {
          for (int i = 0; i < site.Nature.Count; i++)
          {
            userDataModel.Nature.Add(new StructureUserData(site.Nature[i]));
          }
        }
      }
      else
      {
        logger.LogError("Unable to find site data for user. Site name is " + siteName);
      }
    }

    /// <summary>
    /// Copies the InitialUserData starting model, stamps the current time as the last zombie
    /// arrival, then places the result in the default site with its nature cleared and rebuilt from
    /// the site.
    /// </summary>
    public static UserDataModel GetNewPlayerData()
    {
      var newUserData = staticData.GetFirstDataComponent<NewUserStartingData>("InitialUserData", false);
      UserDataModel newData = userDataManager.CopyUserData(newUserData.StartingData);

      newData.ZombieLastArrivedTime = timeSource.GetTime();

      SetUserInSite(newData);

      return newData;
    }

    public static UserDataModel GetLocalUserAsOpponent()
    {
      // Copy of the local user with "Evil" put in front of the name, so a player named Player
      // becomes EvilPlayer.
      UserDataModel combatData = userDataManager.CopyUserData(userData);

      // Rename
      combatData.Name = "Evil" + combatData.Name;

      return combatData;
    }

    /// <summary>
    /// Debug switch: only when true does GetTierCalculationResult log each computed exchange cost.
    /// </summary>
    private static bool LogExchangeRates = false;
    /// <summary>
    /// Piecewise-linear cost lookup: amountTiers are ascending amount breakpoints and amountCosts
    /// the cost at each breakpoint; both lists need the same length and at least one entry. Amounts
    /// past the last breakpoint extrapolate at that breakpoint's average rate from zero, and the
    /// result is rounded up and never negative.
    /// </summary>
    public static int GetTierCalculationResult(int exchangeAmount, List<float> amountTiers, List<float> amountCosts)
    {
      // Advances to the last breakpoint that exchangeAmount strictly exceeds; an amount equal to a
      // breakpoint stays in the segment below it, e.g. 100 with tiers [0, 100] stays at index 0.
      int indexTo = 0;
      for (; indexTo + 1 < amountTiers.Count && exchangeAmount > amountTiers[indexTo + 1]; ++indexTo)
      {}

      float dx = amountTiers[indexTo];
      float dy = amountCosts[indexTo];

      // The divider is amount per unit of cost. On the last breakpoint it is dx / dy, or 0 when dy
      // is 0; otherwise the slope of the segment to the next breakpoint replaces it.
      float divider = dy != 0 ? dx / dy : 0;
      if (indexTo < amountTiers.Count - 1)
      {
        // The next breakpoint and its cost are truncated to whole numbers before the slope is
        // taken.
        float dx2 = (int)amountTiers[indexTo + 1];
        float dy2 = (int)amountCosts[indexTo + 1];

        divider = (dx2 - dx) / (dy2 - dy);
      }

      // Example with tiers [0, 100, 1000], costs [0, 10, 50] and amount 500: the loop stops at
      // index 1, divider = (1000 - 100) / (50 - 10) = 22.5, result = 10 + 400 / 22.5 = 27.78,
      // rounded up to 28. Amount 2000 stops at index 2, divider = 1000 / 50 = 20, result = 50 +
      // 1000 / 20 = 100.
      float resultFloat = dy + (exchangeAmount - dx) / divider;
      int result = (int)System.Math.Ceiling(resultFloat);

      if (result < 0)
        result = 0;

      if (LogExchangeRates)
      {
        // Placeholders map as {0} dy, {1} dx, {2} the amount past dx, {3} the divider and {4} the
        // final result.
        logger.Log(string.Format("Exchange cost: {1} at {0} + {2} at {3} per diamond = {4}", dy, dx, exchangeAmount - dx, divider, result));
      }

      return result;
    }

    /// <summary>
    /// Builds a combat objective from static data. opponentHqLevel is used as an index into
    /// SiteZombieData's per-level lists, so it must lie within them; SetDefaultObjective passes the
    /// HQ level minus one.
    /// </summary>
    public static ObjectiveData GetDefaultMissionData(bool isPvP, int opponentHqLevel)
    {
      ObjectiveData mission = new ObjectiveData();

      var zombieCountData = staticData.GetFirstDataComponent<SiteZombieData>(CombatZombiesConstantsEntityName, false);

      // Each timer falls back to its given default (180, 15 and 15) when the constant is missing,
      // and the lookup logs a warning.
      DataUtil.TryGetFloatConstantWithName(staticData, "CombatTime", out mission.TimeLimit, 180);
      DataUtil.TryGetFloatConstantWithName(staticData, "CombatWaitingTime", out mission.WaitingTimeLimit, 15);
      DataUtil.TryGetFloatConstantWithName(staticData, "CombatForceEndTime", out mission.ForceEndTimeLimit, 15);

      // Win conditions
      mission.WinConditions.Add(EndCondition.CriticalBuildingDestroyed);
      mission.WinConditions.Add(EndCondition.HalfOfAllEnemiesKilled);
      mission.WinConditions.Add(EndCondition.AllEnemiesKilled);
      mission.WinConditions.Add(EndCondition.HalfOfAllBuildingsDestroyed);
      mission.WinConditions.Add(EndCondition.AllBuildingsDestroyed);
      mission.NeedAllConditionsToWin = true;

      // Lose conditions
      mission.NeedAllConditionsToLose = true;
      mission.LoseConditions.Add(EndCondition.NoZombieInside);
      mission.LoseConditions.Add(EndCondition.AbilitiesUnvailable);
      mission.LoseConditions.Add(EndCondition.AllAttackersDead);

      // Raid Town Conditions
      if (isPvP)
        mission.FinishConditions.Add(EndCondition.TimeLimitExpired);

      // Logic to get the zombie and spawn count
      string zombieName = zombieCountData.ZombiesToSpawn[opponentHqLevel].ZombieName;
      // Zombie type, maximum count and starting count all come from the same level index and form
      // one ZombieCount entry.
      int maxZombies = zombieCountData.MaxZombies[opponentHqLevel];
      int initialZombies = zombieCountData.InitialZombies[opponentHqLevel];

      var zombieCount = new ZombieCount
      {
        ZombieType = zombieName,
        MaxCount = maxZombies,
        StartCount = initialZombies
      };
      mission.ZombieCounts.Add(zombieCount);

      mission.TimeForInitialSpawn = 0;
      // The first spawn is immediate; the respawn interval is the level's SpawnIntervalMinutes
      // times 60, e.g. 2 gives 120.
      mission.TimePerRespawn = zombieCountData.SpawnRates[opponentHqLevel].SpawnIntervalMinutes * 60;

      return mission;
    }

    public static void SetDefaultObjective(CombatModel combatModel)
    {
      // Turns the defender's HQ level into a list index, so level 1 reads entry 0; with no
      // headquarters GetHqLevel gives -1 and the index becomes -2.
      int opponentLevelIndex = (GetDefenderHqLevel(combatModel) - 1);
      
      combatModel.Objective = GetDefaultMissionData(combatModel.IsPvp(),
        opponentLevelIndex);
    }
    
    /// <summary>
    /// Removes every space, e.g. "Great Wall" becomes "GreatWall"; null and empty input come back
    /// unchanged.
    /// </summary>
    public static string ChangeStaticDataName(string dataName)
    {
      if (!string.IsNullOrEmpty(dataName))
      {
        var toBeReplaceChars = " ";
        var replacedChar = string.Empty;
        return dataName.Replace(toBeReplaceChars, replacedChar);
      }

      return dataName;
    }

    /// <summary>
    /// Reads DefaultMinRefugees from the Constants entity alone, with no default value or warning,
    /// unlike TryGetIntConstantWithName.
    /// </summary>
    public static int GetMinimumRefugeesAmount()
    {
      List<IntConstantData> constData = staticData.GetDataComponents<IntConstantData>(ConstantsEntityName);
      var minRefugees = constData.Find(intConst => intConst.ConstantName == DefaultMinRefugeesConstName);

      return minRefugees.Value;
    }

    public static List<string> GetRefugeesInitialNames()
    {
      StringListData stringList = staticData.GetFirstDataComponent<StringListData>(DefaultInitialRefugeesConstName, false);

      return stringList.Strings;
    }

    public static int GetQuarantineStationMaxLevel()
    {
      // Return level starts from level 1
      return staticData.GetAllDataComponents<QuarantineStationData>().Count;
    }

    /// <summary>
    /// True only when a building in the given model has both the matching id and the
    /// QuarantineStation tag; any other building with that id gives false.
    /// </summary>
    public static bool IsQuarantineStation(UserDataModel userDataModel, string id)
    {
      for (int i = 0; i < userDataModel.Buildings.Count; i++)
      {
        if (userDataModel.Buildings[i].Id == id &&
          userDataModel.Buildings[i].HasTag(StructureTag.QuarantineStation))
          {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Checks the local user's cargo trucks, not a passed-in model as IsQuarantineStation does.
    /// </summary>
    public static bool IsCargoTruck(string id)
    {
      var userData = userDataManager.GetLocalUserData();
      
      for (int i = 0; i < userData.CargoTrucks.Count; i++)
      {
        if (id == userData.CargoTrucks[i].Id)
        {
          return true;
        }
      }

      return false;
    }

    public static List<CargoVersusWallData> GetCargoVersusWallList()
    {
      return staticData.GetFirstDataComponent<CargoVersusWallListComponent>(CargoVersusWallName).CargoVersusWallInformation;
    }
    
    /// <summary>
    /// Picks the range containing healthMinusDamage, treating the first entry as open below and the
    /// last as open above. With ranges [0,10] and [11,20], -5 gives the first and 25 the last,
    /// while 10.5 matches neither and yields null, as does an empty list.
    /// </summary>
    public static CargoVersusWallData GetCargoVsWallDataForValue(float healthMinusDamage)
    {
      List<CargoVersusWallData> wallDamageDatas = DataUtil.GetCargoVersusWallList();
      for (int i = 0; i < wallDamageDatas.Count; i++)
      {
        // && binds tighter than ||, so the first two tests form one range check and the two
        // boundary cases are alternatives to it.
        if (healthMinusDamage >= wallDamageDatas[i].Min &&
            healthMinusDamage <= wallDamageDatas[i].Max ||
          (i == 0 && healthMinusDamage < wallDamageDatas[i].Min) ||
          (i == wallDamageDatas.Count-1 && healthMinusDamage > wallDamageDatas[i].Max))
        {
          return wallDamageDatas[i];
        }
      }

      return null;
    }

    public static RammingData GetRammingInformation()
    {
      return staticData.GetFirstDataComponent<CargoVersusWallListComponent>(CargoVersusWallName).RammingDataInformation;
    }
    
    public static int GetDefenderHqLevel(CombatModel combatModel)
    {
      return GetHqLevel(combatModel.DefenderData);
    }

    /// <summary>
    /// Returns the level of the first building tagged Headquarters, as the lock manager reports it
    /// for that building's object name, or -1 when the model has none.
    /// </summary>
    public static int GetHqLevel(UserDataModel userDataModel)
    {
      int hqLevel = -1;
      StructureUserData hqStored = null;

      for (int i = 0; i < userDataModel.Buildings.Count; i++)
      {
        if (userDataModel.Buildings[i].HasTag(StructureTag.Headquarters))
        {
          hqStored = userDataModel.Buildings[i];
          hqLevel = lockManager.GetEntityLevel(hqStored.ObjectName);
          break;
        }
      }

      return hqLevel;
    }

    /// <summary>
    /// Same search as GetHqLevel but returns the object name, or null when no building is tagged
    /// Headquarters.
    /// </summary>
    public static string GetHqName(UserDataModel userDataModel)
    {
      string hqName = null;

      for (int i = 0; i < userDataModel.Buildings.Count; i++)
      {
        if (userDataModel.Buildings[i].HasTag(StructureTag.Headquarters))
        {
          hqName = userDataModel.Buildings[i].ObjectName;
          break;
        }
      }

      return hqName;
    }

    public static string GetRefugeeDataListName()
    {
      return RefugeeDataListName;
    }

    public static string GetRefugeePortraitListName()
    {
      return RefugeePortraitListName;
    }

    public static string GetRefugeeDescriptiontName()
    {
      return RefugeeDescriptiontName;
    }

    public static string GetRefugeeNamesObjectName()
    {
      return RefugeeNamesObjectName;
    }

    /// <summary>
    /// Round-trips obj through BinaryFormatter in memory, so every type in the object graph must be
    /// marked serializable or Serialize throws. The stream is rewound to 0 so Deserialize reads
    /// from the start.
    /// </summary>
    public static T DeepClone<T>(T obj)
    {
      using (var ms = new MemoryStream())
      {
        var formatter = new BinaryFormatter();
        formatter.Serialize(ms, obj);
        ms.Position = 0;

        return (T) formatter.Deserialize(ms);
      }
    }

    public static List<int> GetGreatZombieAttacksData()
    {
      var intListData = staticData.GetFirstDataComponent<IntListData>(GreatZombieAttackDataName, false);

      return intListData.Ints;
    }

    /// <summary>
    /// Picks a random grid cell in one of two bands outside the walls. When both wall ends exist
    /// the band is chosen at random; with no west wall end the top band is used, otherwise the side
    /// band.
    /// </summary>
    public static void GetRandomPositionOutsideTown(UserDataModel userData, int shortRangeX, int shortRangeY, int longRangeX, int longRangeY,
                                        out int x, out int y)
    {

      System.Random random = new System.Random();
      int isShortRangeTop;

      if (userData.WestWallEnd != null && userData.SouthWallEnd != null)
      {
        // Next(2) returns 0 or 1 with equal odds.
        isShortRangeTop = random.Next(2);
      }
      else
      {
        isShortRangeTop = userData.WestWallEnd == null ? 1 : 0;
      }
      // A missing wall end gives 0 for its coordinate, which makes the matching range empty and
      // its output 0.
      int shortRangePositionX = userData.WestWallEnd != null ? userData.WestWallEnd.GridPosX - shortRangeX + 1 : 0;
      int shortRangePositionY = userData.SouthWallEnd != null ? userData.SouthWallEnd.GridPosY - shortRangeY + 1 : 0;
      int mapSizeX = userSiteManager.GetUserGridSizeX();
      int mapSizeZ = userSiteManager.GetUserGridSizeZ();

      // Top band: X spans the grid width minus longRangeX and Y stops before the south wall end
      // shifted by the short range. Side band: Y spans the grid depth minus longRangeY and X stops
      // before the west wall end shifted by the short range.
      if (isShortRangeTop == 1)
      {

        mapSizeX -= longRangeX;
        mapSizeZ = shortRangePositionY;
      }
      else
      {
        mapSizeZ -= longRangeY;
        mapSizeX = shortRangePositionX;
      }

      // Both ranges start at 0, and Random.Next throws for a negative bound, so grid size, wall
      // positions and ranges must keep them at or above 0. Example: width 40, longRangeX 4,
      // SouthWallEnd.GridPosY 30 and shortRangeY 5 in the top band give x in 0..35 and y in 0..25.
      int tempPosX = 0;
      int tempPosY = 0;
      int randRangeX = mapSizeX - tempPosX;
      int randRangeY = mapSizeZ - tempPosY;


      x = tempPosX + random.Next(randRangeX);
      y = tempPosY + random.Next(randRangeY);
    }

    /// <summary>
    /// Returns the ability type of the WarTruckAbilityData named name, or the enum's default value
    /// when there is none; the error is logged only when errorOnFail is set.
    /// </summary>
    public static WarTruckAbility.AbilityType GetAbilityDataFromName(string name, bool errorOnFail = true)
    {
      var warTruckAbilityData = staticData.GetFirstDataComponent<WarTruckAbilityData>(name, false);
      if (warTruckAbilityData == null && errorOnFail)
      {
        logger.LogError("No Wartruck Ability Data for this ability name");
      }
      return warTruckAbilityData != null ? warTruckAbilityData.AbilityType : default(WarTruckAbility.AbilityType);
    }

    /// <summary>
    /// Passes only additive changes from newData to the user data manager: new battle log entries
    /// and newly arrived refugees. Removals and other field changes are not recorded here.
    /// </summary>
    public static void RecordUserDataChanges(UserDataModel oldData, UserDataModel newData)
    {
      // non-destructive changes: if these lists were changed
      // adding a new log entry,
      // or adding a new refuge
      for (int i = 0; i < newData.BattleLog.Count; i++)
      {
        // An entry is appended only when no old entry has the same BattleLogId, so ids already in
        // oldData are skipped and new ones are added in newData's order.
        bool shouldAppend = true;
        for (int j = 0; j < oldData.BattleLog.Count; j++)
        {
          if (newData.BattleLog[i].BattleLogId == oldData.BattleLog[j].BattleLogId)
          {
            shouldAppend = false;
            break;
          }
        }

        if (shouldAppend)
        {
          userDataManager.AddNewBattleLogEntry(newData.BattleLog[i]);
        }
      }

      List<string> newComers = new List<string>();
      // Refugee arrivals are compared only when both models hold exactly one arrival record;
      // otherwise SetNewComers is not called.
      if (newData.RefugeeArrivals.Count == 1 && oldData.RefugeeArrivals.Count == 1)
      {
        for (int i = 0; i < newData.RefugeeArrivals[0].CurrentInhabitants.Count; i++)
        {
          // shouldAdd turns true when the inhabitant already existed in the old record, and only
          // inhabitants missing from it are collected; old [A, B] and new [A, B, C] give [C].
          bool shouldAdd = false;
          for (int j = 0; j < oldData.RefugeeArrivals[0].CurrentInhabitants.Count; j++)
          {
            if (newData.RefugeeArrivals[0].CurrentInhabitants[i] == oldData.RefugeeArrivals[0].CurrentInhabitants[j])
            {
              shouldAdd = true;
              break;
            }
          }

          if (!shouldAdd)
          {
            newComers.Add(newData.RefugeeArrivals[0].CurrentInhabitants[i]);
          }
        }

        // Called even when no newcomer was found, with an empty list.
        userDataManager.SetNewComers(newComers);
      }
    }

    /// <summary>
    /// Gets the display name associated with the actor id.
    /// </summary>
    /// <returns>The display name.</returns>
    /// <param name="entityName">Entity name.</param>
    public static string GetDisplayNameIncludingLevel(string entityName, int buildingNameSize, int levelStringSize, bool includeLine = false)
    {
      // Returns an empty string when the entity has no DisplayNameData, before any localization is
      // tried.
      var displayName = staticData.GetFirstDataComponent<DisplayNameData>(entityName);

      if(displayName == null)
      {
        return string.Empty;
      }

      string name = null;
      if(!includeLine)
      {
        name = GetDisplayName(displayName);
      } else
      {
        name = GetDisplayNameWithLine(displayName);
      }

      return GetDisplayNameIncludingLevel(name, displayName.Level, buildingNameSize, levelStringSize, includeLine);
    }

    /// <summary>
    /// Wraps the name and level text in size tags; a level of 0 or less leaves the level tag
    /// holding only the space.
    /// </summary>
    public static string GetDisplayNameIncludingLevel(string displayName, int level, int buildingNameSize, int levelStringSize, bool includeLine = false)
    {
      return string.Format(DataUtil.DisplayNameWithResizedLevelText,
          buildingNameSize, displayName, levelStringSize, GetLevelText(level));
    }

    /// <summary>
    /// Builds the two-line label: level text on the first line at levelStringSize, the name on the
    /// second at buildingNameSize.
    /// </summary>
    public static string GetDisplayNameOnBuilding(string entityName, int buildingNameSize, int levelStringSize, bool includeLine = false)
    {
      var displayName = staticData.GetFirstDataComponent<DisplayNameData>(entityName);

      if (displayName == null)
      {
        return string.Empty;
      }

      string name = null;
      if (!includeLine)
      {
        name = GetDisplayName(displayName);
      }
      else
      {
        name = GetDisplayNameWithLine(displayName);
      }

      return string.Format(DataUtil.DisplayNameOnBuildingText,
          levelStringSize, GetLevelText(displayName.Level), buildingNameSize, name);
    }

    /// <summary>
    /// Same one-line layout as GetDisplayNameIncludingLevel, but with the localized abbreviation
    /// instead of the full name.
    /// </summary>
    public static string GetAbbreviationNameIncludingLevel(string entityName, int buildingNameSize, int levelStringSize)
    {
      var displayName = staticData.GetFirstDataComponent<DisplayNameData>(entityName);

      if (displayName == null)
      {
        return string.Empty;
      }

      return string.Format(DataUtil.DisplayNameWithResizedLevelText,
        buildingNameSize, localizationManager.GetString(displayName.AbbreviationName), levelStringSize, GetLevelText(displayName.Level));
    }


    public static string GetDisplayName(string entity)
    {
      var displayNameData = staticData.GetFirstDataComponent<DisplayNameData>(entity);

      return GetDisplayName(displayNameData);
    }

    /// <summary>
    /// The display name is the localization lookup of the entity's object name.
    /// </summary>
    public static string GetDisplayName(DisplayNameData displayNameData)
    {
      return localizationManager.GetString(displayNameData.EntityObjectName);
    }
    
    public static string GetLegendaryAbilityTextWithDisplayNameData(DisplayNameData displayNameData)
    {
      return localizationManager.GetString(displayNameData.EntityObjectName + LegendaryAbilitySubfix);
    }

    /// <summary>
    /// The string form looks up DisplayNameData for the entity; the DisplayNameData form adds a
    /// space and the level text only when the level is above 0.
    /// </summary>
    public static string GetEntireDisplayName(this string entity)
    {
      var displayNameData = staticData.GetFirstDataComponent<DisplayNameData>(entity);

      return GetEntireDisplayName(displayNameData);
    }

    public static string GetEntireDisplayName(this DisplayNameData displayNameData)
    {
      var name = GetDisplayName(displayNameData);

      string entireName = name;

      if (displayNameData.Level > 0)
      {
        entireName = String.Format(DisplayNameWithLevel, name, GetLevelText(displayNameData.Level));
      }

      return entireName;
    }

    public static string GetDisplayNameWithLine(this string entity)
    {
      var displayNameData = staticData.GetFirstDataComponent<DisplayNameData>(entity);

      return GetDisplayNameWithLine(displayNameData);
    }

    /// <summary>
    /// Falls back to the plain localized name when no DisplayNameWithLine key is set.
    /// </summary>
    public static string GetDisplayNameWithLine(DisplayNameData displayNameData)
    {
      string displayName = null;

      if (string.IsNullOrEmpty(displayNameData.DisplayNameWithLine))
      {
        displayName = GetDisplayName(displayNameData);
      } else
      {
        displayName = localizationManager.GetString(displayNameData.DisplayNameWithLine);
      }

      return displayName;
    }

    /// <summary>
    /// Removes every occurrence of "Lv" followed by the entity's current level, e.g. FarmLv3 at
    /// level 3 becomes Farm.
    /// </summary>
    public static string GetNameExceptLevel(string entityName)
    {
      string levelInName = "Lv";
      return entityName.Replace(levelInName + lockManager.GetEntityLevel(entityName).ToString(), string.Empty);
    }

    /// <summary>
    /// Formats the localized level_format string with the level as its {0}; levels of 0 or less
    /// give an empty string, which the name formatters rely on to drop the level.
    /// </summary>
    public static string GetLevelText(int level)
    {
      if (level > 0)
      {
        return String.Format(localizationManager.GetString(LevelFormat), level);
      }
      else
      {
        return string.Empty;
      }
    }
    
    public static int GetCancelBuildingActioValue()
    {
      return staticData.GetFirstDataComponent<IntConstantData>(CancelBuildingActionCostName, false).Value;
    }
    
    /// <summary>
    /// Logs an error and returns an empty string when the mission id has no data; otherwise returns
    /// the localized mission name.
    /// </summary>
    public static string GetMissionName(string MissionId)
    {
      var missionData = staticData.GetFirstDataComponent<MissionDataComponent>(MissionId, false);
      if (missionData == null)
      {
        logger.LogError("Mission not found");
      }
      return missionData != null ? localizationManager.GetString(missionData.MissionName) : string.Empty;
    }

    /// <summary>
    /// Level comes from the entity's UpgradableComponent.
    /// </summary>
    public static int GetLevel(string entity)
    {
      var upgradableComponent = staticData.GetFirstDataComponent<UpgradableComponent>(entity, false);

      return upgradableComponent.EntityLevel.Level;
    }

    /// <summary>
    /// Returns the lowest level among the headquarters structures required by the entity's base
    /// entity. Requirements of level 3 and level 5 give 3. Returns 0 when the base component is
    /// missing or no required structure is a headquarters; an empty name is no requirement.
    /// </summary>
    public static int GetUnlockHQLevel(string Id)
    {
      var data = lockManager.GetCachedUpgradableComponent(lockManager.GetCachedUpgradableComponent(Id).EntityLevel.BaseEntityName);
      if (data == null)
      {
        return 0;
      }
      var hqLevel = int.MaxValue;
      for (int i = 0; i < data.RequiredStructureNames.Count; ++i)
      {
        var requireStructure = staticData.GetFirstDataComponent<StructureData>(data.RequiredStructureNames[i], false);
        if (!string.IsNullOrEmpty(data.RequiredStructureNames[i]) && requireStructure.Tags.Contains(StructureTag.Headquarters))
        {
          var requireLevel = GetLevel(data.RequiredStructureNames[i]);
          hqLevel = requireLevel < hqLevel ? requireLevel : hqLevel;
        }
      }
      return hqLevel == int.MaxValue ? 0 : hqLevel; 
    }

    /// <summary>
    /// Storage comes from ResourceStorageData when present, else from BunkerData with zchem 0, else
    /// all three are 0, so every out value is assigned on each path.
    /// </summary>
    public static void GetStorageCapacityValue(string structureName, out float gas, out float supply, out float zchem)
    {
      var data = staticData.GetFirstDataComponent<ResourceStorageData>(structureName, false);
      if (data != null)
      {
        gas = data.GasStorage;
        supply = data.SupplyStorage;
        zchem = data.ZChemicalStorage;
      }
      else
      {
        var bunkerData = staticData.GetFirstDataComponent<BunkerData>(structureName, false);
        if (bunkerData != null)
        {
          gas = bunkerData.MaxGasStorage;
          supply = bunkerData.MaxSupplyStorage;
          zchem = 0;
        }
        else
        {
          gas = 0;
          supply = 0;
          zchem = 0;          
        }
      }
    }
    
    public static string GetBasicPortraitName()
    {
      return BasicPortratName;
    }

    public static string GetWarTruckPortraitName()
    {
      return WarTruckPortraitName;
    }

    public static string GetShieldDataName()
    {
      return ShieldDataName;
    }

    public static string GetUIOrderDataName()
    {
      return UIOrderConstantName;
    }

    /// <summary>
    /// This and the next two getters read one constant from the Constants entity with no default
    /// value, like GetMinimumRefugeesAmount.
    /// </summary>
    public static int GetMaxAudioSources()
    {
      List<IntConstantData> constData = staticData.GetDataComponents<IntConstantData>(ConstantsEntityName);
      var maxAudioSource = constData.Find(intConst => intConst.ConstantName == MaxAudioSourcesName);
      return maxAudioSource.Value;
    }

    public static float GetFadeOutTime()
    {
      List<FloatConstantData> constData = staticData.GetDataComponents<FloatConstantData>(ConstantsEntityName);
      var fadeOutTime = constData.Find(floatConst => floatConst.ConstantName == BGMFadeOutTimeName);
      return fadeOutTime.Value;
    }

    public static float GetButtonHoldTime()
    {
      List<FloatConstantData> constData = staticData.GetDataComponents<FloatConstantData>(ConstantsEntityName);
      var holdTime = constData.Find(floatConst => floatConst.ConstantName == ButtonHoldTimeName);
      return holdTime.Value;
    }

    public static string GetAdvertisementTruckDataName()
    {
      return DataUtil.AdvertisementTruckDataName;
    }

    /// <summary>
    /// Returns the first matching entry's percentage as a fraction, e.g. 150 becomes 1.5; with no
    /// entry the multiplier stays 1 and damage is unchanged.
    /// </summary>
    public static float GetDamageModification(string specificWeaponName)
    {
      float damageModification = 1;
      List<DamageModificationData> modificationData = staticData.GetAllDataComponents<DamageModificationData>();

      for (int i = 0; i < modificationData.Count; i++)
      {
        if (modificationData[i].SpecificWeaponName == specificWeaponName)
        {
          damageModification = modificationData[i].ModificationPercentage / 100f;
          break;
        }
      }

      return damageModification;
    }

    /// <summary>
    /// Maps 1, 2 and 3 to I, II and III; any other number gives null.
    /// </summary>
    public static string GetSubLeagueName(int subLeagueNumber)
    {
      string subLeagueName = null;

      switch (subLeagueNumber)
      {
        case 1:
          subLeagueName = DataUtil.FirstSubLeague;
          break;
        case 2:
          subLeagueName = DataUtil.SecondSubLeague;
          break;
        case 3:
          subLeagueName = DataUtil.ThirdSubLeague;
          break;
      }
      return subLeagueName;
    }

    /// <summary>
    /// Casts to int but snaps values just short of the next whole number away from zero. The
    /// default epsilon is 1e-6 minus 0.1 times 1e-6, about 9e-7. Example: 2.9999995 is about 5e-7
    /// below 3, so 3 is returned instead of 2, and -2.9999995 gives -3; exact integers have
    /// distance 0 and are cast directly, and 2.5 gives 2.
    /// </summary>
    public static int CastFloatToInt(float value, double floatingPointEpsilon = 1e-6f - 0.1f * 1e-6f)
    {
      double fracPart = value >= 0? Math.Ceiling(value) - value : value - Math.Floor(value);
      if ((fracPart <= floatingPointEpsilon) && (fracPart > 0))
      {
        return value >= 0? (int)value + 1 : (int)value - 1;
      }
      else
      {
        return (int)value;
      }
    }

    public static string GetPvERetryReinforceCostPctDataName()
    {
      return DataUtil.PvERetryReinforceCostPctDataName;
    }

    /// <summary>
    /// Parses the digits after the last underscore, e.g. Farm_12 gives 12; Int32.Parse throws when
    /// that suffix is not a number.
    /// </summary>
    public static int GetBuildingIdNumber(string id)
    {
      string startValue = "_";
      return GetBuildingIdNumber(id, startValue);
    }

    public static int GetCargoTruckIdNumber(string id)
    {
      string startValue = "CargoTruck";

      return GetBuildingIdNumber(id, startValue);
    }

    /// <summary>
    /// When startValue is absent LastIndexOf gives -1, so with a one-character marker the whole id
    /// is parsed.
    /// </summary>
    public static int GetBuildingIdNumber(string id, string startValue)
    {
      int startValueLength = startValue.Length;
      int startIndex = id.LastIndexOf(startValue);
      string numberString = id.Substring(startIndex+startValueLength);
      int number = Int32.Parse(numberString);

      return number;
    }

    public static string ReplaceBuildingIdNumber(string id, int number)
    {
      string startValue = "Lv";
      return ReplaceBuildingIdNumber(id, startValue, number);
    }

    public static string ReplaceCargoTruckIdNumber(string id, int number)
    {
      string startValue = "CargoTruck";

      return ReplaceBuildingIdNumber(id, startValue, number);
    }

    /// <summary>
    /// Cuts everything after the last startValue and appends the number, e.g. FarmLv3 with 5
    /// becomes FarmLv5. The building variant uses "Lv" as its marker, unlike GetBuildingIdNumber's
    /// underscore.
    /// </summary>
    public static string ReplaceBuildingIdNumber(string id, string startValue, int number)
    {
      int startValueLength = startValue.Length;
      int startIndex = id.LastIndexOf(startValue);

      id = id.Remove(startIndex+startValueLength);
      id = id.Insert(startIndex+startValueLength, number.ToString());

      return id;
    }
    
    /// <summary>
    /// Total damage over time, where poison takes precedence over burning. Poison deals duration /
    /// interval ticks of PoisonDamagePerInterval, e.g. 6 / 2 * 5 = 15; burning deals
    /// BurningDamagePerSecond times its duration, and with neither the result is 0.
    /// </summary>
    public static float GetDotDamage(WeaponData weaponData)
    {
      float damage = 0;
      if (weaponData.PoisonDuration > 0)
      {
        damage = (weaponData.PoisonDuration / weaponData.PoisonInterval) * weaponData.PoisonDamagePerInterval;
      }
      else if(weaponData.BurningDuration > 0)
      {
        damage = weaponData.BurningDamagePerSecond * weaponData.BurningDuration;
      }

      return damage;
    }

    /// <summary>
    /// Direct damage per reload plus poison damage per interval, e.g. 20 / 2 + 5 / 1 = 15. Poison
    /// counts only with a positive interval, and burning is not included.
    /// </summary>
    public static float GetDps(WeaponData weaponData)
    {
      float damagePerSecond = weaponData.Damage / weaponData.ReloadTime;
      if (weaponData.PoisonDuration > 0 && weaponData.PoisonInterval > 0)
      {
        damagePerSecond += weaponData.PoisonDamagePerInterval / weaponData.PoisonInterval;
      }

      return damagePerSecond;
    }

    public static string GetSurvivorDataName()
    {
      return DataUtil.SurvivorBonusDataName;
    }

    /// <summary>
    /// Reads every reward row matching the user's league and HQ status and reports its diamond,
    /// supply and gas amounts; later matches overwrite earlier ones, and other currencies are
    /// ignored. With no match all three stay 0. The userData parameter hides the static property of
    /// the same name.
    /// </summary>
    public static void GetSurvivorBonusRewardAmount(SurvivorBonusData data, UserDataModel userData, out int diamond, out int supply, out int gas)
    {
      var HQStatus = userData.SurvivorBonusData.HQStatus;
      var leagueStatus = userData.SurvivorBonusData.LeagueStatus;
      diamond = 0;
      supply = 0;
      gas = 0;

      for (int i=0; i<data.BonusRewardTable.Count; i++)
      {
        var RewardTable = data.BonusRewardTable[i];

        if (RewardTable.LeagueId == leagueStatus && RewardTable.HQLevel == HQStatus)
        {
          for (int j=0; j<RewardTable.RewardList.Count; j++)
          {
            if (RewardTable.RewardList[j].Currency == Currency.Diamond)
            {
              diamond = RewardTable.RewardList[j].Amount;
            }
            else if (RewardTable.RewardList[j].Currency == Currency.Supply)
            {
              supply = RewardTable.RewardList[j].Amount;
            }
            else if (RewardTable.RewardList[j].Currency == Currency.Gas)
            {
              gas = RewardTable.RewardList[j].Amount;
            }
          }
        }
      }
    }

    public static string GetGuideMissionDataName()
    {
      return GuideMissionDataName;
    }
  }
}
