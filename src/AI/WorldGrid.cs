/*
 * Divides the world rectangle, centred on the origin, into square cells gridSpacing wide, each
 * holding its occupying structure and its nav nodes. Nav nodes sit on cell corners and are shared
 * by neighbouring cells, so the node graph is continuous across the grid. Adding or removing a
 * structure checks bounds and overlap, snaps the structure's position to the centre of its
 * footprint, marks the cells, rewrites the touched cells' node links and then notifies the
 * NavMesh. The remaining methods convert between world points and cell coordinates, sample lines
 * for blocking structures and search for free space.
 */
namespace Obbenor.Game.AI
{
    using System.Collections.Generic;
    using Core;
    using IOC;
    using World;
    using Util;

    public class WorldGrid
    {
        private WorldEngine worldEngine;

        // Total size of drawable world
        private float worldSizeX;
        private float worldSizeY;

        // Size of each grid cube
        private float gridSpacing;

        // Number of grid cells
        private int gridSizeX;
        private int gridSizeY;

        // world origin in relation to the center of the closest gridsquare.
        // In other words, the negated distance between the bottom left corner of the world
        // and the center of the bottom left gridsquare.
        private Vec2 worldOriginOffset;

        /// <summary>
        /// Indexed [x][y] with [0][0] the bottom-left cell; every column holds gridSizeY cells.
        /// </summary>
        public GridSquare[][] Squares { get; private set; }
        public NavMesh NavMesh { get; private set; }

        public WorldGrid(WorldEngine worldEngine, float worldSizeX, float worldSizeY, float gridSpacing)
        {
            this.worldEngine = worldEngine;
            this.worldSizeX = worldSizeX;
            this.worldSizeY = worldSizeY;
            this.gridSpacing = gridSpacing;
            // Cell counts round up, so the last row and column may reach past the world edge: a
            // 10-unit world with spacing 3 gets 4 cells covering 12 units.
            gridSizeX = GetGridSize(worldSizeX, gridSpacing);
            gridSizeY = GetGridSize(worldSizeY, gridSpacing);
            // Equals the world's bottom-left corner; subtracting it turns a world point into an
            // offset from that corner.
            worldOriginOffset = new Vec2(-worldSizeX / 2f, -worldSizeY / 2f);

            InitGrid();
            InitNavNodes();

            NavMesh = new NavMesh(worldEngine, this);
        }

        private Context context { get { return this.worldEngine.Context; } }
        private ILoggerHandler logger { get { return this.context.GetInstance<ILoggerHandler>(); } }

        public static int GetGridSize(float worldSize, float gridSpacing)
        {
            return (int)System.Math.Ceiling((double)(worldSize / gridSpacing));
        }

        public bool AddStructure(Structure structure)
        {
            return ToggleStructure(structure, true);
        }

        public void RemoveStructure(Structure structure)
        {
            ToggleStructure(structure, false);
        }

        /// <summary>
        /// Steps from the footprint centre to the centre of its lowest-left cell, so the lookup
        /// never falls on a cell edge. With spacing 1, extent 3 moves back 1 unit and extent 2
        /// moves back 0.5. Returns whether that point lies inside the world.
        /// </summary>
        public bool GetMinGridCoords(Vec2 center, int xExtent, int yExtent, out int minX, out int minY)
        {
            Vec2 min = center;
            min.x -= ((xExtent / 2f) - 0.5f) * this.gridSpacing;
            min.y -= ((yExtent / 2f) - 0.5f) * this.gridSpacing;

            return this.GetGridCoords(min, out minX, out minY);
        }

        public bool GetMinGridCoords(Structure structure, out int minX, out int minY)
        {
            return this.GetMinGridCoords(structure.Position, structure.GridSizeX, structure.GridSizeY, out minX, out minY);
        }

