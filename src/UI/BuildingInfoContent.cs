/*
 * Fills a building info panel with stat rows for the selected structure or truck, and can overlay
 * the differences a next level would bring. DisplayBuildingInfo resolves each static data
 * component by building name and hides every row through ClearInfoObject. It then shows and fills
 * only the rows whose data exists, adding per-user bonuses from AssignmentBonusManager to the base
 * values. Update uses the cached userData, buildingId and data fields to refresh the
 * time-dependent rows about once a second. DisplayUpgradeUI compares next-level data against those
 * same cached fields, so it has to follow DisplayBuildingInfo, and HideUpgradeUI removes what it
 * added.
 */
using System;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.UI;
using Obbenor.Game.Util;
using UnityEngine;

namespace Obbenor.Game.UI
{
    public class BuildingInfoContent : MonoBehaviour
    {
        /// <summary>
        /// Root of every stat row; DisplayBuildingInfo turns it off for structures tagged Nature,
        /// which leaves the panel without any stats.
        /// </summary>
        public GameObject InfoObject;
        /// <summary>
        /// Resized only at the very end of DisplayBuildingInfo, after every row has been shown or
        /// hidden, so the background matches the rows that stay visible.
        /// </summary>
        public BackgroundResizer BackgroundObject;

        /// <summary>
        /// Every row here is hidden by ClearInfoObject and turned on again only when the displayed
        /// building has the matching data. DisplayUpgradeUI later reads each row's active state to
        /// decide whether to compute a delta for it.
        /// </summary>
        public BuildingInfoTextUI HpInfo;
        public BuildingInfoTextUI DpsInfo;
        public BuildingInfoTextUI PowerInfo;
        public BuildingInfoTextUI ZombieSeatInfo;
        public BuildingInfoTextUI WallCrashDamageInfo;
        public BuildingInfoTextUI ResearchIconInfo;

        public AttackInfoUI AttackTypeInfo;
        public BuildingInfoTextUI InstantDamageInfo;
        public BuildingInfoTextUI DotDamageInfo;
        public BuildingInfoTextUI StackDamageInfo;
        public BuildingInfoTextUI TriggerRadiusInfo;
        public BuildingInfoTextUI RadiusInfo;

        public BuildingInfoTextUI PeopleCapacityInfo;
        public BuildingInfoTextUI ResourceProductionInfo;
        /// <summary>
        /// The three storage sliders are shared by the bunker, storage and generator paths. A later
        /// path in DisplayBuildingInfo re-initializes a slider that an earlier path already set.
        /// </summary>
        public BuildingInfoSliderUI GasStoredInfo;
        public BuildingInfoSliderUI SupplyStoredInfo;
        public BuildingInfoSliderUI ZChemicalStoredInfo;
        public BuildingInfoTextUI RefugeeStorageInfo;
        public BuildingInfoSliderUI RefugeeArrivalInfo;
        public BuildingInfoTextUI AntilootingInfo;
        public BuildingInfoSliderUI GeneratedAntilootingInfo;
        public BuildingInfoTextUI SlowEffectInfo;
        /// <summary>
        /// Filled in one call from the whole ArrivalRefugeeInfoData object rather than from
        /// separate values.
        /// </summary>
        public BuildingInfoTextUIForQS ArrivalRefugeeGradeInfo;

        /// <summary>
        /// Static data components cached by DisplayBuildingInfo, looked up by building name. A null
        /// field means the building lacks that component. Update and DisplayUpgradeUI read these
        /// fields later without looking them up again.
        /// </summary>
        private StructureData structData;
        private ResourceGenerationData resGenData;
        private ResourceStorageData resStoreData;
        private QuarantineStationData quarantineStationData;
        private BunkerData bunkerData;
        private ProtectionRateBuffData protectionRateData;
        private CargoTruckData cargoTruckData;
        private PawnData pawnData;
        private LoudspeakerData loudspeakerData;
        private ArrivalRefugeeInfoData arrivalRefugeeInfoData;

        /// <summary>
        /// In the value formats, placeholder {0} receives the base value and {1} the bonus when
        /// they are passed to a row's SetValue or InitializeSlider.
        /// </summary>
        private const string AdditionalValueFormat = "<color=#F2B597FF>+{1:#,##0.#}</color>";

        private const string AdditionalSmallValueFormat = "<color=#F2B597FF>+{1:#,##0.##}</color>";

        private const string SubtractValueDescription = "<color=#F2B597FF>-{1:n0}</color>";

        private const string AddPctValueWithDecimalDescription = "<color=#F2B597FF>+{1:0.#}%</color>";

        private const string AddBunkerPctValueDescription = "<color=#9BCCDDFF>+{1:0.#}%</color>";

        /// <summary>
        /// Uses placeholder {2} instead of {1}, so it reads the third value given to
        /// AntilootingInfo.SetValue, the bunker protection percentage.
        /// </summary>
        private const string AddBunkerPctValueAfterRefugeeAntilootingDescription = "<color=#9BCCDDFF>+{2:0.#}%</color>";

        private const string ResearchTimeValueFormat = "<color=#F2B597FF>{0:0}</color>";

        /// <summary>
        /// The names without braces are localization keys. The string that
        /// LocalizationManager.GetString returns for them is then used as a format or as display
        /// text.
        /// </summary>
        private const string MaxValueDescription = "max_value_description";

        private const string ValueDescription = "{0:n0}";

        private const string DpsValueDescription = "{0:#,##0.#}";

        private const string DotDamageValueDescription = "dot_damage_value_description";

        private const string DotDamageWithBonusValueDescription = "dot_damage_value_with_bonus_description";

        private const string PtcValueDescription = "{0:n0}%";

        private const string StackValueDescription = "x{0:n0}";

        private const string QuaratineStationOverPopulationCountFormat = "<color=#D6263DFF>{0:n0}</color>/{1:n0}";

        private const string LoudspeakerDistanceValueDescription = "normal_tile_unit";

        private const string LoudspeakerMinMaxDistanceValueDescription = "min_max_title_unit";

        private const string ArrivalTimeValueDescription = "arrival_time_value_description";

        private const string AntilootingText = "antilooting";

        private const string GeneratedAntilootingText = "generated_antilooting";

        private const string AttackTypeSplashStart = "attack_type_splash_start";

        private const string AttackTypeSplashEnd = "attack_type_splash_end";

        private const string AttackTypeMultiple = "attack_type_multiple";

        private const string AttackTypeSingle = "attack_type_single";

        private const string AttackTypeAttract = "attack_type_attract";

        private const string FullText = "full";

        private const string DisableText = "disable";

        private const string DisabledText = "disabled";

        private const float BunkerAntilootingRatePct = 100f;
        private const float UpdateTimeValue = 1f;
        /// <summary>
        /// Accumulator passed by reference to UpdateTime.UpdateTimeInaccurately together with a
        /// one-second period. DisplayBuildingInfo resets it to 1 each time a building is shown.
        /// </summary>
        private float currentUpdateTimeValue;

        /// <summary>
        /// Instance id of the building last shown. Per-user bonus, timer, buff and refugee lookups
        /// use it, while static data lookups use the building name instead.
        /// </summary>
        private string buildingId;
        /// <summary>
        /// Stays null until the first DisplayBuildingInfo call, which keeps Update from refreshing
        /// anything before a building has been shown.
        /// </summary>
        private UserDataModel userData;

