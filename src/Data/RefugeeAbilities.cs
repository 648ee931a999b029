/*
 * For each ability category, lists the ability types that can be given and the legendary
 * abilities. Each legendary entry has an id, an ability and the building where it is active.
 */
namespace Obbenor.Game.Data
{
    using System.Collections.Generic;

    public class RefugeeAbilitiesByCategory : StaticDataComponent
    {
        public List<AbilitiesByCategoryEntry> AbilitiesByCategory;
    }

    [System.Serializable]
    public class AbilitiesByCategoryEntry
    {
        public PeopleAbilityCategory Category;
        public List<RefugeeAbilityType> Abilities;

        public List<LegendaryAbilityEntry> LegendaryAbilities;
    }

    [System.Serializable]
    public class LegendaryAbilityEntry
    {
        public int Id;
        public RefugeeAbilityType Ability;
        public string BuildingWhereActive;
    }
}
