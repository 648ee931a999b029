/*
 * Turns the refugees assigned to a structure into numeric stat bonuses, and bonus types and values
 * into display text. Most public getters pass one ability type to the private
 * GetTotalOfStatChange. It finds the structure's assignment through AssignmentManager and returns
 * a total already cached on that assignment, or else sums each assigned refugee's base and
 * legendary ability values through UserRefugeeManager and stores the result. The getters then
 * return that total unchanged, divided by 100, added to 1, rounded, truncated or scaled by a
 * static-data figure such as hourly output or storage capacity. The text methods map ability types
 * to localization keys and format strings, wrapping legendary entries in color markup.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.Data;
using Obbenor.Game.Util;

namespace Obbenor.Game.Core
{
    /// <summary>
    /// Keeps no bonus state of its own besides the lazily filled service fields; computed totals
    /// are cached on each AssignmentUserData instead.
    /// </summary>
    public class AssignmentBonusManager : Obbenor.Game.IOC.ISingleton
    {
        
        /// <summary>
        /// Backing fields for the lazily resolved properties below; each stays null until its
        /// property is first read.
        /// </summary>
        UserDataManager _userDataManager;
        Obbenor.Game.Data.IStaticDataModel _staticData;
        AssignmentManager _assignmentManager;

        /// <summary>
        /// Localization keys for the regular bonus names returned by GetBonusNameDescription; they
        /// are passed to LocalizationManager.GetString rather than shown directly.
        /// </summary>
        private const string AssignmentBonusBuildingHP = "assignment_bonus_building_hp";
        private const string AssignmentBonusResourceCapacity = "assignment_bonus_resource_capacity";
        private const string AssignmentBonusDPS = "assignment_bonus_dps";
        private const string AssignmentBonusSeatSpace = "assignment_bonus_seat_space";
        private const string AssignmentBonusWallDamage = "assignment_bonus_wall_damage";
        private const string AssignmentBonusResearchSpeed = "assignment_bonus_research_speed";
        private const string AssignmentBonusResourceProduction = "assignment_bonus_resource_production";
        private const string AssignmentBonusRefugeeArrivalTime = "assignment_bonus_refugee_arrival_time";
        private const string AssignmentBonusWorkerCount = "assignment_bonus_worker_count";
        
        /// <summary>
        /// Localization keys for legendary bonus names, one per ability type handled in
        /// GetLegendaryBonusName.
        /// </summary>
        private const string AssignmentBonusProtectionRate = "assignment_bonus_protection_rate";
        private const string AssignmentBonusWarTruckPower = "assignment_bonus_war_truck_power";
        private const string AssignmentBonusMaxRange = "assignment_bonus_max_range";
        private const string AssignmentBonusMaxTargets = "assignment_bonus_max_targets";
        private const string AssignmentBonusCrossbowSlow = "assignment_bonus_crossbow_slow";
        private const string AssignmentBonusSplashArea = "assignment_bonus_splash_area";
        private const string AssignmentBonusTriggerRadius = "assignment_bonus_crossbow_trigger_radius";
        private const string AssignmentBonusBiterHP = "assignment_bonus_biter_hp";
        private const string AssignmentBonusGiantHP = "assignment_bonus_giant_hp";
        private const string AssignmentBonusBonyDamage = "assignment_bonus_bony_damage";
        private const string AssignmentBonusCrawlerSpeed = "assignment_bonus_crawler_speed";
        private const string AssignmentBonusScavengerResourceDamage = "assignment_bonus_scavenger_resource_damage";
        private const string AssignmentBonusSpitterDamage = "assignment_bonus_spitter_damage";
        private const string AssignmentBonusAirborneHelmetHP = "assignment_bonus_airborne_helmet_hp";
        private const string AssignmentBonusExploderDamage = "assignment_bonus_exploder_explosion_damage";

        /// <summary>
        /// Localization key for the unit suffix appended to range, splash area and trigger radius
        /// values in GetLegendaryBonusValueText.
        /// </summary>
        private const string TilesValuePostfix = "tiles_value_postfix";

        /// <summary>
        /// Rich-text color markup where {0} takes a hex color and {1} the text; the legendary form
        /// puts an asterisk before the text.
        /// </summary>
        private const string LegendaryColorTextFormat = "<color={0}>*{1}</color>";
        private const string ColorTextFormat = "<color={0}>{1}</color>";

        /// <summary>
        /// Color used for every inactive legendary bonus in place of its category color.
        /// </summary>
        private const string GrayColorFormat = "#726e6aff";

        /// <summary>
        /// The 0.# pattern keeps at most one decimal and drops a zero fraction, so 12.34 becomes
        /// +12.3 and 5 becomes +5; the time format prints a minus sign and an m suffix around the
        /// same number.
        /// </summary>
        private const string NormalValueAssignmentBonusFormat = "+{0:0.#}";
        private const string NormalValueAssignmentBonusWithUnitFormat = "+{0:0.#}{1}";
        private const string PercentileValueAssignmentBonusFormat = "+{0:0.#}%";
        private const string TimeValueAssignmentBonusFormat = "-{0:0.#}m";

        /// <summary>
        /// Indexed by the integer value of PeopleAbilityCategory in GetLegendaryColorString, so
        /// entries must stay in the enum order noted beside them; a category value outside 0 to 7
        /// would throw IndexOutOfRangeException.
        /// </summary>
        private readonly string[] LegendaryAbilityCategoryColors = new string[] 
        {
            "#ffffffff",    //   Empty,

            "#b68394ff",    //  Defensive,
            "#c1784dff",    //  WarMachine,
            "#ec6148ff",    //  Offensive,
            "#a0b0baff",    //  StatBooster,
            "#868241ff",    //  Gatherer,
            "#769f86ff",    //  Generator,
            "#dfae43ff"     //  VIP,
        };

        #region Injected References


        /// <summary>
        /// Every service below is fetched from the MainContext instance on demand rather than
        /// passed in.
        /// </summary>
        private static Obbenor.Game.IOC.Context context
        {
            get
            {
                return Obbenor.Game.IOC.MainContext.Instance;
            }
        }
        
        /// <summary>
        /// Resolved on every access, as are timerManager, userRefugeeDataManager and
        /// localizationManager; only the three properties that follow keep the instance in a field.
        /// </summary>
        Obbenor.Game.Util.ILoggerHandler logger
        {
            get
            {
                return context.GetInstance<Obbenor.Game.Util.ILoggerHandler>(true);
            }
        }

        private TimerManager timerManager
        {
            get
            {
                return context.GetInstance<TimerManager>(true);
            }
        }



        UserRefugeeManager userRefugeeDataManager
        {
            get
            {
                return context.GetInstance<UserRefugeeManager>(true);
            }
        }


        UserDataManager userDataManager
        {
            get
            {
                // The first access stores the resolved instance so later reads skip the context
                // lookup; if the lookup gives null, it is simply tried again on the next read.
                if (_userDataManager == null)
                {
                    _userDataManager =  context.GetInstance<UserDataManager>(true);
                }
                return _userDataManager;
            }
        }
        Obbenor.Game.Data.IStaticDataModel staticData
        {
            get
            {
                if (_staticData == null)
                {
                    _staticData = context.GetInstance<Obbenor.Game.Data.IStaticDataModel>(true);
                }
                return _staticData;
            }
        }
        AssignmentManager assignmentManager
        {
            get
            {
                if (_assignmentManager == null)
                {
                    _assignmentManager =  context.GetInstance<AssignmentManager>(true);
                }
                return _assignmentManager;
            }
        }

        LocalizationManager localizationManager
        {
            get
            {
                return context.GetInstance<LocalizationManager>(true);
            }
        }
        #endregion

        /// <summary>
        /// Returns the summed BuildingHP value of the structure's assigned refugees unchanged, or 0
        /// when the structure has no assignment.
        /// </summary>
        public float GetBuildingHpBonusPct(UserDataModel userData, string structureId)
        {
            float statPercentage = GetTotalOfStatChange(userData, structureId, RefugeeAbilityType.BuildingHP);
            return statPercentage;
        }
        /// <summary>
        /// Converts the DamagePct total into a multiplier: a total of 25 gives 1 + 25 / 100 = 1.25,
        /// and a structure with no assignment gives 1.
        /// </summary>
        public float GetDefensiveBuildingDamageMultiplier(UserDataModel userData, string structureId)
        {
            float damageIncrease = GetTotalOfStatChange(userData, structureId, RefugeeAbilityType.DamagePct);
            return (1f + damageIncrease / 100f);
        }
        /// <summary>
        /// Same total as the multiplier above but returned as the raw figure, 25 rather than 1.25.
        /// </summary>
        public float GetDefensiveBuildingDamagePct(UserDataModel userData, string structureId)
        {
            float damageIncrease = GetTotalOfStatChange(userData, structureId, RefugeeAbilityType.DamagePct);
            return damageIncrease;
        }
        /// <summary>
        /// Gives the extra hourly output in resource units. It finds the building name for the
        /// structure, reads ResourcePerHour from that building's ResourceGenerationData and scales
        /// it by the production percentage: 200 per hour with a 15 percent total gives 200 * 0.15 =
        /// 30. A missing name or missing generation data logs an error and returns 0.
        /// </summary>
        public float GetResourceGenerationIncreaseAmount(UserDataModel userData, string structureId)
        {
            string buildingName = userDataManager.GetBuildingNameFromId(structureId, true, userData);
            // The building name keys the static-data lookup below, so a null or empty name ends
            // the calculation here.
            if (String.IsNullOrEmpty(buildingName)) 
            {
                logger.LogError("Could not find user site data for structure ID: " + structureId);
                return 0f;
            }
            ResourceGenerationData generationData = staticData.GetFirstDataComponent<ResourceGenerationData>(buildingName, false);
            if (generationData == null)
            {
                logger.LogError("Could not find resource generation data for structure ID: " + structureId);
                return 0f;
            }
            float resourcePerHour = generationData.ResourcePerHour;
            float percentageIncrease = GetResourceGenerationIncrease(userData, structureId);
            return resourcePerHour * (percentageIncrease / 100f);
        }
        /// <summary>
        /// Raw ResourceProductionPct total used by the amount calculation above; a value of 15
        /// means fifteen percent.
        /// </summary>
        public float GetResourceGenerationIncrease(UserDataModel userData, string structureId)
        {
            float statPercentage = GetTotalOfStatChange(userData, structureId, RefugeeAbilityType.ResourceProductionPct);
            return statPercentage;
        }
        /// <summary>
        /// Returns the extra storage for one currency as a whole number. The currency selects
        /// Supply, Gas or ZChemical capacity from ResourceStorageData, which is multiplied by the
        /// fraction from GetResourceStorageIncrease: 10000 Supply capacity with a 12.5 percent
        /// total gives 10000 * 0.125 = 1250. Any other currency returns 0 without logging.
        /// </summary>
        public int GetResourceStorageIncreaseAmount(UserDataModel userData, string structureId, Currency currency)
        {
            string buildingName = userDataManager.GetBuildingNameFromId(structureId, true, userData);
            if (String.IsNullOrEmpty(buildingName)) 
            {
                logger.LogError("Could not find user site data for structure ID: " + structureId);
                return 0;
            }
            ResourceStorageData storageData = staticData.GetFirstDataComponent<ResourceStorageData>(buildingName, false);
            if (storageData == null)
            {
                logger.LogError("Could not find resource storage data for structure ID: " + structureId);
                return 0;
            }
            int storageCapacity = 0;
            switch (currency)
            {
                case Currency.Supply:
                    storageCapacity = storageData.SupplyStorage;
                break;
                case Currency.Gas:
                    storageCapacity = storageData.GasStorage;
                break;
                case Currency.ZChemical:
                    storageCapacity = storageData.ZChemicalStorage;
                break;
                default:
                    return 0;
            }
            // percentageIncrease holds the added capacity in units here, because
            // GetResourceStorageIncrease already returns a fraction.
            float percentageIncrease = storageCapacity * GetResourceStorageIncrease(userData, structureId);
            // Math.Round rounds midpoints to the even neighbor by default, so 1250.5 becomes 1250
            // and 1251.5 becomes 1252.
            double rounded = Math.Round((double) percentageIncrease);
            return (int) rounded;
        }
        /// <summary>
        /// Returns ResourceCapacityPct as a fraction, 12.5 becoming 0.125, while the Pct variant
        /// below returns the same total undivided.
        /// </summary>
        public float GetResourceStorageIncrease(UserDataModel userData, string structureId)
        {
            float statPercentage = GetTotalOfStatChange(userData, structureId, RefugeeAbilityType.ResourceCapacityPct);
            return statPercentage / 100f;
        }

        public float GetResourceStorageIncreasePct(UserDataModel userData, string structureId)
        {
            float statPercentage = GetTotalOfStatChange(userData, structureId, RefugeeAbilityType.ResourceCapacityPct);
            return statPercentage;
        }

        /// <summary>
        /// Scales the generator's HoldsMax by the structure's ResourceCapacityPct total, computed
        /// in double: HoldsMax 300 with a 10 percent total gives 300 * 0.1 = 30. Lookup failures
        /// log and return 0, as in the other static-data methods.
        /// </summary>
        public int GetGeneratorMaxHoldingIncrease(UserDataModel userData, string structureId)
        {
            string buildingName = userDataManager.GetBuildingNameFromId(structureId, true, userData);
            if (String.IsNullOrEmpty(buildingName)) 
            {
                logger.LogError("Could not find user site data for structure ID: " + structureId);
                return 0;
            }
            ResourceGenerationData generationData = staticData.GetFirstDataComponent<ResourceGenerationData>(buildingName, false);
            if (generationData == null)
            {
                logger.LogError("Could not find resource generation data for structure ID: " + structureId);
                return 0;
            }
            int maxHolding = generationData.HoldsMax;
            double percentageIncrease = GetTotalOfStatChange
                (userData, structureId, RefugeeAbilityType.ResourceCapacityPct) / 100.0;
            return (int) Math.Round(maxHolding * percentageIncrease);
        }

        /// <summary>
        /// The int cast truncates toward zero, so a summed 90.9 seconds becomes 90.
        /// </summary>
        public int GetResearchTimeReductionSec(UserDataModel userData, string structureId)
        {
            int timeReduction = (int) GetTotalOfStatChange(userData, structureId, RefugeeAbilityType.ResearchTimeSec);
            return timeReduction;
        }
        /// <summary>
        /// Seat space is rounded rather than truncated: 2.6 becomes 3, while 2.5 becomes 2 because
        /// midpoints go to the even value.
        /// </summary>
        public int GetCargoTruckSeatSpaceIncrease(UserDataModel userData, string structureId)
        {
            int data = (int) Math.Round((double) GetTotalOfStatChange(userData, structureId, RefugeeAbilityType.CargoTruckSeatSpace));
            return data;
        }

        /// <summary>
        /// Returned as the raw sum; GetBonusValueDescription shows this type with the plain number
        /// format, without a percent sign.
        /// </summary>
        public float GetCargoTruckWallDamageIncrease(UserDataModel userData, string structureId)
        {
            float data = GetTotalOfStatChange(userData, structureId, RefugeeAbilityType.CargoTruckWallDamagePct);
            return data;
        }

        /// <summary>
        /// Returns the summed arrival-time value in seconds; GetBonusValueDescription divides the
        /// same kind of value by 60 to show minutes.
        /// </summary>
        public float GetRefugeeArrivalTimeSec(UserDataModel userData, string structureId)
        {
            float data = GetTotalOfStatChange(userData, structureId, RefugeeAbilityType.RefugeeArrivalTimeInSec);
            return data;
        }

        /// <summary>
        /// Divides the ProtectionRatePct total by 100, so 20 returns 0.2 rather than 1.2.
        /// </summary>
        public float GetProtectionRateIncreaseMultiplier(UserDataModel userData, string structureId)
        {
            float data = GetTotalOfStatChange(userData, structureId, RefugeeAbilityType.ProtectionRatePct) / 100f;
            return data;
        }

        /// <summary>
        /// Takes no structure id: it walks every building in userData, keeps those tagged Armory
        /// and adds each one's WarTruckPower total, so bonuses from several armories stack. The sum
        /// is built in double and truncated at the end, so 3.7 + 2.6 = 6.3 becomes 6.
        /// </summary>
        public int GetTotalWarTruckPowerIncrease(UserDataModel userData)
        {
            double data = 0;
            for (int i = 0; i < userData.Buildings.Count; i++)
            {
                if (userData.Buildings[i].HasTag(StructureTag.Armory))
                {
                    data += GetTotalOfStatChange(userData, userData.Buildings[i].Id, RefugeeAbilityType.WarTruckPower);
                }
            }
            return (int) data;
        }

        /// <summary>
        /// Raw DefenceTowerMaxRange total; its legendary value text appends the localized tiles
        /// suffix.
        /// </summary>
        public float GetMaxRangeIncrease(UserDataModel userData, string structureId)
        {
            float data = GetTotalOfStatChange(userData, structureId, RefugeeAbilityType.DefenceTowerMaxRange);
            return data;
        }

        /// <summary>
        /// Rounded to a whole target count, so 1.6 becomes 2 and 0.5 becomes 0 under
        /// midpoint-to-even rounding.
        /// </summary>
        public int GetMaxTargetsIncrease(UserDataModel userData, string structureId)
        {
            int data = (int) Math.Round((double) GetTotalOfStatChange(userData, structureId, RefugeeAbilityType.DefenceTowerMaxTargets));
            return data;
        }

        /// <summary>
        /// Raw DefenceTowerBuffSpeedBonus total, left undivided; its value text uses the percent
        /// format.
        /// </summary>
        public float GetCrossbowSlowPct(UserDataModel userData, string structureId)
        {
            float data = GetTotalOfStatChange(userData, structureId, RefugeeAbilityType.DefenceTowerBuffSpeedBonus);
            return data;
        }

        /// <summary>
        /// Splash area and trigger radius totals are returned raw, in the same units their
        /// tiles-suffixed value text shows.
        /// </summary>
        public float GetSplashAreaIncrease(UserDataModel userData, string structureId)
        {
            float data = GetTotalOfStatChange(userData, structureId, RefugeeAbilityType.DefenceTowerSplashArea);
            return data;
        }

        public float GetTriggerRadiusIncrease(UserDataModel userData, string structureId)
        {
            float data = GetTotalOfStatChange(userData, structureId, RefugeeAbilityType.DefenceTowerTriggerRadius);
            return data;
        }

        /// <summary>
        /// Biter and giant HP totals are returned undivided, matching their plain number format,
        /// whereas the bony, crawler, spitter and exploder getters below divide by 100.
        /// </summary>
        public float GetBiterHPIncrease(UserDataModel userData, string structureId)
        {
            float data = GetTotalOfStatChange(userData, structureId, RefugeeAbilityType.BiterHP);
            return data;
        }

        public float GetGiantHPIncrease(UserDataModel userData, string structureId)
        {
            float data = GetTotalOfStatChange(userData, structureId, RefugeeAbilityType.GiantHP);
            return data;
        }

        /// <summary>
        /// Converts the percentage total to a fraction, so 30 becomes 0.3.
        /// </summary>
        public float GetBonyDamageIncrease(UserDataModel userData, string structureId)
        {
            float data = GetTotalOfStatChange(userData, structureId, RefugeeAbilityType.BonyDamage) / 100f;
            return data;
        }

        public float GetCrawlerSpeedIncrease(UserDataModel userData, string structureId)
        {
            float data = GetTotalOfStatChange(userData, structureId, RefugeeAbilityType.CrawlerSpeed) / 100f;
            return data;
        }

        /// <summary>
        /// Scavenger resource damage stays a raw percentage, unlike the neighboring damage getters
        /// that divide by 100.
        /// </summary>
        public float GetScavengerResourceDamageIncreasePct(UserDataModel userData, string structureId)
        {
            float data = GetTotalOfStatChange(userData, structureId, RefugeeAbilityType.ScavengerResourceDamage);
            return data;
        }

        public float GetSpitterDamageIncrease(UserDataModel userData, string structureId)
        {
            float data = GetTotalOfStatChange(userData, structureId, RefugeeAbilityType.SpitterDamage) / 100f;
            return data;
        }

        /// <summary>
        /// Raw total, not divided, like the other HP getters.
        /// </summary>
        public float GetAirborneHelmetHPIncrease(UserDataModel userData, string structureId)
        {
            float data = GetTotalOfStatChange(userData, structureId, RefugeeAbilityType.AirborneHelmetHP);
            return data;
        }

        public float GetExploderDamageIncreaseRatio(UserDataModel userData, string structureId)
        {
            float data = GetTotalOfStatChange(userData, structureId, RefugeeAbilityType.ExploderDamage) / 100f;
            return data;
        }

        #region Ability Text Methods

        /// <summary>
        /// Builds the colored target label for a legendary ability: it reads DisplayNameData for
        /// the ability's BuildingWhereActive entry, picks the category color or gray, and wraps
        /// DataUtil's text in the asterisk-prefixed color format.
        /// </summary>
        public string GetLegendaryBonusTargetText(RefugeeLegendaryAbilityData legendaryData, PeopleAbilityCategory category, bool isActive)
        {
            DisplayNameData displayNameData = staticData.GetFirstDataComponent<DisplayNameData>(legendaryData.BuildingWhereActive, false);
            
            string hexColor = GetLegendaryColorString(category, isActive);

            string text = string.Format(LegendaryColorTextFormat, hexColor, DataUtil.GetLegendaryAbilityTextWithDisplayNameData( displayNameData));

            return text;
        }

        public string GetLegendaryColorString(PeopleAbilityCategory category, bool isActive)
        {
            // Inactive bonuses always get gray; active ones index the color table by the
            // category's enum value, so a category with value 1 takes the second entry.
            return isActive ? LegendaryAbilityCategoryColors[(int)category] : GrayColorFormat;
        }

        /// <summary>
        /// Chooses a format from the ability type: percent types become +N%, count and HP types +N,
        /// and range-like types +N followed by the localized tiles suffix. Types outside the
        /// switch, including the regular ones handled by GetBonusValueDescription, yield an empty
        /// string.
        /// </summary>
        public string GetLegendaryBonusValueText(RefugeeLegendaryAbilityData abilityData)
        {
            string valueText = string.Empty;

            switch (abilityData.Type)
            {
                case RefugeeAbilityType.ProtectionRatePct:
                case RefugeeAbilityType.DefenceTowerBuffSpeedBonus:
                case RefugeeAbilityType.BonyDamage:
                case RefugeeAbilityType.CrawlerSpeed:
                case RefugeeAbilityType.ScavengerResourceDamage:
                case RefugeeAbilityType.SpitterDamage:
                case RefugeeAbilityType.ExploderDamage:
                    valueText = string.Format(PercentileValueAssignmentBonusFormat, abilityData.Value);
                    break;

                case RefugeeAbilityType.WarTruckPower:
                case RefugeeAbilityType.DefenceTowerMaxTargets:
                case RefugeeAbilityType.BiterHP:
                case RefugeeAbilityType.GiantHP:
                case RefugeeAbilityType.AirborneHelmetHP:
                    valueText = string.Format(NormalValueAssignmentBonusFormat, abilityData.Value);
                    break;

                case RefugeeAbilityType.DefenceTowerMaxRange:
                case RefugeeAbilityType.DefenceTowerSplashArea:
                case RefugeeAbilityType.DefenceTowerTriggerRadius:
                    // The suffix is fetched on every call and joined with no space, so a value of
                    // 1.5 prints as +1.5 directly followed by the suffix text.
                    valueText = string.Format(NormalValueAssignmentBonusWithUnitFormat, abilityData.Value, localizationManager.GetString(TilesValuePostfix));
                    break;
            }
            return valueText;
        }

        /// <summary>
        /// Maps each legendary ability type to its localized name with no color markup; any other
        /// type returns an empty string.
        /// </summary>
        public string GetLegendaryBonusName(RefugeeAbilityType type)
        {
            string nameText = string.Empty;

            switch (type)
            {
                case RefugeeAbilityType.ProtectionRatePct:
                    nameText = localizationManager.GetString(AssignmentBonusProtectionRate);
                    break;

                case RefugeeAbilityType.WarTruckPower:
                    nameText = localizationManager.GetString(AssignmentBonusWarTruckPower);
                    break;

                case RefugeeAbilityType.DefenceTowerMaxRange:
                    nameText = localizationManager.GetString(AssignmentBonusMaxRange);
                    break;

                case RefugeeAbilityType.DefenceTowerMaxTargets:
                    nameText = localizationManager.GetString(AssignmentBonusMaxTargets);
                    break;

                case RefugeeAbilityType.DefenceTowerBuffSpeedBonus:
                    nameText = localizationManager.GetString(AssignmentBonusCrossbowSlow);
                    break;

                case RefugeeAbilityType.DefenceTowerSplashArea:
                    nameText = localizationManager.GetString(AssignmentBonusSplashArea);
                    break;

                case RefugeeAbilityType.DefenceTowerTriggerRadius:
                    nameText = localizationManager.GetString(AssignmentBonusTriggerRadius);
                    break;

                case RefugeeAbilityType.BiterHP:
                    nameText = localizationManager.GetString(AssignmentBonusBiterHP);
                    break;

                case RefugeeAbilityType.GiantHP:
                    nameText = localizationManager.GetString(AssignmentBonusGiantHP);
                    break;

                case RefugeeAbilityType.BonyDamage:
                    nameText = localizationManager.GetString(AssignmentBonusBonyDamage);
                    break;

                case RefugeeAbilityType.CrawlerSpeed:
                    nameText = localizationManager.GetString(AssignmentBonusCrawlerSpeed);
                    break;

                case RefugeeAbilityType.ScavengerResourceDamage:
                    nameText = localizationManager.GetString(AssignmentBonusScavengerResourceDamage);
                    break;

                case RefugeeAbilityType.SpitterDamage:
                    nameText = localizationManager.GetString(AssignmentBonusSpitterDamage);
                    break;

                case RefugeeAbilityType.AirborneHelmetHP:
                    nameText = localizationManager.GetString(AssignmentBonusAirborneHelmetHP);
                    break;

                case RefugeeAbilityType.ExploderDamage:
                    nameText = localizationManager.GetString(AssignmentBonusExploderDamage);
                    break;
            }
            return nameText;
        }


        /// <summary>
        /// Colored overload: resolves the plain name through the method above and wraps it in the
        /// color format without an asterisk, using gray when isActive is false.
        /// </summary>
        public string GetLegendaryBonusName(RefugeeAbilityType type, PeopleAbilityCategory category, bool isActive)
        {
            string nameText = string.Empty;
            string hexColor = GetLegendaryColorString(category, isActive);

            nameText = GetLegendaryBonusName(type);

            nameText = string.Format(ColorTextFormat, hexColor, nameText);

            return nameText;

        }

        /// <summary>
        /// Localized name for the regular bonus types; legendary types fall through the switch and
        /// return an empty string.
        /// </summary>
        public string GetBonusNameDescription(RefugeeAbilityType type)
        {
            string names = string.Empty;

            switch (type)
            {
                case Obbenor.Game.Data.RefugeeAbilityType.BuildingHP:
                    names = localizationManager.GetString(AssignmentBonusBuildingHP);
                    break;
                case Obbenor.Game.Data.RefugeeAbilityType.ResourceCapacityPct:
                    //Resource Storage
                    names = localizationManager.GetString(AssignmentBonusResourceCapacity);
                    break;
                case Obbenor.Game.Data.RefugeeAbilityType.DamagePct:
                    //DPS
                    names = localizationManager.GetString(AssignmentBonusDPS);
                    break;
                case Obbenor.Game.Data.RefugeeAbilityType.CargoTruckSeatSpace:
                    //Seat Space
                    names = localizationManager.GetString(AssignmentBonusSeatSpace);
                    break;
                case Obbenor.Game.Data.RefugeeAbilityType.CargoTruckWallDamagePct:
                    //Wall Damage
                    names = localizationManager.GetString(AssignmentBonusWallDamage);
                    break;
                case Obbenor.Game.Data.RefugeeAbilityType.ResearchTimeSec:
                    //Research Speed
                    names = localizationManager.GetString(AssignmentBonusResearchSpeed);
                    break;
                case Obbenor.Game.Data.RefugeeAbilityType.ResourceProductionPct:
                    //Resource Production
                    names = localizationManager.GetString(AssignmentBonusResourceProduction);
                    break;
                case Obbenor.Game.Data.RefugeeAbilityType.RefugeeArrivalTimeInSec:
                    //Refugee Arrival Time
                    names = localizationManager.GetString(AssignmentBonusRefugeeArrivalTime);
                    break;
                case Obbenor.Game.Data.RefugeeAbilityType.WorkerCount:
                    //Worker Count
                    names = localizationManager.GetString(AssignmentBonusWorkerCount);
                    break;
            }
        
            return names;
        }

        /// <summary>
        /// Formats a regular bonus value for display: percentages as +N%, seat space, wall damage
        /// and worker count as +N, research time as a negative duration, and refugee arrival time
        /// converted from seconds to minutes. Unlisted types return an empty string.
        /// </summary>
        public string GetBonusValueDescription(RefugeeAbilityType type, float value)
        {
            string bonusString = string.Empty;

            switch (type)
            {
                case Obbenor.Game.Data.RefugeeAbilityType.BuildingHP:
                    //Building HP
                    bonusString = String.Format(PercentileValueAssignmentBonusFormat, value);
                    break;
                case Obbenor.Game.Data.RefugeeAbilityType.ResourceCapacityPct:
                    //Resource Storage
                    bonusString = String.Format(PercentileValueAssignmentBonusFormat, value);
                    break;
                case Obbenor.Game.Data.RefugeeAbilityType.DamagePct:
                    //DPS
                    bonusString = String.Format(PercentileValueAssignmentBonusFormat, value);
                    break;
                case Obbenor.Game.Data.RefugeeAbilityType.CargoTruckSeatSpace:
                    //Seat Space
                    bonusString = String.Format(NormalValueAssignmentBonusFormat, value);
                    break;
                case Obbenor.Game.Data.RefugeeAbilityType.CargoTruckWallDamagePct:
                    //Wall Damage
                    bonusString = String.Format(NormalValueAssignmentBonusFormat, value);
                    break;
                case Obbenor.Game.Data.RefugeeAbilityType.ResearchTimeSec:
                    //Research Speed
                    int seconds = (int) value;
                    TimeSpan bonus = new TimeSpan(0, 0, seconds);
                    string durationString = "-" + UiUtil.GetTimeStringWithStringBuilder(bonus, false, false);
                    bonusString = durationString;
                    break;
                case Obbenor.Game.Data.RefugeeAbilityType.ResourceProductionPct:
                    //Resource Production
                    bonusString = String.Format(PercentileValueAssignmentBonusFormat, value);
                    break;
                case Obbenor.Game.Data.RefugeeAbilityType.RefugeeArrivalTimeInSec:
                    //Refugee Arrival Time
                    bonusString = String.Format(TimeValueAssignmentBonusFormat, value / 60);
                    break;
                case Obbenor.Game.Data.RefugeeAbilityType.WorkerCount:
                    //Worker Count
                    bonusString = String.Format(NormalValueAssignmentBonusFormat, value);
                    break;
            }
            return bonusString;
        }

        #endregion

        #region helper methods
        /// <summary>
        /// Cached lookup for one structure and one ability. With no assignment for the structure it
        /// returns 0 and stores nothing. Otherwise a value already in the assignment's
        /// CachedStatChanges is returned as is; on a miss the total is computed from AssignedPeople
        /// and added. This class never removes or updates an entry, so once stored, that total is
        /// what every later call here returns.
        /// </summary>
        float GetTotalOfStatChange(UserDataModel userData, string structureId, RefugeeAbilityType ability)
        {
            AssignmentUserData assignmentData = assignmentManager.GetAssignmentForObjectId(userData, structureId);
            if (assignmentData == null)
            {
                return 0;
            }
            if (assignmentData.CachedStatChanges.ContainsKey(ability))
            {
                return assignmentData.CachedStatChanges[ability];
            }

            float value = GetTotalOfStatChange(userData, assignmentData.AssignedPeople, structureId, ability);
            // Add cannot meet an existing key because ContainsKey returned false just above; a
            // zero total is cached too, so later calls skip the refugee lookups.
            assignmentData.CachedStatChanges.Add(ability, value);
            return value;
        }

        //We could use this function anywhere if we need other people lists than just the assignments in that particular building
        public float GetTotalOfStatChange(UserDataModel userData, List<string> refugeeList, string structureId, RefugeeAbilityType ability)
        {
            // Sums over any list of refugee ids, not only a structure's assignment, and never
            // caches. For each id it adds the refugee's base ability value and its legendary value
            // for this structure, so a refugee with 10 base and 5 legendary adds 15. An empty list
            // returns 0, a repeated id is counted each time it appears, and an id with no refugee
            // data is logged and skipped.
            float percentageIncrease = 0;
            for (int i = 0; i < refugeeList.Count; i++)
            {
                string refugeeId = refugeeList[i];
                RefugeeData refugeeStaticData = userRefugeeDataManager.GetRefugeeData(refugeeId, false);
                if (refugeeStaticData != null)
                {
                    percentageIncrease += userRefugeeDataManager.GetRefugeeAbilityValue(ability, refugeeStaticData);
                    percentageIncrease += userRefugeeDataManager.GetRefugeeLegendaryAbilityValue(ability, refugeeStaticData, structureId, userData);
                }
                else
                {
                    logger.LogError("Could not find static data for refugee: " + refugeeId);
                }
            }
            return percentageIncrease;
        }
        #endregion
    }
}
