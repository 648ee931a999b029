using System;
using Obbenor.Game.World;
using UnityEngine;

namespace Obbenor.Game.Unity
{
    /// <summary>
    /// A visual effect prefab and the effect type it shows.
    /// </summary>
    [Serializable]
    public class EffectPrefab
    {
        public Effects type;
        public GameObject prefab;
    }
}
