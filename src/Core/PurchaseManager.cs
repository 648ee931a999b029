/*
 * Runs store purchases and builds the store catalogue. Each Purchase method sets up a payment,
 * either through a PaymentContent or CurrencyManager.PayCost. It then registers a callback that
 * sends the matching network command, updates the local user data and pushes the same analytics
 * events to two tracking services. Real-money diamond purchases run as one transaction at a time:
 * the item name and the caller's callback are kept in fields until the IAPManager reports success
 * or failure. The catalogue methods read static data and ask LockManager and the user data whether
 * each item can be bought now, then group the items by store category for the UI.
 */
using System.Collections.Generic;

using Obbenor.Game.Data;
using Obbenor.Game.Network;
using Obbenor.Game.Util;

namespace Obbenor.Game.Core
{

	/// <summary>
	/// Class that manages player store purchase transactions.
	/// </summary>
	public class PurchaseManager : IOC.ISingleton
	{

		#region consts

		/// <summary>
		/// Names of static-data constants. GetHardCurrencyAmountForIAP and IsFirstIAP read them to
		/// decide whether the first real-money purchase gets a diamond bonus, and how large that
		/// bonus is.
		/// </summary>
		public const string FirstCashPurchaseBonusOnDataName = "FirstCashPurchaseBonusOn";
		public const string FirstCashPurchaseBonusMultiplierDataName = "FirstCashPurchaseBonusMultiplier";

		#endregion

		#region private fields

		/// <summary>
		/// Cache of every StoreData component. RequestStoreList fills it on its first call and
		/// reuses it afterwards, so StoreData added to static data later is not picked up.
		/// </summary>
		private List<StoreData> storeDataList = null;

		/// <summary>
		/// Holds the item name of the real-money purchase in progress. OnIapPurchaseSuccessful
		/// reads it, because the IAP callback reports only the product id. Both IAP result handlers
		/// reset it to null.
		/// </summary>
		private string currentIapPurchaseItemName = null;
		/// <summary>
		/// Caller callback for the real-money purchase in progress. It is invoked with true or
		/// false and then cleared, together with iapPurchaseInProgress.
		/// </summary>
		private System.Action<bool> OnCurrentIapPurchaseComplete = null;
		/// <summary>
		/// While this is true, PurchaseHardCurrency returns without doing anything, so a second
		/// real-money purchase cannot start before the first one reports a result.
		/// </summary>
		private bool iapPurchaseInProgress = false;

		#endregion

		#region public fields and properties

		/// <summary>
		/// Raised after a purchase completes. Its argument depends on the path: the item name for
		/// shields, resources and refugee packs, the refugee name for people, and the store product
		/// id for real-money purchases.
		/// </summary>
		public System.Action<string> OnProductPurchased = null;

		#endregion

		#region private properties

		/// <summary>
		/// Every dependency property below resolves its object from this context on each access, so
		/// nothing is cached. The local user data is also fetched fresh on each use.
		/// </summary>
		private static IOC.Context context { get { return IOC.MainContext.Instance; } }

		private IStaticDataModel staticData
		{
			get { return context.GetInstance<IStaticDataModel>(); }
		}
		private LockManager lockManager
		{
			get { return context.GetInstance<LockManager>(); }
		}
		private UserDataModel userDataModel
		{
			get { return context.GetInstance<UserDataManager>().GetLocalUserData(); }
		}
		private UserDataManager userDataManager
		{
			get { return context.GetInstance<UserDataManager>(); }
		}
		private CargoTruckManager cargoTruckManager
		{
			get { return context.GetInstance<CargoTruckManager>(); }
		}
		private CurrencyManager currencyManager
		{
			get { return context.GetInstance<CurrencyManager>(); }
		}
		private UserSiteManager userSiteManager
		{
			get { return context.GetInstance<UserSiteManager>(); }
		}
		private UserRefugeeManager userRefugeeManager
		{
			get { return context.GetInstance<UserRefugeeManager>(); }
		}
		private Util.ILoggerHandler logger
		{
			get { return context.GetInstance<Util.ILoggerHandler>(); }
		}
		private TimerManager timerManager
		{
			get { return context.GetInstance<TimerManager>(); }
		}
		#endregion

		#region public methods

		/// <summary>
		/// Pays for a building with the item's CostData. It sets no success callback here, so
		/// placing the building is left to whoever handles the payment. The two tracking hooks
		/// report the resources spent and any diamond exchange.
		/// </summary>
		public void PurchaseBuilding(string itemName, PaymentContent paymentContent)
		{
			CurrencyAmount purchaseCost = new CurrencyAmount(staticData.GetFirstDataComponent<CostData>(itemName));

			// Tells the payment to go ahead straight away, without its warning step. Only the
			// building path sets this.
			paymentContent.PurchaseStraightWithoutWarning = true;
			paymentContent.InitializeData(userDataModel, purchaseCost);
			paymentContent.OnOriginalResourcesTracking = TrackingForResourcesUsedToBuilding;
			paymentContent.OnDiamondExchangeTracking = TrackingeForExchangeDiamond;

			paymentContent.StartPayment();
		}

		/// <summary>
		/// Tracks resources spent on a building. Diamond costs are skipped here, because diamond
		/// spending goes through the exchange tracking hook instead.
		/// </summary>
		private void TrackingForResourcesUsedToBuilding(CurrencyAmount curentCurrencyAmount)
		{
			if (curentCurrencyAmount.Currency == Currency.Diamond)
				return;

			TrackingEventListener.Instance.PushForResourceStatus(userDataModel, curentCurrencyAmount.Currency, curentCurrencyAmount.Amount, "Building", false);
			GoogleAnalyticsManager.Instance.PushForResourceStatus(userDataModel, curentCurrencyAmount.Currency, curentCurrencyAmount.Amount, "Building", false);

			TrackingEventListener.Instance.PushForResourceSpent(userDataModel, curentCurrencyAmount.Currency, curentCurrencyAmount.Amount, "Buy Building", false);
			GoogleAnalyticsManager.Instance.PushForResourceSpent(userDataModel, curentCurrencyAmount.Currency, curentCurrencyAmount.Amount, "Buy Building", false);
		}

		/// <summary>
		/// Shared by the building and cargo-truck flows. It reports the diamonds spent converting
		/// into the target currency, with the target's name as the detail argument.
		/// </summary>
		private void TrackingeForExchangeDiamond(CurrencyAmount diamondAmount, Currency exchangeTarget)
		{
			TrackingEventListener.Instance.PushForDiamondSpent(userDataModel, diamondAmount.Amount, "New Building - {0} ({1})", "Resource Buying", exchangeTarget.ToString());
			GoogleAnalyticsManager.Instance.PushForDiamondSpent(userDataModel, diamondAmount.Amount, "New Building - {0} ({1})", "Resource Buying", exchangeTarget.ToString());
		}

