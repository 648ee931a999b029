/*
 * A paid shield that lasts a set number of hours.
 */
namespace Obbenor.Game.Data
{
	public class PaidShieldData : StaticDataComponent
	{
		public int ShieldTimeHours;
	}
}
