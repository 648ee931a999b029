// Stand-in for UnityEngine.Purchasing (Unity IAP): no store is reached. Initialisation works
// (the listener's OnInitialized gets a controller with the configured products); a purchase fails
// (OnPurchaseFailed) unless StandInStore.PurchasesSucceed, the stand-in's own switch for tests, is set.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing {
    // The stand-in's own switch (not Unity's): off, every purchase fails unpaid; on, a purchase
    // succeeds with a receipt.
    public static class StandInStore {
        public static bool PurchasesSucceed;
    }

    public enum ProductType {
        Consumable
    }

    // Initialisation never fails here: no reason is ever given.
    public enum InitializationFailureReason {
    }

    public enum PurchaseProcessingResult {
        Complete
    }

    public enum PurchaseFailureReason {
        PurchasingUnavailable,
        ProductUnavailable
    }

    public class ProductDefinition {
        public ProductDefinition(string id, ProductType type) {
            this.id = id;
            storeSpecificId = id;
            this.type = type;
        }

        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
    }

    public class ProductMetadata {
        // No store answers with prices: the price string stays empty.
        public string localizedPriceString { get; internal set; } = "";
        /// <summary>
        /// Always USD here, whereas Unity reports the store's currency code.
        /// </summary>
        public string isoCurrencyCode { get; internal set; } = "USD";
    }

    public class Product {
        internal Product(ProductDefinition definition) {
            this.definition = definition;
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection {
        internal ProductCollection(Product[] products) {
            all = products;
        }

        public Product[] all { get; }

        public Product WithID(string id) {
            return all.FirstOrDefault(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs {
        internal PurchaseEventArgs(Product purchasedProduct) {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }

    public interface IStoreController {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IExtensionProvider {
    }

    public interface IStoreListener {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason error);
    }

    public interface IPurchasingModule {
    }

    public class StandardPurchasingModule : IPurchasingModule {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance() {
            return instance;
        }
    }

    public class ConfigurationBuilder {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        ConfigurationBuilder() {
        }

        /// <summary>
        /// The modules are ignored here; Unity builds its configuration from them.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProducts(IEnumerable<ProductDefinition> products) {
            this.products.AddRange(products);
            return this;
        }
    }

    public static class UnityPurchasing {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) {
            var controller = new StandInStoreController(listener, builder.products.Select(d => new Product(d)).ToArray());
            // OnInitialized is called at once, inside Initialize, whereas Unity answers later,
            // after the store replies.
            listener.OnInitialized(controller, controller);
        }
    }

    class StandInStoreController : IStoreController, IExtensionProvider {
        readonly IStoreListener listener;

        public StandInStoreController(IStoreListener listener, Product[] products) {
            this.listener = listener;
            this.products = new ProductCollection(products);
        }

        public ProductCollection products { get; }

        /// <summary>
        /// The listener is called at once, inside this call, whereas Unity's store answers later.
        /// </summary>
        public void InitiatePurchase(string productId) {
            Product product = products.WithID(productId);
            if(product == null) {
                listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
                return;
            }
            if(!StandInStore.PurchasesSucceed) {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
                return;
            }
            product.transactionID = Guid.NewGuid().ToString("N");
            product.receipt = "{\"Store\":\"StandInStore\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"\"}";
            listener.ProcessPurchase(new PurchaseEventArgs(product));
        }
    }
}