		/// <summary>
		/// Pays for a cargo truck. The truck is only added in the pre-success callback, so it
		/// exists only once the payment has gone through. Whether the player was asked to exchange
		/// diamonds is passed on to AddNewCargoTruck.
		/// </summary>
		public void PurchaseCargoTruck(string itemName, PaymentContent paymentContent)
		{
			CurrencyAmount cost = new CurrencyAmount(staticData.GetFirstDataComponent<CostData>(itemName));

			System.Action OnPreSuccess = delegate ()
			{
				cargoTruckManager.AddNewCargoTruck(userDataModel, itemName, paymentContent.PlayerWasAskedToExchangeDiamonds);
			};

			paymentContent.InitializeData(userDataModel, cost);
			paymentContent.OnOriginalResourcesTracking = TrackingForResourcesUsedToCargoTruck;
			paymentContent.OnDiamondExchangeTracking = TrackingeForExchangeDiamond;
			paymentContent.OnPreSucessCallback = OnPreSuccess;
			paymentContent.StartPayment();
		}

		/// <summary>
		/// Unlike the building tracker, this one does not skip diamond costs, so every currency is
		/// reported.
		/// </summary>
		private void TrackingForResourcesUsedToCargoTruck(CurrencyAmount curentCurrencyAmount)
		{
			TrackingEventListener.Instance.PushForResourceStatus(userDataModel, curentCurrencyAmount.Currency, curentCurrencyAmount.Amount, "Cargo Truck", false);
			GoogleAnalyticsManager.Instance.PushForResourceStatus(userDataModel, curentCurrencyAmount.Currency, curentCurrencyAmount.Amount, "Cargo Truck", false);

			TrackingEventListener.Instance.PushForResourceSpent(userDataModel, curentCurrencyAmount.Currency, curentCurrencyAmount.Amount, "Buy Transporter", false);
			GoogleAnalyticsManager.Instance.PushForResourceSpent(userDataModel, curentCurrencyAmount.Currency, curentCurrencyAmount.Amount, "Buy Transporter", false);
		}

		/// <summary>
		/// Buys the next paid person from a tiered list. The number of people already obtained
		/// picks the tier. For example, with 2 already obtained, PaidPersonDataList[2] sets the
		/// refugee and the cost. The count must stay below the list's length for the indexing to
		/// succeed.
		/// </summary>
		public void PurchasePerson(string itemName, PaymentContent paymentContent, bool isTutorial = false)
		{
			PaidPersonListData personListData = staticData.GetFirstDataComponent<PaidPersonListData>(itemName);
			int paidPersonCount = GetPaidPersonCount(personListData);
			PaidPersonData personData = personListData.PaidPersonDataList[paidPersonCount];
			CurrencyAmount purchaseCost = personData.Cost;

			System.Action PreOnSuccess = delegate ()
			{
				// The server is told about the purchase first. The refugee is then added locally
				// without waiting for any reply.
				BuyPersonCommand purchaseNetworkCommand = new BuyPersonCommand(personData.RefugeeDataName);
				purchaseNetworkCommand.Send();

				// Below the refugee cap, the new refugee is accepted but not placed in a station.
				// At or above the cap, the code places it in any station instead.
				if (userDataModel.Refugees.Count < userRefugeeManager.GetRefugeeMax(userDataModel))
				{
					userRefugeeManager.AcceptRefugeeNotInStation(userDataModel, personData.RefugeeDataName);
				}
				else
				{
					userRefugeeManager.AddRefugeeInAnyStation(userDataModel, personData.RefugeeDataName);
				}

				string refugeeName = userRefugeeManager.GetRefugeeNameForRefugee(personData.RefugeeDataName);
				if (OnProductPurchased != null)
					OnProductPurchased(refugeeName);

				TrackingEventListener.Instance.PushForResourceStatus(userDataModel, purchaseCost.Currency, purchaseCost.Amount, "Buy In Shop");
				GoogleAnalyticsManager.Instance.PushForResourceStatus(userDataModel, purchaseCost.Currency, purchaseCost.Amount, "Buy In Shop");

				// Tutorial purchases are tracked under a fixed "Tutorial" label. All others use
				// the refugee's ability category, which needs the RefugeeData lookup.
				if (isTutorial)
				{
					TrackingEventListener.Instance.PushForDiamondSpent(userDataModel, purchaseCost.Amount, "People - {0}", "Tutorial");
					GoogleAnalyticsManager.Instance.PushForDiamondSpent(userDataModel, purchaseCost.Amount, "People - {0}", "Tutorial");
				}
				else
				{
					RefugeeData refugeeData = userRefugeeManager.GetRefugeeData(personData.RefugeeDataName);
					TrackingEventListener.Instance.PushForDiamondSpent(userDataModel, purchaseCost.Amount, "People - {0}", refugeeData.AbilityCategory.ToString());
					GoogleAnalyticsManager.Instance.PushForDiamondSpent(userDataModel, purchaseCost.Amount, "People - {0}", refugeeData.AbilityCategory.ToString());
				}
			};

			paymentContent.InitializeData(userDataModel, purchaseCost);
			paymentContent.OnPreSucessCallback = PreOnSuccess;

			paymentContent.StartPayment();
		}

		/// <summary>
		/// Returns how many people of a paid list the player already has. PurchasePerson uses it as
		/// the index of the next tier, and GetPaidPeopleItem compares it with MaxPersonCount.
		/// </summary>
		public int GetPaidPersonCount(PaidPersonListData paidPersonListData)
		{
			//Special case for workshop and quarantine - since we only show max count available, not unique ones
			int paidPersonCount = 0;
			// Quarantine and workshop lists count the refugees owned plus those waiting in that
			// category. For example, 2 owned and 1 waiting gives 3.
			if (paidPersonListData.PersonAbilityCategory == PeopleAbilityCategory.Quarantine ||
				paidPersonListData.PersonAbilityCategory == PeopleAbilityCategory.Workshop)
			{
				paidPersonCount = userRefugeeManager.GetRefugeeCount(userDataModel, paidPersonListData.PersonAbilityCategory);
				paidPersonCount += userRefugeeManager.GetTotalWaitingRefugees(userDataModel, paidPersonListData.PersonAbilityCategory);
			}
			else
			{
				// Every other list counts how many of its specific refugee entries the player
				// already has. A list of 4 with 2 owned gives 2.
				for (int i = 0; i < paidPersonListData.PaidPersonDataList.Count; i++)
				{
					if (userRefugeeManager.HasRefugee(userDataModel, paidPersonListData.PaidPersonDataList[i].RefugeeDataName))
					{
						paidPersonCount++;
					}
				}
			}

			return paidPersonCount;
		}

