/*
 * Wraps a slider with its max, amount and upgrade-delta texts for a building stat. Values are
 * either plain numbers or second counts that are shown as time strings. InitializeSlider sets the
 * max before the value, so the slider's range is in place before the value is assigned.
 */
using Obbenor.Game.Util;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class BuildingInfoSliderUI : MonoBehaviour
    {
        public GameObject ComponentObject;
        public Slider Slider;
        public Text MaxText;
        public Text AmountText;
        public GameObject TextIcon;
        public GeneralTooptipUI UpgradeAmountText;

        /// <summary>
        /// Calls SetActive only when the state would change.
        /// </summary>
        public void SetActive(bool active)
        {
            if (ComponentObject.activeSelf != active)
            {
                ComponentObject.SetActive(active);
            }
        }

        public bool GetActiveSelf()
        {
            return ComponentObject.activeSelf;
        }

        public void InitializeSlider(float maxValue, float additionalMaxValue, float initializeValue,
            bool isTimeValue, string valueTextFormat, string additionalValueTextFormat)
        {
            SetMaxValue(maxValue, additionalMaxValue, isTimeValue, valueTextFormat, additionalValueTextFormat);
            SetValue(initializeValue, isTimeValue);
        }

        public void SetMaxValue(float originalMaxValue, float additionalMaxValue, bool isTimeValue, string valueTextFormat, string additionalValueTextFormat)
        {
            // Only the original max bounds the slider; the additional max appears only in the
            // text.
            Slider.maxValue = originalMaxValue;

            if (!isTimeValue)
            {
                if (additionalMaxValue > 0)
                {
                    // The two formats are joined with a space and then filled in, so "{0}" and
                    // "(+{1})" with 100 and 20 become "100 (+20)".
                    MaxText.text = string.Format(string.Format("{0} {1}", valueTextFormat, additionalValueTextFormat), originalMaxValue, additionalMaxValue);
                }
                else
                {
                    MaxText.text = string.Format(valueTextFormat, originalMaxValue);
                }
            }
            else
            {
                if (additionalMaxValue > 0)
                {
                    // Time values are cast to int, so fractional seconds are dropped before the
                    // time string is built.
                    MaxText.text = string.Format(string.Format("{0} {1}", valueTextFormat, additionalValueTextFormat),
                        UiUtil.GetTimeStringWithStringBuilder(new TimeSpan(0, 0, (int)originalMaxValue)),
                        UiUtil.GetTimeStringWithStringBuilder(new TimeSpan(0, 0, (int)additionalMaxValue)));
                }
                else
                {
                    MaxText.text = string.Format(valueTextFormat, UiUtil.GetTimeStringWithStringBuilder(new TimeSpan(0, 0, (int)originalMaxValue)));
                }
            }
        }

        public void SetValue(float value, bool isTimeValue)
        {
            // Unity's Slider clamps the value to its current range, which is why SetMaxValue comes
            // first in InitializeSlider.
            Slider.value = value;

            if (isTimeValue)
            {
                AmountText.text = UiUtil.GetTimeStringWithStringBuilder(new TimeSpan(0, 0, (int)value));
            }
            else
            {
                // "n0" rounds to a whole number with digit grouping, so 12345.6 is shown as
                // "12,346" under a culture that uses commas.
                AmountText.text = string.Format("{0:n0}", value);
            }
        }

        public void DisplayUpgradeUI(float value, bool isTimeValue, bool isIncreaseValue = true)
        {
            UpgradeAmountText.SetActive(true);

            string upgradeText;
            if (isTimeValue)
            {
                upgradeText = UiUtil.GetTimeStringWithStringBuilder(new TimeSpan(0, 0, (int)value));
            }
            else
            {
                upgradeText = value.ToString("n0");
            }

            // Adds a "+" or "-" prefix to the number or time text that was already formatted
            // above.
            if (isIncreaseValue)
            {
                UpgradeAmountText.SetText(string.Format("+{0:n0}", upgradeText));
            }
            else
            {
                UpgradeAmountText.SetText(string.Format("-{0:n0}", upgradeText));
            }
        }

        public void HideUpgradeUI()
        {
            UpgradeAmountText.SetActive(false);
        }
    }
}