        /// <summary>
        /// Each service property below resolves through this context on every access rather than
        /// keeping a reference.
        /// </summary>
        private static Obbenor.Game.IOC.Context context
        {
            get
            {
                return Obbenor.Game.IOC.MainContext.Instance;
            }
        }

        private UserDataManager userDataManager
        {
            get
            {
                return BuildingInfoContent.context.GetInstance<UserDataManager>(true);
            }
        }

        private AssignmentManager assignmentManager
        {
            get
            {
                return BuildingInfoContent.context.GetInstance<AssignmentManager>(true);
            }
        }

        private AssignmentBonusManager assignmentBonusManager
        {
            get
            {
                return BuildingInfoContent.context.GetInstance<AssignmentBonusManager>(true);
            }
        }

        private UserRefugeeManager userRefugeeManager
        {
            get
            {
                return BuildingInfoContent.context.GetInstance<UserRefugeeManager>(true);
            }
        }

        private Obbenor.Game.Util.ILoggerHandler logger
        {
            get
            {
                return BuildingInfoContent.context.GetInstance<Obbenor.Game.Util.ILoggerHandler>(true);
            }
        }

        private IStaticDataModel staticData
        {
            get
            {
                return BuildingInfoContent.context.GetInstance<IStaticDataModel>(true);
            }
        }

        private Obbenor.Game.World.WorldEngine worldEngine
        {
            get
            {
                return BuildingInfoContent.context.GetInstance<Obbenor.Game.World.WorldEngine>(true);
            }
        }

        private MissionManager missionManager
        {
            get
            {
                return BuildingInfoContent.context.GetInstance<MissionManager>(true);
            }
        }

        private CurrencyManager currenyManager
        {
            get
            {
                return BuildingInfoContent.context.GetInstance<CurrencyManager>(true);
            }
        }

        private TimerManager timerManager
        {
            get
            {
                return BuildingInfoContent.context.GetInstance<TimerManager>(true);
            }
        }

        private CargoTruckManager cargoTruckManager
        {
            get
            {
                return BuildingInfoContent.context.GetInstance<CargoTruckManager>(true);
            }
        }

        private LockManager lockManager
        {
            get
            {
                return BuildingInfoContent.context.GetInstance<LockManager>(true);
            }
        }

        private BuffEffectManager buffEffectManager
        {
            get
            {
                return BuildingInfoContent.context.GetInstance<BuffEffectManager>(true);
            }
        }

        private LocalizationManager localizationManager
        {
            get
            {
                return BuildingInfoContent.context.GetInstance<LocalizationManager>(true);
            }
        }

