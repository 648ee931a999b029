/*
 * Holds a list in which each refugee grade gets a level range bounded by MinLevel and MaxLevel.
 */
namespace Obbenor.Game.Data
{
    using System.Collections.Generic;

    public class ArrivalRefugeeInfoData : StaticDataComponent
    {
        public List<ArrivalRefugeeInfo> InfoList;

        [System.Serializable]
        public class ArrivalRefugeeInfo
        {
            public GradeEnum Grade;
            public int MinLevel;
            public int MaxLevel;
        }
    }
}
