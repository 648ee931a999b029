/*
 * Lists legendary ability value ranges, and each entry is keyed by level and ability category.
 */
namespace Obbenor.Game.Data
{
    using System.Collections.Generic;

    public class RefugeeLegendaryAbilityValuesDistribution : StaticDataComponent
    {
        public List<RefugeeLegendaryAbilityValuesDistributionEntry> LegendaryAbilityValues;
    }

    [System.Serializable]
    public class RefugeeLegendaryAbilityValuesDistributionEntry
    {
        public int Level;
        public PeopleAbilityCategory Category;
        public List<ValueRange> Values;
    }
}
