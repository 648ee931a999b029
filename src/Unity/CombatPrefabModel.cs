/*
 * Holds the prefab references that the combat side spawns from, assigned as public fields. It adds
 * them to the tire-track prefab and effect list inherited from PrefabModel, which is a
 * UnitySingleton, and has no logic of its own.
 */
using Obbenor.Game.IOC;
using UnityEngine;
using Obbenor.Game.World;
using Obbenor.Game.Util;

namespace Obbenor.Game.Unity
{
    /// <summary>
    /// Defines prefabs for physical objects used in-game.
    /// </summary>
    public class CombatPrefabModel : PrefabModel
    {
        public GameObject StandardPhysicalObjectPrefab;
        public GameObject CombatBuildingPhysicalObjectPrefab;
        public GameObject EnemyPhysicalObjectPrefab;
        public GameObject AttackAreaEdgeIndicatorPrefab;
        public GameObject FlarePrefab;
        public GameObject WarTruckSelectionPrefab;
        public GameObject GeneralTextPrefab;
        public GameObject AreaEffectPrefab;
        public GameObject ChemicalBombAreaEffectPrefab;
        public WallDebris WallDebrisPrefabs;
        
        public GameObject CollectingPowerPrefab;
    }
}
