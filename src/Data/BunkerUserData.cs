/*
 * Serializable per-bunker state: its building, when it was applied, and the banked supply and gas.
 */
using System;

namespace Obbenor.Game.Data
{
    [Serializable]
    public class BunkerUserData
    {
        public string BuildingId;
        public DateTime AppliedTime;
        public int BankedSupply;
        public int BankedGas;
    }
}
