/*
 * Holds one grid cell's occupying structure, its nav mesh region and its corner nav nodes, with
 * helpers that map a corner's horizontal and vertical position to a node index and back, link the
 * corners to each other, and test whether the occupant blocks movement or sight.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.World;

namespace Obbenor.Game.AI
{
	public class GridSquare
	{
		public GridSquare()
		{
			NavNodes = new List<NavNode>();
		}

		public enum VPos
		{
			Bottom,
			Top
		}

		public enum HPos
		{
			Left,
			Right
		}

		public static int NavNodeCount = 4;

		/// <summary>
		/// Vertical position picks the row and horizontal the column, so Left/Bottom is 0 and
		/// Right/Top is 2*1+1 = 3; GetHPos and GetVPos undo this with % 2 and / 2.
		/// </summary>
		public static int GetNodeIndex(HPos hPos, VPos vPos)
		{
			return (2 * (int)vPos) + (int)hPos;
		}

		public static HPos GetHPos(int nodeIndex)
		{
			return (HPos)(nodeIndex % 2);
		}

		public static VPos GetVPos(int nodeIndex)
		{
			return (VPos)(nodeIndex / 2);
		}

		public Structure OccupyingStructure { get; set; }

		public List<NavNode> NavNodes { get; set; }

		public MeshRegion NavMeshRegion { get; set; }

		/// <summary>
		/// Needs NavNodes to hold at least NavNodeCount entries; skips self links and links already
		/// present.
		/// </summary>
		public void ConnectNavNodesFully()
		{
			for (int i = 0; i < GridSquare.NavNodeCount; i++)
			{
				for (int j = 0; j < GridSquare.NavNodeCount; j++)
				{
					if (i != j)
					{
						if (!NavNodes[i].Neighbours.Contains(NavNodes[j]))
						{
							NavNodes[i].Neighbours.Add(NavNodes[j]);
						}
					}
				}
			}
		}

		public void ClearInternalConnections()
		{
			for (int i = 0; i < GridSquare.NavNodeCount; i++)
			{
				for (int j = 0; j < GridSquare.NavNodeCount; j++)
				{
					if (i != j)
					{
						if (NavNodes[i].InternalConnections.Contains(NavNodes[j]))
						{
							NavNodes[i].InternalConnections.Remove(NavNodes[j]);
						}
					}
				}
			}
		}

		public bool IsBlocking(bool checkSight)
		{
			return OccupyingStructure != null && (checkSight ? OccupyingStructure.IsSightBlocking : OccupyingStructure.IsBlocking);
		}
	}
}
