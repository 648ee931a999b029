using System.Collections.Generic;
using Obbenor.Game.IOC;
using UnityEngine;
using Obbenor.Game.World;
using Obbenor.Game.Util;
using Obbenor.Game.UI;

namespace Obbenor.Game.Unity
{
    /// <summary>
    /// Defines prefabs for physical objects used in-game.
    /// </summary>
    public class PrefabModel : UnitySingleton
    {
        /// <summary>
        /// Base prefab slots shared by the combat and home prefab models.
        /// </summary>
        public GameObject TireTracksTilePrefab;

        /// <summary>
        /// The list starts empty and is filled in the inspector.
        /// </summary>
        public List<EffectPrefab> effects = new List<EffectPrefab>();
    }
}
