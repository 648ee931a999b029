using System;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// How a building's figures change when the worker giving currentAbility is replaced by one
    /// giving changingAbility, both values of the same ability type. Bonuses are computed from the
    /// building's present bonus total, rounded as the people statistics screen rounds them, and
    /// the result is the new bonus minus the present one.
    /// </summary>
    public class AbilityChangeCalculator
    {
        private static Context context { get { return MainContext.Instance; } }
        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(); } }
        private AssignmentBonusManager assignmentBonusManager { get { return context.GetInstance<AssignmentBonusManager>(); } }

        public float GetChangedHp(UserDataModel userData, string entityName, string structureId, float currentAbility, float changingAbility)
        {
            StructureData structureData = staticData.GetFirstDataComponent<StructureData>(entityName, false);
            if (structureData == null)
            {
                return 0f;
            }

            float bonusPct = assignmentBonusManager.GetBuildingHpBonusPct(userData, structureId);
            return GetChangedValue(structureData.Health, bonusPct, currentAbility, changingAbility);
        }

        /// <summary>
        /// A storage building changes its gas, supply and vital (Z-chemical) capacities; a
        /// generator changes how much of its resource it holds. All stay 0 for other buildings.
        /// </summary>
        public void GetChangedStorage(UserDataModel userData, string entityName, string structureId, float currentAbility, float changingAbility, out float gas, out float supply, out float vital)
        {
            gas = 0f;
            supply = 0f;
            vital = 0f;

            float bonusPct = assignmentBonusManager.GetResourceStorageIncreasePct(userData, structureId);
            float changedPct = GetChangedPct(bonusPct, currentAbility, changingAbility);

            ResourceStorageData storageData = staticData.GetFirstDataComponent<ResourceStorageData>(entityName, false);
            if (storageData != null)
            {
                gas = GetChangedCapacity(storageData.GasStorage, bonusPct, changedPct);
                supply = GetChangedCapacity(storageData.SupplyStorage, bonusPct, changedPct);
                vital = GetChangedCapacity(storageData.ZChemicalStorage, bonusPct, changedPct);
                return;
            }

            ResourceGenerationData generationData = staticData.GetFirstDataComponent<ResourceGenerationData>(entityName, false);
            if (generationData != null)
            {
                float holding = GetChangedCapacity(generationData.HoldsMax, bonusPct, changedPct);
                if (generationData.ResourceKind == Currency.Gas)
                {
                    gas = holding;
                }
                else
                {
                    supply = holding;
                }
            }
        }

        /// <summary>
        /// Direct damage per second of the building's defence weapon; weapons with damage of 1 or
        /// less count as having none.
        /// </summary>
        public float GetChangedDps(UserDataModel userData, string entityName, string structureId, float currentAbility, float changingAbility)
        {
            WeaponData weaponData = GetDefenceWeaponData(entityName);
            if (weaponData == null || weaponData.Damage <= 1)
            {
                return 0f;
            }

            return GetChangedDamage(weaponData.Damage / weaponData.ReloadTime, assignmentBonusManager.GetDefensiveBuildingDamagePct(userData, structureId), currentAbility, changingAbility);
        }

        /// <summary>
        /// Damage over time of the building's defence weapon: poison when it poisons, else burning.
        /// </summary>
        public float GetChangedDotDps(UserDataModel userData, string entityName, string structureId, float currentAbility, float changingAbility)
        {
            WeaponData weaponData = GetDefenceWeaponData(entityName);
            if (weaponData == null)
            {
                return 0f;
            }

            float damage;
            if (weaponData.PoisonDuration > 0)
            {
                damage = weaponData.PoisonDamagePerInterval * (1 / weaponData.PoisonInterval);
            }
            else if (weaponData.BurningDuration > 0)
            {
                damage = weaponData.BurningDamagePerSecond;
            }
            else
            {
                return 0f;
            }

            return GetChangedDamage(damage, assignmentBonusManager.GetDefensiveBuildingDamagePct(userData, structureId), currentAbility, changingAbility);
        }

        /// <summary>
        /// Seat space, wall damage and research time are plain amounts, so the change is the
        /// difference of the two values.
        /// </summary>
        public float GetChangedCargoTruckSeat(float currentAbility, float changingAbility)
        {
            return changingAbility - currentAbility;
        }

        public float GetChangedWallDamage(float currentAbility, float changingAbility)
        {
            return changingAbility - currentAbility;
        }

        /// <summary>
        /// Seconds taken off research; a positive change makes research shorter.
        /// </summary>
        public float GetChangedResearchTime(float currentAbility, float changingAbility)
        {
            return changingAbility - currentAbility;
        }

        /// <summary>
        /// Resource produced per hour by a generator.
        /// </summary>
        public float GetChangedProduction(UserDataModel userData, string entityName, string structureId, float currentAbility, float changingAbility)
        {
            ResourceGenerationData generationData = staticData.GetFirstDataComponent<ResourceGenerationData>(entityName, false);
            if (generationData == null)
            {
                return 0f;
            }

            float bonusPct = assignmentBonusManager.GetResourceGenerationIncrease(userData, structureId);
            return GetChangedValue(generationData.ResourcePerHour, bonusPct, currentAbility, changingAbility);
        }

        private float GetChangedPct(float bonusPct, float currentAbility, float changingAbility)
        {
            return bonusPct - currentAbility + changingAbility;
        }

        /// <summary>
        /// Capacity bonuses are whole units, rounded as the storage bonus getters round them.
        /// </summary>
        private float GetChangedCapacity(int capacity, float bonusPct, float changedPct)
        {
            double bonus = Math.Round((double)(capacity * bonusPct * 0.01f));
            double changedBonus = Math.Round((double)(capacity * changedPct * 0.01f));

            return (float)(changedBonus - bonus);
        }

        private float GetChangedValue(float value, float bonusPct, float currentAbility, float changingAbility)
        {
            float bonus = UiUtil.ConvertDataForDisplay(value * bonusPct * 0.01f);
            float changedBonus = UiUtil.ConvertDataForDisplay(value * GetChangedPct(bonusPct, currentAbility, changingAbility) * 0.01f);

            return changedBonus - bonus;
        }

        private float GetChangedDamage(float damage, float bonusPct, float currentAbility, float changingAbility)
        {
            float bonus = UiUtil.ConvertDamageForDisplay(damage * bonusPct * 0.01f);
            float changedBonus = UiUtil.ConvertDamageForDisplay(damage * GetChangedPct(bonusPct, currentAbility, changingAbility) * 0.01f);

            return changedBonus - bonus;
        }

        private WeaponData GetDefenceWeaponData(string entityName)
        {
            StructureData structureData = staticData.GetFirstDataComponent<StructureData>(entityName, false);
            if (structureData == null || string.IsNullOrEmpty(structureData.DefenceWeapon))
            {
                return null;
            }

            return staticData.GetFirstDataComponent<WeaponData>(structureData.DefenceWeapon, false);
        }
    }
}
