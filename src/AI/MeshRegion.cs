/*
 * Describes one rectangular region of the nav mesh: its grid-cell extent, the world box derived
 * from that through the owning NavMesh, whether it is clear, and its portals to neighbours. Path
 * search reads GetCostToNeighbour, which stores the centre-to-centre distance per neighbour and
 * scales it by one of the static multiplier functions. It also reads GetPortalBounds, which turns
 * a shared border into a zero-thickness segment.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.World;
using Obbenor.Game.Util;

namespace Obbenor.Game.AI
{
	public class MeshRegion : IBoundedObject
	{
		/// <summary>
		/// Factors used only for neighbours that are not clear; a 4-unit step into such a region
		/// costs 20 with the cheap walls function and 120 with the expensive one.
		/// </summary>
		private const float NoMultiplier = 1;
		private const float LowMultiplier = 5;
		private const float HighMultiplier = 30;
		private const float VeryHighMultiplier = 10000;

		public bool IsClear;
		public List<Portal> Portals;


		// for cache-ability
		private NavMesh navMesh;
		private Dictionary<MeshRegion, float> cachedDistances;

		public MeshRegion(NavMesh navMesh, GridBounds gridBounds, bool isClear)
		{
			this.navMesh = navMesh;
			Portals = new List<Portal>();

			SetGridBounds(gridBounds);
			IsClear = isClear;
		}

		public delegate float TraversalCostMultiplier(MeshRegion region);

		public static float IgnoreWallsTraversalCostMultiplier(MeshRegion region)
		{
			return MeshRegion.NoMultiplier;
		}

		public static float CheapWallsTraversalCostMultiplier(MeshRegion region)
		{
			return region.IsClear ? MeshRegion.NoMultiplier : LowMultiplier;
		}

		public static float ExpensiveWallsTraversalCostMultiplier(MeshRegion region)
		{
			return region.IsClear ? MeshRegion.NoMultiplier : HighMultiplier;
		}

		public static float VeryExpensiveWallsTraversalCostMultiplier(MeshRegion region)
		{
			return region.IsClear ? MeshRegion.NoMultiplier : VeryHighMultiplier;
		}

		public Bounds2 Bounds { get; private set; }

		public GridBounds GridBounds { get; private set; }

		public void SetGridBounds(GridBounds gridBounds)
		{
			GridBounds = gridBounds;
			Bounds = GetBoundsFromGridBounds(GridBounds);
		}

		/// <summary>
		/// Finds how far along direction each axis takes to reach the box side it faces and uses
		/// the smaller; point (0,0), direction (1,1), max (4,2) gives 4 and 2, so the exit is
		/// (2,2).
		/// </summary>
		public Vec2 GetRegionExitPoint(Vec2 point, Vec2 direction)
		{
			var xEdge = direction.x < 0 ? Bounds.min.x : Bounds.max.x;
			var yEdge = direction.y < 0 ? Bounds.min.y : Bounds.max.y;
			var xToUse = (xEdge - point.x) / direction.x;
			var yToUse = (yEdge - point.y) / direction.y;

			if (direction.y == 0 || (xToUse < yToUse))
			{
				return point + direction * xToUse;
			}
			return point + direction * yToUse;
		}

		/// <summary>
		/// The stored value is the unscaled distance, so later calls with a different multiplier
		/// reuse it.
		/// </summary>
		public float GetCostToNeighbour(MeshRegion neighbour, TraversalCostMultiplier costMultiplier)
		{
			if (cachedDistances == null)
			{
				cachedDistances = new Dictionary<MeshRegion, float>();
			}

			var dist = cachedDistances.ContainsKey(neighbour) ? cachedDistances[neighbour] :
				(Bounds.center - neighbour.Bounds.center).magnitude;
			if (!cachedDistances.ContainsKey(neighbour))
			{
				cachedDistances.Add(neighbour, dist);
			}

			dist *= costMultiplier(neighbour);
			return (float) dist;
		}

		public void ClearCostCache()
		{
			if (cachedDistances != null)
			{
				cachedDistances.Clear();
			}
		}

		/// <summary>
		/// Widens this region one cell along x, then along y, and intersects with the other region
		/// to find the shared cells. That box is flattened across the border axis onto this
		/// region's edge, so its min and max are the portal ends. Throws if neither widened box
		/// touches the other region.
		/// </summary>
		public Bounds2 GetPortalBounds(MeshRegion otherRegion)
		{
			// treat us the right of the other region
			bool isHorizontalPortal;
			// just a little less than width and height will still include the first square of the other region in the
			// intersection, stupid inclusive sizing
			var boundsExtendedRight = new GridBounds(GridBounds.MinX - 1, GridBounds.MinY, GridBounds.MaxX + 1, GridBounds.MaxY);
			var boundsExtendedForward = new GridBounds(GridBounds.MinX, GridBounds.MinY - 1, GridBounds.MaxX, GridBounds.MaxY + 1);
			GridBounds portalGridBounds;
			if (boundsExtendedRight.Intersects(otherRegion.GridBounds))
			{
				isHorizontalPortal = true;
				portalGridBounds = boundsExtendedRight.Intersection(otherRegion.GridBounds);
			}
			// treat us to the left of the other region
			else if (boundsExtendedForward.Intersects(otherRegion.GridBounds))
			{
				isHorizontalPortal = false;
				portalGridBounds = boundsExtendedForward.Intersection(otherRegion.GridBounds);
			}
			else
			{
				throw new Exception("Portal requested for regions that don't share a border");
			}

			var portalBounds = GetBoundsFromGridBounds(portalGridBounds);
			var newCenter = portalBounds.center;
			var newExtents = portalBounds.extents;
			if (isHorizontalPortal)
			{
				newCenter.x = Bounds.ClosestPoint(portalBounds.center).x;
				newExtents.x = 0;
			}
			else
			{
				newCenter.y = Bounds.ClosestPoint(portalBounds.center).y;
				newExtents.y = 0;
			}

			portalBounds.center = newCenter;
			portalBounds.extents = newExtents;

			return portalBounds;
		}

		public Bounds2 GetBounds()
		{
			return Bounds;
		}

		private Bounds2 GetBoundsFromGridBounds(GridBounds gridBounds)
		{
			var boundingBox = navMesh.GetBoundsOfNavMeshSquare(gridBounds.MinX, gridBounds.MinY);
			boundingBox.Encapsulate(navMesh.GetBoundsOfNavMeshSquare(gridBounds.MaxX, gridBounds.MaxY));

			return boundingBox;
		}
	}
}
