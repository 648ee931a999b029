/*
 * Forwards in-app purchase and restore requests to platform code that is plugged in through the
 * public delegates, and relays the platform's results back to callers. PurchaseItem or
 * CheckRestore stores the caller's callbacks in shared fields. The platform side later reports
 * through PurchaseComplete or PurchaseFail, which invoke whichever callbacks were stored last.
 * Currency and price queries pass straight through to their delegates, with a fallback when none
 * is assigned.
 */
using System;

namespace Obbenor.Game.Util
{
    public class IAPManager
    {
        public Action<string> PurchaseAction;
        public Action CheckRestoreAction;
        public Func<string> CurrencyCode;
        public Func<string> CurrencySymbol;
        public Func<string, string> CurrencyPrice;

        public const string DefaultCurrencyCode = "USD";

        /// <summary>
        /// Callbacks for the one request in flight, shared by purchases and restores; a new
        /// PurchaseItem or CheckRestore call replaces them even if the earlier request has not
        /// reported yet.
        /// </summary>
        Action<string, string, string> complete;
        Action<string> fail;

        static IAPManager instance;

        static IOC.Context context { get { return IOC.MainContext.Instance; } } //アクセスのたびにMainContextから取得する
        ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(true); } }

        public IAPManager()
        {

        }

        public static IAPManager Instance
        {
            get
            {
                // Created lazily on first access, so every caller shares one set of delegates and
                // pending callbacks.
                if (instance == null)
                {
                    instance = new IAPManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// Purchase Item.
        /// </summary>
        /// <param name="productId">Product identifier.</param>
        /// <param name="purchaseComplete">Purchase complete.</param>
        /// <param name="purchaseFail">Purchase fail.</param>
        public void PurchaseItem(string productId, Action<string, string, string> purchaseComplete = null, Action<string> purchaseFail = null)
        {
            if (PurchaseAction != null)
            {
                // Callbacks are stored only when a platform handler exists, so the earlier
                // request's callbacks stay in place when this branch is skipped.
                complete = purchaseComplete;
                fail = purchaseFail;

                PurchaseAction(productId);
            }
            else
            {
                // With no PurchaseAction assigned, the failure is reported right away to this
                // call's callback and never reaches the stored fail field.
                if (purchaseFail != null)
                {
                    purchaseFail("IAP not available in editor");
                }

                logger.LogWarning("IAP not available in editor");
            }
        }

        /// <summary>
        /// Check Restore.
        /// </summary>
        /// <param name="restoreComplete">Restore complete.</param>
        /// <param name="restoreFail">Restore fail.</param>
        public void CheckRestore(Action<string, string, string> restoreComplete = null, Action<string> restoreFail = null)
        {
            // Unlike PurchaseItem, the callbacks are replaced before the null check, so they are
            // overwritten even when no restore runs.
            complete = restoreComplete;
            fail = restoreFail;

            if (CheckRestoreAction != null)
            {
                CheckRestoreAction();
            }
            else
            {
                logger.LogWarning("CheckRestoreAction is Null");
            }
        }

        public void PurchaseComplete(string receipt,string productId,string transactionId)
        {
            // An empty or null receipt is not treated as success: only a warning is logged, and
            // neither complete nor fail is called.
            if (!string.IsNullOrEmpty(receipt))
            {
                if (complete != null)
                {
                    complete(receipt, productId,transactionId);
                }
            }
            else
            {
                logger.LogWarning(string.Format("Receipt is Empty or Null"));
            }
        }

        public void PurchaseFail(string error)
        {
            // An empty or null error message is dropped with a warning, so the stored fail
            // callback is not invoked.
            if (!string.IsNullOrEmpty(error))
            {
                if (fail != null)
                {
                    fail(error);
                }
            }
            else
            {
                logger.LogWarning(string.Format("Error Message is Empty or Null"));
            }
        }

        /// <summary>
        /// Gets the currency code.
        /// </summary>
        /// <returns>The currency code.</returns>
        public string GetCurrencyCode()
        {
            if (CurrencyCode != null)
            {
                return CurrencyCode();
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the currency symbol.
        /// </summary>
        /// <returns>The currency symbol.</returns>
        public string GetCurrencySymbol()
        {
            if (CurrencySymbol != null)
            {
                return CurrencySymbol();
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the price.
        /// </summary>
        /// <returns>The price.</returns>
        /// <param name="productId">Product identifier.</param>
        public string GetPrice(string productId)
        {
            if (CurrencyPrice != null)
            {
                return CurrencyPrice(productId);
            }

            // Returns null rather than string.Empty as the currency getters do, so callers must
            // check for null.
            return null;
        }
    }
}
