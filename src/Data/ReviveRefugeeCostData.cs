/*
 * Static data for the currency kind and amount needed to revive a refugee.
 */
using Obbenor.Game.Core;
using UnityEngine;

namespace Obbenor.Game.Data
{
    public class ReviveRefugeeCostData : StaticDataComponent
    {
        public Currency Currency;
        public int Amount;
    }
}