        /// <summary>
        /// buildingId identifies the placed instance for user-state and bonus lookups, and
        /// buildingName is the static-data key for every component. The order of steps matters:
        /// cache data, clear rows, fill rows, then resize the background.
        /// </summary>
        public void DisplayBuildingInfo(UserDataModel userData, string buildingId, string buildingName)
        {
            // Same value as the period used in Update, set again whenever another building is
            // displayed.
            this.currentUpdateTimeValue = 1f;
            this.userData = userData;
            this.buildingId = buildingId;
            // Can be null, so several branches below check it before reading tags from the
            // structure.
            Obbenor.Game.World.Structure structureFromId = this.worldEngine.World.GetStructureFromId(buildingId);
            if (structureFromId != null && structureFromId.HasTag(StructureTag.Nature))
            {
                this.InfoObject.SetActive(false);
            }
            else
            {
                this.InfoObject.SetActive(true);
                // The second argument is false for every lookup. A null result only means the
                // building has no such component, and the rows tied to it stay hidden.
                this.structData = this.staticData.GetFirstDataComponent<StructureData>(buildingName, false);
                this.resGenData = this.staticData.GetFirstDataComponent<ResourceGenerationData>(buildingName, false);
                this.resStoreData = this.staticData.GetFirstDataComponent<ResourceStorageData>(buildingName, false);
                this.quarantineStationData = this.staticData.GetFirstDataComponent<QuarantineStationData>(buildingName, false);
                this.bunkerData = this.staticData.GetFirstDataComponent<BunkerData>(buildingName, false);
                this.protectionRateData = this.staticData.GetFirstDataComponent<ProtectionRateBuffData>(buildingName, false);
                this.loudspeakerData = this.staticData.GetFirstDataComponent<LoudspeakerData>(buildingName, false);
                this.arrivalRefugeeInfoData = this.staticData.GetFirstDataComponent<ArrivalRefugeeInfoData>(buildingName, false);
                // Truck lookups reuse the building id and name, so a truck gets the same panel
                // path as a structure.
                string truckId = buildingId;
                string truckName = buildingName;
                this.cargoTruckData = this.staticData.GetFirstDataComponent<CargoTruckData>(truckName, false);
                this.pawnData = this.staticData.GetFirstDataComponent<PawnData>(truckName, false);

                // The component is reused between buildings, so every row is hidden before any row
                // is filled; without this, rows from the previously shown building would stay
                // visible.
                this.ClearInfoObject();
                if (structureFromId != null || this.structData != null && this.structData.Tags.Contains(StructureTag.Wall))
                {
                    // The HP bonus is floored before display. For example, Health 1005 with a 15
                    // percent bonus gives 150.75, which is shown as +150.
                    float health = this.structData.Health;
                    float buildingHpBonusPct = this.assignmentBonusManager.GetBuildingHpBonusPct(userData, buildingId);
                    float hpBonus = health * (buildingHpBonusPct / 100f);
                    hpBonus = Mathf.Floor(hpBonus);
                    this.HpInfo.SetValue(health, hpBonus, "{0:n0}", "<color=#F2B597FF>+{1:#,##0.#}</color>");
                }
                // Weapon rows appear only for structures that name a DefenceWeapon and have no
                // cargo truck data; trucks get their wall crash damage from pawn data further
                // down.
                if (this.structData != null && !string.IsNullOrEmpty(this.structData.DefenceWeapon) && this.cargoTruckData == null)
                {
                    WeaponData defenceWeaponData = this.staticData.GetFirstDataComponent<WeaponData>(this.structData.DefenceWeapon, false);
                    if (defenceWeaponData != null)
                    {
                        // A weapon counts as damage-over-time when it has any poison or burning
                        // duration, and that changes which damage rows appear.
                        bool isDotWeapon = defenceWeaponData.PoisonDuration > 0.0 || defenceWeaponData.BurningDuration > 0.0;
                        // The multiplier is turned into a bonus fraction by subtracting 1. For
                        // example, 1.2 becomes 0.2, so 50 damage gets a +10 bonus before
                        // ConvertDamageForDisplay.
                        float multiplier = this.assignmentBonusManager.GetDefensiveBuildingDamageMultiplier(userData, buildingId) - 1f;
                        // A trap whose weapon has no damage-over-time shows a single-hit damage
                        // row and its trigger radius instead of DPS.
                        if (this.structData.HasTag(StructureTag.Trap) && !isDotWeapon)
                        {
                            StructureControllerData structureControllerData = this.staticData.GetFirstDataComponent<StructureControllerData>(this.structData.EntityName, false);
                            float damage = defenceWeaponData.Damage;
                            float damageBonus = UiUtil.ConvertDamageForDisplay(multiplier * damage);
                            this.InstantDamageInfo.SetValue(damage, damageBonus, "{0:#,##0.#}", "<color=#F2B597FF>+{1:#,##0.#}</color>");
                            if (structureControllerData != null)
                            {
                                this.TriggerRadiusInfo.SetValue(structureControllerData.TriggerRadius, 0.0f, this.localizationManager.GetString("normal_tile_unit"), null);
                            }
                        }
                        else if (defenceWeaponData.Damage > 1.0)
                        {
                            // The DPS row is reached for non-trap weapons or damage-over-time
                            // weapons, and only when per-shot damage exceeds 1.
                            float dps = this.GetDps(defenceWeaponData);
                            float dpsBonus = UiUtil.ConvertDamageForDisplay(multiplier * dps);
                            // Bonuses under 0.1 switch to a two-decimal format so they don't show
                            // as +0. For example, a 0.04 bonus is shown as +0.04.
                            if (dpsBonus >= 0.1f)
                            {
                                this.DpsInfo.SetValue(dps, dpsBonus, "{0:#,##0.#}", "<color=#F2B597FF>+{1:#,##0.#}</color>");
                            }
                            else
                            {
                                this.DpsInfo.SetValue(dps, dpsBonus, "{0:#,##0.#}", "<color=#F2B597FF>+{1:#,##0.##}</color>");
                            }
                        }
                        if (isDotWeapon)
                        {
                            float dotDamage = this.GetDotDamage(defenceWeaponData);
                            // Poison is checked before burning, matching GetDotDamage, so a weapon
                            // with both durations shows the poison duration and total.
                            float dotDuration = 0.0f;
                            if (defenceWeaponData.PoisonDuration > 0.0)
                            {
                                dotDuration = defenceWeaponData.PoisonDuration;
                                // The stack row appears only when poison can stack, showing the
                                // cap as x followed by the count with no bonus part.
                                if (defenceWeaponData.PoisonCumulationMax > 0)
                                {
                                    float poisonCumulationMax = defenceWeaponData.PoisonCumulationMax;
                                    this.StackDamageInfo.SetValue(poisonCumulationMax, 0.0f, "x{0:n0}", string.Empty);
                                }
                            }
                            else if (defenceWeaponData.BurningDuration > 0.0)
                                dotDuration = defenceWeaponData.BurningDuration;
                            float dotDamageBonus = UiUtil.ConvertDamageForDisplay(multiplier * dotDamage);
                            // The localized strings must match the argument order. The with-bonus
                            // text receives total damage, bonus and duration as {0}, {1} and {2}.
                            // The plain text receives damage and duration as {0} and {1}.
                            if ((double)multiplier > 0.0)
                            {
                                this.DotDamageInfo.AmountText.text = string.Format(this.localizationManager.GetString("dot_damage_value_with_bonus_description"), dotDamage, dotDamageBonus, dotDuration);
                            }
                            else
                            {
                                this.DotDamageInfo.AmountText.text = string.Format(this.localizationManager.GetString("dot_damage_value_description"), dotDamage, dotDuration);
                            }
                            this.DotDamageInfo.SetActive(true);
                        }
                        // Attack type depends on the weapon. Splash means an area radius with no
                        // target limit; multiple means an area radius with a target cap; single
                        // means no area radius. Each type gets its own bonus lookup.
                        if (defenceWeaponData.AreaDamageRadius > 0.0 && defenceWeaponData.MaxTargetsPerShot == 0)
                        {
                            float splashAreaIncrease = this.assignmentBonusManager.GetSplashAreaIncrease(userData, structureFromId.Id);
                            this.AttackTypeInfo.SetSplashValue(defenceWeaponData.AreaDamageRadius, splashAreaIncrease, this.localizationManager.GetString("attack_type_splash_start"), "<color=#F2B597FF>+{1:#,##0.#}</color>", this.localizationManager.GetString("attack_type_splash_end"));
                        }
                        else if (defenceWeaponData.AreaDamageRadius > 0.0)
                        {
                            int maxTargetsIncrease = this.assignmentBonusManager.GetMaxTargetsIncrease(userData, structureFromId.Id);
                            this.AttackTypeInfo.SetMultipleAttackValue(this.localizationManager.GetString("attack_type_multiple"), defenceWeaponData.MaxTargetsPerShot, "{0:n0}", maxTargetsIncrease, "<color=#F2B597FF>+{1:#,##0.#}</color>");
                        }
                        else
                            this.AttackTypeInfo.SetValue(0.0f, 0.0f, this.localizationManager.GetString("attack_type_single"), string.Empty);
                        // The slow row appears for weapons with a buff duration, combining
                        // BuffSpeedBonus with the user's crossbow slow bonus.
                        if (defenceWeaponData.BuffDuration > 0.0)
                        {
                            float crossbowSlowPct = this.assignmentBonusManager.GetCrossbowSlowPct(userData, structureFromId.Id);
                            this.SlowEffectInfo.SetValue(defenceWeaponData.BuffSpeedBonus, crossbowSlowPct, "{0:n0}%", "<color=#F2B597FF>+{1:#,##0.#}</color>");
                            this.SlowEffectInfo.SetActive(true);
                        }
                    }
                }
                // Research time reduction is shown only for mission buildings, Zlab and Armory
                // structures.
                if (structureFromId != null && structureFromId.HasAnyTag(StructureTag.MissionBuilding, StructureTag.Zlab, StructureTag.Armory))
                {
                    int researchTimeReductionSec = this.assignmentBonusManager.GetResearchTimeReductionSec(userData, buildingId);
                    // The reduction is negated before it is turned into a time string.
                    string researchTimeReductionString = UiUtil.GetTimeStringWithStringBuilder(new TimeSpan(0, 0, -researchTimeReductionSec), false, true);
                    if (researchTimeReductionSec != 0)
                    {
                        // A numeric format applied to a string argument has no effect, so the two
                        // branches differ only in the highlighted wrapping used when the reduction
                        // is nonzero.
                        this.ResearchIconInfo.AmountText.text = string.Format("<color=#F2B597FF>{0:0}</color>", researchTimeReductionString);
                    }
                    else
                    {
                        this.ResearchIconInfo.AmountText.text = string.Format("{0:n0}", researchTimeReductionString);
                    }

                    this.ResearchIconInfo.SetActive(true);
                }
                // People capacity is shown only for positive storage and always with a zero bonus.
                if (this.resStoreData != null && this.resStoreData.PeopleStorage > 0)
                    this.PeopleCapacityInfo.SetValue(this.resStoreData.PeopleStorage, 0.0f, "{0:n0}", "<color=#F2B597FF>+{1:#,##0.#}</color>");
                // Buildings that generate protection fill the antilooting rows through the same
                // method that Update calls each second.
                if (this.protectionRateData != null)
                    this.UpdateProtectionBuffData();
                if (this.bunkerData != null)
                {
                    // A bunker without saved user data is shown as empty, with zero banked gas and
                    // supply.
                    BunkerUserData bunkerUserData = this.userDataManager.GetBunkerUserData(userData, buildingId);
                    if (bunkerUserData == null)
                    {
                        bunkerUserData = new BunkerUserData();
                        bunkerUserData.BankedSupply = 0;
                        bunkerUserData.BankedGas = 0;
                    }
                    // The storage increase is multiplied by the bunker's maximum, so it works as a
                    // ratio. For example, 10000 times 0.1 adds 1000.
                    float gasStorageIncrease = this.bunkerData.MaxGasStorage * this.assignmentBonusManager.GetResourceStorageIncrease(userData, buildingId);
                    float supplyStorageIncrease = this.bunkerData.MaxSupplyStorage * this.assignmentBonusManager.GetResourceStorageIncrease(userData, buildingId);
                    this.GasStoredInfo.InitializeSlider(this.bunkerData.MaxGasStorage, gasStorageIncrease, bunkerUserData.BankedGas, false, this.localizationManager.GetString("max_value_description"), "<color=#F2B597FF>+{1:#,##0.#}</color>");
                    this.SupplyStoredInfo.InitializeSlider(this.bunkerData.MaxSupplyStorage, supplyStorageIncrease, bunkerUserData.BankedSupply, false, this.localizationManager.GetString("max_value_description"), "<color=#F2B597FF>+{1:#,##0.#}</color>");
                    this.GasStoredInfo.SetActive(true);
                    // The slider icons are hidden here; UpdateResourceProductionData turns the
                    // icon back on only for the slider of a generator's resource.
                    this.GasStoredInfo.TextIcon.SetActive(false);
                    this.SupplyStoredInfo.SetActive(true);
                    this.SupplyStoredInfo.TextIcon.SetActive(false);
                    this.ZChemicalStoredInfo.SetActive(false);
                    this.ZChemicalStoredInfo.TextIcon.SetActive(false);
                }
                if (this.resGenData != null)
                {
                    this.UpdateResourceProductionData();
                    this.ResourceProductionInfo.SetActive(true);
                }
                // Storage buildings use an absolute increase amount and the structure's current
                // remaining resource. Unlike the bunker path, they read structureFromId directly.
                if (this.resStoreData != null)
                {
                    if (this.resStoreData.GasStorage > 0)
                    {
                        float gasStorage = this.resStoreData.GasStorage;
                        float storageIncreaseAmount = this.assignmentBonusManager.GetResourceStorageIncreaseAmount(userData, buildingId, Currency.Gas);
                        float remainedResource = structureFromId.GetRemainedResource(Currency.Gas);
                        this.GasStoredInfo.InitializeSlider(gasStorage, storageIncreaseAmount, remainedResource, false, this.localizationManager.GetString("max_value_description"), "<color=#F2B597FF>+{1:#,##0.#}</color>");
                        this.GasStoredInfo.SetActive(true);
                        this.GasStoredInfo.TextIcon.SetActive(false);
                    }
                    if (this.resStoreData.SupplyStorage > 0)
                    {
                        float supplyStorage = this.resStoreData.SupplyStorage;
                        float storageIncreaseAmount = this.assignmentBonusManager.GetResourceStorageIncreaseAmount(userData, buildingId, Currency.Supply);
                        float remainedResource = structureFromId.GetRemainedResource(Currency.Supply);
                        this.SupplyStoredInfo.InitializeSlider(supplyStorage, storageIncreaseAmount, remainedResource, false, this.localizationManager.GetString("max_value_description"), "<color=#F2B597FF>+{1:#,##0.#}</color>");
                        this.SupplyStoredInfo.SetActive(true);
                        this.SupplyStoredInfo.TextIcon.SetActive(false);
                    }
                }
                // The antilooting row applies to generators and to storages that hold gas or
                // supply.
                if (this.resGenData != null || this.resStoreData != null && (this.resStoreData.SupplyStorage > 0 || this.resStoreData.GasStorage > 0))
                {
                    // Storage data takes priority over generation data, for example a base of 20
                    // percent becomes a rate of 0.2 below.
                    float baseProtectionPct = this.resStoreData != null ? this.resStoreData.ProtectionRatePct : this.resGenData.ProtectionRatePct;
                    float baseProtectionRate = baseProtectionPct / 100f;
                    float protectionRateIncreaseMultiplier = this.assignmentBonusManager.GetProtectionRateIncreaseMultiplier(userData, structureFromId.Id);
                    // The combined rate is scaled back to a percentage for display.
                    float refugeeProtectionPct = BuffEffectManager.CalculateRefugeeProtectionRate(baseProtectionRate, protectionRateIncreaseMultiplier) * 100f;
                    // The bunker buff is looked up per user rather than per building, so any
                    // active bunker buff adds its share to this building's row.
                    ProtectionRateBuffData antilootingBuffData = this.buffEffectManager.GetBuffStaticDataFromBuilding(userData, "antiLootingActive");
                    float bunkerProtectionPct = 0.0f;
                    if (antilootingBuffData != null)
                    {
                        float bunkerEffectRate = antilootingBuffData.ProtectionEffectRatePct / 100f;
                        bunkerProtectionPct = BuffEffectManager.CalculateBunkerProtectionRate(baseProtectionRate, bunkerEffectRate) * 100f;
                    }
                    // With a positive refugee bonus, the bunker-colored part reads placeholder
                    // {2}; otherwise it reads {1}. Either way, AntilootingInfo receives the base,
                    // refugee and bunker values in that order.
                    string format = (double)refugeeProtectionPct > 0.0 ? "<color=#9BCCDDFF>+{2:0.#}%</color>" : "<color=#9BCCDDFF>+{1:0.#}%</color>";
                    this.AntilootingInfo.SetValue(baseProtectionPct, refugeeProtectionPct, bunkerProtectionPct, "{0:n0}%", "<color=#F2B597FF>+{1:0.#}%</color>", format);
                    // The generated-protection slider belongs to buildings that produce
                    // protection, so it stays hidden for buildings that only receive it.
                    this.GeneratedAntilootingInfo.SetActive(false);
                }
                if (this.quarantineStationData != null)
                {
                    this.UpdateQuarantineStationData();
                    this.RefugeeStorageInfo.SetActive(true);
                    this.RefugeeArrivalInfo.SetActive(true);
                }
                if (this.cargoTruckData != null)
                {
                    // truckId is the building id, not the name. Truck seat and wall-damage
                    // bonuses are looked up by id.
                    int seatCountIncrease = this.assignmentBonusManager.GetCargoTruckSeatSpaceIncrease(userData, truckId);
                    this.ZombieSeatInfo.SetValue(this.cargoTruckData.SeatCount, seatCountIncrease, "{0:n0}", "<color=#F2B597FF>+{1:#,##0.#}</color>");
                    // The truck's current seat usage and a slash are put in front of whatever text
                    // SetValue just wrote, for example 3 in front of 10 gives 3/10.
                    this.ZombieSeatInfo.AmountText.text = string.Format("{0}/{1}", this.cargoTruckManager.GetTruckSeatUsage(userData, truckId), this.ZombieSeatInfo.AmountText.text);
                }
                // Wall crash damage comes from the pawn's default weapon rather than from any
                // structure weapon.
                if (this.pawnData != null)
                {
                    WeaponData pawnWeaponData = this.staticData.GetFirstDataComponent<WeaponData>(this.pawnData.DefaultWeapon, false);
                    if (pawnWeaponData != null)
                    {
                        float wallDamageIncrease = this.assignmentBonusManager.GetCargoTruckWallDamageIncrease(userData, truckId);
                        this.WallCrashDamageInfo.SetValue(pawnWeaponData.Damage, wallDamageIncrease, "{0:n0}", "<color=#F2B597FF>+{1:#,##0.#}</color>");
                    }
                }
                if (this.loudspeakerData != null)
                {
                    // Loudspeakers reuse the attack type row to show the attract text instead of a
                    // damage type.
                    this.AttackTypeInfo.AmountText.text = this.localizationManager.GetString("attack_type_attract");
                    this.AttackTypeInfo.SetActive(true);
                    float triggerRadiusIncrease = this.assignmentBonusManager.GetTriggerRadiusIncrease(userData, structureFromId.Id);
                    this.TriggerRadiusInfo.SetValue(this.loudspeakerData.TriggerArea, triggerRadiusIncrease, this.localizationManager.GetString("normal_tile_unit"), "<color=#F2B597FF>+{1:#,##0.#}</color>");
                    // The localized min/max format receives the initial radius as {0} and the
                    // maximum radius as {1}.
                    this.RadiusInfo.AmountText.text = string.Format(this.localizationManager.GetString("min_max_title_unit"), this.loudspeakerData.InitialRadius, this.loudspeakerData.RadiusMax);
                    this.RadiusInfo.SetActive(true);
                }
                if (structureFromId != null && structureFromId.HasTag(StructureTag.Armory))
                {
                    // War truck power uses the truck recorded in the user data, not the building's
                    // own data.
                    WarTruckData warTruckData = this.staticData.GetFirstDataComponent<WarTruckData>(userData.WarTruck, false);
                    if (warTruckData != null)
                    {
                        int increase = this.assignmentBonusManager.GetTotalWarTruckPowerIncrease(userData);
                        this.PowerInfo.SetValue(warTruckData.Power, increase, "{0:n0}", "<color=#F2B597FF>+{1:#,##0.#}</color>");
                    }
                }
                if (this.arrivalRefugeeInfoData != null)
                {
                    this.ArrivalRefugeeGradeInfo.SetActive(true);
                    this.ArrivalRefugeeGradeInfo.SetValue(this.arrivalRefugeeInfoData);
                }
                // Called after all rows are settled so the background fits only the visible ones.
                this.BackgroundObject.SetSize();
            }

        }