		/// <summary>
		/// Buys a refugee pack. The cost comes from paymentContent.Cost, which this method does not
		/// set, so the caller must prepare the payment content beforehand.
		/// </summary>
		public void PurchaseRefugeePack(string itemName, PaymentContent paymentContent,
			System.Action<List<string>> onRefugeeListReceived, System.Action<string> onFailedPurchasing)
		{
			CurrencyAmount purchaseCost = paymentContent.Cost;

			// The internal handler is combined with the caller's handler. It is subscribed first,
			// so it runs first: refugees are added to the user data before the caller sees the
			// list. Failures are handled the same way, with logging first.
			System.Action<List<string>> succeededPurchasing = OnRefugeePackListReceived;
			succeededPurchasing += onRefugeeListReceived;

			System.Action<string> failedPurchasing = OnRefugeePackFailed;
			failedPurchasing += onFailedPurchasing;

			System.Action OnPreSuccess = delegate ()
			{
				// The pack contents come from the server. The refugees are added only when the
				// reply arrives through succeededPurchasing, not in this callback.
				BuyRefugeePackCommand purchaseNetworkCommand = new BuyRefugeePackCommand(itemName, succeededPurchasing, failedPurchasing);
				purchaseNetworkCommand.Send();

				// This fires right after the command is sent, before the server has returned the
				// pack's refugees.
				if (OnProductPurchased != null)
					OnProductPurchased(itemName);

				TrackingEventListener.Instance.PushForResourceStatus(userDataModel, purchaseCost.Currency, purchaseCost.Amount, "Buy In Shop");
				TrackingEventListener.Instance.PushForDiamondSpent(userDataModel, purchaseCost.Amount, "People - {0}", itemName);
				TrackingEventListener.Instance.PushForNumberOfRefugeePackagePurchased(userDataModel, itemName);

				GoogleAnalyticsManager.Instance.PushForResourceStatus(userDataModel, purchaseCost.Currency, purchaseCost.Amount, "Buy In Shop");
				GoogleAnalyticsManager.Instance.PushForDiamondSpent(userDataModel, purchaseCost.Amount, "People - {0}", itemName);
				GoogleAnalyticsManager.Instance.PushForNumberOfRefugeePackagePurchased(userDataModel, itemName);
			};

			paymentContent.OnPreSucessCallback = OnPreSuccess;

			paymentContent.StartPayment();
		}

		/// <summary>
		/// Places each refugee id the server returned into any station. An empty list adds nothing.
		/// </summary>
		private void OnRefugeePackListReceived(List<string> refugeeIDs)
		{
			for (int i = 0; i < refugeeIDs.Count; ++i)
			{
				userRefugeeManager.AddRefugeeInAnyStation(userDataModel, refugeeIDs[i]);
			}
		}

		private void OnRefugeePackFailed(string itemName)
		{
			logger.LogError("Refugee pack generation failed: " + itemName);
		}

		/// <summary>
		/// Buys a shield with its CostData. The method builds its own PaymentContent instead of
		/// taking one from the caller. onPurchased is optional and is null-checked.
		/// </summary>
		public void PurchaseShield(string itemName, System.Action onPurchased = null)
		{
			CurrencyAmount purchaseCost = new CurrencyAmount(staticData.GetFirstDataComponent<CostData>(itemName));
			PaidShieldData shieldData = staticData.GetFirstDataComponent<PaidShieldData>(itemName);

			System.Action OnPurchaseCompleted = delegate ()
			{
				BuyShieldCommand purchaseNetworkCommand = new BuyShieldCommand(itemName);
				purchaseNetworkCommand.Send();

				// The shield lasts ShieldTimeHours from static data, converted to a TimeSpan. For
				// example, 24 gives one day.
				userDataManager.SetShield(userDataModel, System.TimeSpan.FromHours(shieldData.ShieldTimeHours));

				if (onPurchased != null)
					onPurchased();
				if (OnProductPurchased != null)
					OnProductPurchased(itemName);

				TrackingEventListener.Instance.PushForResourceStatus(userDataModel, purchaseCost.Currency, purchaseCost.Amount, "Buy In Shop");
				TrackingEventListener.Instance.PushForDiamondSpent(userDataModel, "Shield", purchaseCost.Amount);

				GoogleAnalyticsManager.Instance.PushForResourceStatus(userDataModel, purchaseCost.Currency, purchaseCost.Amount, "Buy In Shop");
				GoogleAnalyticsManager.Instance.PushForDiamondSpent(userDataModel, "Shield", purchaseCost.Amount);
			};

			PaymentContent paymentContent = new PaymentContent(userDataModel, purchaseCost, OnPurchaseCompleted);
			paymentContent.StartPayment();
		}

		/// <summary>
		/// Buys resources worth a percentage of storage, capped at the free space left. For
		/// example, with a max of 1000 and 25 percent, 250 are wanted. If 900 are already held,
		/// only 100 fit, so 100 are bought. The diamond cost is the exchange cost of that capped
		/// amount.
		/// </summary>
		public void PurchaseResources(string itemName, System.Action onPurchased)
		{
			PaidResourcesData resourcesData = staticData.GetFirstDataComponent<PaidResourcesData>(itemName);

			int currencyMax = currencyManager.GetCurrencyMax(userDataModel, resourcesData.ResourceType);

			int amountBought = (int)(currencyMax * resourcesData.PercentageOfStorage / 100.0);
			int currencyMaxPush = currencyMax - currencyManager.GetCurrencyAmount(userDataModel, resourcesData.ResourceType);
			// Because of this cap, a full storage gives an amount of 0, which is still passed to
			// the exchange cost and the payment.
			amountBought = System.Math.Min(amountBought, currencyMaxPush);

			// The cost is priced in hard currency from the exchange rate, not from a CostData
			// component.
			CurrencyAmount purchaseCost = currencyManager.GetHardCurrencyExchangeCost(new CurrencyAmount(resourcesData.ResourceType, amountBought));

			System.Action OnPurchaseCompleted = delegate ()
			{
				BuyResourcesCommand buyResourcesCommand = new BuyResourcesCommand(itemName);
				buyResourcesCommand.Send();

				// The amount computed before payment is what gets credited. It is not recomputed,
				// even if storage changes while the payment runs.
				currencyManager.Receive(userDataModel, resourcesData.ResourceType, amountBought);

				// onPurchased is invoked without a null check, so callers must always pass a
				// callback.
				onPurchased();
				if (OnProductPurchased != null)
					OnProductPurchased(itemName);

				TrackingEventListener.Instance.PushForResourceStatus(userDataModel, resourcesData.ResourceType, amountBought, "Buy In Shop", true);
				TrackingEventListener.Instance.PushForResourceStatus(userDataModel, purchaseCost.Currency, purchaseCost.Amount, "Buy In Shop");
				TrackingEventListener.Instance.PushForResourceSpent(userDataModel, resourcesData.ResourceType, amountBought, "Store", true);
				TrackingEventListener.Instance.PushForDiamondSpent(userDataModel, purchaseCost.Amount, "Resource - {0}", resourcesData.ResourceType.ToString());

				GoogleAnalyticsManager.Instance.PushForResourceStatus(userDataModel, resourcesData.ResourceType, amountBought, "Buy In Shop", true);
				GoogleAnalyticsManager.Instance.PushForResourceStatus(userDataModel, purchaseCost.Currency, purchaseCost.Amount, "Buy In Shop");
				GoogleAnalyticsManager.Instance.PushForResourceSpent(userDataModel, resourcesData.ResourceType, amountBought, "Store", true);
				GoogleAnalyticsManager.Instance.PushForDiamondSpent(userDataModel, purchaseCost.Amount, "Resource - {0}", resourcesData.ResourceType.ToString());
			};

			// Payment goes straight through CurrencyManager.PayCost, not a PaymentContent.
			// OnPurchaseCompleted runs once the cost has been paid.
			currencyManager.PayCost(userDataModel, purchaseCost, OnPurchaseCompleted);
		}

