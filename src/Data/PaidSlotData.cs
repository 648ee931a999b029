/*
 * Holds the price of one paid slot.
 */
namespace Obbenor.Game.Data
{
    [System.Serializable]
	public class PaidSlotData
	{
		public CurrencyAmount Price;
	}
}