        /// <summary>
        /// Called by Unity each frame, but it refreshes only after a building has been displayed
        /// and the one-second timer fires. Each helper returns early when its data component is
        /// null.
        /// </summary>
        private void Update()
        {
            if (this.userData != null && UpdateTime.UpdateTimeInaccurately(1f, ref this.currentUpdateTimeValue))
            {
                this.UpdateQuarantineStationData();
                this.UpdateResourceProductionData();
                this.UpdateProtectionBuffData();
            }
        }

        /// <summary>
        /// Has two display modes. While a refugee is on the way it shows a countdown slider;
        /// otherwise it shows the station's head count and a full or disabled label.
        /// </summary>
        private void UpdateQuarantineStationData()
        {
            if (this.quarantineStationData != null && this.userRefugeeManager.IsAwaitingArrival(userData, buildingId))
            {
                RefugeeArrivalData refugeeArrivalData = this.userRefugeeManager.GetRefugeeArrivalData(userData, buildingId);
                float arrivalIntervalSec;
                float arrivalBonusSec;
                // Before the first refugee has arrived, the interval comes from a named constant,
                // with 60 when it is missing, and no time bonus applies.
                if (userData.TutorialFlags.Contains("_FIRST_REFUGEE_ARRIVED"))
                {
                    // Minutes are converted to seconds, for example 30 minutes becomes 1800.
                    arrivalIntervalSec = (float)(this.quarantineStationData.RefugeeArrivalIntervalMinutes * 60.0);
                    arrivalBonusSec = this.assignmentBonusManager.GetRefugeeArrivalTimeSec(userData, buildingId);
                }
                else
                {
                    DataUtil.TryGetFloatConstantWithName(this.staticData, "FirstRefugeeArrivalInterval", out arrivalIntervalSec, 60f);
                    arrivalBonusSec = 0.0f;
                }
                // Time left is clamped at zero, so an overdue arrival shows 0 instead of a
                // negative value.
                float timeLeftSec = Mathf.Max((float)(refugeeArrivalData.NextArrivalTime - GlobalManager.Instance.GetTime()).TotalSeconds, 0.0f);
                this.RefugeeStorageInfo.AmountText.text = string.Format("{0:n0}/{1:n0}", RefugeeUtil.GetRefugeesPhysicallyInStation(this.buildingId).Count, this.quarantineStationData.MaximumCapacity);
                this.RefugeeArrivalInfo.InitializeSlider(arrivalIntervalSec, arrivalBonusSec, timeLeftSec, true, this.localizationManager.GetString("arrival_time_value_description"), "<color=#F2B597FF>-{1:n0}</color>");
                // The slider maximum set by InitializeSlider is replaced. After the first arrival
                // it is the scheduled window minus the bonus; for example, a 1800-second window
                // with a 120-second bonus gives 1680.
                if (userData.TutorialFlags.Contains("_FIRST_REFUGEE_ARRIVED"))
                    this.RefugeeArrivalInfo.Slider.maxValue = (float)(refugeeArrivalData.NextArrivalTime - refugeeArrivalData.StartArrivalTime).TotalSeconds - arrivalBonusSec;
                else
                    this.RefugeeArrivalInfo.Slider.maxValue = arrivalIntervalSec;
                this.RefugeeArrivalInfo.Slider.value = timeLeftSec;
            }
            else
            {
                if (!(this.quarantineStationData != null))
                    return;
                RefugeeArrivalData refugeeArrivalData = this.userRefugeeManager.GetRefugeeArrivalData(userData, buildingId);
                float arrivalIntervalSec = (float)(this.quarantineStationData.RefugeeArrivalIntervalMinutes * 60.0);
                float arrivalBonusSec = this.assignmentBonusManager.GetRefugeeArrivalTimeSec(userData, buildingId);
                int count = RefugeeUtil.GetRefugeesPhysicallyInStation(this.buildingId).Count;
                // An over-capacity count is shown with the highlighted format. For example, 12
                // refugees with capacity 10 are highlighted, while exactly 10 is not.
                string format = count > this.quarantineStationData.MaximumCapacity ? "<color=#D6263DFF>{0:n0}</color>/{1:n0}" : "{0:n0}/{1:n0}";
                this.RefugeeStorageInfo.AmountText.text = string.Format(format, count, this.quarantineStationData.MaximumCapacity);
                // When no arrival is pending, the slider is filled to its interval before its
                // label is overwritten.
                this.RefugeeArrivalInfo.InitializeSlider(arrivalIntervalSec, arrivalBonusSec, arrivalIntervalSec, true, this.localizationManager.GetString("arrival_time_value_description"), "<color=#F2B597FF>-{1:n0}</color>");
                // The upgrade check uses the station id from the arrival data, and the label shows
                // disabled during an upgrade and full otherwise.
                if (!this.timerManager.IsBuildingUpgrading(this.userData, refugeeArrivalData.StationId))
                    this.RefugeeArrivalInfo.AmountText.text = this.localizationManager.GetString("full");
                else
                    this.RefugeeArrivalInfo.AmountText.text = this.localizationManager.GetString("disabled");
            }
        }