		/// <summary>
		/// Starts a real-money diamond purchase through IAPManager. The result arrives later in
		/// OnIapPurchaseSuccessful or OnIapPurchaseNotCompleted, which report to onPurchaseFinished
		/// and clear the in-progress state.
		/// </summary>
		public void PurchaseHardCurrency(string itemName, System.Action<bool> onPurchaseFinished)
		{
			if (iapPurchaseInProgress)
				return;

			// The flag and the fields are set before the data check. A missing product then goes
			// through the normal failure handler, which invokes the callback with false and clears
			// the flag.
			iapPurchaseInProgress = true;
			currentIapPurchaseItemName = itemName;
			// The callback is added with +=, but the field is cleared after each result, so
			// normally only one callback is pending.
			OnCurrentIapPurchaseComplete += onPurchaseFinished;

			PaidHardCurrencyData hardcurrencyData = staticData.GetFirstDataComponent<PaidHardCurrencyData>(itemName);
			if (hardcurrencyData == null || string.IsNullOrEmpty(hardcurrencyData.ProductId))
			{
				OnIapPurchaseNotCompleted("No product data for entity " + itemName);
				return;
			}

			string productId = hardcurrencyData.ProductId;

			IAPManager.Instance.PurchaseItem(productId, OnIapPurchaseSuccessful, OnIapPurchaseNotCompleted);

			// Checkout is tracked right after the store purchase is requested. This happens
			// whatever the outcome, using the store's currency code and the catalogue dollar
			// price.
			TrackingEventListener.Instance.PushForCheckoutInitiated(itemName, productId, IAPManager.Instance.GetCurrencyCode(), hardcurrencyData.DollarPriceOfHardCurrency);
			GoogleAnalyticsManager.Instance.PushForCheckoutInitiated(itemName, productId, IAPManager.Instance.GetCurrencyCode(), hardcurrencyData.DollarPriceOfHardCurrency);
		}

		/// <summary>
		/// Claims the one-time reward for liking the social page. A loading indicator stays visible
		/// until OnFacebookLikeResponse hides it. The caller's onResult is handed to the command
		/// together with the internal handler.
		/// </summary>
		public void ReceiveFacebookLikeReward(PaidEventData facebookLikeData, System.Action<PaidEventData, bool, int> onResult)
		{
			GlobalManager.Instance.GetLoadingIndicator().Show();

			FacebookLikeCommand command = new FacebookLikeCommand(facebookLikeData, OnFacebookLikeResponse, onResult);
			command.Send();
		}

		/// <summary>
		/// On success, the reward is marked as claimed, so GetPaidEventItem disables the item.
		/// PaidEventData.Amount diamonds are granted. On failure nothing changes except that the
		/// indicator is hidden.
		/// </summary>
		private void OnFacebookLikeResponse(PaidEventData facebookLikeData, bool result, int errorType)
		{
			GlobalManager.Instance.GetLoadingIndicator().Hide();

			if (result)
			{
				userDataModel.FacebookLike = true;

				currencyManager.Receive(userDataModel, Currency.Diamond, facebookLikeData.Amount);
			}
		}

		/// <summary>
		/// Handles a store-confirmed real-money purchase. The diamond amount and first-purchase
		/// status are computed now, from HasMadeCashPurchase before this purchase. The diamonds
		/// themselves are granted only after the server verifies the receipt.
		/// </summary>
		private void OnIapPurchaseSuccessful(string receipt, string productId, string transactionId)
		{
			logger.Log("IAP purchase completed");
			string iapItemName = currentIapPurchaseItemName;
			bool isFirstIAP = IsFirstIAP(staticData, userDataModel.HasMadeCashPurchase);
			// If the first-purchase bonus applies, this already includes it. For example, 500
			// diamonds with a multiplier of 2 gives 1000.
			int iapHardCurrencyAmount = GetHardCurrencyAmountForIAP(staticData, userDataModel.HasMadeCashPurchase, iapItemName);

			PaidHardCurrencyData paidHardCurrencyData = staticData.GetFirstDataComponent<PaidHardCurrencyData>(iapItemName);
			System.Action iapPurchaseTracking = IapPurchaseTracking(iapItemName, productId, receipt, paidHardCurrencyData, isFirstIAP);
			System.Action onPurchaseVerified = delegate ()
			{
				currencyManager.Receive(userDataModel, Currency.Diamond, iapHardCurrencyAmount);

				// Set only after verification, so the bonus stays available if verification never
				// calls back.
				if (!userDataModel.HasMadeCashPurchase)
					userDataModel.HasMadeCashPurchase = true;

				iapPurchaseTracking();
			};
			VerifyInAppPurchaseCommand verifyInAppPurchase = new VerifyInAppPurchaseCommand(iapItemName, receipt, onPurchaseVerified);
			verifyInAppPurchase.Send();

			// The item name is cleared right after the verification command is sent. The
			// verification closure uses its own copy in iapItemName.
			currentIapPurchaseItemName = null;

			if (OnCurrentIapPurchaseComplete != null)
			{
				// The caller hears true as soon as the store reports success, before server
				// verification has credited any diamonds.
				OnCurrentIapPurchaseComplete(true);

				iapPurchaseInProgress = false;
				OnCurrentIapPurchaseComplete = null;
			}

			if (OnProductPurchased != null)
				OnProductPurchased(productId);
		}

		/// <summary>
		/// Handles a store failure or missing product data. It logs a warning, reports false to the
		/// pending caller and clears the in-progress state so a new purchase can start.
		/// </summary>
		private void OnIapPurchaseNotCompleted(string errorMessage)
		{
			logger.LogWarning("IAP purchase was not completed. Error: " + errorMessage);
			currentIapPurchaseItemName = null;

			if (OnCurrentIapPurchaseComplete != null)
			{
				OnCurrentIapPurchaseComplete(false);
				iapPurchaseInProgress = false;
				OnCurrentIapPurchaseComplete = null;
			}
		}

