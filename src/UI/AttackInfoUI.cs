/*
 * Shows attack values in a building info row: plain and splash values go to the inherited
 * AmountText with the multiple-attack panel hidden, while multiple-attack values put the attack
 * type in AmountText and the numbers in that extra panel, which is then shown.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
public class AttackInfoUI : BuildingInfoTextUI
{
    public GameObject MultipleAttackInfo;
    public Text MultipleAttackInfoText;

    public override void SetActive(bool active)
    {
        base.SetActive(active);
        MultipleAttackInfo.SetActive(false);
    }

    public override void SetValue(float value, float additionalValue, string textFormat, string additionalTextFormat)
    {
        base.SetValue(value, additionalValue, textFormat, additionalTextFormat);
        MultipleAttackInfo.SetActive(false);
    }

    public void SetSplashValue(float value, float additionalValue, string format, string additionalFormat, string postfix)
    {
        if (additionalValue > 0)
        {
            // The parts are joined into one format string first, so "{0}", "(+{1})" and "m" give
            // "{0} (+{1}) m", and 10, 5 render as "10 (+5) m".
            AmountText.text = string.Format(string.Format("{0} {1} {2}", format, additionalFormat, postfix), value, additionalValue);
        }
        else
        {
            AmountText.text = string.Format(string.Format("{0} {1}", format, postfix), value);
        }

        SetActive(true);
        MultipleAttackInfo.SetActive(false);
    }

    public void SetMultipleAttackValue(string attackTypeText, float value, string valueFormat, float additionalValue, string additionalValueFormat)
    {
        AmountText.text = attackTypeText;
        if (additionalValue > 0)
        {
            MultipleAttackInfoText.text = string.Format(string.Format("{0} {1}", valueFormat, additionalValueFormat), value, additionalValue);
        }
        else
        {
            MultipleAttackInfoText.text = string.Format(valueFormat, value);
        }
        MultipleAttackInfoText.text += ")";

        SetActive(true);
        // Must come after SetActive(true), whose override hides this panel again.
        MultipleAttackInfo.SetActive(true);
    }
}
}
