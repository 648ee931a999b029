/*
 * Shows the bonus reward panel with one row for each resource whose bonus is positive. The
 * background is resized to fit the visible rows, and the whole panel is hidden when none qualify.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class CombatBonusRewardUI : MonoBehaviour
    {
        public GameObject BonusUIObject;

        public Text BonusGasText;
        public Text BonusSupplyText;
        public Text BonusZChemicalText;

        public GameObject PlunderedGasObject;
        public GameObject PlunderedSupplyObject;
        public GameObject PlunderedZChemicalObject;

        public RectTransform BonusUIBackgroundTransform;

        public UILayoutGroup BonusResourcesLayout;

        public LeagueTrophyUI TrophyIcon;

        public void DisplayBonusRewardUI(UserDataModel userData, int bonusGas, int bonusSupply, int bonusZChemical)
        {
            // Counts the visible rows; this drives both the background height and whether the
            // panel shows.
            int activeObjectCount = 0;

            TrophyIcon.DisplayUI(userData);

            if (bonusGas > 0)
            {
                // Formatted with group separators for the current culture, for example 12345 as
                // 12,345 under English.
                BonusGasText.text = bonusGas.ToString("n0");
                PlunderedGasObject.SetActive(true);
                activeObjectCount++;
            }
            else
            {
                // Rows without a bonus are hidden here and shown again when a later call has one.
                PlunderedGasObject.SetActive(false);
            }

            if (bonusSupply > 0)
            {
                BonusSupplyText.text = bonusSupply.ToString("n0");
                PlunderedSupplyObject.SetActive(true);
                activeObjectCount++;
            }
            else
            {
                PlunderedSupplyObject.SetActive(false);
            }

            if (bonusZChemical > 0)
            {
                BonusZChemicalText.text = bonusZChemical.ToString("n0");
                PlunderedZChemicalObject.SetActive(true);
                activeObjectCount++;
            }
            else
            {
                PlunderedZChemicalObject.SetActive(false);
            }

            if (activeObjectCount > 0)
            {
                Vector2 size = BonusUIBackgroundTransform.sizeDelta;
                // The height is (cell height + spacing) per row minus twice the layout offset.
                // With cell 40, spacing 10, offset 5 and two rows it is 50 × 2 − 10 = 90.
                size.y = (BonusResourcesLayout.CellSize.y + BonusResourcesLayout.Space.y) * activeObjectCount - (BonusResourcesLayout.OffsetPosition.y * 2);
                BonusUIBackgroundTransform.sizeDelta = size;

                // Runs after the rows' active states are set, so the layout works on the final set
                // of rows.
                BonusResourcesLayout.UpdateObjectPosition();

                BonusUIObject.SetActive(true);
            }
            else
            {
                BonusUIObject.SetActive(false);
            }
        }

        public void HideUI()
        {
            BonusUIObject.SetActive(false);
        }
    }
}
