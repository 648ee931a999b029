/*
 * Manages a user's cargo trucks and the zombie passengers they carry: buying and upgrading trucks,
 * filling, refilling, selling and pricing their loads. A truck's capacity is the seat count from
 * its static CargoTruckData plus a bonus from AssignmentBonusManager. Its usage is the passenger
 * type's RequiredSeats times PassengerCount. Most counts and costs are built from these two
 * figures. Every method works on the UserDataModel it is given. Timers from TimerManager mark
 * trucks that are upgrading or reinforcing, and refills skip those trucks. Buying a truck also
 * notifies listeners and sends a BuyCargoTruckCommand.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Network;
using Obbenor.Game.Util;

namespace Obbenor.Game.Core
{
    public class CargoTruckManager : ISingleton
    {
        /// <summary>
        /// Currency used for every recruitment cost and refund in this class.
        /// </summary>
        public const Currency ReinforceCurrency = Currency.Supply;
        private const string CargoTruckUidFormat = "CargoTruck{0}";
        /// <summary>
        /// Raised after a new truck is added to the user data and before its construction timer is
        /// requested.
        /// </summary>
        public Action OnNewCargoTruckAdded;

        private static Context context { get { return MainContext.Instance; } }

        private UserDataManager userDataManager { get { return context.GetInstance<UserDataManager>(); } }

        private CurrencyManager currencyManager { get { return context.GetInstance<CurrencyManager>(); } }

        private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(); } }

        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(); } }

        private AssignmentManager assignmentManager { get { return context.GetInstance<AssignmentManager>(); } }

        private AssignmentBonusManager bonusManager { get { return context.GetInstance<AssignmentBonusManager>(); } }

        private TimerManager timerManager { get { return context.GetInstance<TimerManager>(); } }

        private UserSiteManager userSiteManager { get { return context.GetInstance<UserSiteManager>(); } }

        private LockManager lockManager { get { return context.GetInstance<LockManager>(); } }

        private const string MaximumSeatsEatableName = "MaximumSeatsEatable";

        /// <summary>
        /// The new truck starts with no passenger type. A construction timer is requested for it
        /// before the home site listeners are notified and the purchase command is sent.
        /// </summary>
        public void AddNewCargoTruck(UserDataModel userData, string truckName, bool playerWasAskedToExchangeDiamonds)
        {
            var numberAdded = 1;

            // The new truck ID follows the biggest truck ID number the user already has.
            string truckId = string.Format(CargoTruckUidFormat, userDataManager.GetBiggestNumberOfCargoTruckId(userData) + numberAdded);

            var user = new CargoTruckUserData {Id = truckId, TruckName = truckName};
            userData.CargoTrucks.Add(user);
            if (OnNewCargoTruckAdded != null)
            {
                OnNewCargoTruckAdded();
            }

            timerManager.RequestCargoTruckUpgrade(userData, truckId, truckName, true, "Construction", null);

            if (userSiteManager.OnHomeSiteUpdated != null)
            {
                userSiteManager.OnHomeSiteUpdated(userData);
            }

            var command = new BuyCargoTruckCommand(playerWasAskedToExchangeDiamonds);
            command.Send();
        }

        /// <summary>
        /// Only the first truck with the given ID is changed, and the method returns after it. If
        /// no truck has that ID, an error is logged and nothing changes.
        /// </summary>
        public void UpgradeTruck(UserDataModel userData, string truckId, string newTruckName)
        {
            for (var i = 0; i < userData.CargoTrucks.Count; ++i)
            {
                if (userData.CargoTrucks[i].Id == truckId)
                {
                    // When the stored name already equals the target, a new assignment entry is
                    // added. Otherwise an existing assignment, if any, is repointed to the new
                    // name.
                    if (userData.CargoTrucks[i].TruckName == newTruckName)
                    {
                        userData.Assignments.Add(new AssignmentUserData {Id = truckId, AssignmentEntity = newTruckName});
                    }
                    else
                    {
                        var currentAssignment = assignmentManager.GetAssignmentForObjectId(userData, truckId);
                        if (currentAssignment != null)
                        {
                            currentAssignment.AssignmentEntity = newTruckName;
                        }
                    }

                    // Usage must be read before TruckName changes, because the new name changes
                    // the capacity used in the step below.
                    var oldTotalUsedSeats = GetTruckSeatUsage(userData, truckId);
                    userData.CargoTrucks[i].TruckName = newTruckName;
                    userSiteManager.CheckForUnlockedResearch();

                    // If the truck carries passengers, fill the extra capacity with more of the same type.
                    if (GetTruckSeatUsage(userData, truckId) > 0)
                    {
                        var truckData = GetTruckFromId(userData, truckId);
                        if (truckData != null)
                        {
                            var truckCapacity = GetTruckCapacity(userData, truckId);
                            // The freed seats are split into whole passengers of the current type,
                            // and leftover seats stay empty. With 4 passengers of 2 seats in a
                            // truck of 10 (8 used), a new capacity of 16 gives a difference of 8,
                            // so 4 passengers are added, making 8.
                            var diff = truckCapacity - oldTotalUsedSeats; // Subtract the previous used capacity
                            var zombieInfo = GetPassengerData(userData, truckId); // And divide by the cost of the passenger
                            truckData.PassengerCount += diff / zombieInfo.RequiredSeats;
                        }
                        else
                        {
                            logger.LogError("Could not find truck with ID " + truckId);
                        }
                    }

                    if (userSiteManager.OnHomeSiteUpdated != null)
                    {
                        userSiteManager.OnHomeSiteUpdated(userData);
                    }

                    return;
                }
            }
            logger.LogError("Could not find truck to upgrade with ID " + truckId);
        }

        /// <summary>
        /// Queues only idle trucks that are empty but still have a remembered passenger type. Each
        /// truck is paired with its type at the same index in the two parallel lists. The request
        /// is made even when no truck qualifies.
        /// </summary>
        public void RefillAllTrucks(UserDataModel userData, Action onSuccessCallback = null, bool purchaseWithoutWarning = false)
        {
            var zombiesToFill = new List<string>();
            var trucks = new List<string>();
            for (var i = 0; i < userData.CargoTrucks.Count; ++i)
            {
                var isUpgrading = timerManager.GetCargoTruckUpgradeTimer(userData, userData.CargoTrucks[i].Id) != null;
                var isReinforcing = timerManager.GetCargoTruckReinforceTimer(userData, userData.CargoTrucks[i].Id) != null;
                if (isUpgrading || isReinforcing)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(userData.CargoTrucks[i].PassengerType) && userData.CargoTrucks[i].PassengerCount > 0) {
                    continue;
                }
                // Use the zombie type the truck is set to carry.
                var requestedZombie = userData.CargoTrucks[i].PassengerType;
                if (!string.IsNullOrEmpty(requestedZombie))
                {
                    // If we have an upgraded form of the requested zombie then use that instead.
                    requestedZombie = lockManager.GetUserZombieVersion(userData, requestedZombie);
                    zombiesToFill.Add(requestedZombie);
                    trucks.Add(userData.CargoTrucks[i].Id);
                }
            }

            timerManager.RequestCargoTruckReinforce(userData, trucks, zombiesToFill, onSuccessCallback, purchaseWithoutWarning);
        }

        /// <summary>
        /// The hard currency total is the exchange cost of the supply recruitment cost plus the
        /// instant-complete cost of the whole training time. With 5 zombies at cost 20 and 30
        /// seconds each, 100 supply is exchanged and the instant cost for 150 seconds is added. If
        /// the zombie data is missing, an empty CurrencyAmount is returned.
        /// </summary>
        public CurrencyAmount GetHardCurrencyCostToFillTruckWithZombie(UserDataModel userData, string truckId, string zombieType)
        {
            CurrencyAmount result = new CurrencyAmount();
            var zombieData = staticData.GetFirstDataComponent<AttackZombieData>(zombieType);
            if (zombieData == null)
            {
                logger.LogError("Could not find attack zombie data for zombie: " + zombieType);
                return result;
            }

            var zombieCount = GetAddableZombieCount(userData, truckId, zombieType);

            var totalWaitTime = zombieData.RequiredTimeSeconds * zombieCount;

            result.Currency = ReinforceCurrency;
            result.Amount = zombieCount * zombieData.RecruitmentCost;
            var cost = currencyManager.GetHardCurrencyExchangeCost(result);
            cost.Amount += timerManager.GetInstantCompleteCost(totalWaitTime).Amount;
            return cost;
        }

        /// <summary>
        /// Returns 0 for an unknown truck, a truck with no passenger type, or a truck with zero
        /// passengers.
        /// </summary>
        public int GetTruckSeatUsage(UserDataModel userData, string truckId)
        {
            var truckData = GetTruckFromId(userData, truckId);

            if (truckData == null)
            {
                logger.LogError("Could not find truck with ID " + truckId);
                return 0;
            }

            if (string.IsNullOrEmpty(truckData.PassengerType) || truckData.PassengerCount == 0)
            {
                return 0;
            }

            var zombieInfo = GetPassengerData(userData, truckId);
            return zombieInfo.RequiredSeats * truckData.PassengerCount;
        }

        /// <summary>
        /// Returns 0, with a logged error, when the truck or its static data is missing.
        /// </summary>
        public int GetTruckCapacity(UserDataModel userData, string truckId)
        {
            var truck = GetTruckFromId(userData, truckId);
            if (truck == null)
            {
                logger.LogError("Could not find truck with ID " + truckId);
                return 0;
            }

            var truckData = staticData.GetFirstDataComponent<CargoTruckData>(truck.TruckName, true);
            if (truckData == null)
            {
                logger.LogError("Could not find data for truck named " + truck.TruckName);
                return 0;
            }

            var increase = bonusManager.GetCargoTruckSeatSpaceIncrease(userData, truckId);
            var result = truckData.SeatCount + increase;

            return result;
        }

        public CargoTruckUserData GetTruckFromId(UserDataModel userData, string truckId)
        {
            for (var i = 0; i < userData.CargoTrucks.Count; ++i)
            {
                if (userData.CargoTrucks[i].Id == truckId)
                {
                    return userData.CargoTrucks[i];
                }
            }
            return null;
        }

        // Returns the number of zombies of the incumbent type which may still be added to the truck's seat.
        public int GetAddableZombieCount(UserDataModel userData, string truckId)
        {
            var usedSeatCount = GetTruckSeatUsage(userData, truckId);
            var seatcapacity = GetTruckCapacity(userData, truckId);
            var zombieData = GetPassengerData(userData, truckId);
            return (seatcapacity - usedSeatCount) / zombieData.RequiredSeats;
        }

        /// <summary>
        /// Counts how many of the type fit in an empty truck, rounding down: capacity 16 with 3
        /// seats each gives 5. Missing data or a zero seat size returns 0 instead of dividing by
        /// zero.
        /// </summary>
        public int GetMaxZombieCount(UserDataModel userData, string truckId, string zombieType)
        {
            var truckCapacity = GetTruckCapacity(userData, truckId);
            
            var zombieData = staticData.GetFirstDataComponent<AttackZombieData>(zombieType);
            if (zombieData == null)
            {
                logger.LogError("Could not find attack zombie data for zombie: " + zombieType);
                return 0;
            }

            if (zombieData.RequiredSeats == 0)
            {
                logger.LogError("Zombie claims to require 0 seats: " + zombieType);
                return 0;
            }

            return truckCapacity / zombieData.RequiredSeats;
        }

        // Returns the number of zombies of any type which may still be added to the truck's seat. Also returns
        // maximum capacity if the requested zombie type is different to the one the truck is currently carrying.
        public int GetAddableZombieCount(UserDataModel userData, string truckId, string zombieType)
        {
            var truck = GetTruckFromId(userData, truckId);
            var carrying = truck.PassengerType;
            if (carrying == zombieType)
            {
                return GetAddableZombieCount(userData, truckId);
            }
            else
            {
                return GetMaxZombieCount(userData, truckId, zombieType);
            }
        }

        /// <summary>
        /// Gives the supply cost only. The hard currency variant above also adds the cost of
        /// skipping the wait.
        /// </summary>
        public CurrencyAmount GetCostToFillTruckWithZombie(UserDataModel userData, string truckId, string zombieType)
        {
            var result = new CurrencyAmount();
            var zombieData = staticData.GetFirstDataComponent<AttackZombieData>(zombieType);
            if (zombieData == null)
            {
                logger.LogError("Could not find attack zombie data for zombie: " + zombieType);
                return result;
            }

            var zombieCount = GetAddableZombieCount(userData, truckId, zombieType);

            result.Currency = ReinforceCurrency;
            result.Amount = zombieCount * zombieData.RecruitmentCost;
            return result;
        }

        // Used when the user is reinforcing all trucks at once
        public List<CurrencyAmount> GetCostToFillTruckWithZombie(UserDataModel userData, List<string> truckIds, List<string> zombieTypes)
        {
            var localResult = new List<CurrencyAmount>();
            for (var i = 0; i < zombieTypes.Count; i++)
            {
                var zombieData = staticData.GetFirstDataComponent<AttackZombieData>(zombieTypes[i]);
                if (zombieData == null)
                {
                    logger.LogError("Could not find attack zombie data for zombies");
                    return null;
                }

                var zombieCount = GetAddableZombieCount(userData, truckIds[i], zombieTypes[i]);

                localResult.Add(new CurrencyAmount()
                {
                    Currency = ReinforceCurrency,
                    Amount = zombieCount * zombieData.RecruitmentCost
                });
            }
            return localResult;
        }

        /// <summary>
        /// Sets the load to full capacity of the new type, overwriting any count. Nothing is
        /// charged here.
        /// </summary>
        public void FillTruckWithZombies(UserDataModel userData, string truckId, string zombieType)
        {
            var truckData = GetTruckFromId(userData, truckId);
            truckData.PassengerType = zombieType;
            truckData.PassengerCount = GetMaxZombieCount(userData, truckId, zombieType);
        }

        /// <summary>
        /// If a truck appears in more than one record, the last record decides its passenger type.
        /// </summary>
        public void RefillDeployedTrucksWithZombies(UserDataModel userData, List<DeployedUnitRecord> deployedUnit)
        {
            for (var i = 0; i < deployedUnit.Count; ++i)
            {
                FillTruckWithZombies(userData, deployedUnit[i].CargoTruckId, deployedUnit[i].ZombieType);
            }
        }

        // This checkes if the user has any trucks that are empty, and not upgrading or reinforcing
        public bool CheckIfEmptyTruck(UserDataModel userData)
        {
            for (var i = 0; i < userData.CargoTrucks.Count; ++i)
            {
                if (userData.CargoTrucks[i].PassengerCount == 0 && !string.IsNullOrEmpty(userData.CargoTrucks[i].PassengerType) &&
                    timerManager.GetCargoTruckUpgradeTimer(userData, userData.CargoTrucks[i].Id) == null &&
                    timerManager.GetCargoTruckReinforceTimer(userData, userData.CargoTrucks[i].Id) == null)
                {
                    return true;
                }
            }
            return false;
        }



        /// <summary>
        /// Only lowers the count, for example after the capacity shrinks. A max of 5 with 7
        /// passengers sets 5, while a max above the current count leaves it unchanged.
        /// </summary>
        public void FitCurrentPassengers(UserDataModel userData, string truckId)
        {
            var truck = GetTruckFromId(userData, truckId);
            if (truck == null || string.IsNullOrEmpty(truck.PassengerType))
            {
                return;
            }

            var passengerType = truck.PassengerType;
            var maxZombieCount = GetMaxZombieCount(userData, truckId, passengerType);
            if (maxZombieCount < truck.PassengerCount)
            {
                truck.PassengerCount = maxZombieCount;
            }
        }

        // The recruitment value of the zombies currently in the truck, refunded when they are sold.
        public CurrencyAmount GetExistingZombiesValue(UserDataModel userData, string truckId)
        {
            var truck = GetTruckFromId(userData, truckId);
            if (truck.PassengerType == null || truck.PassengerCount == 0)
            {
                return null;
            }

            var zombieData = staticData.GetFirstDataComponent<AttackZombieData>(truck.PassengerType);
            if (zombieData == null)
            {
                logger.LogError("Could not find attack zombie data for zombie: " + truck.PassengerType);
                return null;
            }

            return new CurrencyAmount(ReinforceCurrency, zombieData.RecruitmentCost * truck.PassengerCount);
        }

        // When we change zombie, we clear the passenger count and return the user their money
        public void SellZombiesInTruck(UserDataModel userData, string truckId, bool refundAlreadyReceived = false)
        {
            var truck = GetTruckFromId(userData, truckId);
            if (truck.PassengerType == null || truck.PassengerCount == 0)
            {
                return;
            }

            if (!refundAlreadyReceived)
            {
                // Refund
                var refund = GetExistingZombiesValue(userData, truckId);
                if (refund != null)
                {
                    currencyManager.Receive(userData, refund.Currency, refund.Amount, false, true);
                }
            }
            truck.PassengerType = null;
            truck.PassengerCount = 0;
        }

        /// <summary>
        /// Returns null when the truck's passenger type has no data. IsShootTruck and the
        /// two-argument GetAddableZombieCount read the result without a null check.
        /// </summary>
        private AttackZombieData GetPassengerData(UserDataModel userData, string truckId)
        {
            var truckData = GetTruckFromId(userData, truckId);
            var zombieInfo = staticData.GetFirstDataComponent<AttackZombieData>(truckData.PassengerType);
            if (zombieInfo != null)
            {
                return zombieInfo;
            }

            logger.LogError("Could not find attack zombie data for passenger " + truckData.PassengerType);
            return null;
        }

        /// <summary>
        /// Replaces each loaded truck's passenger type with the user's current version of that
        /// zombie. The passenger count stays the same.
        /// </summary>
        public void UpdateReinforcedZombieEntity(UserDataModel userData)
        {
            for (var i = 0; i < userData.CargoTrucks.Count; i++)
            {
                CargoTruckUserData truckData = userData.CargoTrucks[i];
                if (!string.IsNullOrEmpty(truckData.PassengerType) && truckData.PassengerCount > 0)
                {
                    truckData.PassengerType = lockManager.GetUserZombieVersion(userData, truckData.PassengerType);
                }
            }
        }

        public bool IsShootTruck(UserDataModel userDataModel, string truckId)
        {
            var zombieInfo = GetPassengerData(userDataModel, truckId);
            return zombieInfo.FromShootTruck;
        }

        /// <summary>
        /// Unknown zombie types count as eatable. Otherwise a type is eatable only if its
        /// RequiredSeats is strictly below the global constant: with a constant of 3, a 2-seat
        /// zombie is eatable and a 3-seat one is not. If the constant is missing, a warning is
        /// logged and false is returned.
        /// </summary>
        public bool IsEatablePawn(string zombieType)
        {
            int seatMaximumForEatablePawn;
            var zombieInfo = staticData.GetFirstDataComponent<AttackZombieData>(zombieType);
            if (zombieInfo == null)
            {
                return true;
            }
            if (DataUtil.TryGetIntConstantWithName(staticData, MaximumSeatsEatableName, out seatMaximumForEatablePawn))
            {
                return zombieInfo.RequiredSeats < seatMaximumForEatablePawn;
            }

            logger.LogWarning("missing gloabl seat maximum value");

            return false;
        }
    }
}
