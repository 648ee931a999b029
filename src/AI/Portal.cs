/*
 * Undirected link between two mesh regions, stored in both regions' Portals lists so either side
 * can reach the other.
 */
using System;
using System.Collections.Generic;

namespace Obbenor.Game.AI
{
    public class Portal
    {
        public List<MeshRegion> Regions;

        public Portal()
        {
            Regions = new List<MeshRegion>(2);
        }

        /// <summary>
        /// Checks nothing: the regions need not touch and repeated calls add duplicate portals.
        /// </summary>
        public static void CreatePortal(MeshRegion region1, MeshRegion region2)
        {
            var portal = new Portal();

            portal.Regions.Add(region1);
            portal.Regions.Add(region2);

            region1.Portals.Add(portal);
            region2.Portals.Add(portal);
        }

        public MeshRegion Region1
        {
            get
            {
                return this.Regions.Count > 0 ? Regions[0] : null;
            }
        }

        public MeshRegion Region2
        {
            get
            {
                return this.Regions.Count > 1 ? Regions[1] : null;
            }
        }

        /// <summary>
        /// Null unless the portal holds exactly two regions including oneRegion; (index + 1) % 2
        /// maps index 0 to 1 and 1 to 0.
        /// </summary>
        public MeshRegion GetOtherRegion(MeshRegion oneRegion)
        {
            if (Regions.Count == 2 && Regions.Contains(oneRegion))
            {
                return Regions[(Regions.IndexOf(oneRegion) + 1) % 2];
            }
            return null;
        }        
    }
}
