/*
 * Configures advertisements with a few global settings and one element per headquarters name. Each
 * element holds interval times and a list of reward entries, and each entry has a type, a per-day
 * count, an amount and currency amounts.
 */
using System.Collections.Generic;

namespace Obbenor.Game.Data
{
	using Core;

    public class AdvertisementData : StaticDataComponent
	{
		public int ForceSuggestionCount;
		public float TruckWaitingTime;

		public List<AdvertisementElement> AdvertisementList;
	}

	[System.Serializable]
	public class AdvertisementElement
	{
		public string HeadQuarterName;
		public float IntervalTime;
		public float IntervalTimeForSuggestion;
		public List<AdRewardData> RewardList;
	}

	[System.Serializable]
	public class AdRewardData
	{
		public AdRewardType AdType;
		public int TimePerDay;
		public float Amount;
		public List<CurrencyAmount> ResourcesAmountList;
	}
}