		/// <summary>
		/// Builds the tracking action for a verified purchase, to run after the diamonds are
		/// granted. The price is sent with the fixed code "USD". The diamond amount is the
		/// catalogue HardCurrencyAmount, not the bonus-adjusted amount.
		/// </summary>
		private System.Action IapPurchaseTracking(string itemName, string productId, string receipt, PaidHardCurrencyData hardcurrencyData, bool isFirstIAP)
		{
			return () =>
			{
				TrackingEventListener.Instance.PushForPurchase(userDataModel, itemName, productId, hardcurrencyData.DollarPriceOfHardCurrency, "USD", receipt, isFirstIAP);
				TrackingEventListener.Instance.PushForResourceSpent(userDataModel, Currency.Diamond, hardcurrencyData.HardCurrencyAmount, "Store", true);
				TrackingEventListener.Instance.PushForResourceStatus(userDataModel, Currency.Diamond, hardcurrencyData.HardCurrencyAmount, "Buy In Shop", true);

				GoogleAnalyticsManager.Instance.PushForPurchase(userDataModel, itemName, productId, hardcurrencyData.DollarPriceOfHardCurrency, "USD", receipt, isFirstIAP);
				GoogleAnalyticsManager.Instance.PushForResourceSpent(userDataModel, Currency.Diamond, hardcurrencyData.HardCurrencyAmount, "Store", true);
				GoogleAnalyticsManager.Instance.PushForResourceStatus(userDataModel, Currency.Diamond, hardcurrencyData.HardCurrencyAmount, "Buy In Shop", true);
			};
		}

		/// <summary>
		/// Flat list of every store item, in this order: buildings, cargo trucks, people, shields,
		/// resources. Entries without StoreData or a cost are dropped by the builders that use
		/// CreateStoreItems.
		/// </summary>
		public List<StoreItem> GetAllStoreItems()
		{
			List<StoreItem> fullStoreItemList = new List<StoreItem>();
			fullStoreItemList.AddRange(GetAllBuildingStoreItems());
			fullStoreItemList.AddRange(GetAllCargoTruckStoreItems());
			fullStoreItemList.AddRange(GetPaidPeopleItems());
			fullStoreItemList.AddRange(GetPaidShieldItems());
			fullStoreItemList.AddRange(GetPaidResourceItems());
			return fullStoreItemList;
		}

		/// <summary>
		/// Builds the building items. For each one that is not editor-only, it then appends every
		/// higher level of that building as an extra editor-only item.
		/// </summary>
		private List<StoreItem> GetAllBuildingStoreItems()
		{
			List<StructureData> buildingEntities = staticData.GetAllDataComponents<StructureData>();
			List<StoreItem> storeItems = CreateStoreItems(buildingEntities);
			for (int i = 0; i < storeItems.Count; ++i)
			{
				storeItems[i].ItemType = StoreItem.StoreItemType.Building;
				if (!storeItems[i].EditorModeOnly)
					storeItems[i].Requirement = lockManager.GetBuildingRequireStructure(userDataModel, storeItems[i].EntityName);
				// Editor-only items are always marked buildable. All others depend on
				// LockManager.CanBuildBuilding.
				storeItems[i].RequirementMetAndNotBuilt = storeItems[i].EditorModeOnly || lockManager.CanBuildBuilding(userDataModel, storeItems[i].EntityName);

				//only on the editor: find all next levels of buildings
				if (!storeItems[i].EditorModeOnly)
				{
					string currentBuildingName = storeItems[i].EntityName;
					// Walks the upgrade chain one level at a time. It stops when there is no next
					// level or when the next name equals the current one. For example, A to B to C
					// then null appends B and C. The appended items are editor-only, so when the
					// loop reaches them they are not expanded again.
					while (currentBuildingName != null)
					{
						string prevBuildingName = currentBuildingName;
						currentBuildingName = lockManager.GetNextLevelEntityName(currentBuildingName);
						if (prevBuildingName == currentBuildingName || currentBuildingName == null)
							break;
						StoreItem buildingItem = new StoreItem(currentBuildingName, storeItems[i]);
						buildingItem.EditorModeOnly = true;
						buildingItem.RequirementMetAndNotBuilt = true;
						buildingItem.Requirement = lockManager.GetBuildingRequireStructure(userDataModel, currentBuildingName);
						// Adding to storeItems while looping over it is deliberate: the loop bound
						// reads Count on each pass, so the appended levels are visited and get
						// their item type set.
						storeItems.Add(buildingItem);
					}
				}
			}
			return storeItems;
		}

		/// <summary>
		/// Same as the building builder, but with the cargo-truck lock checks and without level
		/// expansion.
		/// </summary>
		private List<StoreItem> GetAllCargoTruckStoreItems()
		{
			List<CargoTruckData> cargoTruckEntities = staticData.GetAllDataComponents<CargoTruckData>();

			List<StoreItem> storeItems = CreateStoreItems(cargoTruckEntities);
			for (int i = 0; i < storeItems.Count; ++i)
			{

				storeItems[i].ItemType = StoreItem.StoreItemType.CargoTruck;
				if (!storeItems[i].EditorModeOnly)
					storeItems[i].Requirement = lockManager.GetCargoTruckRequireStructure(userDataModel, storeItems[i].EntityName);
				storeItems[i].RequirementMetAndNotBuilt = storeItems[i].EditorModeOnly || lockManager.CanBuildCargoTruck(userDataModel, storeItems[i].EntityName);
			}
			return storeItems;
		}

		/// <summary>
		/// Creates one Person item per tier of every paid-person list. All are marked available,
		/// and none are checked against ownership.
		/// </summary>
		private List<StoreItem> GetPaidPeopleItems()
		{
			List<PaidPersonListData> allPaidEntitiesList = staticData.GetAllDataComponents<PaidPersonListData>();
			List<StoreItem> allPaidEntities = new List<StoreItem>(allPaidEntitiesList.Count);
			for (int i = 0; i < allPaidEntitiesList.Count; i++)
			{
				PaidPersonListData personList = allPaidEntitiesList[i];
				for (int j = 0; j < personList.PaidPersonDataList.Count; j++)
				{
					StoreData storeData = staticData.GetFirstDataComponent<StoreData>(personList.EntityName);
					// Each tier gets a distinct entity name: the list's name with the tier index
					// appended. Each tier keeps its own cost.
					StoreItem storeItem = new StoreItem(storeData, personList.EntityName + j, personList.PaidPersonDataList[j].Cost);
					storeItem.ItemType = StoreItem.StoreItemType.Person;
					storeItem.RequirementMetAndNotBuilt = true;
					allPaidEntities.Add(storeItem);
				}
			}
			return allPaidEntities;
		}

