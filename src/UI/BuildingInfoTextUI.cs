/*
 * Shows one building stat as text with an optional icon and an upgrade delta. The SetValue
 * overloads join their format strings with spaces so the base value and up to two bonus values
 * appear on one line, and each overload activates the row after writing it.
 */
using Obbenor.Game.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class BuildingInfoTextUI : MonoBehaviour
    {
        public GameObject ComponentObject;
        public Text AmountText;
        public UISpriteList IconImageList;
        public GeneralTooptipUI UpgradeAmountText;

        public virtual void SetActive(bool active)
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

        /// <summary>
        /// A non-positive additional value drops its part, so the format "{0}" with value 5 gives
        /// just "5".
        /// </summary>
        public virtual void SetValue(float value, float additionalValue, string textFormat, string additionalTextFormat)
        {
            if (additionalValue > 0)
            {
                AmountText.text = string.Format(string.Format("{0} {1}", textFormat, additionalTextFormat), value, additionalValue);
            }
            else
            {
                AmountText.text = string.Format(textFormat, value);
            }

            SetActive(true);
        }

        /// <summary>
        /// Only positive bonus values are shown: with (10, 0, 5) it falls back to the base format
        /// plus the second format filled with 10 and 5, and only when both bonuses are positive are
        /// all three formats joined.
        /// </summary>
        public void SetValue(float value, float additionalValue1, float additionalValue2, string format, string additionalFormat1, string additionalFormat2)
        {
            if (additionalValue1 <= 0)
            {
                SetValue(value, additionalValue2, format, additionalFormat2);

            }
            else if (additionalValue2 <= 0)
            {
                SetValue(value, additionalValue1, format, additionalFormat1);
            }
            else
            {
                AmountText.text = string.Format(string.Format("{0} {1} {2}", format, additionalFormat1, additionalFormat2),
                    value, additionalValue1, additionalValue2);
            }

            SetActive(true);
        }

        public void ChangeImage(int index)
        {
            // Rows without an icon list ignore the index.
            if (IconImageList != null)
            {
                IconImageList.ChangeImage(index);
            }
        }

        public void DisplayUpgradeUI(float value, bool includePoint = false)
        {
            UpgradeAmountText.SetActive(true);

            // Without a decimal point the delta is rounded to a whole number, so 2.6 shows as
            // "+3"; with one it keeps one decimal, so 2.5 shows as "+2.5".
            if (!includePoint)
            {
                UpgradeAmountText.SetText(string.Format("+{0:0}", value));
            }
            else
            {
                UpgradeAmountText.SetText(string.Format("+{0:n1}", value));
            }
        }

        public void HideUpgradeUI()
        {
            UpgradeAmountText.SetActive(false);
        }
    }
}
