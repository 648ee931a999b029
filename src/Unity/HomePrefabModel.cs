/*
 * Holds the prefab references that the home site spawns from, as public fields, including popup
 * objects and a list of dead-body prefabs. Like the combat model, it inherits the tire-track
 * prefab and effect list from PrefabModel, a UnitySingleton, and has no logic.
 */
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
	public class HomePrefabModel : PrefabModel {

        public GameObject StandardPawnPhysicalObjectPrefab;
		public GameObject StandardBuildingPhysicalObjectPrefab;
		public GameObject ObstacePreviewPrefab;
		public GameObject StorePreviewPrefab;
		public GameObject OutlineHighlightTemplate;
		public GameObject ShowAssignIndicatorPrefab;
		public GameObject CollectingRewardResourcePrefab;
		public GameObject QuarantineStationNewComer;
		public GameObject AdvertisementConfirmPopup;
		public GameObject FacebookConfirmPopup;
		public List<GameObject> DeadBodyPrefabs;
		public WallDebris WallDebrisPrefabs;
	}
}
