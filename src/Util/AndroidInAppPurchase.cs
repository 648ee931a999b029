/*
 * Connects the store purchasing library to the game's IAPManager. On Start it registers a fixed
 * list of consumable products and initializes purchasing with itself as the listener. After a
 * successful initialization, it gives the manager a purchase delegate and currency and price
 * lookups, and it keeps the currency code of the first product. Completed and failed purchases
 * reported by the store are passed on to the manager, and each completed purchase is reported back
 * to the store as complete straight away.
 */
using UnityEngine.Purchasing;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;
using Obbenor.Game.UI;
using UnityEngine;

namespace Obbenor.Game.Util
{
    public class AndroidInAppPurchase : MonoBehaviour, IStoreListener
    {
        private IStoreController storeController;
        private IExtensionProvider extensionProvider;
        private string currencyCode = string.Empty;
        private static Context context
        {
            get { return MainContext.Instance; }
        }

        private static IAPManager iapManager
        {
            get { return IAPManager.Instance; }
        }

        private static ILoggerHandler logger
        {
            get { return context.GetInstance<ILoggerHandler>(); }
        }

        /// <summary>
        /// Store product identifiers registered at initialization; all are consumables, so each can
        /// be bought repeatedly.
        /// </summary>
        private ProductDefinition[] products = new ProductDefinition[] {
            new ProductDefinition("com.obbenor.apo.diamonds.160",ProductType.Consumable),
            new ProductDefinition("com.obbenor.apo.diamonds.500",ProductType.Consumable),
            new ProductDefinition("com.obbenor.apo.diamonds.1200",ProductType.Consumable),
            new ProductDefinition("com.obbenor.apo.diamonds.2500",ProductType.Consumable),
            new ProductDefinition("com.obbenor.apo.diamonds.6500",ProductType.Consumable),
            new ProductDefinition("com.obbenor.apo.diamonds.14000",ProductType.Consumable)
        };

        void Start()
        {
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            // Add all products here.
            builder.AddProducts(products);

            // Initialization is asynchronous; the result arrives in OnInitialized or
            // OnInitializeFailed on this object.
            UnityPurchasing.Initialize(this, builder);
        }

        public void OnInitialized(IStoreController storeController, IExtensionProvider extensionProvider)
        {
            // Purchasing has succeeded initializing. Collect our Purchasing references.
            this.storeController = storeController;
            this.extensionProvider = extensionProvider;
            // These hooks are attached only after a successful initialization; before that, the
            // manager has no store to call. The store is set, not added: the manager outlives a
            // reloaded Persistent scene, and a purchase must reach only the current store.
            iapManager.PurchaseAction = storeController.InitiatePurchase;
            iapManager.CurrencyCode += GetCurrencyCode;
            iapManager.CurrencyPrice += GetPrice;

            // This local array hides the field. The currency code comes from the first product
            // only; it stays empty when no products come back.
            Product[] products = storeController.products.all;
            if (products == null || products.Length == 0)
            {
                logger.LogError("AndroidInAppPurchase : No products returned during initialization");
                return;
            }
            else
            {
                currencyCode = products[0].metadata.isoCurrencyCode;
            }
        }


        /// <summary>
        /// Only logs. The IAPManager hooks are not attached in this case, so no purchase can be
        /// started through this object.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
            logger.LogError("AndroidInAppPurchase : Failed to initialize UnityPurchasing");
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            iapManager.PurchaseComplete(e.purchasedProduct.receipt, e.purchasedProduct.definition.storeSpecificId, e.purchasedProduct.transactionID);

            // Returning Complete tells the store the purchase is handled, so it is not held
            // pending; delivery rests on IAPManager.PurchaseComplete.
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason error)
        {
            // Only the failure reason's name reaches the manager; the product is not passed on.
            iapManager.PurchaseFail(error.ToString());
        }

        public string GetCurrencyCode()
        {
            return currencyCode;
        }
        /// <summary>
        /// Returns the store's localized price text for the id, or null when the store has no such
        /// product. It needs a successful initialization, because storeController is set only
        /// there.
        /// </summary>
        public string GetPrice(string productId)
        {
            string localCurrency = null;
            var product = storeController.products.WithID(productId);
            if (product != null)
            {
                localCurrency = product.metadata.localizedPriceString;
            }

            return localCurrency;
        }
    }
}