		/// <summary>
		/// Shield items are available only if LockManager allows the user action for that entity.
		/// </summary>
		private List<StoreItem> GetPaidShieldItems()
		{
			List<PaidShieldData> shieldEntities = staticData.GetAllDataComponents<PaidShieldData>();
			List<StoreItem> storeItems = CreateStoreItems(shieldEntities);
			for (int i = 0; i < storeItems.Count; ++i)
			{
				storeItems[i].ItemType = StoreItem.StoreItemType.Shield;
				storeItems[i].RequirementMetAndNotBuilt = lockManager.CanExecuteUserActionForEntity(userDataModel, storeItems[i].EntityName);
			}
			return storeItems;
		}

		/// <summary>
		/// Builds resource items priced from the current storage. Entities without StoreData are
		/// skipped.
		/// </summary>
		private List<StoreItem> GetPaidResourceItems()
		{
			List<PaidResourcesData> paidResourceEntities = staticData.GetAllDataComponents<PaidResourcesData>();
			List<StoreItem> storeItems = new List<StoreItem>();
			for (int i = 0; i < paidResourceEntities.Count; i++)
			{
				StoreData colItemData = staticData.GetFirstDataComponent<StoreData>(paidResourceEntities[i].EntityName);
				if (colItemData == null)
				{
					continue;
				}

				int currencyMax = currencyManager.GetCurrencyMax(userDataModel, paidResourceEntities[i].ResourceType);

				int amountBought = (int)(currencyMax * paidResourceEntities[i].PercentageOfStorage / 100.0);
				int currencyMaxPush = currencyMax - currencyManager.GetCurrencyAmount(userDataModel, paidResourceEntities[i].ResourceType);
				// Exactly 100 percent means "fill to max". The amount then becomes the free space.
				// For example, with max 1000 and 700 held, it becomes 300.
				bool pushAll = paidResourceEntities[i].PercentageOfStorage == 100.0f;
				if (pushAll)
					amountBought = currencyMaxPush;

				CurrencyAmount purchaseCost = currencyManager.GetHardCurrencyExchangeCost(new CurrencyAmount(paidResourceEntities[i].ResourceType, amountBought));

				StoreItem storeItem = new StoreItem(colItemData, purchaseCost);
				// Available only if something would be bought. For partial packs, the free space
				// must also be strictly greater than the pack size. For example, a 250 pack with
				// 250 free is not available here.
				bool isMetRequirement = amountBought > 0 && (pushAll || currencyMaxPush > amountBought);
				storeItem.ItemType = StoreItem.StoreItemType.Resources;
				storeItem.RequirementMetAndNotBuilt = isMetRequirement && lockManager.CanExecuteUserActionForEntity(userDataModel, paidResourceEntities[i].EntityName);
				storeItems.Add(storeItem);
			}
			return storeItems;
		}

		/// <summary>
		/// Converts static-data entities into store items, dropping any entity that CreateStoreItem
		/// cannot price.
		/// </summary>
		private List<StoreItem> CreateStoreItems<T>(List<T> entities) where T : StaticDataComponent
		{
			List<StoreItem> storeItems = new List<StoreItem>();
			for (int i = 0; i < entities.Count; i++)
			{
				StoreItem storeItem = CreateStoreItem(entities[i]);
				if (storeItem == null)
				{
					continue;
				}
				storeItems.Add(storeItem);
			}
			return storeItems;
		}

		/// <summary>
		/// Makes a store item for an entity. It needs StoreData, then a cost: a fixed CostData if
		/// present, otherwise the CostByHqLevelData entry for the current HQ level. It returns null
		/// when either is missing.
		/// </summary>
		private StoreItem CreateStoreItem<T>(T entity) where T : StaticDataComponent
		{
			StoreData storeData = staticData.GetFirstDataComponent<StoreData>(entity.EntityName);
			if (storeData == null)
			{
				return null;
			}
			CostData costData = staticData.GetFirstDataComponent<CostData>(entity.EntityName);
			if (costData != null)
			{
				return new StoreItem(storeData, costData);
			}
			else
			{
				CostByHqLevelData costByHqLevelData = staticData.GetFirstDataComponent<CostByHqLevelData>(entity.EntityName);
				if (costByHqLevelData != null)
				{
					int hqLevel = DataUtil.GetHqLevel(userDataModel);
					// HQ levels start at 1, so the amount index is level minus one. At HQ level 3,
					// AmountByHqLevel[2] is used.
					CurrencyAmount cost = new CurrencyAmount(costByHqLevelData.CostType, costByHqLevelData.AmountByHqLevel[hqLevel - 1]);
					return new StoreItem(storeData, cost);
				}
			}
			return null;
		}

		// Used by the UI; the items are split into a list per category.
		public Dictionary<StoreData.StoreCategory, List<StoreItem>> GetAllStoreItems(List<StoreData> storeDataList, bool ignoreEditorItem = true)
		{
			// Every category in the enum is added up front. The UI then gets an empty list, not a
			// missing key, for categories with no items, and the Add below always finds its key.
			StoreData.StoreCategory[] categories = (StoreData.StoreCategory[])System.Enum.GetValues(typeof(StoreData.StoreCategory));
			Dictionary<StoreData.StoreCategory, List<StoreItem>> storeCategoryList = new Dictionary<StoreData.StoreCategory, List<StoreItem>>();

			for (int i = 0; i < categories.Length; i++)
			{
				storeCategoryList.Add(categories[i], new List<StoreItem>());
			}

			for (int storeDataListLength = storeDataList.Count, i = 0; i < storeDataListLength; i++)
			{
				StoreData storeData = storeDataList[i];

				StoreItem item = null;

				// Editor-only entries are skipped by default. Passing false keeps them.
				if (ignoreEditorItem && storeData.EditorModeOnly)
				{
					continue;
				}

				switch (storeData.Category)
				{
					case StoreData.StoreCategory.Buildings:
					case StoreData.StoreCategory.Defence:
					case StoreData.StoreCategory.Attack:
					// Buildings, Defence and Attack hold both kinds of structure. Entries with
					// StructureData become buildings, and everything else is treated as a cargo
					// truck.
					StructureData structureData = staticData.GetFirstDataComponent<StructureData>(storeData.EntityName);
					if (structureData != null)
					{
						item = GetBuildingStoreItem(storeData);
					}
					else
					{
						item = GetCargoTruckStoreItem(storeData);
					}
					break;
					case StoreData.StoreCategory.People:
					// People entries with a paid-person list become person items. Entries without
					// one are treated as refugee packs.
					PaidPersonListData personListData = staticData.GetFirstDataComponent<PaidPersonListData>(storeData.EntityName);
					if (personListData != null)
					{
						item = GetPaidPeopleItem(personListData, storeData);
					}
					else
					{
						item = GetPaidRefugeePackItem(storeData);
					}
					break;
					case StoreData.StoreCategory.Treasure:
					// Treasure entries are tried in this order: resource pack, then event, then
					// real-money diamonds as the fallback.
					PaidResourcesData resourceEntity = staticData.GetFirstDataComponent<PaidResourcesData>(storeData.EntityName);
					if (resourceEntity != null)
					{
						item = GetPaidResourceItem(resourceEntity, storeData);
					}
					else
					{
						PaidEventData eventEntity = staticData.GetFirstDataComponent<PaidEventData>(storeData.EntityName);
						if (eventEntity != null)
						{
							item = GetPaidEventItem(eventEntity, storeData);
						}
						else
						{
							item = GetPaidHardCurrencyItem(storeData);
						}
					}
					break;
					case StoreData.StoreCategory.Shield:
					item = GetPaidShieldItem(storeData);
					break;
				}

				// Entries that could not be built are logged and left out. Categories with no
				// switch case also end up here.
				if (item == null)
				{
					logger.LogError("Fail to make a storeItem : " + storeData.EntityName);
					continue;
				}

				// UIOrder defaults to 0 when no order data exists. The item is filed under its own
				// Category, which may differ from the entry it came from.
				item.UIOrder = DataUtil.GetUIOrderData(staticData, item.EntityName, 0);
				storeCategoryList[item.Category].Add(item);
			}

			return storeCategoryList;
		}

