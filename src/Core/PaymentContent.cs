/*
 * Runs one purchase against a user's currencies through CurrencyManager and reports the outcome
 * through optional callbacks. StartPayment first requires initialized data and a cost that fits
 * the storage cap. If the user can afford the cost, it is paid directly. A diamond cost that
 * cannot be afforded ends in the insufficient-diamond handling. For other currencies the missing
 * part is priced in hard currency, and the player either confirms an exchange in a popup or it
 * runs immediately. paymentList collects the amounts committed to this payment, and CanAfford
 * subtracts them from the balance.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using UnityEngine.UI;

namespace Obbenor.Game.Core
{
    /// <summary>
    /// Payment 처리를 위한 Cost data를 정리 해 놓는 Data Object
    /// 다른 로직에서도 사용 할 수 있도록, read함수또한 같이 정의
    /// </summary>
    public class PaymentContent
    {
        private const string CostOverMaxStorageDescription = "cost_over_max_storage";
        /// <summary>
        /// Localization key for the alert shown when no hard-currency popup handler or
        /// HomeSiteUiManager is available.
        /// </summary>
        private const string InsufficientDescription = "not_enough_diamonds";

        /// <summary>
        /// Amounts committed to this payment; CanAfford subtracts entries of the same currency from
        /// the user's balance before comparing.
        /// </summary>
        private List<CurrencyAmount> paymentList;
        
        /// <summary>
        /// Snapshot of Cost after the exchanged shortfall was removed, so tracking reports only the
        /// part paid in the original currency.
        /// </summary>
        private CurrencyAmount originalCost;

        #region Pre-mature constructor and property
        /// <summary>
        /// Leaves UserData and Cost null, so InitializeData must run before StartPayment or it
        /// fails with RequireDataSetting.
        /// </summary>
        public PaymentContent()
        {
            paymentList = new List<CurrencyAmount>();
            this.FakePurchase = false;
            this.PurchaseStraightWithoutWarning = false;
            this.PlayerWasAskedToExchangeDiamonds = false;
        }
        /// <summary>
        /// FakePurchase and PurchaseStraightWithoutWarning keep their default false here.
        /// </summary>
        public PaymentContent(UserDataModel userData, CurrencyAmount cost,
                                Action onSuccessCallback = null,
                                Func<PaymentContent,bool> onCheckProcess = null,
                                Action<PaymentErrorType> onFailCallback = null)
        {
            paymentList = new List<CurrencyAmount>();
            this.InitializeData(userData, cost);
            this.OnSucessCallback = onSuccessCallback;
            this.OnCheckProcess = onCheckProcess;
            this.OnFailCallback = onFailCallback;
            this.PlayerWasAskedToExchangeDiamonds = false;
        }
        /// <summary>
        /// Services are looked up from MainContext on every access rather than stored.
        /// </summary>
        private static Context context{ get { return MainContext.Instance;} }
        private CurrencyManager currencyManager { get { return context.GetInstance<CurrencyManager>(true); } } 
        private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(true); } }
        private GameNotificationManager gameNotificationManager { get { return context.GetInstance<GameNotificationManager>(true); } }
        private LocalizationManager localizationManager {get{return context.GetInstance<LocalizationManager>(true);}}
        // data value
        public UserDataModel UserData { get; private set; } // 소비자 정보
        public CurrencyAmount Cost { get; private set; } // 원래 아이템 가격
        /// <summary>
        /// Optional; it only counts when its currency matches the currency being checked.
        /// </summary>
        public CurrencyAmount Discount { get; private set; } // 할인 되는 가격

        // Additional(Optional) callbacks
        public Action OnPreSucessCallback { get; set; }
        /// <summary>
        /// StartPayment may append tracking handlers to this delegate, so they run after whatever
        /// the caller set.
        /// </summary>
        public Action OnSucessCallback { get; set; }
        /// <summary>
        /// Last gate before paying; returning false reports FailCheckProcess and nothing is
        /// charged.
        /// </summary>
        public Func<PaymentContent, bool> OnCheckProcess { get; set; }
        public Action<PaymentErrorType> OnFailCallback { get; set; }
        public Action<CurrencyAmount> OnOriginalResourcesTracking { get; set; }
        public Action<CurrencyAmount, Currency> OnDiamondExchangeTracking { get; set; }
        
        // Testing & Temporary handling
        public bool FakePurchase { get; set; }

        /// <summary>
        /// When true, no exchange popup is shown and the diamond exchange starts at once.
        /// </summary>
        public bool PurchaseStraightWithoutWarning { get; set; }

        /// <summary>
        /// Set as soon as the exchange popup is requested, whatever the player answers.
        /// </summary>
        public bool PlayerWasAskedToExchangeDiamonds { get; private set; }
        #endregion Pre-mature constructor and property

        /// <summary>
        /// Data들의 초기화여부를 체크합니다.
        /// </summary>
        /// <returns>초기화되어있으면 true, 아니면 false</returns>
        public bool IsInitialized()
        {
            return this.UserData != null && this.Cost != null;
        }

        /// <summary>
        /// 최소값으로 필요한 data setting
        /// </summary>
        /// <param name="userData">구매하는 소유자</param>
        /// <param name="cost">아이템 구매를 위한 코스트</param>
        public void InitializeData(UserDataModel userData, CurrencyAmount cost)
        {
            this.UserData = userData;
            this.Cost = cost;
        }
        public void SetDiscount(CurrencyAmount discount)
        {
            this.Discount = discount;
        }

        /// <summary>
        /// 가진 자원으로 결제 가능 여부를 판단하고 결제 진행을 시도합니다.
        /// 다이아로 환전을 시도합니다.
        /// </summary>
        public void StartPayment()
        {
            if (!IsInitialized())
            {
                if (OnFailCallback != null)
                    OnFailCallback(PaymentErrorType.RequireDataSetting);
                return;
            }

            // IsOverMaxStorage already reports CostOverMaxStorage to OnFailCallback, so only a
            // return is needed.
            if (IsOverMaxStorage(this.Cost))
                return;

            if (CanAfford(this.Cost, this.Discount))
            {
                // Added before OnCheckProcess runs, so the check can inspect the payment list.
                AddPayment(this.Cost);
                if (OnCheckProcess == null || OnCheckProcess(this))
                {
                    // With FakePurchase nothing is charged, but success callbacks still fire.
                    if (!this.FakePurchase)
                        currencyManager.PayCost(this.UserData, this);

                    // Chained onto the success delegate so resource tracking runs after the
                    // caller's success handler.
                    if (OnOriginalResourcesTracking != null)
                        OnSucessCallback += () => { OnOriginalResourcesTracking(Cost); };
                    SuccessPayment();

                }
                else if (OnCheckProcess != null && OnFailCallback != null)
                {
                    OnFailCallback(PaymentErrorType.FailCheckProcess);
                }
            }

            else if (this.Cost.Currency == Currency.Diamond)
            {
                // A diamond shortfall cannot be covered by exchange, so this goes straight to the
                // failure and store prompt.
                InsufficientDiamond();
            }

            else
            {
                // Only reached when the cost is within storage but unaffordable.
                CurrencyAmount shortfall = currencyManager.GetExtraResourceNeededToPay(this.UserData, Cost);

                // The discount shrinks the shortfall to exchange; a 200 gold shortfall with a 50
                // gold discount is priced for 150 gold.
                if (this.Discount != null && this.Discount.Currency == shortfall.Currency)
                    shortfall.Amount -= this.Discount.Amount;

                CurrencyAmount exchangeCost = currencyManager.GetHardCurrencyExchangeCost(shortfall);

                // Runs later if the player confirms, so the diamond balance is checked again at
                // that moment.
                Action onStartExchange = () =>
                {
                    if (CanAfford( exchangeCost ))
                    {
                        // Cost becomes the part payable in its own currency: a 500 cost with a 150
                        // shortfall leaves 350, and both 350 and the exchange cost go into
                        // paymentList.
                        this.Cost.Amount -= shortfall.Amount;
                        originalCost = new CurrencyAmount(this.Cost);

                        AddPayment(this.Cost);
                        AddPayment(exchangeCost);
                        if (!this.FakePurchase)
                        {
                            Action onCompleteCurrencyUsed = () =>
                            {
                                if (OnOriginalResourcesTracking != null)
                                    OnOriginalResourcesTracking(originalCost);
                                    
                                if (OnDiamondExchangeTracking != null)
                                    OnDiamondExchangeTracking(exchangeCost, originalCost.Currency);
                                
                                // The exchange is reported to both tracking listeners as spent
                                // hard currency.
                                TrackingEventListener.Instance.PushForResourceStatus(UserData, exchangeCost.Currency, exchangeCost.Amount, "Exchange", false);
                                GoogleAnalyticsManager.Instance.PushForResourceStatus(UserData, exchangeCost.Currency, exchangeCost.Amount, "Exchange", false);
                            };
                            
                            // Tracking is attached only for real purchases, so fake purchases
                            // report nothing.
                            OnSucessCallback += onCompleteCurrencyUsed;
                        }
                        
                        if (OnCheckProcess == null || OnCheckProcess(this))
                        {
                            if (!this.FakePurchase)
                                currencyManager.PayCost(this.UserData, this);

                            SuccessPayment();

                        }
                        else if (OnCheckProcess != null && OnFailCallback != null)
                        {
                            OnFailCallback(PaymentErrorType.FailCheckProcess);
                        }
                    }
                    else
                    {
                        InsufficientDiamond();
                    }
                };
                // Declining the popup is reported the same way as running out of diamonds.
                Action onCancelation = () =>
                {
                    if (OnFailCallback != null)
                        OnFailCallback(PaymentErrorType.InsufficientResourcesAndUserCanceled);
                };

                // If no popup handler is registered and the flag is false, neither branch runs and
                // no callback fires.
                if (currencyManager.RequestInsufficientPopup != null && !this.PurchaseStraightWithoutWarning)
                {
                    currencyManager.RequestInsufficientPopupWithFailCallback(
                        onStartExchange,
                        onCancelation,
                        localizationManager.GetString("exchange_diamonds_for_resources_title"),
                        localizationManager.GetString("exchange_diamonds_for_resources"),
                        shortfall, exchangeCost.Amount
                    );
                    this.PlayerWasAskedToExchangeDiamonds = true;
                }
                else if (this.PurchaseStraightWithoutWarning)
                {
                    onStartExchange();
                }
            }
        }
        /// <summary>
        /// Charges whatever is in the payment list without affordability, storage or OnCheckProcess
        /// checks; success callbacks run even when data is missing.
        /// </summary>
        public void PayAllCost()
        {
            if (IsInitialized() && !this.FakePurchase)
                currencyManager.PayCost(this.UserData, this);
            
            SuccessPayment();
        }
        /// <summary>
        /// Completes the purchase through OnCheckProcess and the success callbacks without charging
        /// any currency.
        /// </summary>
        public void SkipPayment()
        {
            if (OnCheckProcess == null || OnCheckProcess(this))
            {
                SuccessPayment();
            }
            else if (OnCheckProcess != null && OnFailCallback != null)
            {
                OnFailCallback(PaymentErrorType.FailCheckProcess);
            }
        }
        /// <summary>
        /// Returns the live list, so changes by the caller affect later affordability checks.
        /// </summary>
        public List<CurrencyAmount> GetPaymentList()
        {
            return paymentList;
        }

        /// <summary>
        /// Null amounts are ignored.
        /// </summary>
        public void AddPayment(CurrencyAmount cost)
        {
            if (cost != null)
                paymentList.Add(cost);
        }

        /// <summary>
        /// The pre-success callback always runs before the success callback.
        /// </summary>
        private void SuccessPayment()
        {
            if(OnPreSucessCallback != null)
                OnPreSucessCallback();
            if (OnSucessCallback != null)
                OnSucessCallback();
        }

        /// <summary>
        /// Example: balance 300 gold, 100 gold already listed, a 50 gold discount and a 250 gold
        /// cost give 300 - 100 + 50 = 250, which is enough.
        /// </summary>
        private bool CanAfford(CurrencyAmount cost, CurrencyAmount discount = null)
        {
            int currentTotal = currencyManager.GetCurrencyAmount(UserData, cost.Currency);

            int size = paymentList.Count;
            for (int i = 0; i < size; i++)
            {
                if (paymentList[i].Currency == cost.Currency)
                    currentTotal -= paymentList[i].Amount;
            }

            if (discount != null && cost.Currency == discount.Currency)
                currentTotal += discount.Amount;
            
            return currentTotal >= cost.Amount;
        }

        /// <summary>
        /// Public, but it also fires OnFailCallback with CostOverMaxStorage when the cost exceeds
        /// the cap.
        /// </summary>
        public bool IsOverMaxStorage(CurrencyAmount cost)
        {
            if (cost.Amount > currencyManager.GetCurrencyMax(this.UserData, cost.Currency))
            {
                if(OnFailCallback!=null)
                    OnFailCallback(PaymentErrorType.CostOverMaxStorage);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Reports the failure first, then opens the store prompt if possible, falling back to an
        /// in-game alert.
        /// </summary>
        private void InsufficientDiamond()
        {
            if (OnFailCallback != null)
                OnFailCallback(PaymentErrorType.InsufficientResourcesAndUserCanceled);

            HomeSiteUiManager homeSiteUiManager = context.GetInstance<HomeSiteUiManager>(true);

            if (homeSiteUiManager != null && currencyManager.RequestInsufficientHardCurrencyPopup != null)
                currencyManager.RequestInsufficientHardCurrencyPopup(homeSiteUiManager.OnOpenStoreTreasureTap , this.localizationManager.GetString("insufficient_diamonds"));
            else
                this.gameNotificationManager.ShowMessage(
                    this.localizationManager.GetString( PaymentContent.InsufficientDescription )
                    , GameNotificationManager.InGameMessageType.Alert
                    , 0f
                );
        }
    }
}
