/*
 * Serializable count of one zombie type present on the site.
 */
using System;

namespace Obbenor.Game.Data
{
    [Serializable]
    public class SiteZombie
    {
        public string ZombieType;
        public int Count;
    }
}
