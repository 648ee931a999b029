/*
 * A currency paired with an integer amount. It can be built from another amount, from cost data or
 * directly, and has a short text form and an addition that logs mismatched currencies.
 */
using System;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;

namespace Obbenor.Game.Data
{
    [Serializable]
    public class CurrencyAmount
    {
        protected static Context context { get { return MainContext.Instance; } }
        /// <summary>
        /// Resolved from the main context on every access rather than cached.
        /// </summary>
        protected static ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(); } }

        public Currency Currency;
        public int Amount;

        public CurrencyAmount()
        {
        }
        public CurrencyAmount(CurrencyAmount other)
        {
            this.Currency = other.Currency;
            this.Amount = other.Amount;
        }
        /// <summary>
        /// A null costData gives amount 0 and leaves Currency at the enum's default value.
        /// </summary>
        public CurrencyAmount(CostData costData)
        {
            if (costData != null)
            {
                this.Currency = costData.CostType;
                this.Amount = costData.Amount;
            }
            else
            {
                this.Amount = 0;
            }
        }
        public CurrencyAmount(Currency currency, int amount)
        {
            this.Currency = currency;
            this.Amount = amount;
        }

        /// <summary>
        /// First character of the currency name, a space, then the amount with group separators;
        /// amount 12345 gives that letter plus "12,345" in a culture that groups with commas.
        /// </summary>
        public string ToDescriptiveString()
        {
            return this.Currency.ToString().Substring(0, 1) + " " + this.Amount.ToString("n0");
        }

        /// <summary>
        /// A mismatch is only logged; the result still takes a's currency and sums both amounts, so
        /// 100 and 50 give 150 in a's currency.
        /// </summary>
        public static CurrencyAmount Add(CurrencyAmount a, CurrencyAmount b)
        {
            if (a.Currency != b.Currency)
            {
                logger.LogError("Currency a and b are not same");
            }

            return new CurrencyAmount(a.Currency, a.Amount + b.Amount);
        }
    }
}