		/// <summary>
		/// Buildable means editor-only, or both unlocked and below the maximum count. For example,
		/// with 2 existing and a max of 2, the building is not buildable.
		/// </summary>
		public StoreItem GetBuildingStoreItem(StoreData storeData)
		{
			StoreItem item = CreateStoreItem(storeData);
			if (item == null)
			{
				return null;
			}

			item.ItemType = StoreItem.StoreItemType.Building;
			item.ExisitingCount = lockManager.GetExistingBuildingCount(userDataModel, item.EntityName);
			item.MaxCount = lockManager.GetMaxAcquirableBuildingCount(userDataModel, item.EntityName);
			item.Requirement = lockManager.GetBuildingRequireStructure(userDataModel, item.EntityName);
			item.RequirementMetAndNotBuilt = item.EditorModeOnly ||
											 (lockManager.CanBuildBuilding(userDataModel, item.EntityName) &&
											  item.ExisitingCount < item.MaxCount);

			return item;
		}

		private StoreItem GetCargoTruckStoreItem(StoreData storeData)
		{

			StoreItem item = CreateStoreItem(storeData);
			if (item == null)
			{
				return null;
			}

			item.ItemType = StoreItem.StoreItemType.CargoTruck;

			item.Requirement = lockManager.GetCargoTruckRequireStructure(userDataModel, item.EntityName);
			item.RequirementMetAndNotBuilt = item.EditorModeOnly || lockManager.CanBuildCargoTruck(userDataModel, item.EntityName);

			// The existing count is the total number of trucks the player owns, whatever the
			// entity. The max comes from the building-count lookup.
			item.ExisitingCount = userDataModel.CargoTrucks.Count;
			item.MaxCount = lockManager.GetMaxAcquirableBuildingCount(userDataModel, item.EntityName);

			return item;
		}

		/// <summary>
		/// Quarantine and workshop items are available while owned plus waiting is below
		/// MaxPersonCount. Other lists are available while at least one of their refugees is not
		/// yet owned.
		/// </summary>
		private StoreItem GetPaidPeopleItem(PaidPersonListData personListData, StoreData storeData)
		{
			StoreItem item = new StoreItem(storeData);
			if (item == null)
			{
				return null;
			}

			//Special case for workshop and quarantine - since we only show max count available, not unique ones
			if (personListData.PersonAbilityCategory == PeopleAbilityCategory.Quarantine ||
				personListData.PersonAbilityCategory == PeopleAbilityCategory.Workshop)
			{
				int paidPersonCount = GetPaidPersonCount(personListData);
				// For example, a max of 3 with a count of 3 makes the item unavailable.
				item.RequirementMetAndNotBuilt = paidPersonCount < personListData.MaxPersonCount;
			}
			else
			{
				// Stops at the first refugee not owned. If all are owned, the flag keeps the value
				// StoreItem starts with.
				for (int i = 0; i < personListData.PaidPersonDataList.Count; i++)
				{
					if (!userRefugeeManager.HasRefugee(userDataModel, personListData.PaidPersonDataList[i].RefugeeDataName))
					{
						item.RequirementMetAndNotBuilt = true;
						break;
					}
				}
			}

			item.ItemType = StoreItem.StoreItemType.Person;

			return item;
		}

		private StoreItem GetPaidRefugeePackItem(StoreData storeData)
		{
			StoreItem item = CreateStoreItem(storeData);
			if (item == null)
			{
				return null;
			}

			item.ItemType = StoreItem.StoreItemType.RefugeePack;
			// Refugee packs are always offered.
			item.RequirementMetAndNotBuilt = true;
			return item;
		}

		private StoreItem GetPaidShieldItem(StoreData storeData)
		{
			StoreItem item = CreateStoreItem(storeData);
			if (item == null)
			{
				return null;
			}

			item.ItemType = StoreItem.StoreItemType.Shield;
			item.RequirementMetAndNotBuilt = lockManager.CanExecuteUserActionForEntity(userDataModel, item.EntityName);
			return item;
		}

		/// <summary>
		/// Prices the resource pack the same way as GetPaidResourceItems. The difference is that
		/// the free space may equal the pack size: a 250 pack with 250 free counts as available
		/// here.
		/// </summary>
		private StoreItem GetPaidResourceItem(PaidResourcesData paidResourceData, StoreData storeData)
		{
			int currencyMax = currencyManager.GetCurrencyMax(userDataModel, paidResourceData.ResourceType);

			int amountBought = (int)(currencyMax * paidResourceData.PercentageOfStorage / 100.0);
			int currencyMaxPush = currencyMax - currencyManager.GetCurrencyAmount(userDataModel, paidResourceData.ResourceType);
			bool pushAll = paidResourceData.PercentageOfStorage == 100.0f;
			if (pushAll)
				amountBought = currencyMaxPush;

			CurrencyAmount purchaseCost = currencyManager.GetHardCurrencyExchangeCost(new CurrencyAmount(paidResourceData.ResourceType, amountBought));

			StoreItem item = new StoreItem(storeData, purchaseCost);
			bool isMetRequirement = (amountBought > 0) && (pushAll || (currencyMaxPush >= amountBought));
			bool isActionCheckMet = lockManager.CanExecuteUserActionForEntity(userDataModel, paidResourceData.EntityName);
			item.ItemType = StoreItem.StoreItemType.Resources;
			item.RequirementMetAndNotBuilt = isMetRequirement && isActionCheckMet;
			return item;
		}

		/// <summary>
		/// Real-money diamond items are always available. They show the catalogue dollar price, and
		/// their payment goes through PurchaseHardCurrency, not a PaymentContent.
		/// </summary>
		private StoreItem GetPaidHardCurrencyItem(StoreData storeData)
		{
			PaidHardCurrencyData paidHardCurrencyData = staticData.GetFirstDataComponent<PaidHardCurrencyData>(storeData.EntityName);

			StoreItem item = new StoreItem(storeData)
			{
				ItemType = StoreItem.StoreItemType.HardCurrency,
				ItemRealPrice = paidHardCurrencyData.DollarPriceOfHardCurrency,
				RequirementMetAndNotBuilt = true
			};
			return item;
		}

