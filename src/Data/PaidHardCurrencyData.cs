/*
 * A hard currency pack with its amount, dollar price and product id.
 */
namespace Obbenor.Game.Data
{
	public class PaidHardCurrencyData : StaticDataComponent
	{
		public int HardCurrencyAmount;
		public float DollarPriceOfHardCurrency;
		public string ProductId;
	}
}