        /// <summary>
        /// Fills the production row with the rate per hour and a floored bonus. It picks the
        /// storage slider that matches the resource kind and sets it from the collectable amount,
        /// or shows it as full and disabled during an upgrade.
        /// </summary>
        private void UpdateResourceProductionData()
        {
            if (this.resGenData == null)
                return;
            float resourcePerHour = this.resGenData.ResourcePerHour;
            float generatorProductionRate = this.assignmentBonusManager.GetResourceGenerationIncrease(this.userData, this.buildingId);
            // The converted rate is treated as a percentage. For example, 600 per hour with 25
            // gives +150, and 100 per hour with 25.5 gives 25.5, floored to +25.
            float productionBonusPct = UiUtil.ConvertDataForDisplay(generatorProductionRate);
            float productionBonus = resourcePerHour * productionBonusPct / 100f;
            float flooredProductionBonus = Mathf.Floor(productionBonus);
            this.ResourceProductionInfo.SetValue(resourcePerHour, flooredProductionBonus, "{0:n0}", "<color=#F2B597FF>+{1:#,##0.#}</color>");
            float holdsMax = this.resGenData.HoldsMax;
            float holdingIncrease = this.assignmentBonusManager.GetGeneratorMaxHoldingIncrease(this.userData, this.buildingId);
            BuildingInfoSliderUI storageSlider = null;
            // Image index 0 is supply, 1 is gas and 2 is ZChemical. Any other kind leaves the
            // image unchanged and gets no slider.
            if (this.resGenData.ResourceKind == Currency.Supply)
            {
                this.ResourceProductionInfo.ChangeImage(0);
                storageSlider = this.SupplyStoredInfo;
            }
            else if (this.resGenData.ResourceKind == Currency.Gas)
            {
                this.ResourceProductionInfo.ChangeImage(1);
                storageSlider = this.GasStoredInfo;
            }
            else if (this.resGenData.ResourceKind == Currency.ZChemical)
            {
                this.ResourceProductionInfo.ChangeImage(2);
                storageSlider = this.ZChemicalStoredInfo;
            }
            // Outside an upgrade, the slider shows the amount currently waiting to be collected
            // against the raised maximum.
            if (storageSlider != null && !this.timerManager.IsBuildingUpgrading(this.userData, this.buildingId))
            {
                storageSlider.SetActive(true);
                storageSlider.InitializeSlider(holdsMax, holdingIncrease, this.currenyManager.GetCollectableCurrency(this.userData, this.buildingId).Amount, false, this.localizationManager.GetString("max_value_description"), "<color=#F2B597FF>+{1:#,##0.#}</color>");
            }
            else if (storageSlider != null)
            {
                storageSlider.SetActive(true);
                // During an upgrade, the slider is filled to its maximum plus the increase, and
                // its text is replaced with the disabled label.
                storageSlider.InitializeSlider(holdsMax, holdingIncrease, holdsMax + holdingIncrease, false, this.localizationManager.GetString("max_value_description"), "<color=#F2B597FF>+{1:#,##0.#}</color>");
                storageSlider.AmountText.text = this.localizationManager.GetString("disabled");
            }
            // The icon is turned on only when it is off, which undoes the hiding done by the
            // bunker and storage paths in DisplayBuildingInfo.
            if (!(storageSlider != null) || storageSlider.TextIcon.activeSelf)
                return;
            storageSlider.TextIcon.SetActive(true);
        }

