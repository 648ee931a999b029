/*
 * Lists ability value ranges, and each entry is keyed by level, grade and ability category.
 */
namespace Obbenor.Game.Data
{
    using System.Collections.Generic;

    public class RefugeeAbilityValuesDistribution : StaticDataComponent
    {
        public List<RefugeeAbilityValuesDistributionEntry> AbilityValues;
    }

    [System.Serializable]
    public class RefugeeAbilityValuesDistributionEntry
    {
        public int Level;
        public GradeEnum Grade;
        public PeopleAbilityCategory Category;
        public List<ValueRange> Values;
    }
}
