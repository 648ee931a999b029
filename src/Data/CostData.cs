/*
 * A cost with a currency, an amount and a cost value, plus a short label.
 */
namespace Obbenor.Game.Data
{
    using Core;

    public class CostData : StaticDataComponent
    {
        public Currency CostType;
        public int Amount = 0;
        public int Cost = 0;
        /// <summary>
        /// Builds the label from the first letter of the currency name, a space and Amount; for
        /// example, a name starting with S and Amount 200 gives "S 200".
        /// </summary>
        public string ToDescriptiveString()
        {
            return CostType.ToString().Substring(0, 1) + " " + Amount.ToString();
        }
    }
}
