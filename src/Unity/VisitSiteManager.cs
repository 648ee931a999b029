/*
 * Holds the prefabs for a visited site and passes the debris prefabs to the shared debris setup at
 * Start. EnterBuildingInfoMode opens the info popup for the current selection. Walls use a shared
 * wall id and cargo trucks use the truck's id and name.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using System.Collections.Generic;
using UnityEngine;

namespace Obbenor.Game.Unity
{
    public partial class VisitSiteManager : SiteManager
    {
        public GameObject StandardPawnPhysicalObjectPrefab;
        public GameObject VisitBuildingPhysicalObjectPrefab;

        public List<GameObject> DeadBodyPrefabs;
        public GameObject TireTracksTilePrefab;
        public WallDebris WallDebrisPrefabs;

        protected override void Start()
        {
            base.Start();
            // Runs after base.Start and passes the dead-body, tire-track and wall-debris prefabs
            // assigned on this component.
            InitSiteDebris(DeadBodyPrefabs, TireTracksTilePrefab, WallDebrisPrefabs);
        }

        public override Obbenor.Game.Util.WallDebris GetWallDebris()
        {
            return WallDebrisPrefabs;
        }

        public override void EnterBuildingInfoMode()
        {
            if (SelectedStructure != null)
            {
                string id = SelectedStructure.Id;

                // Wall segments show info under the id returned by GetWallId instead of the
                // segment's own id.
                if (SelectedStructure.HasTag(StructureTag.Wall))
                {
                    id = GetWallId(SelectedStructure);
                }

                buildingInfoPopup.DisplayBuildingInfo(userData, id, false);
            }
            else if (SelectedCargoTruckData != null)
            {
                buildingInfoPopup.DisplayBuildingInfo(userData, SelectedCargoTruckData.Id, SelectedCargoTruckData.TruckName, true);
            }
        }
    }
}
