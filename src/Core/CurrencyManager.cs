/*
 * Keeps the four player currencies on a UserDataModel in line with storage caps, generator output,
 * bunkers and diamond exchange rates. Every balance change goes through ChangeCurrencyAmount,
 * which adjusts the field and raises the matching On...Changed action. Receive, PayCost, the Set
 * methods and the bunker helpers all build on it. Generator income is not stored as a running
 * total: each CollectionRecord keeps an amount and a timestamp, and GetCollectableCurrency derives
 * the current amount from elapsed time. Because of that, anything that changes a generator's rate
 * or pauses its output must re-snapshot the record first. Static data such as storage capacities
 * and exchange tier lists is loaded lazily on first use and reused afterwards, and the PvE helpers
 * split a stage's stored or produced resources across its buildings after subtracting what has
 * already been taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using Obbenor.Game.Network;

namespace Obbenor.Game.Core
{
    /// <summary>
    /// Resolved through the MainContext container; the state held here is cached static data and
    /// event handlers, while balances live on the UserDataModel passed to each call.
    /// </summary>
    public class CurrencyManager : ISingleton
    {
        /// <summary>
        /// Fetched from the container on first access and cached so later reads skip GetInstance;
        /// if the lookup returns null it is simply retried on the next access.
        /// </summary>
        private AssignmentBonusManager _assignmentBonusManager;
        private AssignmentBonusManager assignmentBonusManager
        {
            get
            {
                if (_assignmentBonusManager == null)
                {
                    _assignmentBonusManager = context.GetInstance<AssignmentBonusManager>();
                }

                return _assignmentBonusManager;
            }
        }

        /// <summary>
        /// Lazily fetched once, in the same way as the assignment bonus manager; it is used only to
        /// skip buildings that are still in their initial build.
        /// </summary>
        private UserSiteManager _userSiteManager;
        private UserSiteManager userSiteManager
        {
            get
            {
                if (_userSiteManager == null)
                {
                    _userSiteManager = context.GetInstance<UserSiteManager>();
                }

                return _userSiteManager;
            }
        }

        /// <summary>
        /// Payments in this currency are reported to both tracking singletons by PayCost;
        /// GetCurrencyMax separately treats Diamond as uncapped.
        /// </summary>
        public const Currency HardCurrency = Currency.Diamond;

        /// <summary>
        /// FloatListData names looked up by FetchHardCurrencyCalculationLists; each currency has a
        /// resource-level list and a matching diamond-cost list, and the two are passed together to
        /// DataUtil.GetTierCalculationResult.
        /// </summary>
        private const string DiamondSupplyExchangeResourceLevelsName = "DiamondSupplyExchangeResourceLevels";
        private const string DiamondSupplyExchangeDiamondCostsName = "DiamondSupplyExchangeDiamondCosts";

        /// <summary>
        /// Null until FetchHardCurrencyCalculationLists finds them; once all six are set, the
        /// static data is not searched again.
        /// </summary>
        private List<float> DiamondSupplyExchangeResourceLevels;
        private List<float> DiamondSupplyExchangeDiamondCosts;

        private const string DiamondGasExchangeResourceLevelsName = "DiamondGasExchangeResourceLevels";
        private const string DiamondGasExchangeDiamondCostsName = "DiamondGasExchangeDiamondCosts";

        private List<float> DiamondGasExchangeResourceLevels;
        private List<float> DiamondGasExchangeDiamondCosts;

        private const string DiamondZchemExchangeResourceLevelsName = "DiamondZchemicalExchangeResourceLevels";
        private const string DiamondZchemExchangeDiamondCostsName = "DiamondZchemicalExchangeDiamondCosts";

        private List<float> DiamondZchemExchangeResourceLevels;
        private List<float> DiamondZchemExchangeDiamondCosts;

        /// <summary>
        /// Raised by ChangeCurrencyAmount after the balance changes, unless sendCallback is false,
        /// and by NotifyCurrencyAmountChanged; each handler receives the UserDataModel that was
        /// changed.
        /// </summary>
        public Action<UserDataModel> OnSupplyChanged;
        public Action<UserDataModel> OnGasChanged;
        public Action<UserDataModel> OnDiamondChanged;
        public Action<UserDataModel> OnZChemicalChanged;

        public delegate void FillCurrencyPopupDelegate(Action onAccept, string title, string description, CurrencyAmount cAmount, int integer);
        public delegate void CustomActionForPopup(Action onAccept, Action onCancel, string title, string stirng, CurrencyAmount cAmount, int integer);

        /// <summary>
        /// Storage capacities keyed by static EntityName; CacheStorageData builds this once on
        /// first use and never rebuilds it, and GetCurrencyMax and GetGenerateCurrencyPerHour share
        /// it.
        /// </summary>
        private Dictionary<string, ResourceStorageData> cachedStorageData;

        public FillCurrencyPopupDelegate RequestInsufficientPopup;
        public CustomActionForPopup RequestInsufficientPopupWithFailCallback;

        public Action<Action, string> RequestInsufficientHardCurrencyPopup;

        /// <summary>
        /// The remaining services are resolved through the container on every property access
        /// rather than cached.
        /// </summary>
        private static Context context { get { return MainContext.Instance; } }
        private UserDataManager userDataManager { get { return context.GetInstance<UserDataManager>(); } }
        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(); } }
        private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(); } }
        private TimerManager timerManager { get { return context.GetInstance<TimerManager>(); } }
        private CampaignManager campaignManager { get { return context.GetInstance<CampaignManager>(); } }
        private ITimeSource timeSource { get { return context.GetInstance<ITimeSource>(); } }

        /// <summary>
        /// Reads the balance field for a currency; an unknown value logs and reads as 0, so it
        /// looks empty to callers such as Receive and IsStructureResourceCollectable.
        /// </summary>
        public int GetCurrencyAmount(UserDataModel userData, Currency costType)
        {
            switch (costType)
            {
                case Currency.Supply:
                    return userData.Supply;

                case Currency.Gas:
                    return userData.Gas;

                case Currency.Diamond:
                    return userData.Diamond;

                case Currency.ZChemical:
                    return userData.ZChemical;
                    
                default:
                    logger.Log("Invalid currency type");
                    return 0;
            }
        }

        /// <summary>
        /// Credits a currency without letting the balance pass GetCurrencyMax, unless allowExceed
        /// is set. Example: max 1000, balance 900, amount 300 gives a credit of 100. If the balance
        /// is already at or above the max, the clamped amount is zero or negative and nothing is
        /// credited.
        /// </summary>
        public void Receive(UserDataModel userData, Currency costType, int amount, bool allowExceed = false, bool sendCallback = true)
        {
            if ((!allowExceed))
            {
                amount = Math.Min(amount, GetCurrencyMax(userData, costType) - GetCurrencyAmount(userData, costType));
            }

            if (amount > 0)
            {
                ChangeCurrencyAmount(userData, costType, amount, sendCallback);
            }

            // After a capped credit, the pending amount of every generator is clamped to its
            // holding limit plus assignment bonus, not only the generator tied to this currency.
            // Records whose building has no generation data are logged and left unchanged.
            if (!allowExceed)
            {
                for (int i = 0; i < userData.CollectionRecords.Count; i++)
                {
                    string structureId = userData.CollectionRecords[i].BuildingId;
                    ResourceGenerationData generationData = GetResourceGenerationData(userData, structureId);
                    if (generationData == null)
                    {
                        logger.LogError("Tried to collect from structure without generated resource: " + structureId);                        
                    }
                    else
                    {
                        // Example: a record at 450 with HoldsMax 400 and a holding bonus of 20
                        // becomes 420; a record at 300 stays at 300.
                        userData.CollectionRecords[i].AmountAtUpdateTime = Math.Min(userData.CollectionRecords[i].AmountAtUpdateTime, generationData.HoldsMax + assignmentBonusManager.GetGeneratorMaxHoldingIncrease(userData, structureId));
                    }
                }
            }
        }

        /// <summary>
        /// Pay cost
        /// </summary>
        /// <param name="userData"></param>
        /// <param name="cost"></param>
        /// <param name="onSuccessCallback">Called if payment is successful</param>
        /// <param name="onCheckProcess">Called for last process, but for checking payment situation</param>
        /// <param name="onFailCallback">Called if payment process is failed</param>
        public void PayCost(UserDataModel userData, CurrencyAmount cost, Action onSuccessCallback = null, Func<PaymentContent,bool> onCheckProcess = null, Action<PaymentErrorType> onFailCallback = null)
        {
            // Wraps the cost and callbacks in a PaymentContent and starts it; the overload below
            // is what applies a payment list to the balances.
            PaymentContent newPayment = new PaymentContent(userData, cost, onSuccessCallback, onCheckProcess, onFailCallback);
            newPayment.StartPayment();
        }
        /// <summary>
        /// Applies a prepared payment. Any Discount is credited first with the normal cap, then
        /// each entry from GetPaymentList is debited with callbacks. Debits are not checked against
        /// the balance here.
        /// </summary>
        public void PayCost(UserDataModel userData, PaymentContent paymentContent)
        {
            if (paymentContent.Discount != null)
            {
                this.Receive(userData, paymentContent.Discount.Currency, paymentContent.Discount.Amount, false, true);
            }
            List<CurrencyAmount> payments = paymentContent.GetPaymentList();
            int nPaymentCount = payments.Count;
            for (int i = 0; i < nPaymentCount; ++i)
            {
                ChangeCurrencyAmount(userData, payments[i].Currency, -payments[i].Amount, true);

                // Only hard-currency debits are reported, once per entry and with that entry's
                // amount, to both tracking singletons.
                if (payments[i].Currency == CurrencyManager.HardCurrency)
                {
                    TrackingEventListener.Instance.PushForOnVirtureGoodPurchased(payments[i].Amount);
                    GoogleAnalyticsManager.Instance.PushForOnVirtureGoodPurchased(payments[i].Amount);
                }
            }
        }

        /// <summary>
        /// Turns an absolute target into a delta for ChangeCurrencyAmount so the change handlers
        /// fire. Example: balance 250 and target 100 give a change of -150. A
        /// DebugSetCurrencyCommand is then sent; the Temporary variant below does not send it.
        /// </summary>
        public void SetCurrencyAmount(UserDataModel userData, Currency costType, int amount)
        {
            ChangeCurrencyAmount(userData, costType, amount - GetCurrencyAmount(userData, costType));
            DebugSetCurrencyCommand command = new DebugSetCurrencyCommand();
            command.Send();
        }

        /// <summary>
        /// Same delta-based set as SetCurrencyAmount, with callbacks, but no command is sent.
        /// </summary>
        public void SetCurrencyAmountTemporary(UserDataModel userData, Currency costType, int amount)
        {
            ChangeCurrencyAmount(userData, costType, amount - GetCurrencyAmount(userData, costType));
        }

        /// <summary>
        /// Moves a generator's pending output into the player's balance, limited to free storage,
        /// and keeps the rest on the record. Example: 500 generated with room for 200 credits 200,
        /// resets the record to now with 300 remaining, and sends a CollectResourcesCommand.
        /// Returns null when the structure has no generation data.
        /// </summary>
        public CurrencyAmount CollectResourceFromStructure(UserDataModel userData, string structureId, bool sendCallback = true)
        {
            CurrencyAmount generated = GetCollectableCurrency(userData, structureId);
            CurrencyAmount storable = GetStorableCollectableCurrency(userData, structureId);
            if (storable == null)
            {
                return null;
            }

            Receive(userData, storable.Currency, storable.Amount, false, sendCallback);
            CollectionRecord record = GetCollectionRecord(userData, structureId);
            if (record != null)
            {
                // Rounded to whole seconds to match how GetCollectableCurrency rounds collection
                // times.
                record.UpdatedTime = timeSource.GetTime().RoundToSeconds();
                // The part that did not fit stays pending so the next collection can still get it;
                // Max stops it from going below zero.
                record.AmountAtUpdateTime = Math.Max(generated.Amount - storable.Amount, 0);

                // The command is sent only when a record exists; without one the local credit
                // above has still happened.
                CollectResourcesCommand command = new CollectResourcesCommand(structureId);
                command.Send();
            }
            return storable;
        }

        /// <summary>
        /// Static data name of the ScoutCostData that GetScoutCost reads.
        /// </summary>
        private const string ScoutCostDataName = "ScoutCosts";
        /// <summary>
        /// Charges the cost from GetScoutCost through the PaymentContent path, then reports it to
        /// both tracking singletons under the label Scout. The reports run as soon as PayCost
        /// returns, not from a success callback.
        /// </summary>
        public void PayScoutCost(UserDataModel userData)
        {
            // SCOUT
            CurrencyAmount adCost = GetScoutCost(userData);
            PayCost(userData, adCost);
            TrackingEventListener.Instance.PushForResourceStatus(userData, adCost.Currency, adCost.Amount, "Scout");
            GoogleAnalyticsManager.Instance.PushForResourceStatus(userData, adCost.Currency, adCost.Amount, "Scout");
        }
        
        /// <summary>
        /// Diamond price to finish instantly: the resource cost is converted through the tier
        /// tables, then the timer's instant-complete cost for the duration is added. A Diamond cost
        /// only logs an error in the conversion and adds no converted amount, so only the time part
        /// counts.
        /// </summary>
        public CurrencyAmount GetInstantCompleteCost(CurrencyAmount originalCost, TimeSpan duration)
        {
            CurrencyAmount cost = new CurrencyAmount(originalCost);
            CurrencyAmount diamondCost = GetHardCurrencyExchangeCost(cost);
            // TotalSeconds is truncated to int, so fractions of a second are dropped before
            // pricing.
            diamondCost.Amount += timerManager.GetInstantCompleteCost((int)duration.TotalSeconds).Amount;
            return diamondCost;
        }

        /// <summary>
        /// Remaining time is RequiredTimeSeconds minus the reduction, floored at zero. Example: 600
        /// s required with a 120 s reduction prices 480 s. A 700 s reduction prices 0 s, which
        /// leaves only the resource part.
        /// </summary>
        public CurrencyAmount GetInstantCompleteAmountWithResource(CurrencyAmount resourceCost, UserActionComponent userActionComponent, int timeReductionSec = 0)
        {
            return GetInstantCompleteCost(resourceCost, new TimeSpan(0, 0, Math.Max(userActionComponent.RequiredTimeSeconds - timeReductionSec, 0)));
        }

        /// <summary>
        /// Every balance change goes through here. The delta is added with no clamping, so callers
        /// enforce caps and affordability. Handlers fire only when sendCallback is true, and an
        /// unknown currency logs a warning and changes nothing.
        /// </summary>
        private void ChangeCurrencyAmount(UserDataModel userData, Currency costType, int amount, bool sendCallback = true)
        {
            Action<UserDataModel> handlers;
            switch (costType)
            {
                case Currency.Supply:
                    userData.Supply += amount;
                    handlers = this.OnSupplyChanged;
                    break;

                case Currency.Gas:
                    userData.Gas += amount;
                    handlers = this.OnGasChanged;
                    break;

                case Currency.Diamond:
                    userData.Diamond += amount;
                    handlers = this.OnDiamondChanged;
                    break;

                case Currency.ZChemical:
                    userData.ZChemical += amount;
                    handlers = this.OnZChemicalChanged;
                    break;

                default:
                    logger.LogWarning("Invalid currency type");
                    return;
            }

            if (handlers != null && sendCallback)
            {
                // All subscribers of the multicast action run synchronously, each with the same
                // UserDataModel.
                handlers(userData);
            }
        }

        /// <summary>
        /// Raises the change action for a currency without touching the balance. Unlike
        /// ChangeCurrencyAmount, it has no flag to suppress the handlers.
        /// </summary>
        public void NotifyCurrencyAmountChanged(UserDataModel userData, Currency costType)
        {
            Action<UserDataModel> handlers;
            switch (costType)
            {
                case Currency.Supply:
                    handlers = this.OnSupplyChanged;
                    break;
                case Currency.Gas:
                    handlers = this.OnGasChanged;
                    break;
                case Currency.Diamond:
                    handlers = this.OnDiamondChanged;
                    break;
                case Currency.ZChemical:
                    handlers = this.OnZChemicalChanged;
                    break;
                default:
                    logger.LogWarning("Invalid currency type");
                    return;
            }

            if (handlers != null)
            {
                handlers(userData);
            }
        }

        /// <summary>
        /// True when the balance is at least the cost, so an equal amount counts as affordable.
        /// Unknown currencies log and return false.
        /// </summary>
        public bool CanAfford(UserDataModel userData, CurrencyAmount cost)
        {
            switch (cost.Currency)
            {
                case Currency.Supply:
                    return userData.Supply >= cost.Amount;

                case Currency.Gas:
                    return userData.Gas >= cost.Amount;

                case Currency.Diamond:
                    return userData.Diamond >= cost.Amount;

                case Currency.ZChemical:
                    return userData.ZChemical >= cost.Amount;

                default:
                    logger.LogWarning("Invalid currency type");
                    return false;
            }
        }

        /// <summary>
        /// If the balance falls short, the shortfall is priced in diamonds through the exchange
        /// tiers. Example: a cost of 500 gas with 350 held leaves 150 to exchange. The player needs
        /// strictly more diamonds than that price, so holding exactly the price returns false.
        /// </summary>
        public bool CanAffordWithDiamonds(UserDataModel userData, CurrencyAmount cost)
        {
            if (CanAfford(userData, cost))
            {
                return true;
            }

            CurrencyAmount extraResources = GetExtraResourceNeededToPay(userData, cost);
            CurrencyAmount exchangeRateAmount = GetHardCurrencyExchangeCost(extraResources);
            return userData.Diamond > exchangeRateAmount.Amount;
        }

        /// <summary>
        /// Compares the player's overall balance of the generator's currency with the cap, not the
        /// generator's own pending amount, so collection is allowed while any free storage remains.
        /// </summary>
        public bool IsStructureResourceCollectable(UserDataModel userData, string structureId)
        {
            Currency currency = GetCollectableCurrency(userData, structureId).Currency;
            return GetCurrencyAmount(userData, currency) < GetCurrencyMax(userData, currency);
        }

        /// <summary>
        /// Falls back to the current time when no record exists, so elapsed-time math based on the
        /// result comes out as zero.
        /// </summary>
        public DateTime GetLastUpdatedTime(UserDataModel userData, string structureId)
        {
            CollectionRecord record = GetCollectionRecord(userData, structureId);
            if (record != null)
            {
                return record.UpdatedTime;
            }
            
            logger.LogError("No collection record for structure with ID: " + structureId);
            return timeSource.GetTime();
        }

        /// <summary>
        /// Snapshots pending output, then moves UpdatedTime forward to the upgrade timer's expiry.
        /// Until then the elapsed time is negative, which GetCollectableCurrency clamps to zero, so
        /// the generator keeps its amount but produces nothing during the upgrade. A missing record
        /// is skipped without a log.
        /// </summary>
        public void OnGeneratorUpgradeStarted(UserDataModel userData, string structureId)
        {
            CollectionRecord record = GetCollectionRecord(userData, structureId);
            if (record != null)
            {
                record.AmountAtUpdateTime = GetCollectableCurrency(userData, structureId).Amount;

                TimerEvent timer = timerManager.GetBuildingUpgradeTimer(userData, structureId);
                record.UpdatedTime = timer.ExpirationTime.RoundToSeconds();
            }
        }

        /// <summary>
        /// Restarts production from the actual finish time, which may differ from the expiry
        /// written when the upgrade started.
        /// </summary>
        public void OnGeneratorUpgradeFinished(UserDataModel userData, string structureId, DateTime upgradeFinishedTime)
        {
            CollectionRecord record = GetCollectionRecord(userData, structureId);
            if (record != null)
            {
                record.UpdatedTime = upgradeFinishedTime.RoundToSeconds();
            }
            else
            {
                logger.LogError("No collection record for structure with ID: " + structureId);
            }
        }

        /// <summary>
        /// Banks output earned at the current rate and restarts the clock at now, so the new rate
        /// applies only from this moment. It must run before the generation data or bonus changes,
        /// because GetCollectableCurrency uses whatever rate is in effect when it is called.
        /// </summary>
        public void HandleChangeInResourceGenerationRate(UserDataModel userData, string structureId)
        {
            CollectionRecord record = GetCollectionRecord(userData, structureId);
            if (record != null)
            {
                record.AmountAtUpdateTime = GetCollectableCurrency(userData, structureId).Amount;
                record.UpdatedTime = timeSource.GetTime().RoundToSeconds();
            }
            else
            {
                logger.LogError("No collection record for structure with ID: " + structureId);
            }
        }

        /// <summary>
        /// Linear search that returns the first record with a matching BuildingId, or null.
        /// </summary>
        private CollectionRecord GetCollectionRecord(UserDataModel userData, string structureId)
        {
            for (int i = 0; i < userData.CollectionRecords.Count; i++)
            {
                if (userData.CollectionRecords[i].BuildingId == structureId)
                {
                    return userData.CollectionRecords[i];
                }
            }
            return null;
        }

        // Returns the amount currently collectable, constrained by how much is available to hold.
        public CurrencyAmount GetStorableCollectableCurrency(UserDataModel userData, string structureId)
        {
            CurrencyAmount collectable = GetCollectableCurrency(userData, structureId);
            if (collectable == null)
            {
                return null;
            }
            // Free room in the player's storage. Example: cap 5000, balance 4800 and 500
            // collectable give 200. When the balance already exceeds the cap this value is
            // negative, and the returned amount becomes negative too.
            int canStore = (GetCurrencyMax(userData, collectable.Currency) - GetCurrencyAmount(userData, collectable.Currency));
            if (canStore < collectable.Amount)
            {
                collectable.Amount = canStore;
            }
            return collectable;
        }

        /// <summary>
        /// Total storage cap for a currency. Diamond is uncapped at Int32.MaxValue. For the others,
        /// the capacities of every building found in the cached storage table are summed, skipping
        /// buildings still in their initial build. Example: two gas storages of 5000 with a bonus
        /// of 500 on one give 10500.
        /// </summary>
        public int GetCurrencyMax(UserDataModel userData, Currency currency)
        {
            if (currency == Currency.Diamond)
            {
                return Int32.MaxValue;
            }

            // The cache is built on the first call and reused by every later call.
            if (cachedStorageData == null)
            {
                CacheStorageData();
            }

            int max = 0;
            for (int i = 0; i < userData.Buildings.Count; i++)
            {
                string entityName = userData.Buildings[i].ObjectName;
                if (!cachedStorageData.ContainsKey(entityName) || userSiteManager.IsInitialBuild(userData, userData.Buildings[i].Id))
                {
                    continue;
                }

                ResourceStorageData temp = cachedStorageData[entityName];
                if (temp != null)
                {
                    if (currency == Currency.Gas)
                    {
                        max += temp.GasStorage;
                    }
                    else if (currency == Currency.Supply)
                    {
                        max += temp.SupplyStorage;
                    }
                    else if (currency == Currency.ZChemical)
                    {
                        max += temp.ZChemicalStorage;
                    }
                    // The assignment bonus is added per counted building for every currency.
                    max += assignmentBonusManager.GetResourceStorageIncreaseAmount(userData, userData.Buildings[i].Id, currency);
                }
            }
            return max;
        }

        /// <summary>
        /// Hourly income across all buildings tagged ResourceGeneration that are past their initial
        /// build and whose data produces this currency. Each adds its ResourcePerHour plus its
        /// assignment bonus truncated to int. Diamond always yields 0.
        /// </summary>
        public int GetGenerateCurrencyPerHour(UserDataModel userData, Currency currency)
        {
            if (currency == Currency.Diamond)
            {
                return 0;
            }

            if (cachedStorageData == null)
            {
                CacheStorageData();
            }

            int retVal = 0;
            for (int i = 0; i < userData.Buildings.Count; i++)
            {
                string buildingId = userData.Buildings[i].Id;
                if (!userData.Buildings[i].HasTag(StructureTag.ResourceGeneration) || userSiteManager.IsInitialBuild(userData, buildingId))
                {
                    continue;
                }
                ResourceGenerationData resourceGeneration = GetResourceGenerationData(userData, buildingId);
                if (resourceGeneration != null && currency == resourceGeneration.ResourceKind)
                {
                    retVal += resourceGeneration.ResourcePerHour;
                    retVal += (int) assignmentBonusManager.GetResourceGenerationIncreaseAmount(userData, userData.Buildings[i].Id);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Uses the current time from the time source.
        /// </summary>
        public CurrencyAmount GetCollectableCurrency(UserDataModel userData, string structureId)
        {
            return GetCollectableCurrency(userData, structureId, timeSource.GetTime());
        }

        /// <summary>
        /// Pending output at a given time: hours since UpdatedTime (negative spans count as zero)
        /// times the rate plus bonus, truncated, then added to AmountAtUpdateTime and clamped
        /// between 0 and HoldsMax plus the holding bonus. Example: 1.5 h at 200 + 20 per hour gives
        /// 330; with 100 stored that is 430, capped to 400 when the limit is 400.
        /// </summary>
        public CurrencyAmount GetCollectableCurrency(UserDataModel userData, string structureId, DateTime collectionTime)
        {
            ResourceGenerationData generationData = GetResourceGenerationData(userData, structureId);
            // Null means the structure is unknown or is not a generator.
            if (generationData == null)
            {
                logger.LogError("Structure doesn't exist or doesn't have collectable resource: " + structureId);
                return null;
            }

            CollectionRecord record = GetCollectionRecord(userData, structureId);
            if (record == null)
            {
                logger.LogError(string.Format("No collection record for structure {0} (ID: {1})", generationData.EntityName, structureId));
                // A missing record returns an empty amount rather than null, so callers that only
                // check for null carry on with it.
                return new CurrencyAmount();
            }

            // Rounding to whole seconds keeps this consistent with the rounded times written to
            // records.
            TimeSpan timeSinceUpdate = collectionTime.RoundToSeconds() - record.UpdatedTime;
            double hoursSinceUpdate = Math.Max(timeSinceUpdate.TotalHours, 0);
            // The bonus rate is converted to an int here, whereas GetStoredCurrencyRate uses it as
            // a double.
            int generated = DataUtil.CastFloatToInt(assignmentBonusManager.GetResourceGenerationIncreaseAmount(userData, structureId), 0.0000008999999749903509);
            int currencyGenerated = (int)(hoursSinceUpdate * (generationData.ResourcePerHour + generated));

            int currentValue = record.AmountAtUpdateTime;
            int assigmentStructureStorageIncrease = assignmentBonusManager.GetGeneratorMaxHoldingIncrease(userData, structureId);
            int maxValue = generationData.HoldsMax;
            int newAmount = Math.Max(Math.Min(currentValue + currencyGenerated, maxValue + assigmentStructureStorageIncrease), 0);
            return new CurrencyAmount()
            {
                Currency = generationData.ResourceKind,
                Amount = newAmount
            };
        }

        /// <summary>
        /// Fill percentage of the generator's capacity, counting only output produced since
        /// UpdatedTime and not AmountAtUpdateTime. The ratio is rounded to two decimals, scaled to
        /// 0..100, truncated and clamped. Example: 2 h at 100 per hour against a 400 limit gives
        /// 0.5, returned as 50. Returns -1 when the data or record is missing.
        /// </summary>
        public int GetStoredCurrencyRate(UserDataModel userData, string structureId)
        {
            ResourceGenerationData generationData = GetResourceGenerationData(userData, structureId);
            if (generationData == null)
            {
                logger.LogWarning("Structure doesn't exist or doesn't have collectable resource: " + structureId);
                return -1;
            }

            CollectionRecord record = GetCollectionRecord(userData, structureId);
            if (record == null)
            {
                return -1;
            }

            TimeSpan timeSinceUpdate = timeSource.GetTime().RoundToSeconds() - record.UpdatedTime;
            int currencyGenerated = (int)(timeSinceUpdate.TotalHours * (generationData.ResourcePerHour + (double)assignmentBonusManager.GetResourceGenerationIncreaseAmount(userData, structureId)));
            double unroundedPercentage = currencyGenerated / (double)(generationData.HoldsMax + assignmentBonusManager.GetGeneratorMaxHoldingIncrease(userData, structureId));
            int percentage = (int)(Math.Round(unroundedPercentage, 2) * 100);
            percentage = percentage > 100 ? 100 : percentage;
            percentage = percentage < 0 ? 0 : percentage;
            return percentage;
        }

        /// <summary>
        /// Capacity of one generator including its assignment bonus. Callers that already hold the
        /// generation data can pass it to skip the lookup. Returns -1 when none is found.
        /// </summary>
        public int GetStorableMaxResourcesInGenerationBuilding(UserDataModel userData, string structureId, ResourceGenerationData generationData = null)
        {
            if(generationData == null)
            {
                generationData = GetResourceGenerationData(userData, structureId);
                if(generationData == null)
                {
                    return -1;
                }
            }

            return generationData.HoldsMax + assignmentBonusManager.GetGeneratorMaxHoldingIncrease(userData, structureId);
        }

        /// <summary>
        /// Maps a currency to its capacity field; Diamond and any other value have no storage field
        /// and give 0.
        /// </summary>
        private int GetResourceStorageForCurrency(Currency currency, ResourceStorageData resourceStorage)
        {
            switch (currency)
            {
                case Currency.Supply:
                    return resourceStorage.SupplyStorage;
                case Currency.Gas:
                    return resourceStorage.GasStorage;
                case Currency.ZChemical:
                    return resourceStorage.ZChemicalStorage;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Portion of the player's gas and supply attributed to one storage building, in proportion
        /// to its share of total capacity across all ResourceStorage-tagged buildings. Each
        /// capacity is raised by that building's assignment bonus fraction. Returns null if the
        /// structure is not such a building, and ZChemical is never included.
        /// </summary>
        public List<CurrencyAmount> GetCurrencyStoredInBuilding(UserDataModel userData, string structureId)
        {
            List<Currency> currencyTypes = new List<Currency> { Currency.Gas, Currency.Supply };

            List<string> storageBuildingIds = new List<string>();
            Dictionary<string, ResourceStorageData> resourceStorageDatas = new Dictionary<string, ResourceStorageData>();
            Dictionary<string, float> storageIncreaseValues = new Dictionary<string, float>();
            // Static data and bonus are gathered per storage building up front so the per-currency
            // loop can total capacities without repeated lookups; Dictionary.Add throws if two
            // buildings share an Id.
            for (int i = 0; i < userData.Buildings.Count; i++)
            {
                string entityName = userData.Buildings[i].ObjectName;
                if (userData.Buildings[i].HasTag(StructureTag.ResourceStorage) )
                {
                    string buildingId = userData.Buildings[i].Id;
                    storageBuildingIds.Add(buildingId);
                    ResourceStorageData resourceStorageData = staticData.GetFirstDataComponent<ResourceStorageData>(entityName);
                    float storageIncreaseValue = assignmentBonusManager.GetResourceStorageIncrease(userData, buildingId);
                    resourceStorageDatas.Add(buildingId, resourceStorageData);
                    storageIncreaseValues.Add(buildingId, storageIncreaseValue);
                }
            }

            if (!storageBuildingIds.Contains(structureId))
            {
                return null;
            }

            List<CurrencyAmount> ret = new List<CurrencyAmount>();
            for (int i = 0; i < currencyTypes.Count; ++i)
            {
                Currency currencyType = currencyTypes[i];

                double singleBuildingAmount = GetResourceStorageForCurrency(currencyType, resourceStorageDatas[structureId]);
                // The bonus part is rounded to an int, matching the per-building totals below.
                // Example: a capacity of 1000 with a 0.15 bonus gives 1150.
                singleBuildingAmount += (int)Math.Round(singleBuildingAmount * (double)storageIncreaseValues[structureId]);

                // A building that holds none of this currency gets no entry rather than a zero.
                if (singleBuildingAmount == 0)
                {
                    continue;
                }

                double totalBuildingAmount = 0;
                for (int k = 0; k < storageBuildingIds.Count; k++)
                {
                    string otherStructureid = storageBuildingIds[k];

                    // Every storage building, including the target, contributes its bonus-raised
                    // capacity to the denominator.
                    int baseBuildingStorage = GetResourceStorageForCurrency(currencyType, resourceStorageDatas[otherStructureid]);
                    int finalBuildingStorage = baseBuildingStorage + (int)Math.Round(baseBuildingStorage * (double)storageIncreaseValues[otherStructureid]);

                    totalBuildingAmount += finalBuildingStorage;
                }

                double availableAmount = GetCurrencyAmount(userData, currencyType);
                // Example: 3000 gas held, with this building at 1000 of 3000 total capacity, gives
                // 1000, rounded to the nearest whole unit.
                double attackerAmount = availableAmount * singleBuildingAmount / totalBuildingAmount;
                int roundedAttackerAmount = (int)Math.Round(attackerAmount);
                ret.Add(new CurrencyAmount() { Currency = currencyType, Amount = roundedAttackerAmount });

            }
            return ret;
        }

        /// <summary>
        /// Resources a PvE stage building still yields: each production entry for the building,
        /// minus the gas or supply already taken according to the player's plunder record for that
        /// building, floored at zero. Example: 800 gas produced with 300 taken gives 500. Returns
        /// null if the stage is unknown, and an empty list if the building produces nothing.
        /// </summary>
        public List<CurrencyAmount> GetCurrencyGenerateBuildingOfPve(UserDataModel attackerData, string stageName, string structureId)
        {
            List<CurrencyAmount> ret = new List<CurrencyAmount>();

            StageDataComponent sdc = campaignManager.GetStageDataComponent(stageName);
            if (sdc == null)
            {
                logger.LogError("Stage Data doesn't exist. : " + stageName);
                return null;
            }

            StoragePlunderedRecord spr = null;
            List<StoragePlunderedRecord> sprList = campaignManager.GetBuildingDestructionRecord(attackerData, stageName);
            // The first record with a matching BuildingId is used.
            if (sprList != null)
            {
                int nRecord = sprList.Count;
                for (int i = 0; i < nRecord; ++i)
                {
                    StoragePlunderedRecord record = sprList[i];
                    if (record.BuildingId == structureId)
                    {
                        spr = record;
                        break;
                    }
                }
            }

            int nBuilding = sdc.ProductionResource.Count;
            for (int i = 0; i < nBuilding; ++i)
            {
                StageBuildingResource sbr = sdc.ProductionResource[i];
                if (sbr.BuildingId == structureId)
                {
                    // Only gas and supply are reduced; any other currency passes through whole.
                    CurrencyAmount resource = sbr.ToCurrencyAmount();
                    if (spr != null)
                    {
                        //produced resource is made from plunder
                        //so you have to calculate previous record
                        if (resource.Currency == Currency.Gas)
                        {
                            resource.Amount = Math.Max(0, resource.Amount - spr.GasTaken);
                        }
                        else if (resource.Currency == Currency.Supply)
                        {
                            resource.Amount = Math.Max(0, resource.Amount - spr.SupplyTaken);
                        }
                    }
                    ret.Add(resource);
                }
            }

            return ret;
        }

        /// <summary>
        /// Share of a stage's remaining gas and supply held by one storage building. The remaining
        /// total is the stage total minus what this player has already taken. It is spread across
        /// the storage buildings that can hold the currency, filling small buildings to capacity
        /// first and dividing the rest evenly. Returns an empty list if the structure is not a
        /// storage building.
        /// </summary>
        public List<CurrencyAmount> GetCurrencyStorageBuildingOfPve(UserDataModel stageUserData, UserDataModel attackerUserData, string stageName, string structureId)
        {
            List<CurrencyAmount> ret = new List<CurrencyAmount>();

            List<string> storageBuildingIds = new List<string>();
            Dictionary<string, ResourceStorageData> resourceStorageDatas = new Dictionary<string, ResourceStorageData>();
            for (int i = 0; i < stageUserData.Buildings.Count; ++i)
            {
                string entityName = stageUserData.Buildings[i].ObjectName;
                if (stageUserData.Buildings[i].HasTag(StructureTag.ResourceStorage))
                {
                    // assignment bonus is not applied in plunder.
                    storageBuildingIds.Add(stageUserData.Buildings[i].Id);
                    ResourceStorageData resourceStorageData = staticData.GetFirstDataComponent<ResourceStorageData>(entityName);
                    resourceStorageDatas.Add(stageUserData.Buildings[i].Id, resourceStorageData);
                }
            }

            if (!storageBuildingIds.Contains(structureId))
            {
                return ret;
            }

            // Storage
            // in stage, each building have storage value. but plunder or be grab.
            // in user data, user have total amount of Gas and Supply only.
            // need to split total amount by resource storage rate.
            StageDataComponent sdc = campaignManager.GetStageDataComponent(stageName);
            int totalGas = sdc.TotalStorageGas - campaignManager.GetGasTakenForStage(attackerUserData, stageName, true, false);
            int totalSupply = sdc.TotalStorageSupply - campaignManager.GetSupplyTakenForStage(attackerUserData, stageName, true, false);

            List<Currency> currencyTypes = new List<Currency> { Currency.Gas, Currency.Supply };
            for (int i = 0; i < currencyTypes.Count; ++i)
            {
                Currency currencyType = currencyTypes[i];
                int totalCurrency = (currencyType == Currency.Supply) ? totalSupply : totalGas;
                // When nothing of this currency is left, no entry is added for it.
                if (totalCurrency == 0)
                {
                    continue;
                }

                // Only buildings with positive capacity for this currency take part, so the target
                // gets no entry for a currency it cannot store.
                List<string> calcList = new List<string>();
                for (int j = 0; j < storageBuildingIds.Count; ++j)
                {
                    string storageBuildingId = storageBuildingIds[j];
                    ResourceStorageData resourceStorageData = resourceStorageDatas[storageBuildingId];
                    float singlBuildingAmount = (currencyType == Currency.Supply) ? resourceStorageData.SupplyStorage : resourceStorageData.GasStorage;
                    if (singlBuildingAmount > 0.0f)
                    {
                        calcList.Add(storageBuildingId);
                    }
                }

                // Each pass uses the current list. If the smallest capacity is below the even
                // share, that building is filled to capacity, removed, its amount subtracted, and
                // the scan restarts. Otherwise every remaining building gets the even share and
                // the loop walks on to the target. Example: 1000 over capacities 100, 500 and 600:
                // 100 is below 333, so that building gets 100; then 900 over two gives 450 each,
                // since 500 is not below 450.
                for (int j = 0; j < calcList.Count; ++j)
                {
                    int nCalcList = calcList.Count;

                    int avg = totalCurrency / nCalcList;
                    int min = int.MaxValue;
                    string minStructureId = string.Empty;
                    for (int k = 0; k < nCalcList; ++k)
                    {
                        string calcStructureId = calcList[k];
                        ResourceStorageData calcData = resourceStorageDatas[calcStructureId];
                        int amount = GetResourceStorageForCurrency(currencyType, calcData);
                        if (amount > 0)
                        {
                            if (min > amount)
                            {
                                min = amount;
                                minStructureId = calcStructureId;
                            }
                        }
                    }

                    int maxAmount = 0;
                    // A smallest capacity equal to the even share does not count as below it, so
                    // the even split is used.
                    bool isLessThanAvg = min < avg;
                    if (isLessThanAvg)
                    {
                        maxAmount = min;
                        totalCurrency -= min;
                        calcList.Remove(minStructureId);
                        if (minStructureId == structureId)
                        {
                            ret.Add(new CurrencyAmount() { Currency = currencyType, Amount = maxAmount });
                            break;
                        }
                        else
                        {
                            // j becomes 0 after the loop increment, so the scan restarts over the
                            // shortened list.
                            j = -1;
                            continue;
                        }
                    }
                    else
                    {
                        maxAmount = avg;
                        // Integer division leaves a remainder, and all of it goes to the first
                        // building in the list. Example: 1001 over capacities 600 and 700 gives
                        // 501 to the first and 500 to the second.
                        if (j == 0 && totalCurrency != avg * calcList.Count) //the first one
                        {
                            int residual = totalCurrency - (avg * calcList.Count);
                            maxAmount += residual;
                        }

                        if (calcList[j] == structureId)
                        {
                            ret.Add(new CurrencyAmount() { Currency = currencyType, Amount = maxAmount });
                            break;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Loads every ResourceStorageData into the cache by EntityName; Dictionary.Add throws on a
        /// duplicate name, so names must be unique in the static data.
        /// </summary>
        private void CacheStorageData()
        {
            cachedStorageData = new Dictionary<string, ResourceStorageData>();
            List<ResourceStorageData> data = staticData.GetAllDataComponents<ResourceStorageData>();
            for (int i = 0; i < data.Count; i++)
            {
                cachedStorageData.Add(data[i].EntityName, data[i]);
            }
        }
        /// <summary>
        /// Resolves the building's entity name from its Id within this user's data, then returns
        /// the first ResourceGenerationData for that name. An Id with no name logs a warning and
        /// gives null, which callers treat as not a generator.
        /// </summary>
        private ResourceGenerationData GetResourceGenerationData(UserDataModel userData, string structureId)
        {
            string entityName = userDataManager.GetBuildingNameFromId(structureId, false, userData);
            if (string.IsNullOrEmpty(entityName))
            {
                logger.LogWarning("Tried to collect from unrecognised structure: " + structureId);
                return null;
            }

            return staticData.GetFirstDataComponent<ResourceGenerationData>(entityName);
        }

        /// <summary>
        /// Shortfall of the balance against a cost, in the same currency. Example: cost 500 while
        /// holding 350 gives 150. The result is zero or negative when the cost is already
        /// affordable, and an unknown currency returns null.
        /// </summary>
        public CurrencyAmount GetExtraResourceNeededToPay(UserDataModel userData, CurrencyAmount cost)
        {
            CurrencyAmount extraResources = new CurrencyAmount()
            {
                Currency = cost.Currency,
            };
            switch (cost.Currency)
            {
                case Currency.Supply:
                    extraResources.Amount = cost.Amount - userData.Supply;
                    break;

                case Currency.Gas:
                    extraResources.Amount = cost.Amount - userData.Gas;
                    break;

                case Currency.Diamond:
                    extraResources.Amount = cost.Amount - userData.Diamond;
                    break;

                case Currency.ZChemical:
                    extraResources.Amount = cost.Amount - userData.ZChemical;
                    break;
                default:
                    logger.LogWarning("Invalid currency type");
                    return null;
            }
            return extraResources;
        }

        /// <summary>
        /// Diamond price for a resource amount, using the tier lists for its currency. When the
        /// lists cannot be loaded, or when asked to price diamonds, it returns a Diamond amount
        /// with no Amount set. Other unsupported currencies return null.
        /// </summary>
        public CurrencyAmount GetHardCurrencyExchangeCost(CurrencyAmount cost)
        {
            CurrencyAmount hardCurrency = new CurrencyAmount()
            {
                Currency = Currency.Diamond,
            };

            if (!FetchHardCurrencyCalculationLists())
            {
                return hardCurrency;
            }

            if (cost.Currency == Currency.Diamond)
            {
                logger.LogError("Cannot exchange for hard currency");
                return hardCurrency;
            }
            List<float> resourceLevels;
            List<float> diamondCosts;

            switch (cost.Currency)
            {
                case Currency.Supply:
                    resourceLevels = DiamondSupplyExchangeResourceLevels;
                    diamondCosts = DiamondSupplyExchangeDiamondCosts;
                    break;
                case Currency.Gas:
                    resourceLevels = DiamondGasExchangeResourceLevels;
                    diamondCosts = DiamondGasExchangeDiamondCosts;
                    break;
                case Currency.ZChemical:
                    resourceLevels = DiamondZchemExchangeResourceLevels;
                    diamondCosts = DiamondZchemExchangeDiamondCosts;
                    break;
                default:
                    logger.LogError("GetHardExchangeCost called with invalid currency");
                    return null;
            }
            hardCurrency.Amount = DataUtil.GetTierCalculationResult(cost.Amount, resourceLevels, diamondCosts);
            return hardCurrency;
        }

        /// <summary>
        /// Resource amount granted for a purchase sized as a percentage of total storage,
        /// truncated. Example: cap 10000 at 25 percent gives 2500. At exactly 100 percent it fills
        /// only the free room instead: cap 10000 with 7000 held gives 3000, never below 0.
        /// </summary>
        public int GetHardCurrencyExchangeAmount(UserDataModel userData, PaidResourcesData paidResourceData)
        {
            int maxStorage = GetCurrencyMax(userData, paidResourceData.ResourceType);
            int paidAmount = (int)(maxStorage * (double)paidResourceData.PercentageOfStorage / 100.0);

            // currentHolding holds the free room left under the cap, not the balance.
            int currentHolding = Math.Max(maxStorage - GetCurrencyAmount(userData, paidResourceData.ResourceType), 0);
            bool useMax = paidResourceData.PercentageOfStorage == 100.0f;
            if (useMax)
            {
                paidAmount = currentHolding;
            }
            return paidAmount;
        }

        /// <summary>
        /// Loads the six exchange lists from FloatListData by ListName, but only while any of them
        /// is still null, so a complete set is fetched once. If a name occurs more than once, the
        /// last one wins. Returns false and logs when any list is still missing, and callers then
        /// price nothing.
        /// </summary>
        private bool FetchHardCurrencyCalculationLists()
        {
            if (DiamondSupplyExchangeResourceLevels == null || DiamondSupplyExchangeDiamondCosts == null ||
                DiamondGasExchangeResourceLevels == null || DiamondGasExchangeDiamondCosts == null||
                DiamondZchemExchangeResourceLevels == null || DiamondZchemExchangeDiamondCosts == null)
            {
                List<FloatListData> floatLists = staticData.GetAllDataComponents<FloatListData>();
                for (int i = 0; i < floatLists.Count; i++)
                {
                    if (floatLists[i].ListName == DiamondSupplyExchangeResourceLevelsName)
                    {
                        DiamondSupplyExchangeResourceLevels = floatLists[i].Floats;
                    }
                    else if (floatLists[i].ListName == DiamondSupplyExchangeDiamondCostsName)
                    {
                        DiamondSupplyExchangeDiamondCosts = floatLists[i].Floats;
                    }
                    else if (floatLists[i].ListName == DiamondGasExchangeResourceLevelsName)
                    {
                        DiamondGasExchangeResourceLevels = floatLists[i].Floats;
                    }
                    else if (floatLists[i].ListName == DiamondGasExchangeDiamondCostsName)
                    {
                        DiamondGasExchangeDiamondCosts = floatLists[i].Floats;
                    }
                    else if (floatLists[i].ListName == DiamondZchemExchangeResourceLevelsName)
                    {
                        DiamondZchemExchangeResourceLevels = floatLists[i].Floats;
                    }
                    else if (floatLists[i].ListName == DiamondZchemExchangeDiamondCostsName)
                    {
                        DiamondZchemExchangeDiamondCosts = floatLists[i].Floats;
                    }
                }
            }

            if (DiamondSupplyExchangeResourceLevels == null || DiamondSupplyExchangeDiamondCosts == null ||
                DiamondGasExchangeResourceLevels == null || DiamondGasExchangeDiamondCosts == null ||
                DiamondZchemExchangeResourceLevels == null || DiamondZchemExchangeDiamondCosts == null)
            {
                logger.LogError(string.Format("Could not find one of the following Diamond exchange lists: {0}, {1}, {2}, {3}, {4}, {5}",
                    DiamondSupplyExchangeResourceLevels, DiamondSupplyExchangeDiamondCosts, DiamondGasExchangeResourceLevels, DiamondGasExchangeDiamondCosts, DiamondZchemExchangeResourceLevels, DiamondZchemExchangeDiamondCosts));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Moves currency from the player's balance into a bunker, but only when the player holds
        /// at least the amount; a larger request is ignored without logging. The bunker cap is not
        /// checked here, and EnforceMaxBunkerCurrencyAmount trims banked amounts separately.
        /// </summary>
        public void BankingCurrency(UserDataModel userData, string structureId, Currency bankingType, int amount)
        {
            int currencyAmount = GetCurrencyAmount(userData, bankingType);

            if (amount <= currencyAmount)
            {
                ChangeBunkerCurrencyAmount(userData, structureId, bankingType, amount);
            }
        }

        /// <summary>
        /// Reverse of banking. Only when the bunker holds at least the amount is the sign flipped,
        /// so the shared helper moves the currency back to the balance.
        /// </summary>
        public void WithdrawCurrency(UserDataModel userData, string structureId, Currency withDrawType, int amount)
        {
            int currencyAmount = GetBunkerCurrencyAmount(userData, structureId, withDrawType);

            if (amount <= currencyAmount)
            {
                amount *= -1;
                ChangeBunkerCurrencyAmount(userData, structureId, withDrawType, amount);
            }
        }

        /// <summary>
        /// Adds the amount to the bunker and the opposite to the player's balance through
        /// ChangeCurrencyAmount, so change handlers fire and the balance is not capped. Example:
        /// depositing 200 supply gives bunker +200 and supply -200; withdrawing 200 passes -200 and
        /// reverses both. AppliedTime is stamped now, and only gas and supply are supported.
        /// </summary>
        private void ChangeBunkerCurrencyAmount(UserDataModel userData, string structureId, Currency currencyType, int amount)
        {
            BunkerUserData bunkerData = userDataManager.GetBunkerUserData(userData, structureId);

            switch (currencyType)
            {
                case Currency.Supply:
                    bunkerData.BankedSupply += amount;
                    bunkerData.AppliedTime = timeSource.GetTime();
                    ChangeCurrencyAmount(userData, currencyType, amount * -1);
                    break;

                case Currency.Gas:
                    bunkerData.BankedGas += amount;
                    bunkerData.AppliedTime = timeSource.GetTime();
                    ChangeCurrencyAmount(userData, currencyType, amount * -1);
                    break;

                default:
                    logger.LogWarning("Invalid currency type");
                    return;
            }
        }

        /// <summary>
        /// Banked amount for gas or supply; any other currency logs and gives 0.
        /// </summary>
        private int GetBunkerCurrencyAmount(UserDataModel userData, string structureId, Currency currencyType)
        {
            BunkerUserData bunkerData = userDataManager.GetBunkerUserData(userData, structureId);
            int amount = 0;

            switch (currencyType)
            {
                case Currency.Supply:
                    amount = bunkerData.BankedSupply;
                    break;
                case Currency.Gas:
                    amount = bunkerData.BankedGas;
                    break;
                default:
                    logger.LogWarning("Invalid currency type");
                    break;
            }

            return amount;
        }

        /// <summary>
        /// Bunker capacity including the assignment bonus as a fraction, truncated. Example: 1000
        /// with a 0.15 bonus gives 1150. Any other currency gives 0.
        /// </summary>
        public int GetMaxBunkerCurrencyAmount(UserDataModel userData, Currency currency, string structureId)
        {
            string buildingName = userDataManager.GetBuildingNameFromId(structureId, true); //in the case of bunker, the instance exist from server data
            BunkerData bunkerData = staticData.GetFirstDataComponent<BunkerData>(buildingName);

            double resultValue = 0;
            switch (currency)
            {
                case Currency.Supply:
                    resultValue = assignmentBonusManager.GetResourceStorageIncrease(userData, structureId);
                    resultValue = bunkerData.MaxSupplyStorage + bunkerData.MaxSupplyStorage * resultValue;
                    break;

                case Currency.Gas:
                    resultValue = assignmentBonusManager.GetResourceStorageIncrease(userData, structureId);
                    resultValue = bunkerData.MaxGasStorage + bunkerData.MaxGasStorage * resultValue;
                    break;

                default:
                    logger.LogWarning("Invalid currency type");
                    break;

            }

            return (int)resultValue;
        }

        /// <summary>
        /// Clamps each bunker's banked gas and supply to the same capacity formula as
        /// GetMaxBunkerCurrencyAmount. Any excess is discarded, not returned to the player's
        /// balance, and AppliedTime and the change handlers are left alone.
        /// </summary>
        public void EnforceMaxBunkerCurrencyAmount(UserDataModel userData)
        {
            int nBunkers = userData.BunkersUserData.Count;
            for (int i = 0; i < nBunkers; ++i)
            {
                BunkerUserData bunkerData = userData.BunkersUserData[i];
                string buildingId = bunkerData.BuildingId;
                string buildingName = userDataManager.GetBuildingNameFromId(buildingId, true); //in the case of bunker, the instance exist from server data

                BunkerData bunkerStaticData = staticData.GetFirstDataComponent<BunkerData>(buildingName);

                //Gas
                double tempGasValue = assignmentBonusManager.GetResourceStorageIncrease(userData, buildingId);
                tempGasValue = bunkerStaticData.MaxGasStorage + bunkerStaticData.MaxGasStorage * tempGasValue;

                double tempSupplyValue = assignmentBonusManager.GetResourceStorageIncrease(userData, buildingId);
                tempSupplyValue = bunkerStaticData.MaxSupplyStorage + bunkerStaticData.MaxSupplyStorage * tempSupplyValue;


                bunkerData.BankedGas = Math.Min((int)tempGasValue, bunkerData.BankedGas);
                bunkerData.BankedSupply = Math.Min((int)tempSupplyValue, bunkerData.BankedSupply);
            }
        }

        /// <summary>
        /// Scout price from the ScoutCosts data. For each owned building, the list is scanned from
        /// the end and the last matching entry's cost is taken, with the currency from CostType.
        /// Later buildings overwrite earlier ones, so the price comes from the last matching
        /// building in Buildings order. With no data or no match, the cost is 0 gas.
        /// </summary>
        public CurrencyAmount GetScoutCost(UserDataModel userData)
        {
            ScoutCostData allScoutCostData = staticData.GetFirstDataComponent<ScoutCostData>(ScoutCostDataName);
            CurrencyAmount retVal = new CurrencyAmount();
            retVal.Currency = Currency.Gas;
            retVal.Amount = 0;
            if (allScoutCostData != null)
            {
                int nBuilding = userData.Buildings.Count;
                for (int i = 0; i < nBuilding; ++i)
                {
                    int nData = allScoutCostData.ScoutDataList.Length;
                    for (int j = nData - 1; j >= 0; --j)
                    {
                        if (allScoutCostData.ScoutDataList[j].ConditionEntityName == userData.Buildings[i].ObjectName)
                        {
                            retVal.Currency = allScoutCostData.CostType;
                            retVal.Amount = allScoutCostData.ScoutDataList[j].Cost;
                            break;
                        }
                    }
                }
            }
            return retVal;
        }
    }
}
