/*
 * Covers the world grid with rectangular regions on a lattice of twice the grid's resolution,
 * where even cells stand for grid-square centres and odd cells for the thin gaps between squares.
 * The constructor tiles the grid with clear regions and links neighbours with portals;
 * OnObstacleAdded and OnObstacleRemoved then split, carve or re-clear regions, mainly through the
 * recursive InsertRegion. Each region is tracked in a list, a quad tree and on the grid squares
 * whose centre cell it covers, and each add or remove invalidates the A* path cache. The query
 * methods find the region holding a point and walk straight segments from region to region.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.Util;
using Obbenor.Game.Unity;
using Obbenor.Game.World;
using Obbenor.Game.Core;
using Obbenor.Game.IOC;

namespace Obbenor.Game.AI
{
    public class NavMesh
    {
        private WorldEngine worldEngine;

        public List<OffMeshPath> OffMeshPaths;

        public List<List<Vec2>> OffMeshPathCoords
        {
            get;
            set;
        }

		/// <summary>
        /// The percentage of the nav grid square's width and height that MeshRegion will 
        /// actually be (the rest of the square is taken up by a different MeshRegion).
        /// MeshRegions are created in a checkerboard pattern, with 80% squares adjacent to
        /// 20% squares and vice versa.
		/// </summary>
        public const float SquareCenterSize = 0.8f;

        private WorldGrid worldGrid;
        /// <summary>
        /// regions, regionQuadTree and each grid square's NavMeshRegion index the same regions and
        /// are changed together only by AddNewRegion and RemoveExistingRegion.
        /// </summary>
        private List<MeshRegion> regions;
        private QuadTree<MeshRegion> regionQuadTree;

        /// <summary>
        /// Initial tiles span 5 grid squares (10 nav cells) per side; the last row and column take
        /// what is left.
        /// </summary>
        private const int maxGridSquaresPerRegion = 5;

        public NavMesh(WorldEngine worldEngine, WorldGrid worldGrid)
        {
            this.worldEngine = worldEngine;
            this.worldGrid = worldGrid;

            this.regions = new List<MeshRegion>();

            // The quad tree bounds span one unit per grid square, centred on the origin like the
            // square positions.
            var quadTreeMax = new Vec2(worldGrid.Squares.Length * 1, worldGrid.Squares[0].Length * 1);
            this.regionQuadTree = new QuadTree<MeshRegion>(new Bounds2(Vec2.zero, quadTreeMax));

            AStarSolver.InvalidatePathCache();

            AddInitialRegions();
        }

        /// <summary>
        /// Context and logger are resolved again on each access.
        /// </summary>
        private Context context => this.worldEngine.Context;

        protected ILoggerHandler logger => this.context.GetInstance<ILoggerHandler>();

        /// <summary>
        /// Integer halving picks the grid square and an odd coordinate moves the centre half a unit
        /// toward the next square. Example: cell (3,4) is centred half a unit along x from grid
        /// square (1,2), 0.2 wide and 0.8 tall; even-even cells are 0.8 squares and odd-odd cells
        /// 0.2 squares.
        /// </summary>
        public Bounds2 GetBoundsOfNavMeshSquare(int x, int y)
        {
            var center = this.worldGrid.GetGridSquarePostion(x / 2, y / 2);

            if (x % 2 == 1)
            {
                center.x += 0.5f;
            }
            if (y % 2 == 1)
            {
                center.y += 0.5f;
            }

            Bounds2 bounds;

            if (x % 2 == 0 && y % 2 == 0)
            {
                bounds = new Bounds2(center, Vec2.one * 1 * SquareCenterSize);
            }
            else if ((x % 2 == 1) ^ (y % 2 == 1))
            {
                var size = Vec2.one * 1 * SquareCenterSize;
                if (x % 2 == 1)
                {
                    size.x = 1 * (1 - SquareCenterSize);
                }
                else
                {
                    size.y = 1 * (1 - SquareCenterSize);
                }

                bounds = new Bounds2(center, size);
            }
            else
            {
                bounds = new Bounds2(center, Vec2.one * 1 * (1 - SquareCenterSize));
            }

            return bounds;
        }

        /// <summary>
        /// Starting in the region holding start, repeatedly jumps to the region just past the
        /// current region's exit point until one contains end. With onlyClearRegions set, each
        /// region entered must be clear, while the start region is judged only by the half rule
        /// below. After 1000 hops the walk gives up with a logged error.
        /// </summary>
        public bool IsLineOnMesh(Vec2 start, Vec2 end, bool onlyClearRegions)
        {
            var currentRegion = this.GetRegionContainingPoint(start);
            if (currentRegion == null)
            {
                return false;
            }

            var point = start;
            var dir = (end - start);

            // From a blocked start region the segment is rejected when its forward exit is farther
            // than its backward exit, i.e. unless start lies in the half nearer the forward side.
            if (!currentRegion.IsClear)
            {
                var exit1 = currentRegion.GetRegionExitPoint(point, dir);
                var exit2 = currentRegion.GetRegionExitPoint(point, -dir);

                if ((exit1 - point).sqrMagnitude > (exit2 - point).sqrMagnitude)
                {
                    return false;
                }
            }

            // advanceVec has a Manhattan length of 0.5 to step past the exit edge; dir (3,4) gives
            // len 7 and a step of about (0.21,0.29).
            var len = Math.Abs(dir.x) + Math.Abs(dir.y);
            var advanceVec = dir * 0.5f / len;

            int tries = 1000;
            while (tries-- > 0)
            {
                if (currentRegion.Bounds.Contains(end))
                {
                    return true;
                }

                point = currentRegion.GetRegionExitPoint(point, dir);

                var advancedPoint = point + advanceVec;
                var prevRegion = currentRegion;
                currentRegion = this.GetRegionContainingPoint(advancedPoint);
                // No region, or the same region again, means the segment leaves the mesh or made
                // no progress.
                if (currentRegion == null
                        || currentRegion == prevRegion
                        || onlyClearRegions && !currentRegion.IsClear)
                {
                    return false;
                }
            }

            logger.LogError("NavMesh.IsLineOnMesh failed to return a result");

            return false;
        }

        /// <summary>
        /// Searches in three tiers: the region stored on the point's grid square, those on the
        /// eight neighbouring squares, then the quad tree. Regions covering only odd gap cells are
        /// never stored on a grid square, so only the quad tree finds them. When the quad tree
        /// returns regions but none contains the point, the first is returned anyway, so the result
        /// may not contain the point.
        /// </summary>
        public MeshRegion GetRegionContainingPoint(Vec2 point)
        {
            // Attempt to fetch the region containing the grid square containing this point.
            var regiom = this.worldGrid.GetGridSquareContainingPosition(point).NavMeshRegion;
            if (regiom != null)
            {
                if (regiom.Bounds.Contains(point))
                {
                    return regiom;
                }
            }

            int gridX, gridY;
            this.worldGrid.GetGridCoords(point, out gridX, out gridY);

            // If the grid square containing this position has no MeshRegion, then:
            // A) the region only *just* overlaps the border, because we did search on grid 
            // square bounds containing the point
            // B) the point intersects a Wall grid square where we can't have a MeshRegion.
            // We handle case A by searching the 8 neighbours of this grid square.
            for (int xOffset = -1; xOffset <= 1; xOffset++)
            {
                if (gridX + xOffset < 0 || gridX + xOffset >= this.worldGrid.Squares.Length)
                {
                    continue;
                }
                for (int yOffset = -1; yOffset <= 1; yOffset++)
                {
                    if (gridY + yOffset < 0 || gridY + yOffset >= this.worldGrid.Squares[0].Length)
                    {
                        continue;
                    }

                    regiom = this.worldGrid.Squares[gridX + xOffset][gridY + yOffset].NavMeshRegion;
                    if (regiom != null)
                    {
                        if ( regiom.Bounds.Contains(point))
                        {
                            return regiom;
                        }
                    }
                }
            }

            // If we haven't found a region containing this point yet:
            // A) We're overlapping a MeshRegion of a grid square, but did not find it due to some SquareCenterSize miscalculation
            // B) We're already startup up a region, in which case the region doesn't exist in the MeshRegion grid just yet
            List<MeshRegion> regions = new List<MeshRegion>(1);
            this.regionQuadTree.Query(new Bounds2(point, Vec2.one * 0.1f), regions);

            if (regions.Count > 0)
            {
                for (int i = 0; i < regions.Count; i++)
                {
                    if (regions[i].Bounds.Contains(point))
                    {
                        return regions[i];
                    }
                }

                return regions[0];
            }

            // Finally, we've failed to find a region containing the point.
            return null;
        }

        /// <summary>
        /// Considers only regions stored on the 3×3 grid squares around the point, skipping
        /// originalRegion and, with clearRegionsOnly, blocked ones. Distance is to the nearest
        /// point of each region's bounds and must be strictly under maxOffset, so ties keep the
        /// first found and no candidate yields null.
        /// </summary>
        public MeshRegion GetOffsetRegion(Vec2 point, MeshRegion originalRegion, float maxOffset, bool clearRegionsOnly)
        {
            // Helper routine that gets a region that is within a certain distance of a position,
            // which does not overlap the original region at that position.

            int gridX, gridY;
            this.worldGrid.GetGridCoords(point, out gridX, out gridY);

            MeshRegion closestRegion = null;
            float closestDist = maxOffset * maxOffset;

            for (int xOffset = -1; xOffset <= 1; xOffset++)
            {
                if (gridX + xOffset < 0 || gridX + xOffset >= this.worldGrid.Squares.Length)
                {
                    continue;
                }
                for (int yOffset = -1; yOffset <= 1; yOffset++)
                {
                    if (gridY + yOffset < 0 || gridY + yOffset >= this.worldGrid.Squares[0].Length)
                    {
                        continue;
                    }

                    var region = this.worldGrid.Squares[gridX + xOffset][gridY + yOffset].NavMeshRegion;

                    if (region != null 
                        && region != originalRegion
                        && (region.IsClear || !clearRegionsOnly))
                    {
                        var distSqr = (region.GetBounds().ClosestPoint(point) - point).sqrMagnitude;

                        if (distSqr < closestDist)
                        {
                            closestDist = distSqr;
                            closestRegion = region;
                        }
                    }
                }
            }

            return closestRegion;
        }

        public MeshRegion GetClosestMeshRegion(Vec2 point)
        {
            var region = GetRegionContainingPoint(point);
            // The expensive search runs only when no region is found by the cheap lookup.
            return region != null ? region : GetClosestMeshRegionExpensive(point);
        }

        /// <summary>
        /// Measures only the regions the local quad tree query returns, or every region on the mesh
        /// when it returns none.
        /// </summary>
        private MeshRegion GetClosestMeshRegionExpensive(Vec2 point)
        {
            var regions = new List<MeshRegion>(10);
            this.regionQuadTree.Query(new Bounds2(point, Vec2.one * 2), regions);

            if (regions.Count > 0)
            {
                return GetClosestMeshRegionInList(point, regions);
            }
            else
            {
                return GetClosestMeshRegionInList(point, this.regions);
            }
        }

        /// <summary>
        /// A point inside a region scores 0, ties keep the earlier region, and an empty list yields
        /// null.
        /// </summary>
        private MeshRegion GetClosestMeshRegionInList(Vec2 point, List<MeshRegion> meshRegions)
        {
            float closestDistance = float.MaxValue;
            MeshRegion closestRegion = null;

            for (int i = 0; i < meshRegions.Count; i++)
            {
                var closestPointDist = meshRegions[i].Bounds.ClosestPoint(point);
                var distanceBetween = (point - closestPointDist).sqrMagnitude;

                if (distanceBetween < closestDistance)
                {
                    closestDistance = distanceBetween;
                    closestRegion = meshRegions[i];
                }
            }

            return closestRegion;
        }

        /// <summary>
        /// Rebuilds the mesh over a new obstacle's grid rectangle. Regions are created only for
        /// structures without initial occupants. Edge and corner gap cells between squares of the
        /// same structure are filled so the obstacle becomes one block.
        /// </summary>
        public void OnObstacleAdded(Structure structure, int gridMinX, int gridMinY, int gridMaxX, int gridMaxY)
        {
            // Scale up to nav mesh coordinates (these are double the resolution of grid coords).
            var navMinX = 2 * gridMinX;
            // Max coordinates scale to 2*max, so the rectangle includes the gap cells between the
            // obstacle's own squares but not the ring around it; grid 3..4 becomes nav 6..8, with
            // 7 the gap between squares 3 and 4.
            var navMinY = 2 * gridMinY;
            var navMaxX = 2 * gridMaxX;
            var navMaxY = 2 * gridMaxY;

            // Always insert the obstacle bounds; no region is created there if the
            // added obstacle is non-traversable.
            var insertionBounds = new GridBounds(navMinX, navMinY, navMaxX, navMaxY);
            // A structure with initial occupants counts as non-traversable and its area is carved
            // out with no region; any other gets a blocked region that the wall cost multipliers
            // price. Trap structures insert a clear region.
            this.InsertRegion(insertionBounds, structure.InitialOccupantCount != 0, structure.HasTag(StructureTag.Trap));

            // Visits the one-cell ring around the obstacle, skipping cells outside the lattice.
            for (int xa = navMinX - 1; xa <= navMaxX + 1; xa++)
            {
                for (int ya = navMinY - 1; ya <= navMaxY + 1; ya++)
                {
                    if (xa < 0 || ya < 0 || xa >= this.worldGrid.Squares.Length * 2 || ya >= this.worldGrid.Squares[0].Length * 2)
                    {
                        continue;
                    }

                    var onXEdge = xa == navMinX - 1 || xa == navMaxX + 1;
                    var onYEdge = ya == navMinY - 1 || ya == navMaxY + 1;

                    // XOR keeps edge cells and skips the ring's four corners. Ring cells sit at
                    // odd coordinates, so an x-edge cell lies between squares (xa-1)/2 and
                    // (xa+1)/2, e.g. xa 5 checks squares 2 and 3 in row ya/2; y-edge cells work
                    // the same vertically.
                    if (onXEdge ^ onYEdge)
                    {
                        GridSquare square1 = null;
                        GridSquare square2 = null;

                        if (onXEdge && (xa - 1) / 2 >= 0 && (xa + 1) / 2 < this.worldGrid.Squares.Length)
                        {
                            square1 = this.worldGrid.Squares[(xa - 1) / 2][ya / 2];
                            square2 = this.worldGrid.Squares[(xa + 1) / 2][ya / 2];
                        }
                        else if (onYEdge && (ya - 1) / 2 >= 0 && (ya + 1) / 2 < this.worldGrid.Squares[0].Length)
                        {
                            square1 = this.worldGrid.Squares[xa / 2][(ya - 1) / 2];
                            square2 = this.worldGrid.Squares[xa / 2][(ya + 1) / 2];
                        }

                        // The edge lies between two squares of the same structure, so fill the gap.
                        if (square1 != null && square1.OccupyingStructure != null
                            && square2 != null && square2.OccupyingStructure != null
                            && square1.OccupyingStructure.IsSameStructure(square2.OccupyingStructure))
                        {
                            // With clear = false, a gap cell that splits an existing region
                            // becomes a blocked region; it is carved out with no region only when
                            // both squares have initial occupants.
                            this.InsertRegion(
                                new GridBounds(xa, ya, xa, ya),
                                square1.OccupyingStructure.InitialOccupantCount != 0 && square2.OccupyingStructure.InitialOccupantCount != 0,
                                false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-clears instead of rebuilding: regions on the freed squares become clear, and so do
        /// their portal neighbours touching the one-cell ring around the area, which reopens gap
        /// fills from OnObstacleAdded. Split shapes stay split. Only an area whose squares have no
        /// region at all is refilled, with one clear region.
        /// </summary>
        public void OnObstacleRemoved(int gridMinX, int gridMinY, int gridMaxX, int gridMaxY)
        {
            var nullCount = 0;
            var noneNullCount = 0;

            // Neighbouring regions that touch the cleared area become clear as well.
            var bounds = new GridBounds(gridMinX * 2 - 1, gridMinY * 2 - 1, gridMaxX * 2 + 1, gridMaxY * 2 + 1);
            for (int x = gridMinX; x <= gridMaxX; x++)
            {
                for (int y = gridMinY; y <= gridMaxY; y++)
                {
                    var gridSquare = this.worldGrid.Squares[x][y];

                    var region = gridSquare.NavMeshRegion;
                    
                    if (region == null)
                    {
                        nullCount++;
                    }
                    else
                    {
                        noneNullCount++;

                        region.IsClear = true;
                        region.ClearCostCache();

                        for (int i = 0; i < region.Portals.Count; i++)
                        {
                            var otherRegion = region.Portals[i].GetOtherRegion(region);
                            if (otherRegion.GridBounds.Intersects(bounds))
                            {
                                otherRegion.IsClear = true;
                            }
                            // Each neighbour's cost cache is reset, even when it stays blocked.
                            otherRegion.ClearCostCache();
                        }
                    }
                }
            }

            if (nullCount > 0)
            {
                // Areas with regions on only some squares are logged and left unchanged.
                if (noneNullCount == 0)
                {
                    var navMinX = 2 * gridMinX;
                    var navMinY = 2 * gridMinY;
                    var navMaxX = 2 * gridMaxX;
                    var navMaxY = 2 * gridMaxY;

                    var insertionBounds = new GridBounds(navMinX, navMinY, navMaxX, navMaxY);
                    this.InsertRegion(insertionBounds, nontraversable: false, clear: true);
                }
                else
                {
                    logger.LogWarning("Unexpected case of removing an obstacle occupying only a partially null nav mesh area");
                }
            }
        }

        /// <summary>
        /// The highest lattice index per axis is 2*(squares - 1). Example: 12 squares wide gives
        /// navWidth 22 and three columns covering 0..9, 10..19 and 20..22; 11 squares gives
        /// navWidth 20 and a last column one cell wide. Every tile starts clear.
        /// </summary>
        private void AddInitialRegions()
        {
            int navWidth = (this.worldGrid.Squares.Length - 1) * 2;
            int navHeight = (this.worldGrid.Squares[0].Length - 1) * 2;

            // Regions are sized in nav mesh coordinates, which are double the grid resolution.
            var navRegionSize = maxGridSquaresPerRegion * 2;

            var numXRegions = (navWidth / navRegionSize) + 1;
            var numYRegions = (navHeight / navRegionSize) + 1;

            for (int x = 0; x < numXRegions; x++)
            {
                for (int y = 0; y < numYRegions; y++)
                {
                    int width = x == numXRegions - 1
                        ? navWidth - (numXRegions - 1) * navRegionSize + 1
                        : navRegionSize;
                    int height = y == numYRegions - 1
                        ? navHeight - (numYRegions - 1) * navRegionSize + 1
                        : navRegionSize;

                    var region = new MeshRegion(
                        this,
                        new GridBounds(x * navRegionSize, y * navRegionSize, 
                            x * navRegionSize + width - 1, y * navRegionSize + height - 1),
                        true);
                    this.AddNewRegion(region);
                }
            }

            // Link up the regions.
            for (int x = 0; x < numXRegions; x++)
            {
                for (int y = 0; y < numYRegions; y++)
                {
                    // Square (5x, 5y) sits at nav cell (10x, 10y), the lowest corner of tile (x,
                    // y), so its region is that tile; each tile links to the next tile in x and in
                    // y.
                    var region = this.worldGrid.Squares[x * maxGridSquaresPerRegion][y * maxGridSquaresPerRegion].NavMeshRegion;
                    if (x < numXRegions - 1)
                    {
                        Portal.CreatePortal(region, this.worldGrid.Squares[(x + 1) * maxGridSquaresPerRegion][y * maxGridSquaresPerRegion].NavMeshRegion);
                    }
                    if (y < numYRegions - 1)
                    {
                        Portal.CreatePortal(region, this.worldGrid.Squares[x * maxGridSquaresPerRegion][(y + 1) * maxGridSquaresPerRegion].NavMeshRegion);
                    }
                }
            }
        }

        /// <summary>
        /// Branches on how many existing regions the bounds overlap. With several, it recurses once
        /// per intersection so each call meets one region. With none, it adds a region that is
        /// always clear, whatever the clear flag, and links it to every bordering region. With one,
        /// it replaces that region with the inserted piece plus up to four leftover strips. A
        /// nontraversable insert gets no region, leaving a hole without portals.
        /// </summary>
        private void InsertRegion(GridBounds insertingBounds, bool nontraversable = false, bool clear = false)
        {
            var overlappingRegions = new List<MeshRegion>();

            for (int i = 0; i < this.regions.Count; i++)
            {
                if (insertingBounds.Intersects(this.regions[i].GridBounds))
                {
                    overlappingRegions.Add(this.regions[i]);
                }
            }

            // The overlap list is fixed before recursing, so regions created by inner calls don't
            // change this loop.
            if (overlappingRegions.Count > 1)
            {
                for (int i = 0; i < overlappingRegions.Count; i++)
                {
                    this.InsertRegion(insertingBounds.Intersection(overlappingRegions[i].GridBounds), nontraversable, clear);
                }
            }
            else if (overlappingRegions.Count == 0)
            {
                if (!nontraversable)
                {
                    var region = new MeshRegion(this, insertingBounds, true);

                    this.AddNewRegion(region);

                    for (int i = 0; i < this.regions.Count; i++)
                    {
                        if (region.GridBounds.Borders(regions[i].GridBounds))
                        {
                            Portal.CreatePortal(region, this.regions[i]);
                        }
                    }
                }
            }
            else
            {
                // Removal runs before the additions because it nulls the grid squares' region
                // references, which the new pieces then refill.
                var targetRegion = overlappingRegions[0];

                this.RemoveExistingRegion(targetRegion);

                var initialBounds = targetRegion.GridBounds;

                // Wider-than-tall regions keep full-height strips on both x sides; others keep
                // full-length strips on both y sides, with short strips beside the piece. Example:
                // region 0..9 by 0..9 with 4..5 by 4..5 inserted leaves 0..9×0..3, 0..9×6..9,
                // 0..3×4..5 and 6..9×4..5.
                var splitOnVertical = initialBounds.Height < initialBounds.Width;

                var newRegions = new List<MeshRegion>();
                if (!nontraversable)
                {
                    newRegions.Add(new MeshRegion(this, insertingBounds, clear));
                }

                List<GridBounds> newAreas;

                if (splitOnVertical)
                {
                    newAreas = new List<GridBounds>() {
                        new GridBounds(initialBounds.MinX, initialBounds.MinY, insertingBounds.MinX - 1, initialBounds.MaxY),
                        new GridBounds(insertingBounds.MaxX + 1, initialBounds.MinY, initialBounds.MaxX, initialBounds.MaxY),
                        new GridBounds(insertingBounds.MinX, initialBounds.MinY, insertingBounds.MaxX, insertingBounds.MinY - 1),
                        new GridBounds(insertingBounds.MinX, insertingBounds.MaxY + 1, insertingBounds.MaxX, initialBounds.MaxY)
                    };
                }
                else
                {
                    newAreas = new List<GridBounds>() {
                        new GridBounds(initialBounds.MinX, initialBounds.MinY, initialBounds.MaxX, insertingBounds.MinY - 1),
                        new GridBounds(initialBounds.MinX, insertingBounds.MaxY + 1, initialBounds.MaxX, initialBounds.MaxY),
                        new GridBounds(initialBounds.MinX, insertingBounds.MinY, insertingBounds.MinX - 1, insertingBounds.MaxY),
                        new GridBounds(insertingBounds.MaxX + 1, insertingBounds.MinY, initialBounds.MaxX, insertingBounds.MaxY)
                    };
                }

                for (int i = 0; i < newAreas.Count; i++)
                {
                    // Strips are empty where the inserted piece reaches the old edge; the rest are
                    // always created clear, whatever the old region's state.
                    if (newAreas[i].Width > 0 && newAreas[i].Height > 0)
                    {
                        newRegions.Add(new MeshRegion(
                            this,
                            newAreas[i],
                            true));
                    }
                }

                for (int i = 0; i < newRegions.Count; i++)
                {
                    this.AddNewRegion(newRegions[i]);
                }

                var otherRegions = new List<MeshRegion>();

                // Each former neighbour loses its portal to the discarded region; the discarded
                // region's own list is left as is.
                for (int i = 0; i < targetRegion.Portals.Count; i++)
                {
                    var otherRegion = targetRegion.Portals[i].GetOtherRegion(targetRegion);
                    otherRegions.Add(otherRegion);
                    otherRegion.Portals.Remove(targetRegion.Portals[i]);
                }

                // Join the new regions
                for (int i = 0; i < newRegions.Count; i++)
                {
                    for (int j = i + 1; j < newRegions.Count; j++)
                    {
                        if (newRegions[i].GridBounds.Borders(newRegions[j].GridBounds))
                        {
                            Portal.CreatePortal(newRegions[i], newRegions[j]);
                        }
                    }
                }

                // Pieces link only to each other and to the old region's former neighbours,
                // wherever their grid bounds border.
                for (int i = 0; i < newRegions.Count; i++)
                {
                    for (int j = 0; j < otherRegions.Count; j++)
                    {
                        if (newRegions[i].GridBounds.Borders(otherRegions[j].GridBounds))
                        {
                            Portal.CreatePortal(newRegions[i], otherRegions[j]);
                        }
                    }
                }

            }
        }

        private void AddNewRegion(MeshRegion region)
        {
            this.regions.Add(region);
            this.regionQuadTree.Insert(region);

            this.AllocateMeshRegionToGridSquares(region.GridBounds, region);

            // New objects and unitialised regions can be added dynamically. Invalidate the path cache.
            AStarSolver.InvalidatePathCache();
        }

        private void RemoveExistingRegion(MeshRegion region)
        {
            this.regions.Remove(region);
            this.regionQuadTree.Remove(region);

            this.AllocateMeshRegionToGridSquares(region.GridBounds, null);

            // New objects and unitialised regions can be added dynamically. Invalidate the path cache.
            AStarSolver.InvalidatePathCache();
        }

        /// <summary>
        /// Only even-even lattice cells correspond to grid squares, so gap cells are skipped;
        /// passing null detaches a region from its squares.
        /// </summary>
        private void AllocateMeshRegionToGridSquares(GridBounds bounds, MeshRegion region)
        {
            for (int x = bounds.MinX; x <= bounds.MaxX; x++)
            {
                if (x % 2 != 0)
                {
                    continue;
                }

                for (int y = bounds.MinY; y <= bounds.MaxY; y++)
                {
                    if (y % 2 != 0)
                    {
                        continue;
                    }
                    
                    this.worldGrid.Squares[x / 2][y / 2].NavMeshRegion = region;
                }
            }
        }

        public void Update()
        {

        }
    }
}
