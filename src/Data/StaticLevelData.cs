/*
 * Serializable level record holding a level number and a base entity name.
 */
using System;
using UnityEngine;
using Obbenor.Game.Data;

namespace Obbenor.Game.Data
{
    [Serializable]
    public class StaticLevelData
    {
        public int Level;
        // From "UpgradableComponent"
        public string BaseEntityName;
    }
}
