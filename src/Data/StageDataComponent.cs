/*
 * Static data for one stage: its display name, gas and supply storage totals, a reward refugee,
 * and the names of the stages that come before it. It also lists per-building resource amounts,
 * which StageBuildingResource converts into CurrencyAmount values.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.Core;

namespace Obbenor.Game.Data
{
	public class StageDataComponent : StaticDataComponent
	{
		public string DisplayName;
		public int TotalStorageGas;
		public int TotalStorageSupply;

		public string RewardRefugeeName;

		public List<string> PreceedingStageNames; 
		//override list of building ids
		public List<StageBuildingResource> ProductionResource;

		public StageDataComponent()
		{
			// Only ProductionResource is created here; PreceedingStageNames stays null if the JSON
			// omits it.
			ProductionResource = new List<StageBuildingResource>();
		}
	}

	[Serializable]
	public class StageBuildingResource
	{
		public string BuildingId;
		public Currency ResourceKind;
		public int ResourceAmount;

		public CurrencyAmount ToCurrencyAmount() {
			// Returns a new CurrencyAmount each call, so changing it does not alter this entry.
			return new CurrencyAmount() { Currency = this.ResourceKind, Amount = this.ResourceAmount };
		}
	}
}