        /// <summary>
        /// Shows a fixed base of 100 percent for buildings that generate protection. It adds a
        /// slider that counts down the active antilooting buff, or a disabled slider when no buff
        /// is active.
        /// </summary>
        private void UpdateProtectionBuffData()
        {
            if (this.protectionRateData == null)
                return;
            this.AntilootingInfo.SetValue(100f, 0.0f, "{0:n0}%", null);
            this.GeneratedAntilootingInfo.SetActive(true);
            TimerEvent buffEffect = this.buffEffectManager.GetBuffEffect(this.userData, "antiLootingActive", this.buildingId);
            if (buffEffect != null)
            {
                // The slider maximum is the buff's full length and its value the time remaining.
                // For example, a 3600-second buff with 900 seconds left is shown three quarters
                // empty.
                TimeSpan buffDuration = buffEffect.ExpirationTime - buffEffect.StartTime;
                TimeSpan buffTimeLeft = buffEffect.ExpirationTime - GlobalManager.Instance.GetTime();
                this.GeneratedAntilootingInfo.InitializeSlider((float)buffDuration.TotalSeconds, 0.0f, (float)buffTimeLeft.TotalSeconds, true, "{0:n0}%", "<color=#F2B597FF>+{1:#,##0.#}</color>");
            }
            else
            {
                // Without an active buff the slider is zeroed and its text replaced.
                this.GeneratedAntilootingInfo.InitializeSlider(0.0f, 0.0f, 0.0f, false, "{0:n0}%", "<color=#F2B597FF>+{1:#,##0.#}</color>");
                this.GeneratedAntilootingInfo.AmountText.text = this.localizationManager.GetString("disabled");
            }
            // The max label is overwritten with a localized format fed the building's protection
            // effect percentage.
            this.GeneratedAntilootingInfo.MaxText.text = string.Format(this.localizationManager.GetString("generated_antilooting"), this.protectionRateData.ProtectionEffectRatePct);
        }

        /// <summary>
        /// Hides every row, including rows that DisplayBuildingInfo may not fill for the next
        /// building. Icons inside the sliders are left as they were.
        /// </summary>
        private void ClearInfoObject()
        {
            this.HpInfo.SetActive(false);
            this.DpsInfo.SetActive(false);
            this.PowerInfo.SetActive(false);
            this.ResearchIconInfo.SetActive(false);
            this.ZombieSeatInfo.SetActive(false);
            this.WallCrashDamageInfo.SetActive(false);
            this.PeopleCapacityInfo.SetActive(false);
            this.AntilootingInfo.SetActive(false);
            this.GeneratedAntilootingInfo.SetActive(false);
            this.ResourceProductionInfo.SetActive(false);
            this.GasStoredInfo.SetActive(false);
            this.SupplyStoredInfo.SetActive(false);
            this.ZChemicalStoredInfo.SetActive(false);
            this.RefugeeStorageInfo.SetActive(false);
            this.RefugeeArrivalInfo.SetActive(false);
            this.AttackTypeInfo.SetActive(false);
            this.InstantDamageInfo.SetActive(false);
            this.DotDamageInfo.SetActive(false);
            this.StackDamageInfo.SetActive(false);
            this.TriggerRadiusInfo.SetActive(false);
            this.RadiusInfo.SetActive(false);
            this.SlowEffectInfo.SetActive(false);
            this.ArrivalRefugeeGradeInfo.SetActive(false);
        }

