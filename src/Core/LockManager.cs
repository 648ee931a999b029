/*
 * Answers whether a player may build, upgrade or use an entity by comparing static upgrade data
 * against what the player owns: buildings, cargo trucks, the two wall ends, abilities and zombies.
 * Most queries go through GetCachedUpgradableComponent, which memoizes per-name upgradable
 * lookups. Level chains are resolved through a second map that groups every upgradable component
 * by base name; it is built on the first GetLevelEntityName call. Requirement queries return a
 * three-way string: null means blocked or unknown, an empty string means no prerequisite, and a
 * name is a structure the player must own at that level or higher, as checked by
 * BuildingRequirementMet.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using Obbenor.Game.World;

namespace Obbenor.Game.Core
{
	/// <summary>
	/// Utility for checking dependencies to locked buildings and upgrades.
	/// </summary>
    public class LockManager : ISingleton
    {
        /// <summary>
        /// Name of the static integer constant holding the truck cap, read on every
        /// GetCargoTruckRequireStructure call.
        /// </summary>
        const string MaxCargoTrucksConstName = "MaxCargoTrucks";

        /// <summary>
        /// Entity name to its first UpgradableComponent. Only hits are stored, so an unknown name
        /// is looked up in static data again on each call.
        /// </summary>
        Dictionary<string, UpgradableComponent> cachedUpgradableData = new Dictionary<string, UpgradableComponent>();
        /// <summary>
        /// Base entity name to every upgradable component sharing that base, in static data order.
        /// It stays null until ClassifyUpgradableComponent fills it, and this class never clears
        /// it.
        /// </summary>
        Dictionary<string, List<UpgradableComponent>> cachedUpgrableListByBaseName;

        /// <summary>
        /// Services are fetched from the context on each property access, so no reference to them
        /// is kept between calls.
        /// </summary>
        static Context context { get { return MainContext.Instance; } }

        IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(); } }
		ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(); } }
		WorldEngine worldEngine { get { return context.GetInstance<WorldEngine>(); } }
        CurrencyManager currencyManager { get { return context.GetInstance<CurrencyManager>(); } }

        /// <summary>
        /// Check the building dependencies exist for a given building.  Assumes that a valid name identifier is
        /// provided.
        /// </summary>
        /// <param name="userData"></param>
        /// <param name="buildingName"></param>
        /// <param name="buildNew"></param>
        /// <returns>True if there is a requirement met, if there is no requirement and for general errors it returns
        /// False</returns>
		public bool CanBuildBuilding(UserDataModel userData, string buildingName, bool buildNew = true)
		{
			// An empty or null name is rejected at once, without a warning.
			if (string.IsNullOrEmpty(buildingName))
			{
				return false;
			}

			// A null result (blocked or missing data) maps to false and an empty one (no
			// prerequisite) to true. Otherwise the named structure must be owned at its level or
			// above.
			var requirement = GetBuildingRequireStructure(userData, buildingName, buildNew);

			if (requirement == null)
			{
				return false;
			}

			if (requirement == string.Empty)
			{
				return true;
			}

			return BuildingRequirementMet(userData, requirement);
		}

		/// <summary>
		/// Picks the prerequisite for the next copy of a building. The base level's
		/// RequiredStructureNames list has one slot per allowed copy, and the number of copies
		/// already owned indexes into the given level's list.
		/// </summary>
		public string GetBuildingRequireStructure(UserDataModel userData, string buildingName, bool buildNew = true)
		{
			var existingBuildingCount = 0;

			// With buildNew false this is 0, so the first slot's requirement applies. An unknown
			// name gives -1, which is rejected below.
			existingBuildingCount = GetExistingBuildingCount(userData, buildingName, buildNew);
			// The StructureData component is only checked for presence; its contents are not used
			// here.
			var structureData = staticData.GetFirstDataComponent<StructureData>(buildingName);

			if (structureData == null)
			{
				logger.LogWarning("No data for building: " + buildingName);
				return null;
			}

			var upgradeData = GetCachedUpgradableComponent(buildingName);

			if (upgradeData == null)
			{
				logger.LogWarning("No data for building: " + buildingName);
				return null;
			}

			// The base-level entry sets the copy cap: its RequiredStructureNames length is the
			// number of copies allowed.
			var nextLevelUpgradeData = GetCachedUpgradableComponent(upgradeData.EntityLevel.BaseEntityName);
			// Both an unknown building (-1) and a reached cap give null. For example, a base list
			// of three slots with three copies owned returns null.
			if ((existingBuildingCount < 0) || (existingBuildingCount >= nextLevelUpgradeData.RequiredStructureNames.Count))
			{
				return null;
			}

			// Get next building of the same type.
			if (upgradeData == null)
			{
				return string.Empty;
			}

			// Clamps to the last entry, so a level whose list is shorter than the base's reuses
			// its final requirement. For example, with a list of length 1 and two owned, index 0
			// is used; an empty list gives -1 and so no requirement.
			var clampedBuildingCount = Math.Min(upgradeData.RequiredStructureNames.Count - 1, existingBuildingCount);
			if ((clampedBuildingCount < 0) || string.IsNullOrEmpty(upgradeData.RequiredStructureNames[clampedBuildingCount]))
			{
				return string.Empty;
			}

			return upgradeData.RequiredStructureNames[clampedBuildingCount];
		}

        /// <summary>
        /// Counts how many copies the player may hold, given the highest owned level of the
        /// structure gating the slots. It walks the base level's requirement list and stops at the
        /// first slot whose required level exceeds the player's best.
        /// </summary>
        public int GetMaxAcquirableBuildingCount(UserDataModel userData, string buildingName)
        {
            var upgradableData = GetCachedUpgradableComponent(buildingName);
            var nextLevelUpgradeData = GetCachedUpgradableComponent(upgradableData.EntityLevel.BaseEntityName);
            if (nextLevelUpgradeData == null) {
                logger.LogError("No upgradable component for structure: " + upgradableData.EntityLevel.BaseEntityName);
                return 0;
            }
            
            // A given level with no requirements at all allows the full cap.
            if (upgradableData.RequiredStructureNames.Count < 1) {
                return nextLevelUpgradeData.RequiredStructureNames.Count;
            }

            // The base name of the first slot's structure is the one whose owned level is compared
            // against every slot.
            var requiredUpgradableData = GetCachedUpgradableComponent(nextLevelUpgradeData.RequiredStructureNames[0]);
            if (requiredUpgradableData == null) {
                logger.LogError("No upgradable component for structure: " + nextLevelUpgradeData.RequiredStructureNames[0]);
                return 0;
            }
            string requiredStructureBaseName = requiredUpgradableData.EntityLevel.BaseEntityName;
            int biggestBuildingLevelFromUserData = GetBiggestBuildingLevelFromUserData(userData, requiredStructureBaseName);
            int lastMatchedLevel = 0;
            // For example, slots needing levels 1, 2 and 4 with a best owned level of 2: i=0 gives
            // 1, i=1 gives 2, i=2 sets 3 then drops back to 2 and breaks, so 2 is returned. An
            // empty slot name resolves to level -1, which any owned level passes.
            for (int i = 0; i < nextLevelUpgradeData.RequiredStructureNames.Count; i++) {
                int requiredStructureLevel = GetEntityLevel(nextLevelUpgradeData.RequiredStructureNames[i]);
                lastMatchedLevel = i + 1;
                if (biggestBuildingLevelFromUserData < requiredStructureLevel) {
                    lastMatchedLevel--;
                    break;
                }
            }
            return lastMatchedLevel;
        }

        /// <summary>
        /// Copy cap for a building: the length of its base level's RequiredStructureNames list.
        /// </summary>
        public int GetMaxBuildingCount(string buildingName)
        {
            var upgradableData = GetCachedUpgradableComponent(buildingName);
            var nextLevelUpgradeData = GetCachedUpgradableComponent(upgradableData.EntityLevel.BaseEntityName);
            if (nextLevelUpgradeData == null) {
                logger.LogError("No upgradable component for structure: " + upgradableData.EntityLevel.BaseEntityName);
                return 0;
            }
            return nextLevelUpgradeData.RequiredStructureNames.Count;
        }

        /// <summary>
        /// Counts owned buildings that share buildingName's base name, at any level. Returns -1 for
        /// an unknown name, and 0 without counting when buildNew is false.
        /// </summary>
        public int GetExistingBuildingCount(UserDataModel userData, string buildingName, bool buildNew = true)
        {
			var existingCount = 0;

			var building = GetCachedUpgradableComponent(buildingName);

			if (building == null)
			{
				logger.LogWarning("No information found for requested building: " + buildingName);
				return -1;
			}

			// Check existing user structures.
			if (buildNew)
			{
                for (int i = 0; i < userData.Buildings.Count; i++) {
                    StructureUserData userBuilding = userData.Buildings[i];
					// User objects without upgrade data are logged and left out of the count.
					var buildingData = GetCachedUpgradableComponent(userBuilding.ObjectName);
					if (buildingData == null)
					{
						logger.LogWarning("User data contains unclassified object " + userBuilding.ObjectName);
						continue;
					}

					if (buildingData.EntityLevel.BaseEntityName == building.EntityLevel.BaseEntityName)
					{
						existingCount++;
					}
				}
			}

			return existingCount;
		}

        public bool CanBuildCargoTruck(UserDataModel userDataModel, string truckName, bool buildNew = true)
		{
			// Uses the same three-way mapping as CanBuildBuilding: null blocks, empty allows, and
			// a name must be met.
			string requirement = GetCargoTruckRequireStructure(userDataModel, truckName, buildNew);

			if (requirement == null)
			{
				return false;
			}

			if (requirement == string.Empty)
			{
				return true;
			}

			return BuildingRequirementMet(userDataModel, requirement);
		}

		/// <summary>
		/// Once the owned truck count equals the constant cap, a new truck is blocked. Otherwise
		/// the owned count indexes truckName's RequiredStructureNames, clamped to its last entry.
		/// </summary>
		public string GetCargoTruckRequireStructure(UserDataModel userDataModel, string truckName, bool buildNew = true)
        {
			var existingBuildingCount = userDataModel.CargoTrucks.Count;
			int maxTruckCount;
			DataUtil.TryGetIntConstantWithName(staticData, MaxCargoTrucksConstName, out maxTruckCount);
			// The cap applies only when buildNew is set. For example, a cap of 3 with three trucks
			// owned returns null.
			if (buildNew && existingBuildingCount == maxTruckCount)
			{
				return null;
			}

			// A truck without upgrade data counts as having no requirement rather than being
			// blocked. This lookup reads static data directly instead of using the cache.
			var truckBuilderData = staticData.GetFirstDataComponent<UpgradableComponent>(truckName);
			if (truckBuilderData == null)
			{
				return string.Empty;
			}

			// For example, a list of an empty slot and a second slot with one truck owned gives
			// the second slot's name. With five owned, it clamps to the last index.
			var clampedBuildingCount = Math.Min(truckBuilderData.RequiredStructureNames.Count - 1, existingBuildingCount);
			if ((clampedBuildingCount < 0) || string.IsNullOrEmpty(truckBuilderData.RequiredStructureNames[clampedBuildingCount]))
			{
				return string.Empty;
			}

			return truckBuilderData.RequiredStructureNames[clampedBuildingCount];
        }

        /// <summary>
        /// Returns the player's owned zombie entry that shares zombieName's base name, that is,
        /// whichever level they hold. Returns null when none is owned or zombieName is unknown.
        /// </summary>
        public string GetUserZombieVersion(UserDataModel userDataModel, string zombieName)
        {
            UpgradableComponent targetZombieInfo = GetCachedUpgradableComponent(zombieName);
            if (targetZombieInfo == null) {
                return null;
            }

            for (int i = 0; i < userDataModel.Zombies.Count; i++) {
                UpgradableComponent userZombieInfo = GetCachedUpgradableComponent(userDataModel.Zombies[i]);
                // The first owned match in list order is returned.
                if (userZombieInfo.EntityLevel.BaseEntityName == targetZombieInfo.EntityLevel.BaseEntityName) {
                    return userDataModel.Zombies[i];
                }
            }

            return null;
        }

		public string GetAvailableAbilityUpgrade(UserDataModel userDataModel, string baseAbilityName)
		{
			string targetAbilityName;
			// Returns only the next upgrade name; the current ability name is discarded.
			return GetAvailableAbilityUpgrade(userDataModel, baseAbilityName, out targetAbilityName);
		}

		public string GetCurrentAbilityName(UserDataModel userDataModel, string baseAbilityName)
		{
			string targetAbilityName;
			// Returns only the owned ability name; the upgrade result is discarded.
			GetAvailableAbilityUpgrade(userDataModel, baseAbilityName, out targetAbilityName);
			return targetAbilityName;
		}

		/// <summary>
		/// Finds the first owned ability with the given base name; the entry at its level plus one
		/// in the base-name group names the upgrade.
		/// </summary>
		private string GetAvailableAbilityUpgrade(UserDataModel userDataModel, string baseAbilityName, out string currentAbilityName)
        {
			var maxCurrentLevel = 0;
			string nextLevelAbilityName = null;
			currentAbilityName = null;

			for (int i = 0; i < userDataModel.Abilities.Count; i++)
			{
				string abilityName = userDataModel.Abilities[i];
				var abilityLevelData = GetEntityLevelData(abilityName);
				if (abilityLevelData == null)
				{
					logger.LogWarning("No data on user ability: " + abilityName);
					continue;
				}

				if (abilityLevelData.BaseEntityName == baseAbilityName)
				{
					maxCurrentLevel = abilityLevelData.Level;
					nextLevelAbilityName = GetLevelEntityName(abilityLevelData, maxCurrentLevel + 1);
					currentAbilityName = abilityName;
					break;
				}
			}

			// No ability yet, return basic.
			if (maxCurrentLevel == 0)
			{
				currentAbilityName = baseAbilityName;
				return baseAbilityName;
			}

			// No further upgrade.
			if (string.IsNullOrEmpty(nextLevelAbilityName))
			{
				// Owned at the top level: returns null, while currentAbilityName still names the
				// owned ability.
				return null;
			}

			// The next-level name is offered only if it also has upgradable data.
			return GetCachedUpgradableComponent(nextLevelAbilityName) != null ? nextLevelAbilityName : null;
        }

        /// <summary>
        /// Same search as the ability version, over owned zombies: an unowned base returns the base
        /// name, the top level returns null, and otherwise the next level's name is returned.
        /// </summary>
        public string GetNextUpgradeLevelForZombie(UserDataModel userDataModel, string baseZombieName)
        {
			var maxCurrentLevel = 0;
			string nextLevelZombieName = null;

			for (int i = 0; i < userDataModel.Zombies.Count; i++)
			{
				string zombieName = userDataModel.Zombies[i];
				var zombieLevelData = GetEntityLevelData(zombieName);
				if (zombieLevelData == null)
				{
					logger.LogWarning("No data on zombie: " + zombieName);
					continue;
				}

				if (zombieLevelData.BaseEntityName == baseZombieName)
				{
					maxCurrentLevel = zombieLevelData.Level;
					nextLevelZombieName = GetLevelEntityName(zombieLevelData, maxCurrentLevel + 1);
					break;
				}
			}

			// No zombie yet, return basic.
			if (maxCurrentLevel == 0)
			{
				return baseZombieName;
			}

			// No further upgrade.
			if (string.IsNullOrEmpty(nextLevelZombieName))
			{
				return null;
			}

			return GetCachedUpgradableComponent(nextLevelZombieName) != null ? nextLevelZombieName : null;
        }

        /// <summary>
        /// Chooses a UserActionComponent on the entity whose runtime type is specificType or
        /// derives from it (any UserActionComponent by default). Every non-empty entry in its
        /// RequiredStructureNames must then be met. If no component matches, resultIfAbsent is
        /// returned.
        /// </summary>
        public bool CanExecuteUserActionForEntity(UserDataModel userDataModel, string entityName,
            System.Type specificType = null, bool resultIfAbsent = false)
        {
            System.Type componentType = specificType ?? typeof(UserActionComponent);
            List<UserActionComponent> components = staticData.GetDataComponents<UserActionComponent>(entityName);
            UserActionComponent badgeComponent = null;
            // The loop does not break, so the last matching component wins.
            for (int i = 0; i < components.Count; i++) {
                if (componentType.IsAssignableFrom(components[i].GetType())) {
                    badgeComponent = components[i];
                }
            }
            if (badgeComponent == null)
            {
                return resultIfAbsent;
            }
            for (int i = 0; i < badgeComponent.RequiredStructureNames.Count; i++)
            {
                if (!string.IsNullOrEmpty(badgeComponent.RequiredStructureNames[i]) &&
                    !BuildingRequirementMet(userDataModel, badgeComponent.RequiredStructureNames[i]))
                {
                    return false;
                }
            }
			return true;
        }

        /// <summary>
        /// Chooses the component the same way as CanExecuteUserActionForEntity, but collects every
        /// unmet non-empty requirement instead of stopping at the first. With no matching component
        /// it logs and returns an empty list.
        /// </summary>
        public List<string> GetLackOfRequirement(UserDataModel userDataModel, string entityName,
             System.Type specificType = null)
        {
            System.Type componentType = specificType ?? typeof(UserActionComponent);
            List<UserActionComponent> components = staticData.GetDataComponents<UserActionComponent>(entityName);
            List<string> lackOfRequirement = new List<string>();
            UserActionComponent resultComponent = null;

            for (int i = 0; i < components.Count; i++) {
                if (componentType.IsAssignableFrom(components[i].GetType())) {
                    resultComponent = components[i];
                }
            }

            if (resultComponent == null)
            {
                logger.LogWarning(string.Format("No user action component found of type {0} on entity {1}",
                    componentType.ToString(), entityName));
                return lackOfRequirement;
            }

            for (int i = 0; i < resultComponent.RequiredStructureNames.Count; i++) {
                if (!string.IsNullOrEmpty(resultComponent.RequiredStructureNames[i]) &&
                        !BuildingRequirementMet(userDataModel, resultComponent.RequiredStructureNames[i])) {
                    lackOfRequirement.Add(resultComponent.RequiredStructureNames[i]);
                }
            }
            return lackOfRequirement;
        }

		/// <summary>
		/// Keeps items whose name equals their own base entity name, that is, first-level entries.
		/// Named items without upgrade data resolve to a null base name and are dropped.
		/// </summary>
		public List<UpgradableType> GetNonUpgradeItems<UpgradableType>(List<UpgradableType> allItemData) where UpgradableType:StaticDataComponent
		{
			var resultList = new List<UpgradableType>();
			for (int i = 0; i < allItemData.Count; i++)
			{
				if (GetBaseEntityName(allItemData[i].EntityName) == allItemData[i].EntityName)
				{
					resultList.Add(allItemData[i]);
				}
			}

			return resultList;
		}

        /// <summary>
        /// Returns the single required structure name. No entries gives null; more than one also
        /// gives null, after a warning.
        /// </summary>
        public string GetRequiredToUseZombie(UserActionComponent userActionComponent)
        {
            if (userActionComponent.RequiredStructureNames.Count == 0) {
                return null;
            }
            if (userActionComponent.RequiredStructureNames.Count > 1) {
                logger.LogWarning("Attack zombie component has more than 1 requirment. Cargo truck name should be used. The entity name is " + userActionComponent.EntityName);
                return null;
            }
            return userActionComponent.RequiredStructureNames[0];
        }

        /// <summary>
        /// True when the zombie has no requirement or the truck's level is at least the required
        /// truck's level. Only levels are compared here, not base names.
        /// </summary>
        public bool DoesCargoTruckReachRequirement(AttackZombieData attackZombie, string truckName)
        {
            string requirmentCargoTruckName = GetRequiredToUseZombie(attackZombie);
            if (string.IsNullOrEmpty(requirmentCargoTruckName)) {
                return true;
            }
            var requirmentCargoTruck = GetCachedUpgradableComponent(requirmentCargoTruckName);
            var cargoTruck = GetCachedUpgradableComponent(truckName);
            return cargoTruck.EntityLevel.Level >= requirmentCargoTruck.EntityLevel.Level;
        }

		/// <summary>
		/// Searches owned buildings, then cargo trucks, then the two optional wall ends for an
		/// entry with the required base name at or above the required level. An unknown required
		/// name counts as met after a warning.
		/// </summary>
		bool BuildingRequirementMet(UserDataModel userDataModel, string requiredBuildingName)
		{
			UpgradableComponent requiredBuilding = GetCachedUpgradableComponent(requiredBuildingName);
			if (requiredBuilding == null)
			{
				logger.LogWarning("No information found for required building: "+requiredBuildingName);
				return true;
			}

			for (int i = 0; i < userDataModel.Buildings.Count; i++)
			{
				StructureUserData userBuilding = userDataModel.Buildings[i];
				UpgradableComponent userBuildingData = GetCachedUpgradableComponent(userBuilding.ObjectName);
				if (userBuildingData == null) {
                    // Spawn-area structures have no upgrade data and are skipped without a
                    // warning.
                    if (userBuilding.HasTag(StructureTag.SpawnArea) == false) {
                        logger.LogWarning("Structure data contains unclassified object " + userBuilding.ObjectName);
                    }
                    continue;
                }

				if (CompareBaseBuilding(requiredBuilding, userBuildingData)) {
					return true;
				}
			}

            for (int i = 0; i < userDataModel.CargoTrucks.Count; i++) {
                CargoTruckUserData userTruck = userDataModel.CargoTrucks[i];
                UpgradableComponent userTruckData = GetCachedUpgradableComponent(userTruck.TruckName);
                if (userTruckData == null) {
                    logger.LogWarning("Cargo Truck data contains unclassified object " + userTruck.TruckName);
                    continue;
                }

                if (CompareBaseBuilding(requiredBuilding, userTruckData)) {
                    return true;
                }
            }

            // Wall ends are held outside Buildings and may be null, so each one is checked
            // separately.
            List<StructureUserData> optionalWalls = new List<StructureUserData>() { userDataModel.WestWallEnd, userDataModel.SouthWallEnd };

            for (int j = 0; j < optionalWalls.Count; j++) {
                StructureUserData userBuilding = optionalWalls[j];
                if (userBuilding == null) {
                    continue;
                }
                UpgradableComponent userBuildingData = GetCachedUpgradableComponent(userBuilding.ObjectName);
                if (userBuildingData == null) {
                    logger.LogWarning("Structure data contains unclassified object " + userBuilding.ObjectName);
                    continue;
                }

                if (CompareBaseBuilding(requiredBuilding, userBuildingData)) {
                    return true;
                }
            }

			return false;
		}

        /// <summary>
        /// Compares if targetB and targetA has same base name and levelB is at least levelA
        /// </summary>
        /// <param name="targetA"></param>
        /// <param name="targetB"></param>
        /// <returns></returns>
        private bool CompareBaseBuilding(UpgradableComponent targetA, UpgradableComponent targetB)
        {
            // targetA is the requirement and targetB the owned entity. For example, a required
            // Wall at level 2 is met by an owned Wall at level 3 but not at level 1.
            if (targetB.EntityLevel.BaseEntityName == targetA.EntityLevel.BaseEntityName &&
                    targetB.EntityLevel.Level >= targetA.EntityLevel.Level) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unknown entities count as max level, as do those with no entry at level plus one in
        /// their base-name group.
        /// </summary>
        public bool IsMaxEntityLevel(string entityName)
        {
	        var entityData = GetCachedUpgradableComponent(entityName);
            if (entityData == null) {
                return true;
            }

			var nextLevelName = GetLevelEntityName(entityData.EntityLevel, entityData.EntityLevel.Level + 1);

			if (string.IsNullOrEmpty(nextLevelName))
			{
				return true;
			}

			return false;
		}

		public UpgradableComponent GetCachedUpgradableComponent(string entityName)
		{
			UpgradableComponent upgradableComponent = null;

            // Rebuilds the dictionary if the field is null, so lookups never fail on it.
            if (cachedUpgradableData == null) {
                cachedUpgradableData = new Dictionary<string, UpgradableComponent>();
            }

			if (!cachedUpgradableData.TryGetValue(entityName, out upgradableComponent)) {
                upgradableComponent = staticData.GetFirstDataComponent<UpgradableComponent>(entityName);

                // Misses are not stored, so a later static data entry for the same name can still
                // be found.
                if (upgradableComponent != null) {
                    cachedUpgradableData.Add(entityName, upgradableComponent);
                }
			}

			return upgradableComponent;
		}

        public string GetNextLevelEntityName(string entityName)
        {
            UpgradableComponent upgradableComponent = GetCachedUpgradableComponent(entityName);
            if (upgradableComponent == null) {
                return null;
            }
            StaticLevelData levelData = upgradableComponent.EntityLevel;
            return GetLevelEntityName(levelData, levelData.Level + 1);
        }

        /// <summary>
        /// Finds the component in levelData's base-name group whose Level equals specificLevel; a
        /// negative specificLevel means levelData's own level. Returns null when the group or level
        /// is absent, which callers read as no next level.
        /// </summary>
        public string GetLevelEntityName(StaticLevelData levelData, int specificLevel)
        {
            // The first call builds the grouping map.
            if (cachedUpgrableListByBaseName == null) {
                ClassifyUpgradableComponent();
                if (cachedUpgradableData == null) {
                    logger.LogError("can't to make the cached data.");
                    return null;
                }
            }

            List<UpgradableComponent> list = null;
            if (!cachedUpgrableListByBaseName.TryGetValue(levelData.BaseEntityName, out list)) {
                logger.LogWarning("can't to find the cached List. " + levelData.BaseEntityName);
                return null;
            }
            if (specificLevel < 0) {
                specificLevel = levelData.Level;
            }

            string entityName = null;

            // The first match in static data order wins if two entries share a level.
            for (int i = 0, im = list.Count; i < im; i++) {
                var item = list[i];
                if (item.EntityLevel.Level == specificLevel) {
                    entityName = item.EntityName;
                    break;
                }
            }
            return entityName;
        }

        /// <summary>
        /// make cached to find the level entity by the base entity without search to all entity data.
        /// </summary>
        private void ClassifyUpgradableComponent()
        {
            // The map is built once; later calls return at once.
            if (cachedUpgrableListByBaseName != null) {
                return;
            }
            cachedUpgrableListByBaseName = new Dictionary<string, List<UpgradableComponent>>();

            // Groups every upgradable component by base name. For example, Wall_1, Wall_2 and
            // Wall_3 sharing the base Wall form one list.
            var allCmp = staticData.GetAllDataComponents<UpgradableComponent>();
            for (int i = 0, im = allCmp.Count; i < im; i++) {
                var cmp = allCmp[i];
                List<UpgradableComponent> list = null;
                if (!cachedUpgrableListByBaseName.TryGetValue(cmp.EntityLevel.BaseEntityName, out list)) {
                    list = new List<UpgradableComponent>();
                    cachedUpgrableListByBaseName.Add(cmp.EntityLevel.BaseEntityName, list);
                }
                list.Add(cmp);
            }
        }

		/// <summary>
		/// Highest level among owned buildings and the two wall ends whose base name equals
		/// buildingName, so buildingName must be a base name. Returns 0 when none match.
		/// </summary>
		public int GetBiggestBuildingLevelFromUserData(UserDataModel userData, string buildingName)
		{
			var maxLevel = 0;
            for (int i = 0, im = userData.Buildings.Count; i < im; i++) {
                StaticLevelData levelData = GetEntityLevelData(userData.Buildings[i].ObjectName);
                if (levelData != null && levelData.BaseEntityName == buildingName) {
                    maxLevel = Math.Max(levelData.Level, maxLevel);
                }
            }

            List<StructureUserData> optionalWalls = new List<StructureUserData>() { userData.WestWallEnd, userData.SouthWallEnd };

            for (int i = 0; i < optionalWalls.Count; i++) {
                if (optionalWalls[i] == null) {
                    continue;
                }
                StaticLevelData levelData = GetEntityLevelData(optionalWalls[i].ObjectName);
                if (levelData != null && levelData.BaseEntityName == buildingName) {
                    maxLevel = Math.Max(levelData.Level, maxLevel);
                }
            }

            return maxLevel;
		}

		/// <summary>
		/// Follows next-level links until none is left. For example, Wall_1 leads to Wall_2 and
		/// then Wall_3, returning Wall_3; an unknown name returns itself.
		/// </summary>
		public string GetMaxLevelBuildingName(string buildingName)
		{
			string nextLevelEntityName = GetNextLevelEntityName(buildingName);
			string maxLevelBuildingName = buildingName;

			while (nextLevelEntityName != null)
			{
				maxLevelBuildingName = nextLevelEntityName;
				nextLevelEntityName = GetNextLevelEntityName(maxLevelBuildingName);
			}

			return maxLevelBuildingName;
		}

		public StaticLevelData GetEntityLevelData(string entityName)
		{
			StaticLevelData levelData = null;
			UpgradableComponent upgradableComponent = GetCachedUpgradableComponent(entityName);
			if (upgradableComponent != null)
			{
				levelData = upgradableComponent.EntityLevel;
			}
			else
			{
				logger.LogWarning("No information found for requested entity: " + entityName);
			}

			return levelData;
		}

		/// <summary>
		/// Falls back to entityName's own level if the chain's last name has no level data. Returns
		/// -1 when neither resolves.
		/// </summary>
		public int GetMaxLevel(string entityName)
		{
			string maxLevelName = GetMaxLevelBuildingName(entityName);
			var level = GetEntityLevel(maxLevelName);
			if (level < 0)
			{
				level = GetEntityLevel(entityName);
			}

			return level;
		}

		public int GetEntityLevel(string entityName)
		{
			// -1 signals an unknown entity; GetEntityLevelData has already logged a warning for
			// it.
			var level = -1;
			var levelData = GetEntityLevelData(entityName);
			if (levelData != null)
			{
				level = levelData.Level;
			}

			return level;
		}

		public string GetBaseEntityName(string entityName)
		{
			string baseName = null;
			// Null for unknown entities, after a warning from GetEntityLevelData.
			var levelData = GetEntityLevelData(entityName);
			if (levelData != null)
			{
				baseName = levelData.BaseEntityName;
			}

			return baseName;
		}

        /// <summary>
        /// True as soon as one listed entity has a next level that meets its upgrade-type action
        /// requirements and is not already the target of upgradeEvent. When checkResource is set,
        /// the player must also be able to afford that level's CostData.
        /// </summary>
        public bool CheckUpgradableContent(UserDataModel userData, List<string> entityList, TimerEvent upgradeEvent, bool checkResource)
        {
            bool result = false;
            for (int i = 0; i < entityList.Count; i++) {
                string entity = entityList[i];
                string nextLevelEntity = GetNextLevelEntityName(entity);
                bool emptyNextLevel = string.IsNullOrEmpty(nextLevelEntity);
                bool canExecute = emptyNextLevel == false && CanExecuteUserActionForEntity(userData, nextLevelEntity, typeof(UpgradableComponent));
                // Skips the level already being upgraded by the running timer event.
                bool upgradeBuilding = upgradeEvent != null && upgradeEvent.TargetOfEvent == nextLevelEntity;
                bool couldAfford = true;
                if (checkResource) {
                    var costData = staticData.GetFirstDataComponent<CostData>(nextLevelEntity);
                    var cost = new CurrencyAmount(costData);
                    couldAfford = currencyManager.CanAfford(userData, cost);
                }
                if (canExecute && !upgradeBuilding && couldAfford) {
                    result = true;
                    break;
                }
            }

            return result;
        }
    }
}