        /// <summary>
        /// Coordinates are not bounds-checked, so an area reaching outside Squares throws
        /// IndexOutOfRangeException. A structure covering several cells is listed once.
        /// </summary>
        public List<Structure> GetBlockingStructuresInArea(int minX, int minY, int xExtent, int yExtent)
        {
            List<Structure> found = new List<Structure>();
            int maxX = minX + xExtent - 1;
            int maxY = minY + yExtent - 1;
            for (int x = minX; x <= maxX; x++)
            {
                for (int y = minY; y <= maxY; y++)
                {
                    Structure structure = this.Squares[x][y].OccupyingStructure;
                    if (structure != null && structure.IsBlocking && !found.Contains(structure))
                    {
                        found.Add(structure);
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Shared by add and remove. Any failed check logs and returns false without touching the
        /// cells, though the buildable-area check comes after structure.Position has already been
        /// moved.
        /// </summary>
        private bool ToggleStructure(Structure structure, bool addingStructure)
        {
            int minX;
            int minY;
            if (!this.GetMinGridCoords(structure, out minX, out minY))
            {
                logger.LogWarning("Structure is out of bounds: " + structure.Id);
                return false;
            }

            int maxX = minX + structure.GridSizeX - 1;
            int maxY = minY + structure.GridSizeY - 1;
            // Only the top-right corner needs the array check here, since a true result from
            // GetMinGridCoords puts the bottom-left corner inside the world and so at non-negative
            // indices.
            if (maxX >= this.Squares.Length || maxY >= this.Squares[maxX].Length)
            {
                logger.LogWarning("Structure is out of bounds: " + structure.Id);
                return false;
            }

            for (int x = minX; x <= maxX; x++)
            {
                for (int y = minY; y <= maxY; y++)
                {
                    Structure current = this.Squares[x][y].OccupyingStructure;
                    // An add fails on any occupied cell; when the structure being added is a wall,
                    // the failure is silent.
                    if (addingStructure && current != null)
                    {
                        if (!structure.IsWall())
                        {
                            logger.LogWarning(string.Format("Structure {0} location blocked by structure {1}", structure.Id, current.Id));
                        }
                        return false;
                    }
                    else if (!addingStructure && current != null && current != structure)
                    {
                        logger.LogWarning("Removing structure on squares containing a different structure?!");
                        return false;
                    }
                }
            }

            if (maxX >= this.gridSizeX || maxY >= this.gridSizeY)
            {
                logger.LogWarning("new structure does not fit inside WorldGrid");
                return false;
            }

            Vec2 position = Vec2.zero;
            // Centre of the footprint in world units. Spacing 1, world 10, cells 2 to 3: (2 + 0.5
            // + 0.5) × 1 − 5 = −2, the line between the two cells.
            position.x = (minX + ((maxX - minX) / 2f) + 0.5f) * this.gridSpacing;
            position.y = (minY + ((maxY - minY) / 2f) + 0.5f) * this.gridSpacing;
            position += this.worldOriginOffset;
            structure.Position = position;

            // Blocking buildings must also have their centre at or beyond the building minimum
            // point on both axes.
            if (addingStructure && structure.IsBuilding() && structure.IsBlocking)
            {
                Vec2 minPoint = this.worldEngine.GetBuildingMinPoint();
                Vec2 structurePos = position;
                if (structurePos.x < minPoint.x || structurePos.y < minPoint.y)
                {
                    logger.LogWarning("New structure does not fit inside buildable area.");
                    return false;
                }
            }

            for (int x = minX; x <= maxX; x++)
            {
                for (int y = minY; y <= maxY; y++)
                {
                    this.Squares[x][y].OccupyingStructure = (addingStructure ? structure : null);
                }
            }

            // Runs after the cells are written, because UpdateNavNodes reads OccupyingStructure to
            // decide each cell's links.
            UpdateNavNodes(minX, maxX, minY, maxY);

            if (addingStructure)
            {
                NavMesh.OnObstacleAdded(structure, minX, minY, maxX, maxY);
            }
            else
            {
                NavMesh.OnObstacleRemoved(minX, minY, maxX, maxY);
            }

            return true;
        }

        private void InitGrid()
        {
            Squares = new GridSquare[gridSizeX][];

            for (int x = 0; x < this.gridSizeX; x++)
            {
                Squares[x] = new GridSquare[gridSizeY];
                for (int y = 0; y < this.gridSizeY; y++)
                {
                    Squares[x][y] = new GridSquare();
                }
            }
        }

        /// <summary>
        /// Walks x outer and y inner, so the cell to the left and the cell below are always
        /// finished before the current one. A node on a side shared with one of them is reused
        /// rather than created; for an inner cell only the top-right node is new. Nodes are
        /// appended in nodeIndex order, so each cell's list index matches GetNodeIndex.
        /// </summary>
        private void InitNavNodes()
        {
            for (int x = 0; x < this.gridSizeX; x++)
            {
                for (int y = 0; y < this.gridSizeY; y++)
                {
                    GridSquare current = this.Squares[x][y];
                    Vec2 worldPosition = this.GetGridSquarePostion(x, y);

                    for (int nodeIndex = 0; nodeIndex < GridSquare.NavNodeCount; nodeIndex++)
                    {
                        GridSquare.HPos hPos = GridSquare.GetHPos(nodeIndex);
                        GridSquare.VPos vPos = GridSquare.GetVPos(nodeIndex);

                        if (x > 0 && hPos == GridSquare.HPos.Left)
                        {
                            // Overlap with horizontal neighbor (left)
                            current.NavNodes.Add(this.Squares[x - 1][y].NavNodes[GridSquare.GetNodeIndex(GridSquare.HPos.Right, vPos)]);
                        }
                        else if (y > 0 && vPos == GridSquare.VPos.Bottom)
                        {
                            // Overlap with vertical neighbor (bottom)
                            current.NavNodes.Add(this.Squares[x][y - 1].NavNodes[GridSquare.GetNodeIndex(hPos, GridSquare.VPos.Top)]);
                        }
                        else
                        {
                            // Create nav nodes
                            // Index offset from square center for both possible axes: -1 +1
                            Vec2 offset = new Vec2(((int)hPos * 2 - 1) * gridSpacing / 2f, ((int)vPos * 2 - 1) * gridSpacing / 2f);
                            // Each new node therefore lies at a cell corner, half a spacing from
                            // the centre on both axes.
                            current.NavNodes.Add(new NavNode(worldPosition + offset));
                        }
                    }

                    current.ConnectNavNodesFully();
                }
            }
        }

        /// <summary>
        /// Only cells in the given rectangle change. An occupied cell gains entries in its nodes'
        /// InternalConnections; a cell left empty gets ConnectNavNodesFully and its
        /// InternalConnections cleared.
        /// </summary>
        private void UpdateNavNodes(int minX, int maxX, int minY, int maxY)
        {
            for (int x = minX; x <= maxX; x++)
            {
                for (int y = minY; y <= maxY; y++)
                {
                    GridSquare current = this.Squares[x][y];
                    if (current.OccupyingStructure != null)
                    {
                        // Add new internal connections between diagonally opposite nav nodes
                        for (int nodeIndex = 0; nodeIndex < current.NavNodes.Count; nodeIndex++)
                        {
                            GridSquare.HPos hPos = GridSquare.GetHPos(nodeIndex);
                            GridSquare.VPos vPos = GridSquare.GetVPos(nodeIndex);
                            GridSquare.HPos targetHPos = (hPos == GridSquare.HPos.Left ? GridSquare.HPos.Right : GridSquare.HPos.Left);
                            GridSquare.VPos targetVPos = (vPos == GridSquare.VPos.Bottom ? GridSquare.VPos.Top : GridSquare.VPos.Bottom);

                            int targetIndex = GridSquare.GetNodeIndex(targetHPos, targetVPos);
                            // Each diagonal pair already joined as Neighbours is also added to
                            // InternalConnections, once from each end as the loop reaches both
                            // nodes.
                            if (current.NavNodes[nodeIndex].Neighbours.Contains(current.NavNodes[targetIndex]))
                            {
                                current.NavNodes[nodeIndex].InternalConnections.Add(current.NavNodes[targetIndex]);
                            }
                        }

                        // Update horizontal nav nodes
                        for (int side = -1; side <= 1; side += 2)
                        {
                            bool disconnected;
                            // A side counts as closed when it faces the world edge or a cell of
                            // the same structure; its two corner nodes are then entered in each
                            // other's InternalConnections.
                            if (x + side < 0 || x + side > gridSizeX - 1)
                            {
                                // Adjacent to wall, disconnect
                                disconnected = true;
                            }
                            else
                            {
                                GridSquare adjacent = this.Squares[x + side][y];
                                disconnected = (adjacent.OccupyingStructure != null && current.OccupyingStructure.IsSameStructure(adjacent.OccupyingStructure));
                            }

                            if (disconnected)
                            {
                                // (side + 1) / 2 maps side -1 to enum value 0 and +1 to 1,
                                // choosing the column of nodes on that side.
                                GridSquare.HPos horizontal = (GridSquare.HPos)((side + 1) / 2);

                                current.NavNodes[GridSquare.GetNodeIndex(horizontal, GridSquare.VPos.Bottom)].InternalConnections.Add(current.NavNodes[GridSquare.GetNodeIndex(horizontal, GridSquare.VPos.Top)]);
                                current.NavNodes[GridSquare.GetNodeIndex(horizontal, GridSquare.VPos.Top)].InternalConnections.Add(current.NavNodes[GridSquare.GetNodeIndex(horizontal, GridSquare.VPos.Bottom)]);
                            }
                        }

                        // Update vertical nav nodes
                        for (int side = -1; side <= 1; side += 2)
                        {
                            bool disconnected;
                            if (y + side < 0 || y + side > gridSizeY - 1)
                            {
                                // Adjacent to end, disconnect
                                disconnected = true;
                            }
                            else
                            {
                                GridSquare adjacent = this.Squares[x][y + side];
                                disconnected = (adjacent.OccupyingStructure != null && current.OccupyingStructure.IsSameStructure(adjacent.OccupyingStructure));
                            }

                            if (disconnected)
                            {
                                GridSquare.VPos vertical = (GridSquare.VPos)((side + 1) / 2);

                                current.NavNodes[GridSquare.GetNodeIndex(GridSquare.HPos.Right, vertical)].InternalConnections.Add(current.NavNodes[GridSquare.GetNodeIndex(GridSquare.HPos.Left, vertical)]);
                                current.NavNodes[GridSquare.GetNodeIndex(GridSquare.HPos.Left, vertical)].InternalConnections.Add(current.NavNodes[GridSquare.GetNodeIndex(GridSquare.HPos.Right, vertical)]);
                            }
                        }
                    }
                    else
                    {
                        // No structure, reconnect nodes
                        current.ConnectNavNodesFully();
                        current.ClearInternalConnections();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the grid coords of the item that is at the given world position. Does 
        /// NOT return a coordinate if the world point is outside of the world.
        /// </summary>
        /// <param name="worldPos">World position</param>
        /// <param name="gridX">X coordinate of grid</param>
        /// <param name="gridY">Y coordinate of grid</param>
        /// <returns><c>true</c> if the given point was inside the grid, <c>false</c> otherwise.</returns>
        public bool GetGridCoords(Vec2 worldPos, out int gridX, out int gridY)
        {
            // Coordinates are produced even for points outside the world, and truncation rounds
            // slightly negative offsets toward zero into cell 0. Spacing 1, world 10: (-4.2, 3.7)
            // gives offset (0.8, 8.7), cell (0, 8), and true; (6, 0) gives cell (11, 5) and false.
            Vec2 relativePos = worldPos - this.worldOriginOffset;
            gridX = (int)(relativePos.x / this.gridSpacing);
            gridY = (int)(relativePos.y / this.gridSpacing);

            return (System.Math.Abs(worldPos.x) <= this.worldSizeX / 2f && System.Math.Abs(worldPos.y) <= this.worldSizeY / 2f);
        }

        public Vec2 GetPosClampedToWorld(Vec2 inputPos)
        {
            Vec2 outputPosition = inputPos;
            // Keeps points inside the world rectangle, edges included.
            outputPosition.x = MathUtil.Clamp(outputPosition.x, this.worldOriginOffset.x, this.worldOriginOffset.x + this.worldSizeX);
            outputPosition.y = MathUtil.Clamp(outputPosition.y, this.worldOriginOffset.y, this.worldOriginOffset.y + this.worldSizeY);
            return outputPosition;
        }

        public GridSquare GetSquareAtCoords(int x, int y)
        {
            return this.Squares[x][y];
        }

        public Vec2 GetGridSquarePostion(int xCoord, int yCoord)
        {
            // Centre of a cell: spacing 1 and world 10 put cell (0, 0) at (-4.5, -4.5).
            return new Vec2((xCoord + 0.5f) * gridSpacing - worldSizeX / 2f, (yCoord + 0.5f) * gridSpacing - worldSizeY / 2f);
        }

        public GridSquare GetGridSquareContainingPosition(Vec2 point, bool clamp = true)
        {
            int gridX;
            int gridY;
            this.GetGridCoords(point, out gridX, out gridY);
            // With clamp, points outside the world resolve to the nearest edge cell; without it,
            // coordinates out of range yield null.
            if (clamp)
            {
                gridX = MathUtil.Clamp(gridX, 0, gridSizeX - 1);
                gridY = MathUtil.Clamp(gridY, 0, gridSizeY - 1);
            }

            GridSquare current = null;
            if (gridX >= 0 && gridX < Squares.Length && gridY >= 0 && gridY < Squares[gridX].Length)
            {
                current = Squares[gridX][gridY];
            }

            return current;
        }

        public Vec2 GetNearestPointInGridSquareContainingStartPoint(Vec2 origin, Vec2 target)
        {
            int gridX;
            int gridY;
            // The square is chosen from origin without clamping, and the result is target pulled
            // inside that square's bounds.
            this.GetGridCoords(origin, out gridX, out gridY);
            Vec2 squarePos = this.GetGridSquarePostion(gridX, gridY);

            float closestX = MathUtil.Clamp(target.x, squarePos.x - (this.gridSpacing / 2f), squarePos.x + (this.gridSpacing / 2f));
            float closestY = MathUtil.Clamp(target.y, squarePos.y - (this.gridSpacing / 2f), squarePos.y + (this.gridSpacing / 2f));

            return new Vec2(closestX, closestY);
        }

        public Vec2 GetCenterOfArea(int originX, int originY, int extentX, int extentY)
        {
            // Origin cell centre plus half of (extent − 1) cells per axis: a 3-wide area moves 1
            // cell, a 2-wide one half a cell.
            Vec2 basePos = this.GetGridSquarePostion(originX, originY);
            // The offset is counted in cells and scaled by gridSpacing into world units.
            Vec2 offset = new Vec2(extentX - 1, extentY - 1) * (gridSpacing / 2f);
            return basePos + offset;
        }

        public NavNode GetNearestNavNodeWithConnections(Vec2 point)
        {
            // Only nodes with at least one neighbour qualify; returns null when the clamped square
            // has none.
            GridSquare current = GetGridSquareContainingPosition(point);
            float distance = float.MaxValue;
            NavNode node = null;

            for (int i = 0; i < current.NavNodes.Count; i++)
            {
                if (current.NavNodes[i].Neighbours.Count > 0)
                {
                    float testDistance = (current.NavNodes[i].Position - point).sqrMagnitude;
                    if (testDistance < distance)
                    {
                        distance = testDistance;
                        node = current.NavNodes[i];
                    }
                }
            }

            return node;
        }

        public Structure GetBlockingStructureOnLine(Vec2 start, Vec2 end, bool checkBlockedForSight = false, List<Structure> structuresToIgnore = null, bool ignoreAllNature = false)
        {
            // If start is within a structure, move the start forward a little
            GridSquare grid = GetGridSquareContainingPosition(start);
            if (grid.IsBlocking(checkBlockedForSight))
            {
                // Nudges 0.2 units toward end so a line that starts in a blocking cell is not
                // stopped by that cell when a short step leaves it; otherwise start stays put.
                float offset = 0.2f;
                Vec2 startOffset = (end - start).normalized * offset;
                GridSquare offsetGrid = GetGridSquareContainingPosition(start + startOffset);
                if (!offsetGrid.IsBlocking(checkBlockedForSight))
                {
                    start += startOffset;
                }
            }

            // Samples every half cell: length 3 with spacing 1 gives 7 steps and 8 samples, start,
            // each 0.5 along, then end. When start equals end, direction divides by zero but is
            // never applied, since a single step samples start and then end.
            float checkDistance = gridSpacing / 2f;

            Vec2 ray = end - start;
            float magnitude = ray.magnitude;
            Vec2 direction = ray / magnitude;
            Vec2 movementPerCheck = direction * checkDistance;
            Vec2 checkPosition = start;

            for (int i = 0, amountOfChecksRequired = (int)((double)magnitude / checkDistance) + 1; i <= amountOfChecksRequired; i++)
            {
                GridSquare square = GetGridSquareContainingPosition(checkPosition);

                if (square.OccupyingStructure != null)
                {
                    bool blockingStructureFound = false;
                    if (!checkBlockedForSight)
                    {
                        blockingStructureFound = square.OccupyingStructure.IsBlocking;
                    }
                    else
                    {
                        blockingStructureFound = square.OccupyingStructure.IsSightBlocking;
                    }

                    // A hit counts only if it blocks movement (or sight, when checkBlockedForSight
                    // is set), is not in structuresToIgnore, and is not a Nature-tagged structure
                    // skipped by ignoreAllNature.
                    if (blockingStructureFound)
                    {
                        if (structuresToIgnore == null || !structuresToIgnore.Contains(square.OccupyingStructure))
                        {
                            if (!ignoreAllNature || !square.OccupyingStructure.HasTag(StructureTag.Nature))
                            {
                                return square.OccupyingStructure;
                            }
                        }
                    }
                }

                // Make sure that we land on the end position
                if (i + 1 == amountOfChecksRequired)
                {
                    checkPosition = end;
                }
                else
                {
                    checkPosition += movementPerCheck;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds an open area of the given square size in the grid
        /// </summary>
        /// <param name="xSize">Horizontal size of area</param>
        /// <param name="ySize">Vertical size of area</param>
        /// <param name="foundPosition">The found open position or default</param>
        /// <returns><c>true</c> if an open area of the given size was found; <c>false </c> otherwise.</returns>
        public bool GetOpenPositionFromTopRight(int xSize, int ySize, out Vec2 foundPosition)
        {
            // Scans in L-shaped sweeps from the top-right: for each i, column i from the top down
            // to row i, then row i from column i + 1 rightwards. On a 4×4 grid with size 1 the
            // order is (3,3), (2,3), (2,2), (3,2), (1,3), (1,2), (1,1), (2,1), (3,1), then column
            // and row 0. The first clear anchor wins and its area centre is returned.
            for (int i = Squares.Length - 1 - (xSize - 1); i >= 0; i--)
            {
                int yStartX = i;
                int yStart = Squares[0].Length - 1 - (ySize - 1);
                for (int j = yStart; j >= yStartX; j--)
                {
                    if (this.IsAreaClear(yStartX, j, xSize, ySize))
                    {
                        foundPosition = this.GetCenterOfArea(yStartX, j, xSize, ySize);
                        return true;
                    }
                }

                yStart = i;
                yStartX = i + 1;
                // The row leg is skipped when an area anchored on row i would pass the top of the
                // grid.
                for (int j = yStartX; yStart <= Squares[0].Length - ySize && j <= Squares.Length - 1 - (xSize - 1); j++)
                {
                    if (this.IsAreaClear(j, yStart, xSize, ySize))
                    {
                        foundPosition = this.GetCenterOfArea(j, yStart, xSize, ySize);
                        return true;
                    }
                }
            }

            foundPosition = default(Vec2);
            return false;
        }

        /// <summary>
        /// Only blocking structures count as obstacles; coordinates are not bounds-checked, so
        /// callers must keep the area inside Squares.
        /// </summary>
        private bool IsAreaClear(int xLeft, int yBottom, int xSize, int ySize)
        {
            for (int x = xLeft; x <= xLeft + xSize - 1; x++)
            {
                for (int y = yBottom; y <= yBottom + ySize - 1; y++)
                {
                    if (this.Squares[x][y].OccupyingStructure != null && this.Squares[x][y].OccupyingStructure.IsBlocking)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
