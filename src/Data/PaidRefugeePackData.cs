/*
 * Static data that is also marked serializable and chooses one of three refugee packs.
 */
using UnityEngine;

namespace Obbenor.Game.Data
{
    [System.Serializable]
    public class PaidRefugeePackData : StaticDataComponent
    {
        public enum Type
        {
            BronzePack,
            SilverPack,
            GoldPack,
        }

        public Type PackType;
    }
}
