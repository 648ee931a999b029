using System;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// The global question popup. Each Initialize form fills the title, the message, the cost on
    /// the confirm button and an extra info line, and keeps the callbacks: confirm runs onConfirm,
    /// cancel and the close button run onCancel. The popup destroys itself when a button is
    /// pressed, except a confirm popup told not to.
    /// </summary>
    public class AlertPopup : MonoBehaviour
    {
        public static readonly Color DiamondColorButton = new Color(0.63f, 0.36f, 0.85f);
        public static readonly Color ResourceColorButton = new Color(0.38f, 0.66f, 0.29f);

        public Text TitleText;
        public Text MessageText;

        public GameObject ButtonsObject;
        public Image ConfirmButtonImage;
        public Text ConfirmButtonText;
        public GameObject CancelButtonObject;
        public GameObject CloseButtonObject;

        public GameObject CostObject;
        public Text CostText;
        public UISpriteList CostIconList;

        public GameObject InfoObject;
        public Text InfoText;
        public UISpriteList InfoIconList;
        public Text DiscountText;

        private const string AmountFormat = "{0:n0}";
        private const string AddedAmountFormat = "+{0:n0}";
        private const string DiscountFormat = "-{0}%";

        private Action onConfirm;
        private Action onCancel;
        private bool destroyOnConfirm;

        /// <summary>
        /// With no button the popup cannot be closed by the player.
        /// </summary>
        public void InitializeWithoutButtons(string message)
        {
            SetUp(null, null, null, message, true);
            ButtonsObject.SetActive(false);
            CloseButtonObject.SetActive(false);
        }

        /// <summary>
        /// A single confirm button with its own label, the only way out. Without destroyPopup the
        /// popup stays open after a confirm.
        /// </summary>
        public void InitializeConfirm(Action onConfirm, string buttonText, string message, string title, bool destroyPopup)
        {
            SetUp(onConfirm, null, title, message, destroyPopup);
            ConfirmButtonText.text = buttonText;
            CancelButtonObject.SetActive(false);
            CloseButtonObject.SetActive(false);
        }

        /// <summary>
        /// A yes-or-no question; objectId names the object the question is about.
        /// </summary>
        public void InitializeCancel(Action onConfirm, Action onCancel, string message, string objectId = null, string title = null)
        {
            SetUp(onConfirm, onCancel, title, message, true);
        }

        /// <summary>
        /// The confirm button shows the cost; onPay makes the payment itself.
        /// </summary>
        public void InitializePayment(Action onPay, string title, string message, CurrencyAmount cost, string objectId = null)
        {
            SetUp(onPay, null, title, message, true);
            SetCost(cost.Currency, cost.Amount);
        }

        /// <summary>
        /// Shows the discounted cost on the button and the full cost with the discount beside it.
        /// </summary>
        public void InitializeDiscountPayment(Action onPay, string message, CurrencyAmount totalCost, CurrencyAmount discountCost, int discountPct)
        {
            SetUp(onPay, null, null, message, true);
            SetCost(discountCost.Currency, discountCost.Amount);
            SetInfo(string.Format(AmountFormat, totalCost.Amount), (int)totalCost.Currency);
            DiscountText.gameObject.SetActive(true);
            DiscountText.text = string.Format(DiscountFormat, discountPct);
        }

        /// <summary>
        /// Buying a residence for diamonds; the info line shows the people it houses.
        /// </summary>
        public void InitializePurchaseResidence(Action onConfirm, string title, string message, int diamondCost, int peopleStorage)
        {
            SetUp(onConfirm, null, title, message, true);
            SetCost(Currency.Diamond, diamondCost);
            SetInfo(string.Format(AddedAmountFormat, peopleStorage), -1);
        }

        /// <summary>
        /// Buying a shield for diamonds; the info line shows how long it lasts.
        /// </summary>
        public void InitializePurchaseShield(Action onConfirm, string title, string message, int diamondCost, int shieldHours)
        {
            SetUp(onConfirm, null, title, message, true);
            SetCost(Currency.Diamond, diamondCost);
            SetInfo(UiUtil.GetTimeStringWithStringBuilder(TimeSpan.FromHours(shieldHours)), -1);
        }

        /// <summary>
        /// Buying the missing amount of a currency for diamonds; the info line shows that amount.
        /// </summary>
        public void InitializeFillCurrency(Action onAccept, string title, string message, CurrencyAmount insufficientCurrency, int hardCurrencyAmount)
        {
            InitializeFillCurrency(onAccept, null, title, message, insufficientCurrency, hardCurrencyAmount);
        }

        public void InitializeFillCurrency(Action onAccept, Action onCancel, string title, string message, CurrencyAmount insufficientCurrency, int hardCurrencyAmount)
        {
            SetUp(onAccept, onCancel, title, message, true);
            SetCost(Currency.Diamond, hardCurrencyAmount);
            SetInfo(string.Format(AddedAmountFormat, insufficientCurrency.Amount), (int)insufficientCurrency.Currency);
        }

        /// <summary>
        /// Offers the diamond store; onAccept opens it.
        /// </summary>
        public void InitializeStore(Action onAccept, string message)
        {
            SetUp(onAccept, null, null, message, true);
        }

        public void OnConfirmClick()
        {
            Action confirmAction = onConfirm;

            if (destroyOnConfirm)
            {
                Close();
            }

            if (confirmAction != null)
            {
                confirmAction();
            }
        }

        /// <summary>
        /// For the cancel and the close button alike.
        /// </summary>
        public void OnCancelClick()
        {
            Action cancelAction = onCancel;
            Close();

            if (cancelAction != null)
            {
                cancelAction();
            }
        }

        private void Close()
        {
            onConfirm = null;
            onCancel = null;
            Destroy(gameObject);
        }

        /// <summary>
        /// The layout every form starts from: confirm, cancel and close buttons, no cost and no
        /// info line.
        /// </summary>
        private void SetUp(Action onConfirm, Action onCancel, string title, string message, bool destroyOnConfirm)
        {
            this.onConfirm = onConfirm;
            this.onCancel = onCancel;
            this.destroyOnConfirm = destroyOnConfirm;

            TitleText.text = title;
            MessageText.text = message;

            ButtonsObject.SetActive(true);
            CancelButtonObject.SetActive(true);
            CloseButtonObject.SetActive(true);
            CostObject.SetActive(false);
            InfoObject.SetActive(false);
            DiscountText.gameObject.SetActive(false);
        }

        private void SetCost(Currency currency, int amount)
        {
            CostObject.SetActive(true);
            CostText.text = string.Format(AmountFormat, amount);
            CostIconList.ChangeImage((int)currency);
            ConfirmButtonImage.color = currency == Currency.Diamond ? DiamondColorButton : ResourceColorButton;
        }

        /// <summary>
        /// An icon index of -1 hides the icon.
        /// </summary>
        private void SetInfo(string text, int iconIndex)
        {
            InfoObject.SetActive(true);
            InfoText.text = text;
            InfoIconList.ChangeImage(iconIndex);
        }
    }
}