		/// <summary>
		/// Events are available by default. Only the page-like reward is disabled, once the user
		/// has already claimed it.
		/// </summary>
		private StoreItem GetPaidEventItem(PaidEventData paidEventData, StoreData storeData)
		{
			StoreItem item = new StoreItem(storeData);

			item.ItemType = StoreItem.StoreItemType.Event;
			item.EventType = paidEventData.Type;

			item.RequirementMetAndNotBuilt = true;

			if (paidEventData.Type == PaidEventData.EventType.FacebookLike)
			{
				item.RequirementMetAndNotBuilt = !userDataModel.FacebookLike;
			}

			return item;
		}

		/// <summary>
		/// Builds the categorized store for the UI from the cached StoreData list, leaving out
		/// editor-only entries.
		/// </summary>
		public Dictionary<StoreData.StoreCategory, List<StoreItem>> RequestStoreList()
		{
			if (storeDataList == null)
				storeDataList = staticData.GetAllDataComponents<StoreData>();

			Dictionary<StoreData.StoreCategory, List<StoreItem>> storeCategoryList = GetAllStoreItems(storeDataList);

			return storeCategoryList;
		}

		/// <summary>
		/// Sorts each category in place, ascending by UIOrder. List.Sort is not stable, so items
		/// with equal order can swap positions. A null dictionary is ignored.
		/// </summary>
		public void SortingStoreItems(Dictionary<StoreData.StoreCategory, List<StoreItem>> storeCategoryList)
		{
			if (storeCategoryList != null)
			{
				foreach (KeyValuePair<StoreData.StoreCategory, List<StoreItem>> kvp in storeCategoryList)
				{
					List<StoreItem> categoryItems = kvp.Value;
					categoryItems.Sort((item1, item2) => { return item1.UIOrder - item2.UIOrder; });
				}
			}
		}

		/// <summary>
		/// Counts the remaining purchases across the given categories: for each available,
		/// non-editor item, MaxCount minus ExisitingCount. For example, max 3 with 1 existing adds
		/// 2. Only Buildings, Defence, Attack and People are counted, and buildings that cost
		/// diamonds are skipped. The dictionary must contain each category that is counted.
		/// </summary>
		public int GetBuildableStrctureCount(Dictionary<StoreData.StoreCategory, List<StoreItem>> storeCategoryList, params StoreData.StoreCategory[] categoryList)
		{
			int buildableStrcutureCount = 0;

			for (int i = 0; i < categoryList.Length; i++)
			{
				if (categoryList[i] == StoreData.StoreCategory.Buildings ||
				    categoryList[i] == StoreData.StoreCategory.Defence ||
				    categoryList[i] == StoreData.StoreCategory.Attack ||
				    categoryList[i] == StoreData.StoreCategory.People)
				{
					List<StoreItem> openItems
						= storeCategoryList[categoryList[i]]
						.FindAll(storeItem => storeItem.RequirementMetAndNotBuilt && !storeItem.EditorModeOnly);

					for (int j = 0; j < openItems.Count; j++)
					{
						if (openItems[j].ItemType == StoreItem.StoreItemType.Building &&
							openItems[j].Cost != null &&
							openItems[j].Cost.Currency == Currency.Diamond)
						{
							continue;
						}

						buildableStrcutureCount += (openItems[j].MaxCount - openItems[j].ExisitingCount);
					}
				}
			}

			return buildableStrcutureCount;
		}

		/// <summary>
		/// Uses the first paid-person list of the category. It returns true when no such list
		/// exists or its max is zero, or when owned plus waiting refugees are below the max. For
		/// example, a max of 5 with 3 owned and 1 waiting gives 4, which is below 5, so the result
		/// is true.
		/// </summary>
		public bool AreAllPeoplePurchased(PeopleAbilityCategory category)
		{
			List<PaidPersonListData> paidPersonDataList = staticData.GetAllDataComponents<PaidPersonListData>();
			PaidPersonListData personListData = null;
			int maxPersonCount = 0;
			for (int i = 0; i < paidPersonDataList.Count; i++)
			{
				if (paidPersonDataList[i].PersonAbilityCategory == category)
				{
					maxPersonCount = paidPersonDataList[i].MaxPersonCount;
					personListData = paidPersonDataList[i];
					break;
				}
			}

			int refugeeCount = 0;
			if (personListData != null)
			{
				refugeeCount = userRefugeeManager.GetRefugeeCount(userDataModel, category);
				refugeeCount += userRefugeeManager.GetTotalWaitingRefugees(userDataModel, category);
			}
			return maxPersonCount == 0 || refugeeCount < maxPersonCount;
		}

		#endregion

		/// <summary>
		/// Returns the diamonds granted for a real-money item. If the bonus constant is on and no
		/// cash purchase has been made, the catalogue amount is multiplied and rounded down. For
		/// example, 333 times 1.5 is 499.5, which gives 499. Without the multiplier constant, 1 is
		/// used.
		/// </summary>
		public static int GetHardCurrencyAmountForIAP(IStaticDataModel staticDataModel, bool hasMadeCashPurchase, string iapItemName)
		{
			bool firstCashPurchaseBonusOn = false;
			DataUtil.TryGetBoolConstantWithName(staticDataModel, FirstCashPurchaseBonusOnDataName, out firstCashPurchaseBonusOn);
			float firstCashPurchaseBonusMultiplier = 1;
			DataUtil.TryGetFloatConstantWithName(staticDataModel, FirstCashPurchaseBonusMultiplierDataName, out firstCashPurchaseBonusMultiplier, 1);

			PaidHardCurrencyData paidHardCurrencyData = staticDataModel.GetFirstDataComponent<PaidHardCurrencyData>(iapItemName);

			var iapHardCurrencyAmount = paidHardCurrencyData.HardCurrencyAmount;
			if (firstCashPurchaseBonusOn && !hasMadeCashPurchase)
			{
				iapHardCurrencyAmount = (int)System.Math.Floor(iapHardCurrencyAmount * firstCashPurchaseBonusMultiplier);
			}

			return iapHardCurrencyAmount;
		}

		/// <summary>
		/// True only when the bonus constant is on and no cash purchase has been made yet. This is
		/// the same condition that applies the bonus in GetHardCurrencyAmountForIAP.
		/// </summary>
		private bool IsFirstIAP(IStaticDataModel staticDataModel, bool hasMadeCashPurchase)
		{
			bool firstCashPurchaseBonusOn = false;
			DataUtil.TryGetBoolConstantWithName(staticDataModel, FirstCashPurchaseBonusOnDataName, out firstCashPurchaseBonusOn);

			return firstCashPurchaseBonusOn && !hasMadeCashPurchase;
		}
	}
}
