/*
 * Displays plundered gas and supply amounts and a trophy figure after combat. Three variants
 * differ only in how the trophy line is filled; each then repositions the layout and refreshes the
 * alignment component.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class CombatPlunderedResourceUI : MonoBehaviour
    {
        public TextAlignment TextAlignment;

        public Text PlunderedGasText;
        public Text PlunderedSupplyText;
        public Text PlunderedZChemicalText;

        public SmoothInterpolationText SmoothInterpolationGasText;
        public SmoothInterpolationText SmoothInterpolationSupplyText;
        public SmoothInterpolationText SmoothInterpolationZChemicalText;

        public GameObject PlunderedZChemicalObject;

        public Text AcquiredTrophyText;
        public GameObject AcquiredTrophyObject;

        public UILayoutGroup ResourcesLayout;

        public float InterpolationTime = 1f;

        /// <summary>
        /// Win and lose trophy values with group separators, so 30 and 12 appear as "30(12)".
        /// </summary>
        private const string GettableTrophyDescription = "{0:n0}({1:n0})";

        public void DisplayResource (int gasAmount, int supplyAmount, int zchemicalAmount, int trophyAmount)
        {
            UpdateResourceTextObjects(gasAmount, supplyAmount, zchemicalAmount);

            AcquiredTrophyText.text = trophyAmount.ToString("n0");

            UpdateLayoutAndAlignment();
        }

        public void DisplayResourceWithTrophyPoint(int gasAmount, int supplyAmount, int zchemicalAmount, int winTrophy, int loseTrophy)
        {
            UpdateResourceTextObjects(gasAmount, supplyAmount, zchemicalAmount);

            AcquiredTrophyText.text = string.Format(GettableTrophyDescription, winTrophy, loseTrophy);

            UpdateLayoutAndAlignment();
        }

        public void DisplayResourceWithoutTrophyPoint(int gasAmount, int supplyAmount, int zchemicalAmount)
        {
            UpdateResourceTextObjects(gasAmount, supplyAmount, zchemicalAmount);
            // Only this variant hides the trophy row; the other two write its text without
            // changing its active state.
            AcquiredTrophyObject.SetActive(false);

            UpdateLayoutAndAlignment();
        }

        private void UpdateResourceTextObjects (int gasAmount, int supplyAmount, int zchemicalAmount)
        {
            PlunderedGasText.text = gasAmount.ToString("n0");
            PlunderedSupplyText.text = supplyAmount.ToString("n0");
            // The Z-chemical row is hidden on every display call.
            PlunderedZChemicalObject.SetActive(false);
        }

        /// <summary>
        /// Animates gas and supply from their start to end values over InterpolationTime; unlike
        /// the other display methods, it neither writes the text fields nor updates the layout.
        /// </summary>
        public void DisplayResourceWithSmoothAnimation (int startGas, int endGas, int startSupply, int endSupply, int startZChemical, int endZChemical)
        {
            SmoothInterpolationGasText.StartAnimation(startGas, endGas, InterpolationTime);
            SmoothInterpolationSupplyText.StartAnimation(startSupply, endSupply, InterpolationTime);
        }

        private void UpdateLayoutAndAlignment()
        {
            // The layout is updated before the alignment refresh, and the refresh is skipped when
            // no alignment component is assigned.
            ResourcesLayout.UpdateObjectPosition();

            if (TextAlignment != null)
            {
                this.TextAlignment.UpdateText();
            }
        }
    }
}
