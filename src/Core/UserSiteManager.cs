/*
 * Tracks and changes the local player's home site: placing, moving and upgrading buildings, nature
 * objects and walls, finding free grid space, and spawning and killing site zombies. Most methods
 * edit the UserDataModel in place, send the matching server command and then raise
 * OnHomeSiteUpdated so listeners can redraw. Every dependency is fetched from MainContext on each
 * access. The HQ details, the grid size and the count of pending zombie requests are cached in
 * fields. Initialize must run first, since it hooks Update into the TaskManager tick that drives
 * zombie arrivals, and the server picks each zombie's type in its reply to ResponseSpawnZombie.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Network;
using Obbenor.Game.Util;

namespace Obbenor.Game.Core
{
    public class UserSiteManager : ISingleton
    {
        /// <summary>
        /// Name of the reward queue for one HQ level, where {0} is the level; CheckCachedHqDetails
        /// looks it up among the RewardQueueData stored under SiteZombiesDataEntity.
        /// </summary>
        public const string RewardQueueListNameFormat = "ZombieRewardsHQLv{0}";

        /// <summary>
        /// Static data entity that holds the site zombie caps, spawn rates and reward queues.
        /// </summary>
        public const string SiteZombiesDataEntity = "ZombiesOnSite";
        /// <summary>
        /// Structure IDs are the object name plus a 1-based index; when the highest existing index
        /// is 3, the new suffix is _4.
        /// </summary>
        private const string BuildingIDFormat = "{0}_{1}";
        private const string SiteObstacleDataEntity = "ObstaclesOnSite";

        /// <summary>
        /// Raised by AddPurchasedBuilding before the new structure is added to the Buildings or
        /// Nature list.
        /// </summary>
        public Action<StructureUserData> OnBuildingAdded;
        /// <summary>
        /// Raised by CompleteBuildingUpgrade when an upgrade of an existing Headquarters finishes,
        /// not when one is first built.
        /// </summary>
        public Action<UserDataModel> OnHqUpgraded;
        public Action<UserDataModel> OnHomeSiteUpdated;
        /// <summary>
        /// Raised once per zombie, after the server has chosen its type and it has been counted on
        /// the site.
        /// </summary>
        public Action<string> OnZombieArrived;
        public Action<CurrencyAmount, string> OnReward;
        /// <summary>
        /// Raised only for purchases without construction time, just before they are completed at
        /// once.
        /// </summary>
        public Action<string> OnInstantStoreBuilding;

        /// <summary>
        /// HQ cache filled by CheckCachedHqDetails and rebuilt whenever the HQ's object name no
        /// longer matches the cached upgrade entity, which happens after an HQ upgrade.
        /// </summary>
        private StructureUserData hqUserData;
        private UpgradableComponent hqUpgradeData;
        private string cachedSiteName;
        private RewardQueueData zombieRewardQueue;
        /// <summary>
        /// Spawn requests sent to the server and not yet answered; Update counts them toward the
        /// zombie cap, and ResponseSpawnZombie lowers the count on each reply.
        /// </summary>
        private int requestedZombies;
        /// <summary>
        /// -1 means not cached yet; CacheUserGridSize fills both values from the SiteData of the
        /// current site.
        /// </summary>
        private int userGridSizeX = -1;
        private int userGridSizeY = -1;

        /// <summary>
        /// Dependencies are resolved from MainContext on every access rather than stored, so each
        /// use sees the instance that is registered at that moment.
        /// </summary>
        private static Context context
        {
            get { return MainContext.Instance; }
        }

        private ILoggerHandler logger
        {
            get { return context.GetInstance<ILoggerHandler>(); }
        }

        private IStaticDataModel staticData
        {
            get { return context.GetInstance<IStaticDataModel>(); }
        }

        /// <summary>
        /// Fetches the local user's data afresh on every access; most methods mutate this model
        /// directly.
        /// </summary>
        private UserDataModel userData
        {
            get { return context.GetInstance<UserDataManager>().GetLocalUserData(); }
        }

        private UserDataManager userDataManager
        {
            get { return context.GetInstance<UserDataManager>(); }
        }

        private TimerManager timerManager
        {
            get { return context.GetInstance<TimerManager>(); }
        }

        private LockManager lockManager
        {
            get { return context.GetInstance<LockManager>(); }
        }

        private UserRefugeeManager refugeeManager
        {
            get { return context.GetInstance<UserRefugeeManager>(); }
        }

        private CurrencyManager currencyManager
        {
            get { return context.GetInstance<CurrencyManager>(); }
        }

        /// <summary>
        /// Registers the per-tick zombie Update and reports this bootstrap step as complete. It
        /// also queues daily building and assignment reports to both trackers, to run when
        /// bootstrap finishes.
        /// </summary>
        public void Initialize()
        {
            context.GetInstance<TaskManager>().OnUpdate += Update;
            context.GetInstance<BootstrapManager>().NotifyBootstrapStepComplete();
            CheckAchiveLevel();
            context.GetInstance<BootstrapManager>().OnBootstrapComplete += (() =>
            {
                TrackingEventListener.Instance.PushForDayBuildingInfo(userData);
            });
            context.GetInstance<BootstrapManager>().OnBootstrapComplete += (() =>
            {
                TrackingEventListener.Instance.PushForDayAssignedStatus(userData);
            });
            context.GetInstance<BootstrapManager>().OnBootstrapComplete += (() =>
            {
                GoogleAnalyticsManager.Instance.PushForDayBuildingInfo(userData);
            });
            context.GetInstance<BootstrapManager>().OnBootstrapComplete += (() =>
            {
                GoogleAnalyticsManager.Instance.PushForDayAssignedStatus(userData);
            });
        }

        /// <summary>
        /// Adds the structure to the local model first, then sends BuyBuildingCommand for
        /// non-nature structures; nature objects are only stored locally.
        /// </summary>
        public void AddPurchasedBuilding(string buildingName, int buildPosX, int buildPosY, bool payWithExtraDiamonds)
        {
            StructureData buildingData = staticData.GetFirstDataComponent<StructureData>(buildingName);

            TimeSpan buildingConstructTime = timerManager.GetUserActionTime(buildingName);
            bool hasConstructTime = false;
            var isNature = buildingData.HasTag(StructureTag.Nature);
            // Only non-nature structures with more than one second of build time go through a
            // construction timer, and that timer needs an UnderConstruction structure name.
            if (buildingConstructTime.TotalSeconds > 1 && !isNature)
            {
                if (!string.IsNullOrEmpty(buildingData.UnderConstructionStructureName))
                {
                    hasConstructTime = true;
                }
                else
                {

                    logger.LogWarning("Building has build time but no assigned 'UnderConstruction' building: " +
                                      buildingData.UnderConstructionStructureName);
                }
            }

            // Nature objects and buildings keep separate index counters; if the largest building
            // index is 3, the new ID ends in _4.
            int nextAvailableIndex = isNature ? userDataManager.GetBiggestNumberOfNatureId(userData) : userDataManager.GetBiggestNumberOfBuildingId(userData);
            string buildingIDWithIndex = string.Format(BuildingIDFormat, buildingName, nextAvailableIndex + 1);

            int finalX = buildPosX;
            int finalY = buildPosY;
            // Quarantine stations ignore the requested position and take the first free slot along
            // the walls; if that search fails, it reports -1 for both coordinates.
            if (buildingData.HasTag(StructureTag.QuarantineStation))
            {
                if(!GetOpenQuarantineStationPosition(buildingData.GridSizeX, buildingData.GridSizeY, out finalX, out finalY))
                {
                    logger.LogError("Purchased building which doesn't fit");
                }
            }

            var newStructure = new StructureUserData
            {
                GridPosX = finalX,
                GridPosY = finalY,
                Id = buildingIDWithIndex,
                ObjectName = buildingName,
                Tags = buildingData.Tags
            };

            // Listeners see the structure before it is in either list.
            if (OnBuildingAdded != null)
            {
                OnBuildingAdded(newStructure);
            }

            if (isNature)
            {
                userData.Nature.Add(newStructure);
            }
            else
            {
                userData.Buildings.Add(newStructure);

                if (hasConstructTime)
                {
                    // Passing the building's own name as the upgrade target marks this as a first
                    // build, which CompleteBuildingUpgrade detects because the name does not
                    // change. The cost is skipped and no upgrade command is sent, since
                    // BuyBuildingCommand below covers the purchase.
                    StartBuildingUpgrade(userData, buildingIDWithIndex, buildingName, buildingName, true, null, false);
                }
                else
                {
                    if (OnInstantStoreBuilding != null)
                    {
                        OnInstantStoreBuilding(newStructure.Id);
                    }
                    // Instant builds finish at the current time, which runs the first-build
                    // bookkeeping in CompleteBuildingUpgrade.
                    CompleteBuildingUpgrade(buildingIDWithIndex, buildingName, GlobalManager.Instance.GetTime());
                }

                var buyBuildingCommand = new BuyBuildingCommand(buildingName, finalX, finalY, payWithExtraDiamonds);
                buyBuildingCommand.Send();
            }
            if (OnHomeSiteUpdated != null)
            {
                OnHomeSiteUpdated(userData);
            }
        }

        /// <summary>
        /// Searches Buildings before Nature and stops at the first ID match. Only buildings send a
        /// MoveBuildingCommand; nature moves stay local. An unknown ID is logged and changes
        /// nothing.
        /// </summary>
        public void MoveBuilding(string buildingId, int newGridX, int newGridY)
        {
            for (int i = 0; i < userData.Buildings.Count; ++i)
            {
                if (userData.Buildings[i].Id == buildingId)
                {
                    userData.Buildings[i].GridPosX = newGridX;
                    userData.Buildings[i].GridPosY = newGridY;
                    var moveBuildingCommand = new MoveBuildingCommand(buildingId, newGridX, newGridY);
                    moveBuildingCommand.Send();
                    if(OnHomeSiteUpdated != null)
                    {
                        OnHomeSiteUpdated(userData);
                    }
                    return;
                }
            }
            for (int i = 0; i < userData.Nature.Count; ++i)
            {
                if (userData.Nature[i].Id == buildingId)
                {
                    userData.Nature[i].GridPosX = newGridX;
                    userData.Nature[i].GridPosY = newGridY;
                    if(OnHomeSiteUpdated != null)
                    {
                        OnHomeSiteUpdated(userData);
                    }
                    return;
                }
            }
            logger.LogError("Could not find structure to move with ID " + buildingId);
        }

        /// <summary>
        /// Runs the same free-space search that placement uses for this kind of structure and
        /// discards the coordinates, so it answers only whether a spot exists.
        /// </summary>
        public bool CanNewBuildingFitOnSite(string buildingName)
        {
            StructureData buildingData = staticData.GetFirstDataComponent<StructureData>(buildingName);
            int unused1;
            int unused2;
            if (buildingData.HasTag(StructureTag.QuarantineStation))
            {
                return GetOpenQuarantineStationPosition(buildingData.GridSizeX, buildingData.GridSizeY, out unused1, out unused2);
            }
            return GetOpenPositionOnSite(buildingData.GridSizeX, buildingData.GridSizeY, out unused1, out unused2);
        }

        /// <summary>
        /// Called after each completed building upgrade. Queues a zombie upgrade for each attack
        /// zombie whose upgradable component passes lockManager's filters and checks.
        /// </summary>
        public void CheckForUnlockedResearch()
        {
            // Find this in data
            var zombies = staticData.GetAllDataComponents<AttackZombieData>();
            // find the actual upgradable component from level data, so we can upgrade it to the next level
            List<UpgradableComponent> upgradableComponents = zombies.ConvertAll(attackZombieComp =>
                staticData.GetFirstDataComponent<UpgradableComponent>(attackZombieComp.EntityName));
            // filter by non-upgrade
            List<UpgradableComponent> nonUpgradeItems = lockManager.GetNonUpgradeItems(upgradableComponents);

            for (int i = 0; i < nonUpgradeItems.Count; ++i)
            {
                var name = nonUpgradeItems[i].EntityName;
                // Check we don't already have that upgrade queued
                if (lockManager.GetNextUpgradeLevelForZombie(userData, name) == name &&
                    lockManager.CanExecuteUserActionForEntity(userData, name, typeof(UpgradableComponent), false))
                {
                    // this is a bit ugly - there's no nl for unlocked research so have to pretend it's in the queue
                    timerManager.RequestZombieUpgrade(userData, name, false, true, null);
                }
            }
        }

        /// <summary>
        /// Resolves the target level and attaches a payment success callback. It then hands the
        /// request to TimerManager and raises OnHomeSiteUpdated straight after that request call.
        /// </summary>
        public void StartBuildingUpgrade(UserDataModel userDataModel, string buildingId, string buildingName, string overrideUpgradeTarget = null, bool skipCost = false, PaymentContent paymentContent = null, bool sendUpgradeCommand = true, bool isInstant =false)
        {
            // An explicit target wins; AddPurchasedBuilding passes the building's own name here to
            // start the first construction.
            string upgradedBuilding = string.IsNullOrEmpty(overrideUpgradeTarget)
                ? lockManager.GetNextLevelEntityName(buildingName)
                : overrideUpgradeTarget;
            // Without a next level there is nothing to upgrade to, so nothing is requested.
            if (string.IsNullOrEmpty(upgradedBuilding))
            {
                logger.LogWarning("No building found to upgrade from building " + buildingName);
                return;
            }

            StructureData upgradedBuildingData = staticData.GetFirstDataComponent<StructureData>(upgradedBuilding);
            if (upgradedBuildingData == null)
            {
                logger.LogWarning("No building data found for building upgrade to " + upgradedBuilding);
                return;
            }

            // Runs only when the payment reports success, telling the refugee or currency manager
            // that a quarantine station or generator has started upgrading; other structures need
            // no hook.
            Action onSucessStartUpgrade = () =>
            {
                if (upgradedBuildingData.HasTag(StructureTag.QuarantineStation))
                {
                    refugeeManager.OnQuarantineStationUpgradeStarted(userData, buildingId);
                }
                else if (upgradedBuildingData.HasTag(StructureTag.ResourceGeneration))
                {
                    currencyManager.OnGeneratorUpgradeStarted(userData, buildingId);
                }
            };

            // A caller-supplied PaymentContent keeps its existing callbacks, and this one is added
            // to them.
            if (paymentContent == null)
            {
                paymentContent = new PaymentContent();
            }
            paymentContent.OnSucessCallback += onSucessStartUpgrade;
            timerManager.RequestBuildingUpgrade(userDataModel, buildingId, upgradedBuilding, paymentContent, skipCost, sendUpgradeCommand, isInstant);
            if (OnHomeSiteUpdated != null)
            {
                OnHomeSiteUpdated(userData);
            }
        }

        /// <summary>
        /// Only resource generators react to a cancel: their generator state is closed as finished
        /// at the current time. Other structures, or an unknown ID, change nothing.
        /// </summary>
        public void OnCancelBuildingUpgrade(string structureId)
        {
            for (int i = 0; i < userData.Buildings.Count; ++i)
            {
                if (userData.Buildings[i].Id == structureId)
                {
                    if (userData.Buildings[i].HasTag(StructureTag.ResourceGeneration))
                    {
                        currencyManager.OnGeneratorUpgradeFinished(userData, structureId, GlobalManager.Instance.GetTime());
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Completes a building upgrade or an initial construction. Also called on reset.
        /// </summary>
        public void CompleteBuildingUpgrade(string structureId, string newStructureName, DateTime upgradeFinishedTime, bool onReset = false)
        {
            bool foundBuilding = false;
            bool wasLevel0 = false;

            // Every building with the ID is renamed. wasLevel0 is true when the stored name
            // already equals the new name, which is how a first construction arrives, because
            // AddPurchasedBuilding uses the building's own name as the target.
            for (int i = 0; i < userData.Buildings.Count; ++i)
            {
                if (userData.Buildings[i].Id == structureId)
                {
                    wasLevel0 = (userData.Buildings[i].ObjectName == newStructureName);
                    userData.Buildings[i].ObjectName = newStructureName;
                    foundBuilding = true;
                }
            }

            if (foundBuilding)
            {
                StructureData newStructureData = staticData.GetFirstDataComponent<StructureData>(newStructureName);
                // A first construction creates the per-building records: refugee hooks, a
                // collection record for generators, a bunker record, and an assignment entry
                // unless one with this ID already exists.
                if (wasLevel0)
                {
                    if (newStructureData.HasTag(StructureTag.QuarantineStation))
                    {
                        refugeeManager.OnQuarantineStationCreated(userData, newStructureName, structureId, onReset);
                    }
                    else if (newStructureData.HasTag(StructureTag.Accommodation))
                    {
                        refugeeManager.OnNewAccommodationCreated(userData, structureId);
                    }

                    ResourceGenerationData res = staticData.GetFirstDataComponent<ResourceGenerationData>(newStructureName);
                    if (res != null)
                    {
                        // Add to collection records

                        DateTime truncatedTime = upgradeFinishedTime.RoundToSeconds();
                        userData.CollectionRecords.Add(new CollectionRecord
                        {
                            BuildingId = structureId,
                            UpdatedTime = truncatedTime,
                        });
                    }

                    BunkerData bunkerData = staticData.GetFirstDataComponent<BunkerData>(newStructureName);
                    if (bunkerData != null)
                    {
                        // New bunkers start empty, with AppliedTime at DateTime.MinValue.
                        userData.BunkersUserData.Add(new BunkerUserData()
                        {
                            BuildingId = structureId,
                            AppliedTime = DateTime.MinValue,
                            BankedSupply = 0,
                            BankedGas = 0
                            ,
                        });
                    }

                    AssignmentData assignmentData = staticData.GetFirstDataComponent<AssignmentData>(newStructureName);
                    if (assignmentData != null)
                    {
                        bool foundAssignment = false;
                        for (int i = 0; i < userData.Assignments.Count; ++i)
                        {
                            AssignmentUserData curAssignment = userData.Assignments[i];
                            if (curAssignment.Id == structureId)
                            {
                                foundAssignment = true;
                            }
                        }
                        // The ID check stops a reset or a repeated completion from adding a second
                        // assignment for the same building.
                        if (!foundAssignment)
                        {
                            userData.Assignments.Add(new AssignmentUserData
                            {
                                Id = structureId,
                                AssignmentEntity = newStructureName
                            });
                        }
                    }
                }
                else if (newStructureData.HasTag(StructureTag.ResourceGeneration))
                {
                    // Later upgrades only: generators are told the upgrade ended at
                    // upgradeFinishedTime rather than at the current time.
                    currencyManager.OnGeneratorUpgradeFinished(userData, structureId, upgradeFinishedTime);
                }
                else if (newStructureData.HasTag(StructureTag.Armory))
                {
                    // An Armory upgrade advances the war truck to its next level entity.
                    userData.WarTruck = lockManager.GetNextLevelEntityName(userData.WarTruck);
                }
                else if (newStructureData.HasTag(StructureTag.Headquarters))
                {
                    if (OnHqUpgraded != null)
                    {
                        OnHqUpgraded(userData);
                    }
                }

                // Any assignment for this building now points at the new level's entity, including
                // an entry just created above.
                for (int i = 0; i < userData.Assignments.Count; ++i)                 {
                    if (userData.Assignments[i].Id == structureId)
                    {
                        userData.Assignments[i].AssignmentEntity = newStructureName;
                    }
                }

                // Completing an upgrade can unlock zombie research, so it is rechecked every time.
                CheckForUnlockedResearch();
                if (OnHomeSiteUpdated != null)
                {
                    OnHomeSiteUpdated(userData);
                }
            }
            else
            {
                logger.LogError("Could not find building to upgrade: " + structureId);
            }
        }

        /// <summary>
        /// Only structures tagged Wall are accepted, and the ID must be one of the two wall ends.
        /// </summary>
        public void CompleteWallUpgrade(string wallId, string newWallName)
        {
            StructureData newWallData = staticData.GetFirstDataComponent<StructureData>(newWallName);
            if (newWallData != null && newWallData.HasTag(StructureTag.Wall))
            {
                if (userDataManager.IsWallId(wallId, userData))
                {
                    // Any recognised ID that is not the west end is treated as the south end.
                    if (userData.WestWallEnd != null && wallId == userData.WestWallEnd.Id)
                    {
                        userData.WestWallEnd.ObjectName = newWallName;
                    }
                    else
                    {
                        userData.SouthWallEnd.ObjectName = newWallName;
                    }
                    if (OnHomeSiteUpdated != null)
                    {
                        OnHomeSiteUpdated(userData);
                    }
                }
                else
                {
                    logger.LogError("Wall structure ID not recognised: " + wallId);
                }
            }
            else
            {
                logger.LogError("Could not find a wall structure data to upgrade: " + newWallName);
            }
        }

        /// <summary>
        /// The construction limit equals the number of architects assigned, so zero architects
        /// means zero simultaneous builds.
        /// </summary>
        public int GetMaxSimultaneousConstruction()
        {
            return userDataManager.GetArchitectsAssignedCount(userData);
        }

        /// <summary>
        /// Searches from the top-right of the grid, highest x first and then highest y, within the
        /// area past the west and south walls. Returns the lower-left cell of the spot, or -1 and
        /// -1 when nothing fits.
        /// </summary>
        public bool GetOpenPositionOnSite(int spaceSizeX, int spaceSizeY, out int gridX, out int gridY)
        {
            bool[][] occupied = GetOccupiedGrid();
            // Structures smaller than 3 on both axes first look for a clear 3x3 area, so they keep
            // a gap to their neighbours. If none exists, level 1 retries with the true size.
            int startingPriorityLevel = spaceSizeX < 3 && spaceSizeY < 3 ? 0 : 1;

            for (int priorityLevel = startingPriorityLevel; priorityLevel <= 1; ++priorityLevel)
            {
                //always force desired gridspace to be at least 3x3 for the first priority level search.
                int desiredGridSizeX = priorityLevel == 0 ? 3 : spaceSizeX;
                int desiredGridSizeY = priorityLevel == 0 ? 3 : spaceSizeY;

                // The area starts one cell past each wall end, or at 0 when that wall end is
                // absent.
                int minX = userData.WestWallEnd != null ? userData.WestWallEnd.GridPosX + 1 : 0;
                int minY = userData.SouthWallEnd != null ? userData.SouthWallEnd.GridPosY + 1 : 0;
                // The loops start at the last position that still fits: width 40 with a desired
                // size of 3 gives j = 37, covering cells 37 to 39.
                for (int j = userGridSizeX - desiredGridSizeX;
                    j >= minX; --j)
                {
                    for (int k = userGridSizeY - desiredGridSizeY;
                        k >= minY; --k)
                    {
                        if (CheckClear(occupied, j, k, desiredGridSizeX, desiredGridSizeY))
                        {
                            // When a 3x3 area was used, the structure is shifted one cell up and
                            // right inside it. A 2x2 found at j = 37, k = 10 is placed at 38, 11,
                            // leaving column 37 and row 10 free.
                            gridX = desiredGridSizeX > spaceSizeX ? j + 1 : j;
                            gridY = desiredGridSizeY > spaceSizeY ? k + 1 : k;
                            return true;
                        }
                    }
                }
            }

            gridX = -1;
            gridY = -1;
            return false;
        }

        /// <summary>
        /// Quarantine stations sit on the wall lines. The search first moves right along the south
        /// wall row from the south wall end, then up the west wall column from the west wall end.
        /// Returns -1 and -1 when no slot is clear or neither wall end exists.
        /// </summary>
        public bool GetOpenQuarantineStationPosition(int spaceSizeX, int spaceSizeY, out int gridX, out int gridY)
        {
            bool[][] occupied = GetOccupiedGrid();

            if (userData.SouthWallEnd != null)
            {
                // The upper bound keeps the station inside the grid: width 40 and size 4 allow x
                // up to 36.
                for (int x = userData.SouthWallEnd.GridPosX; x <= userGridSizeX - spaceSizeX; ++x)
                {
                    if (CheckClear(occupied, x, userData.SouthWallEnd.GridPosY, spaceSizeX, spaceSizeY))
                    {
                        gridX = x;
                        gridY = userData.SouthWallEnd.GridPosY;
                        return true;
                    }
                }
            }

            if (userData.WestWallEnd != null)
            {
                for (int y = userData.WestWallEnd.GridPosY; y <= userGridSizeY - spaceSizeY; ++y)
                {
                    if (CheckClear(occupied, userData.WestWallEnd.GridPosX, y, spaceSizeX, spaceSizeY))
                    {
                        gridX = userData.WestWallEnd.GridPosX;
                        gridY = y;
                        return true;
                    }
                }
            }

            gridX = -1;
            gridY = -1;
            return false;
        }

        /// <summary>
        /// Removes one zombie of the type, pays the next reward from the HQ level's queue and sends
        /// KillZombieCommand. Returns null without changes when the HQ data, the queue or the
        /// zombie is missing.
        /// </summary>
        public CurrencyAmount KillSiteZombie(string zombieType)
        {
            CheckCachedHqDetails();
            if (hqUpgradeData == null || zombieRewardQueue == null)
            {
                logger.LogError("Can't find HQ level data or reward queue");
                return null;
            }

            // Counted before the kill, so the check below knows whether the site was full.
            int totalZombies = GetTotalCurrentZombies(userData);

            // Kills are matched by zombie type, not by individual zombie.
            SiteZombie zombieData = userData.ZombiesOnSite.Find(existingZombie => existingZombie.ZombieType == zombieType);

            if (zombieData == null)
            {
                logger.LogError("Tried to kill zombie that doesn't exist on site: " + zombieType);
                return null;
            }

            zombieData.Count--;
            // A type whose count reaches zero is removed, so the list holds only zombies that are
            // present.
            if (zombieData.Count == 0)
            {
                userData.ZombiesOnSite.Remove(zombieData);
            }

            SiteZombieData siteZombieData = staticData.GetFirstDataComponent<SiteZombieData>(SiteZombiesDataEntity);
            int hqLevel = GetHqLevel();
            // Per-level tables are indexed by HQ level minus one, so level 1 reads entry 0.
            int maxZombies = siteZombieData.MaxZombies[hqLevel - 1];

            // While the site is full, Update spawns nothing. A kill from a full site restarts the
            // arrival clock now, so Update does not catch up on every interval that passed while
            // the site was full.
            if (totalZombies == maxZombies)
            {
                userData.ZombieLastArrivedTime = GlobalManager.Instance.GetTime();
            }

            // Rewards are paid in queue order, whatever the zombie type. The index wraps around,
            // so with 4 rewards, index 3 is followed by 0.
            CurrencyAmount newReward = zombieRewardQueue.Queue[userData.ZombieRewardIndex];
            userData.ZombieRewardIndex = (userData.ZombieRewardIndex + 1) % zombieRewardQueue.Queue.Count;
            currencyManager.Receive(userData, newReward.Currency, newReward.Amount, false);
            var killZombieCommand = new KillZombieCommand(zombieType);
            killZombieCommand.Send();
            return newReward;
        }

        /// <summary>
        /// Removes the first nature object with the ID and counts it in InsideObstaclesRemoved. No
        /// server command is sent here, and an unknown ID is only logged.
        /// </summary>
        public void RemoveSiteObstacle(string obstacleId)
        {
            string obstacleName = null;
            for (int i = 0; i < userData.Nature.Count; ++i)
            {
                if (userData.Nature[i].Id == obstacleId)
                {
                    obstacleName = userData.Nature[i].ObjectName;
                    userData.Nature.RemoveAt(i);
                    break;
                }
            }
            if (obstacleName == null)
            {
                logger.Log("UserSiteManager.RemoveSiteObstacle: could not find nature object with id " + obstacleId);
                return;
            }

            userData.InsideObstaclesRemoved++;
        }

        /// <summary>
        /// Bootstrap step that moves overlapping buildings to free spots. It reports the step
        /// complete on both the early-exit path and the normal path, so bootstrap can go on either
        /// way.
        /// </summary>
        public void FixBadBuildingLocations()
        {
            //FUN-6413 Do not fix building location if user is under attack
            if (userDataManager.UnderAttackState != null)
            {
                context.GetInstance<BootstrapManager>().NotifyBootstrapStepComplete();
                return;
            }
            // index is not reset between passes, so each pass resumes after the building handled
            // last. The do-while ends after a pass that finds no overlap.
            var occupiedByBuilding = false;
            var index = 0;

            do
            {
                occupiedByBuilding = false;
                for (; index < userData.Buildings.Count && !occupiedByBuilding; index++)
                {
                    var building = userData.Buildings[index];
                    // Quarantine stations and walls are never moved, but they are still compared
                    // as existing structures in the inner loop.
                    if (building.HasAnyTag(StructureTag.QuarantineStation, StructureTag.Wall))
                        continue;

                    var buildingData = staticData.GetFirstDataComponent<StructureData>(building.ObjectName);
                    var potentialLeft = building.GridPosX;
                    var potentialBottom = building.GridPosY;
                    // Right and top are inclusive cells: x 5 with width 3 covers cells 5 to 7.
                    var potentialRight = potentialLeft + buildingData.GridSizeX - 1;
                    var potentialTop = potentialBottom + buildingData.GridSizeY - 1;

                    //Search for all remaning structures to determine if this structure poisions are overlapped with any other.
                    for (var i = index + 1; i < userData.Buildings.Count; i++)
                    {
                        // Each building is compared only against buildings later in the list, so
                        // each pair is checked once.
                        var existingBuilding = userData.Buildings[i];
                        var existingBuildingData =
                            staticData.GetFirstDataComponent<StructureData>(existingBuilding.ObjectName);

                        var existingLeft = existingBuilding.GridPosX;
                        var existingBottom = existingBuilding.GridPosY;
                        var existingRight = existingLeft + existingBuildingData.GridSizeX - 1;
                        var existingTop = existingBottom + existingBuildingData.GridSizeY - 1;

                        //IN_1, CHECK COLLISION
                        if (potentialLeft <= existingRight && potentialRight >= existingLeft &&
                            potentialBottom <= existingTop && potentialTop >= existingBottom)
                        {
                            // Rectangles overlap when their ranges overlap on both axes: 5..7 and
                            // 7..9 share column 7.
                            occupiedByBuilding = true;
                            // The building is taken out so its own footprint is free in the grid
                            // that GetOpenPositionOnSite builds. It is put back at the same index
                            // to keep list order before MoveBuilding updates it and sends the
                            // move.
                            userData.Buildings.Remove(building);
                            int newX;
                            int newY;
                            if (GetOpenPositionOnSite(buildingData.GridSizeX, buildingData.GridSizeY, out newX,
                                out newY))
                            {
                                userData.Buildings.Insert(index, building);
                                MoveBuilding(building.Id, newX, newY);
                                break;
                            }
                            
                            // If nothing fits, the building stays where it is, and the next pass
                            // continues with the following building.
                            userData.Buildings.Insert(index, building);
                            break;
                        }
                    }
                }
            } while (occupiedByBuilding);

            context.GetInstance<BootstrapManager>().NotifyBootstrapStepComplete();
        }

        /// <summary>
        /// Runs each tick with the user data passed by TaskManager. Does nothing while HQ data or
        /// the reward queue is missing, or while the user is under attack.
        /// </summary>
        private void Update(UserDataModel userData)
        {
            CheckCachedHqDetails();
            if (hqUpgradeData == null || zombieRewardQueue == null || userDataManager.UnderAttackState != null) return;

            SiteZombieData siteZombieData = staticData.GetFirstDataComponent<SiteZombieData>(SiteZombiesDataEntity);
            int hqLevel = GetHqLevel();
            float waitMinutes = siteZombieData.SpawnRates[hqLevel - 1].SpawnIntervalMinutes;
            int maxZombies = siteZombieData.MaxZombies[hqLevel - 1];

            int totalZombies = GetTotalCurrentZombies(userData);

            // Catches up on missed intervals one at a time. Zombies still waiting on a server
            // reply count toward the cap through requestedZombies, which avoids over-requesting.
            // Each batch is also clipped so it cannot overshoot the cap.
            while (totalZombies + requestedZombies < maxZombies && (GlobalManager.Instance.GetTime() - userData.ZombieLastArrivedTime).TotalMinutes > waitMinutes)
            {
                int numZombies = siteZombieData.SpawnRates[hqLevel - 1].ZombieCount;
                // This limits by the total count, including zombies still awaiting a reply.
                numZombies = Math.Min(numZombies, maxZombies - totalZombies - requestedZombies);

                List<SiteZombieData.ZombieRate> zombiesToSpawn = siteZombieData.ZombiesToSpawn;
                float sumOfWeights = 0f;
                for (int i = 0; i < zombiesToSpawn.Count; ++i)
                {
                    sumOfWeights += zombiesToSpawn[i].SpawnChance;
                }

                for (int j = 0; j < numZombies; ++j)
                {
                    FetchAndSpawnZombie();
                    requestedZombies++;
                }
                // Moving the arrival time forward one interval per batch is what ends the loop.
                // With a 10-minute interval, a cap of 5, 1 zombie present, 2 per batch and a
                // 35-minute gap, it requests 2 and then 2 more, after which 1 + 4 = 5 stops it.
                userData.ZombieLastArrivedTime += TimeSpan.FromMinutes(waitMinutes);
            }
        }

        /// <summary>
        /// Sends a request whose reply arrives in ResponseSpawnZombie; the zombie is not counted on
        /// site until then.
        /// </summary>
        private void FetchAndSpawnZombie()
        {
            var findNextZombieCommand = new RequestNextZombieOnSiteCommand(ResponseSpawnZombie);
            findNextZombieCommand.Send();
        }

        /// <summary>
        /// The server picks the zombie type. A failed reply also lowers requestedZombies, so it
        /// stops counting against the cap.
        /// </summary>
        private void ResponseSpawnZombie(bool success, string zombieToSpawn)
        {
            if (success)
            {
                // Zombies of one type are stacked in a single entry with a count; a new type
                // starts at 1.
                SiteZombie zombieData = userData.ZombiesOnSite.Find(existingZombie => existingZombie.ZombieType == zombieToSpawn);
                if (zombieData != null)
                {
                    zombieData.Count++;
                }
                else
                {
                    userData.ZombiesOnSite.Add(new SiteZombie { ZombieType = zombieToSpawn, Count = 1 });
                }
                requestedZombies--;
                if (OnZombieArrived != null)
                {
                    OnZombieArrived(zombieToSpawn);
                }
            }
            else
            {
                requestedZombies--;
                logger.LogError("Not able to findnext zombie to spawn");
            }
        }

        /// <summary>
        /// Matches on object name among buildings, or on truck name among cargo trucks, so it tells
        /// whether any structure of that kind exists, not a specific ID.
        /// </summary>
        public bool IsExistBuilding(UserDataModel userData, string buildingName)
        {
            var building = userData.Buildings.Find(item => item.ObjectName == buildingName);
            var cargoTruck = userData.CargoTrucks.Find(item => item.TruckName == buildingName);

            return building != null || cargoTruck != null;
        }
        /// <summary>
        /// Reports level 1 as achieved to both trackers, only when CheckDefaultUserName is true and
        /// the HQ is at level 1; without an HQ it does nothing.
        /// </summary>
        private void CheckAchiveLevel()
        {
            if (userDataManager.CheckDefaultUserName())
            {
                var structure = userData.Buildings.Find(data => data.HasTag(StructureTag.Headquarters));
                if (structure == null)
                {
                    return;
                }

                var upgradeData = staticData.GetFirstDataComponent<UpgradableComponent>(structure.ObjectName);
                if (upgradeData != null && upgradeData.EntityLevel.Level == 1)
                {
                    TrackingEventListener.Instance.PushForLevelAchieved(upgradeData.EntityLevel.Level);
                    GoogleAnalyticsManager.Instance.PushForLevelAchieved(upgradeData.EntityLevel.Level);
                }
            }
        }

        /// <summary>
        /// Recaches when the size is unset or the user's site name has changed since caching.
        /// </summary>
        public int GetUserGridSizeX()
        {
            if (userGridSizeX < 0 || userData.SiteName != cachedSiteName)
            {
                CacheUserGridSize();
            }
            return userGridSizeX;
        }

        /// <summary>
        /// Returns the grid's second axis, stored as userGridSizeY.
        /// </summary>
        public int GetUserGridSizeZ()
        {
            if (userGridSizeY < 0 || userData.SiteName != cachedSiteName)
            {
                CacheUserGridSize();
            }
            return userGridSizeY;
        }

        /// <summary>
        /// Builds a fresh map, indexed [x][y], on each call from all buildings and nature objects.
        /// Footprints are clipped to the grid, so a structure partly outside marks only its inside
        /// cells.
        /// </summary>
        public bool[][] GetOccupiedGrid()
        {
            if (userGridSizeX < 0)
            {
                CacheUserGridSize();
            }

            bool[][] occupied = new bool[userGridSizeX][];
            for (int i = 0; i < userGridSizeX; ++i)
            {
                occupied[i] = new bool[userGridSizeY];
            }
            List<StructureUserData> alluserBuildings = new List<StructureUserData>(userData.Buildings);
            alluserBuildings.AddRange(userData.Nature);
            for (int i = 0; i < alluserBuildings.Count; ++i)
            {
                StructureData buildingData = staticData.GetFirstDataComponent<StructureData>(alluserBuildings[i].ObjectName);
                int startx = Math.Max(0, alluserBuildings[i].GridPosX);
                int starty = Math.Max(0, alluserBuildings[i].GridPosY);
                int finalx = Math.Min(alluserBuildings[i].GridPosX + buildingData.GridSizeX, userGridSizeX);
                int finaly = Math.Min(alluserBuildings[i].GridPosY + buildingData.GridSizeY, userGridSizeY);

                for (int x = startx; x < finalx; ++x)
                {
                    for (int y = starty; y < finaly; y++)
                    {
                        // An already-marked cell means two structures overlap; it is logged and
                        // the cell stays marked.
                        if (occupied[x][y])
                        {
                            logger.LogError("Something went wrong building occupied map");
                        }
                        occupied[x][y] = true;
                    }
                }
            }
            return occupied;
        }

        /// <summary>
        /// Returns false at the first occupied cell of the gridSizeX by gridSizeY rectangle whose
        /// lower-left cell is x, y. The rectangle must lie inside the grid, since the arrays are
        /// indexed directly.
        /// </summary>
        public bool CheckClear(bool[][] occupied, int x, int y, int gridSizeX, int gridSizeY)
        {
            bool clear = true;
            for (int j = x; j < x + gridSizeX && clear; ++j)
            {
                for (int k = y; k < y + gridSizeY && clear; ++k)
                {
                    clear &= !occupied[j][k];
                }
            }
            return clear;
        }

        /// <summary>
        /// Reads the level from the cached HQ upgrade component, refreshing the cache first.
        /// </summary>
        public int GetHqLevel()
        {
            CheckCachedHqDetails();
            return hqUpgradeData.EntityLevel.Level;
        }

        public string GetHqId()
        {
            CheckCachedHqDetails();
            return hqUserData.Id;
        }

        /// <summary>
        /// Finds the SiteData whose name matches the user's site. Stores its width and height
        /// together with the site name they belong to.
        /// </summary>
        private void CacheUserGridSize()
        {
            var allSites = staticData.GetAllDataComponents<SiteData>();
            SiteData userSiteData = allSites.Find(siteData => siteData.SiteName == userData.SiteName);
            cachedSiteName = userData.SiteName;
            userGridSizeX = userSiteData.Width;
            userGridSizeY = userSiteData.Height;
        }

        /// <summary>
        /// The cache is rebuilt when it is empty or when the HQ's object name differs from the
        /// cached entity. The first building tagged Headquarters is used, and its reward queue is
        /// the one named for its level; level 3 gives ZombieRewardsHQLv3.
        /// </summary>
        private void CheckCachedHqDetails()
        {
            if (hqUserData == null || hqUpgradeData == null || hqUserData.ObjectName != hqUpgradeData.EntityName)
            {
                for (int i = 0; i < userData.Buildings.Count; ++i)
                {
                    if (userData.Buildings[i].HasTag(StructureTag.Headquarters))
                    {
                        hqUserData = userData.Buildings[i];
                        hqUpgradeData = staticData.GetFirstDataComponent<UpgradableComponent>(userData.Buildings[i].ObjectName);
                        List<RewardQueueData> zombieRewards = staticData.GetDataComponents<RewardQueueData>(SiteZombiesDataEntity);
                        zombieRewardQueue = zombieRewards.Find(queue => queue.QueueName == string.Format(RewardQueueListNameFormat, hqUpgradeData.EntityLevel.Level));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sums the counts of all zombie entries on the site; pending requests are not included.
        /// </summary>
        public int GetTotalCurrentZombies(UserDataModel userData, bool isAdZombie = false)
        {
            int result = 0;

            for(var i=0; i<userData.ZombiesOnSite.Count; ++i)
            {
                result += userData.ZombiesOnSite[i].Count;
            }

            return result;
        }

        /// <summary>
        /// True when a building-upgrade timer for this ID targets the building's current name,
        /// which is the same-name pattern used for a first construction.
        /// </summary>
        public bool IsInitialBuild(UserDataModel userData, string structureId)
        {
            for (var i = 0; i < userData.TimerEvents.Count; ++i)
            {
                if (userData.TimerEvents[i].Type == TimerEvent.EventType.BuildingUpgrade)
                {
                    if (userData.TimerEvents[i].BuildingOrTruckId == structureId)
                    {
                        string name = userDataManager.GetBuildingNameFromId(structureId, true, userData);
                        if (userData.TimerEvents[i].TargetOfEvent == name)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Sums the first HQ-level entries of the RemovableObstaclesPerLevel list: level 3 with
        /// entries 2, 3, 4 gives 9. Returns 0 when that list is absent.
        /// </summary>
        public int GetMaxRemovals()
        {
            List<IntListData> intLists = staticData.GetDataComponents<IntListData>("ObstacleRemoveData");
            for (int i = 0; i < intLists.Count; i++)
            {
                if (intLists[i].ListName == "RemovableObstaclesPerLevel")
                {
                    IntListData ints = intLists[i];
                    var sum = 0;
                    for (int j = 0; j < GetHqLevel(); j++)
                    {
                        sum += ints.Ints[j];
                    }
                    return sum;
                }
            }
            return 0;
        }
    }
}