        /// <summary>
        /// Relies on the fields cached by the last DisplayBuildingInfo call and adds a delta only
        /// to rows that are active. Most rows show any nonzero change. Stack, target count, splash
        /// radius, generated antilooting, storage supply and antilooting show only increases.
        /// </summary>
        public void DisplayUpgradeUI(string nextBuildingName)
        {
            PawnData nextPawnData = this.staticData.GetFirstDataComponent<PawnData>(nextBuildingName, false);
            StructureData nextStructData = this.staticData.GetFirstDataComponent<StructureData>(nextBuildingName, false);
            ResourceStorageData nextResStoreData = this.staticData.GetFirstDataComponent<ResourceStorageData>(nextBuildingName, false);
            // The current weapon comes from the structure's defence weapon, and from the pawn's
            // default weapon only when no structure data is cached; the next-level weapon follows
            // the same rule.
            WeaponData currentWeaponData = null;
            if (this.structData != null)
                currentWeaponData = this.staticData.GetFirstDataComponent<WeaponData>(this.structData.DefenceWeapon, false);
            else if (this.pawnData != null)
                currentWeaponData = this.staticData.GetFirstDataComponent<WeaponData>(this.pawnData.DefaultWeapon, false);
            WeaponData nextWeaponData = null;
            if (nextStructData != null)
                nextWeaponData = this.staticData.GetFirstDataComponent<WeaponData>(nextStructData.DefenceWeapon, false);
            else if (nextPawnData != null)
                nextWeaponData = this.staticData.GetFirstDataComponent<WeaponData>(nextPawnData.DefaultWeapon, false);
            if (this.HpInfo.GetActiveSelf())
            {
                // For example, next Health 1200 against current 1000 shows +200.
                float hpDelta = (float)(nextStructData.Health - this.structData.Health);
                if ((double)hpDelta != 0.0)
                    this.HpInfo.DisplayUpgradeUI(hpDelta, false);
            }
            if (this.DpsInfo.GetActiveSelf())
            {
                float currentDps = this.GetDps(currentWeaponData);
                // For example, a current weapon of 50 damage every 2 seconds (25 DPS) against a
                // next weapon of 60 every 2 seconds (30 DPS) gives a delta of +5.
                float dpsDelta = this.GetDps(nextWeaponData) - currentDps;
                if ((double)dpsDelta != 0.0)
                    this.DpsInfo.DisplayUpgradeUI(dpsDelta, true);
            }
            if (this.InstantDamageInfo.GetActiveSelf())
            {
                float damageDelta = (float)(nextWeaponData.Damage - (double)currentWeaponData.Damage);
                if ((double)damageDelta != 0.0)
                    this.InstantDamageInfo.DisplayUpgradeUI(damageDelta, true);
            }
            if (this.StackDamageInfo.GetActiveSelf())
            {
                float stackDelta = (float)(nextWeaponData.PoisonCumulationMax - (double)currentWeaponData.PoisonCumulationMax);
                if ((double)stackDelta > 0.0)
                    this.StackDamageInfo.DisplayUpgradeUI(stackDelta, false);
            }
            if (this.DotDamageInfo.GetActiveSelf())
            {
                float currentDotDamage = this.GetDotDamage(currentWeaponData);
                float dotDamageDelta = this.GetDotDamage(nextWeaponData) - currentDotDamage;
                if ((double)dotDamageDelta != 0.0)
                    this.DotDamageInfo.DisplayUpgradeUI(dotDamageDelta, true);
            }
            // Limited-target area weapons get a target-count delta, and unlimited splash weapons
            // get a radius delta. Single-target weapons get neither.
            if (this.AttackTypeInfo.GetActiveSelf() && currentWeaponData != null && nextWeaponData != null)
            {
                if (currentWeaponData.AreaDamageRadius > 0.0 && currentWeaponData.MaxTargetsPerShot > 0)
                {
                    float targetsDelta = (float)(nextWeaponData.MaxTargetsPerShot - (double)currentWeaponData.MaxTargetsPerShot);
                    if ((double)targetsDelta > 0.0)
                        this.AttackTypeInfo.DisplayUpgradeUI(targetsDelta, false);
                }
                else if (currentWeaponData.AreaDamageRadius > 0.0)
                {
                    float splashRadiusDelta = nextWeaponData.AreaDamageRadius - currentWeaponData.AreaDamageRadius;
                    if ((double)splashRadiusDelta > 0.0)
                        this.AttackTypeInfo.DisplayUpgradeUI(splashRadiusDelta, true);
                }
            }
            if (this.PeopleCapacityInfo.GetActiveSelf())
            {
                float peopleCapacityDelta = nextResStoreData.PeopleStorage - this.resStoreData.PeopleStorage;
                if ((double)peopleCapacityDelta != 0.0)
                    this.PeopleCapacityInfo.DisplayUpgradeUI(peopleCapacityDelta, false);
            }
            if (this.GeneratedAntilootingInfo.GetActiveSelf())
            {
                // The protection effect percentage is compared with the next level's, and only an
                // increase is shown.
                ProtectionRateBuffData nextProtectionRateData = this.staticData.GetFirstDataComponent<ProtectionRateBuffData>(nextBuildingName, false);
                float protectionEffectDelta = (float)(nextProtectionRateData.ProtectionEffectRatePct - this.protectionRateData.ProtectionEffectRatePct);
                if ((double)protectionEffectDelta > 0.0)
                    this.GeneratedAntilootingInfo.DisplayUpgradeUI(protectionEffectDelta, false, true);
            }
            if (this.bunkerData != null)
            {
                // Bunker deltas compare maximum gas and supply storage, independent of the active
                // state of the rows.
                BunkerData nextBunkerData = this.staticData.GetFirstDataComponent<BunkerData>(nextBuildingName, false);
                float gasStorageDelta = nextBunkerData.MaxGasStorage - this.bunkerData.MaxGasStorage;
                float supplyStorageDelta = nextBunkerData.MaxSupplyStorage - this.bunkerData.MaxSupplyStorage;
                if ((double)gasStorageDelta != 0.0)
                    this.GasStoredInfo.DisplayUpgradeUI(gasStorageDelta, false, true);
                if ((double)supplyStorageDelta != 0.0)
                    this.SupplyStoredInfo.DisplayUpgradeUI(supplyStorageDelta, false, true);
            }
            // currentProtectionPct and nextProtectionPct hold the current and next protection
            // percentages. Storage data below overwrites generation data, keeping the same priority
            // as the antilooting row.
            float currentProtectionPct = 0.0f;
            float nextProtectionPct = 0.0f;
            if (this.ResourceProductionInfo.GetActiveSelf())
            {
                ResourceGenerationData nextResGenData = this.staticData.GetFirstDataComponent<ResourceGenerationData>(nextBuildingName, false);
                float productionDelta = nextResGenData.ResourcePerHour - this.resGenData.ResourcePerHour;
                // The current percentage is looked up again by the structure's entity name instead
                // of being read from resGenData.
                currentProtectionPct = this.staticData.GetFirstDataComponent<ResourceGenerationData>(this.structData.EntityName, false).ProtectionRatePct;
                nextProtectionPct = nextResGenData.ProtectionRatePct;
                if ((double)productionDelta != 0.0)
                    this.ResourceProductionInfo.DisplayUpgradeUI(productionDelta, false);
                BuildingInfoSliderUI storageSlider = null;
                // The slider is chosen by resource kind as in UpdateResourceProductionData,
                // checking gas before supply here.
                if (this.resGenData.ResourceKind == Currency.Gas)
                    storageSlider = this.GasStoredInfo;
                else if (this.resGenData.ResourceKind == Currency.Supply)
                    storageSlider = this.SupplyStoredInfo;
                else if (this.resGenData.ResourceKind == Currency.ZChemical)
                    storageSlider = this.ZChemicalStoredInfo;
                if (storageSlider != null)
                {
                    float holdsMaxDelta = nextResGenData.HoldsMax - this.resGenData.HoldsMax;
                    if ((double)holdsMaxDelta != 0.0)
                        storageSlider.DisplayUpgradeUI(holdsMaxDelta, false, true);
                }
                // Called after the production deltas are set, which re-initializes the production
                // row and its storage slider with current values.
                this.UpdateResourceProductionData();
            }
            if (this.resStoreData != null)
            {
                // Storage values replace the generator values set just above, matching the
                // priority DisplayBuildingInfo uses for the antilooting row.
                currentProtectionPct = this.resStoreData.ProtectionRatePct;
                nextProtectionPct = nextResStoreData.ProtectionRatePct;
                if (this.resStoreData.GasStorage > 0)
                {
                    float gasStorageDelta = nextResStoreData.GasStorage - this.resStoreData.GasStorage;
                    if ((double)gasStorageDelta != 0.0)
                        this.GasStoredInfo.DisplayUpgradeUI(gasStorageDelta, false, true);
                }
                if (this.resStoreData.SupplyStorage > 0)
                {
                    float supplyStorageDelta = nextResStoreData.SupplyStorage - this.resStoreData.SupplyStorage;
                    if ((double)supplyStorageDelta > 0.0)
                        this.SupplyStoredInfo.DisplayUpgradeUI(supplyStorageDelta, false, true);
                }
            }
            // For example, going from 20 to 25 percent shows +5, while a drop shows nothing.
            if (this.AntilootingInfo.GetActiveSelf() && (double)nextProtectionPct - (double)currentProtectionPct > 0.0)
                this.AntilootingInfo.DisplayUpgradeUI(nextProtectionPct - currentProtectionPct, false);
            if (this.RefugeeStorageInfo.GetActiveSelf())
            {
                QuarantineStationData nextStationData = this.staticData.GetFirstDataComponent<QuarantineStationData>(nextBuildingName, false);
                // The interval delta is converted from minutes to seconds to match the arrival slider.
                float arrivalIntervalDelta = (float)((nextStationData.RefugeeArrivalIntervalMinutes - this.quarantineStationData.RefugeeArrivalIntervalMinutes) * 60.0);
                float capacityDelta = nextStationData.MaximumCapacity - this.quarantineStationData.MaximumCapacity;
                if ((double)capacityDelta != 0.0)
                    this.RefugeeStorageInfo.DisplayUpgradeUI(capacityDelta, false);
                if ((double)arrivalIntervalDelta != 0.0)
                    this.RefugeeArrivalInfo.DisplayUpgradeUI(arrivalIntervalDelta, true, false);
            }
            if (this.ZombieSeatInfo.GetActiveSelf())
            {
                // The next seat count comes from the CargoTruckData under the next building name.
                int seatCountDelta = this.staticData.GetFirstDataComponent<CargoTruckData>(nextBuildingName, false).SeatCount - this.cargoTruckData.SeatCount;
                if (seatCountDelta != 0)
                    this.ZombieSeatInfo.DisplayUpgradeUI(seatCountDelta, false);
            }
            if (this.WallCrashDamageInfo.GetActiveSelf())
            {
                // The delta uses the weapons chosen above, so for trucks it compares the pawn
                // default weapons.
                float damageDelta = nextWeaponData.Damage - currentWeaponData.Damage;
                if ((double)damageDelta != 0.0)
                    this.WallCrashDamageInfo.DisplayUpgradeUI(damageDelta, true);
            }
            if (this.RadiusInfo.GetActiveSelf())
            {
                // Only the maximum radius is compared; the initial radius gets no delta.
                float radiusMaxDelta = this.staticData.GetFirstDataComponent<LoudspeakerData>(nextBuildingName, false).RadiusMax - this.loudspeakerData.RadiusMax;
                if (this.loudspeakerData != null)
                    this.RadiusInfo.DisplayUpgradeUI(radiusMaxDelta, true);
            }
        }

