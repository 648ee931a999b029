/*
 * Lists a description for each ability category. Inside this class, DescriptionData means the
 * nested type and not the data component of the same name.
 */
namespace Obbenor.Game.Data
{
    using System.Collections.Generic;

    public class RefugeeDescriptionData : StaticDataComponent
    {
        public List<DescriptionData> DescriptionDataList;

        [System.Serializable]
        public class DescriptionData
        {
            public PeopleAbilityCategory Category;
            public string Description;
        }
    }
}
