/*
 * A paid resource: a currency and a percentage of storage.
 */
namespace Obbenor.Game.Data
{
	using Core;

    public class PaidResourcesData : StaticDataComponent
	{
		public Currency ResourceType;
		public float PercentageOfStorage;
	}
}
