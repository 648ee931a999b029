using System;

namespace Obbenor.Game.Data
{
    /// <summary>
    /// The player's protection from attack: it lasts until ExpirationTime, and AttackCount counts
    /// the attacks made while it runs (reset when a new shield starts after the old one ended).
    /// </summary>
    [Serializable]
    public class ShieldUserData
    {
        public DateTime ExpirationTime;
        public int AttackCount;
    }
}
