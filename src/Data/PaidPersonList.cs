/*
 * Lists purchasable persons for one ability category, up to a maximum count, and each has a cost
 * and a refugee data name.
 */
namespace Obbenor.Game.Data
{
	using System.Collections.Generic;

	public class PaidPersonListData : StaticDataComponent
	{
        public PeopleAbilityCategory PersonAbilityCategory;
		public int MaxPersonCount;
		public List<PaidPersonData> PaidPersonDataList;
        
    }

	[System.Serializable]
	public class PaidPersonData
	{
		public CurrencyAmount Cost;

		public string RefugeeDataName;
	}
}