        /// <summary>
        /// Clears overlays from every row DisplayUpgradeUI can mark, and also from ResearchIconInfo
        /// and TriggerRadiusInfo.
        /// </summary>
        public void HideUpgradeUI()
        {
            this.HpInfo.HideUpgradeUI();
            this.DpsInfo.HideUpgradeUI();
            this.ResearchIconInfo.HideUpgradeUI();
            this.ZombieSeatInfo.HideUpgradeUI();
            this.WallCrashDamageInfo.HideUpgradeUI();
            this.PeopleCapacityInfo.HideUpgradeUI();
            this.AntilootingInfo.HideUpgradeUI();
            this.GeneratedAntilootingInfo.HideUpgradeUI();
            this.ResourceProductionInfo.HideUpgradeUI();
            this.GasStoredInfo.HideUpgradeUI();
            this.SupplyStoredInfo.HideUpgradeUI();
            this.ZChemicalStoredInfo.HideUpgradeUI();
            this.RefugeeStorageInfo.HideUpgradeUI();
            this.RefugeeArrivalInfo.HideUpgradeUI();
            this.AttackTypeInfo.HideUpgradeUI();
            this.InstantDamageInfo.HideUpgradeUI();
            this.StackDamageInfo.HideUpgradeUI();
            this.DotDamageInfo.HideUpgradeUI();
            this.TriggerRadiusInfo.HideUpgradeUI();
            this.RadiusInfo.HideUpgradeUI();
        }

        /// <summary>
        /// Returns total damage over the whole effect, with poison taking priority over burning.
        /// For example, poison lasting 6 seconds with a 2-second interval and 10 per tick gives 30.
        /// Burning at 5 per second for 4 seconds gives 20.
        /// </summary>
        private float GetDotDamage(WeaponData weaponData)
        {
            float dotDamage = 0.0f;
            if (weaponData.PoisonDuration > 0.0)
            {
                dotDamage = (float)(weaponData.PoisonDuration / (double)weaponData.PoisonInterval * weaponData.PoisonDamagePerInterval);
            }
            else if (weaponData.BurningDuration > 0.0)
            {
                dotDamage = weaponData.BurningDamagePerSecond * weaponData.BurningDuration;
            }
            return dotDamage;
        }

        private float GetDps(WeaponData weaponData)
        {
            // Base DPS is per-shot damage divided by reload time; poison adds its per-second rate,
            // while burning adds nothing here. For example, 40 damage with a 2-second reload plus
            // 10 poison every 2 seconds gives 20 + 5 = 25.
            float dps = weaponData.Damage / weaponData.ReloadTime;
            if (weaponData.PoisonDuration > 0.0 && weaponData.PoisonInterval > 0.0)
            {
                dps += weaponData.PoisonDamagePerInterval / weaponData.PoisonInterval;
            }
            return dps;
        }
    }
}
