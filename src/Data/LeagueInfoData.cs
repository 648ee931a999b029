/*
 * Holds one list of bonus rates, indexed by star count.
 */
namespace Obbenor.Game.Data
{
    using System.Collections.Generic;
    using UnityEngine;

    public class LeagueInfoData : StaticDataComponent
    {
        public List<float> BonusRateByStar;
    }
}
