/*
 * Holds locale and store data: country code, language code and ad-tracking status come from
 * delegates that platform code registers, and SetProduct caches a price per product along with one
 * shared currency code and symbol. Each getter falls back to a default when nothing is registered
 * or cached.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Obbenor.Game.Util
{
    public class LocaleUtil
    {
        static LocaleUtil instance;

        public static LocaleUtil Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LocaleUtil();
                }
                return instance;
            }
        }

        public Func<string> CountryCodeAction
        {
            // The setter adds rather than replaces, so assigning twice keeps both delegates, and
            // invoking a multicast Func returns the last one's result.
            set { getCountryCode += value; }
        }

        public Func<string> LanguageCodeAction
        {
            set { getLanguageCode += value; }
        }

        public Func<bool> AdvertisingTrackingEnableStatus
        {
            set { getAdvertisingTrackingEnableStatus += value; }
        }

        Func<string> getCountryCode;
        Func<string> getLanguageCode;
        Func<bool> getAdvertisingTrackingEnableStatus;

        /// <summary>
        /// Maps product id to its last reported price; a null product id makes the dictionary
        /// throw.
        /// </summary>
        Dictionary<string, float> priceInfo = new Dictionary<string, float>() { };
        string currencyCode = string.Empty;
        string currencySymbol = string.Empty;

        public string GetCountryCode()
        {
            if (getCountryCode != null)
            {
                return getCountryCode();
            }

            return string.Empty;
        }

        public string GetLanguageCode()
        {
            if (getLanguageCode != null)
            {
                return getLanguageCode();
            }

            return string.Empty;
        }

        public bool IsAdvertisingTrackingEnable()
        {
            if (getAdvertisingTrackingEnableStatus != null)
            {
                return !getAdvertisingTrackingEnableStatus();
            }

            return true;
        }

        public void SetProduct(string productId, string currencyCode, string currencySymbol, float price)
        {
            // Currency is stored once for all products, so the last call wins: after
            // ("a","USD","$",0.99) then ("b","JPY","¥",120), GetCurrencyCode returns "JPY" while
            // GetPrice("a") still returns 0.99.
            this.currencyCode = currencyCode;
            this.currencySymbol = currencySymbol;

            // Updates an existing entry instead of calling Add, which would throw on a repeated
            // product id.
            if (priceInfo.ContainsKey(productId))
            {
                priceInfo[productId] = price;
            }
            else
            {
                priceInfo.Add(productId, price);
            }
        }

        public string GetCurrencyCode()
        {
            return currencyCode;
        }

        public string GetCurrencySymbol()
        {
            return currencySymbol;
        }

        public float GetPrice(string productId)
        {
            if (priceInfo.ContainsKey(productId))
            {
                return priceInfo[productId];
            }

            // Unknown products report 0, which cannot be told apart from a product cached with a
            // price of 0.
            return 0;
        }
    }
}
