/*
 * Sets the base slot count for an ability category, plus extra slots that each carry their own
 * price.
 */
namespace Obbenor.Game.Data
{
    using System.Collections.Generic;

    public class AssignmentData : StaticDataComponent
    {
        public PeopleAbilityCategory AssignmentCategory;
        public int SlotCount;
        public List<PaidSlotData> ExtraSlots;
    }
}
