using System.Collections.Generic;
using Obbenor.Game.World;

namespace Obbenor.Game.AI
{
    /// <summary>
    /// Plans a route by running A* over mesh regions, then pulls it tight through the shared
    /// borders with a funnel pass. All search state is static and reused, so calls must not
    /// overlap.
    /// </summary>
    public class AStarSolver
    {
		/// <summary>
		/// Most recently used paths sit at the front. Entries are copies, so callers can change the
		/// lists they are handed without touching the cache.
		/// </summary>
		private static LinkedList<List<NavNode>> cachedPaths = new LinkedList<List<NavNode>>();
        private static HashSet<MeshRegion> closedSet;
        private static SortedOpenSet openSet;
        private static Dictionary<MeshRegion, MeshRegion> cameFrom;
        private static Dictionary<MeshRegion, float> gScore;

        private delegate float HeuristicEstimate(MeshRegion region);

        /// <summary>
        /// If we are asked to get a path whose end points are within this many units from
        /// the start and end points of a cached path then we return the associated path.
        /// </summary>
        private const float DistanceToUseCachedPath = 3.5f;

        /// <summary>
        /// The maximum number of non-unique paths (in terms of their start and end points)
        /// that we will store in the path cache list.
        /// </summary>
        private const int MaxPathsToCache = 40;

        /// <summary>
        /// The minimum number of path nodes that a path must contain before we would bother to cache it.
        /// </summary>
        private const int MinPathLengthToCache = 3;

        /// <summary>
        /// An open set kept sorted by ascending f score, so the lowest entry is always at index 0.
        /// The score map also serves as the membership test.
        /// </summary>
        private class SortedOpenSet : System.Collections.Generic.IComparer<MeshRegion>
        {
            private System.Collections.Generic.List<MeshRegion> openSet;
            private System.Collections.Generic.Dictionary<MeshRegion, float> fScores;

            public SortedOpenSet()
            {
                fScores = new System.Collections.Generic.Dictionary<MeshRegion, float>();
                openSet = new System.Collections.Generic.List<MeshRegion>();
            }

            /// <summary>
            /// The old entry must be removed while its old score is still in the map. The binary
            /// search orders by the scores currently in the map, and would look in the wrong place
            /// otherwise.
            /// </summary>
            public void AddOrUpdate(MeshRegion region, float fScore)
            {
                if (fScores.ContainsKey(region))
                {
                    Remove(region);
                }
                fScores.Add(region, fScore);

                // A negative result is the bitwise complement of the insertion point. Regions with
                // equal scores can land in any order among themselves.
                int index = openSet.BinarySearch(region, this);
                index = index < 0 ? ~index : index;

                openSet.Insert(index, region);
            }

            /// <summary>
            /// Throws on an empty set, so callers check Empty first. The score entry stays in the
            /// map, so Contains still reports true for a region that has been popped.
            /// </summary>
            public MeshRegion GetLowest()
            {
                var region = openSet[0];
                openSet.RemoveAt(0);
                return region;
            }

            public bool Empty()
            {
                return openSet.Count == 0;
            }

            public bool Contains(MeshRegion region)
            {
                return fScores.ContainsKey(region);
            }

            public void Clear()
            {
                fScores.Clear();
                openSet.Clear();
            }

            /// <summary>
            /// Binary search lands on some element with an equal score, not necessarily this
            /// region. So the search steps back to the first tie, then scans forward through the
            /// ties to find it.
            /// </summary>
            private void Remove(MeshRegion region)
            {
                float fScoreToRemove = fScores[region];
                int index = openSet.BinarySearch(region, this);

                while (index > 0 && fScores[openSet[index - 1]] == fScoreToRemove)
                {
                    index -= 1;
                }

                while (index < openSet.Count && fScores[openSet[index]] == fScoreToRemove)
                {
                    if (openSet[index] == region)
                    {
                        openSet.RemoveAt(index);
                        break;
                    }
                    index += 1;
                }

                fScores.Remove(region);
            }

            public int Compare(MeshRegion region1, MeshRegion region2)
            {
                return fScores[region1].CompareTo(fScores[region2]);
            }
        }

        /// <summary>
        /// One crossing on the route, with Left and Right oriented as seen while travelling. The
        /// start and end portals collapse to a single point, and there EnteringRegion is null.
        /// </summary>
        private class FunPortal
        {
            public Vec2 Left;
            public Vec2 Right;
            public MeshRegion EnteringRegion;

			public Vec2 MidPoint ()
			{
				return (Left + Right) / 2f;
			}
        }

        /// <summary>
        /// Orientation test of end against the start-to-via direction. The sign convention comes
        /// from Vec2.IsLeft.
        /// </summary>
        private static bool IsLeftTurn(Vec2 start, Vec2 via, Vec2 end)
        {
            return Vec2.IsLeft(via - start, end - start);
        }


        /// <summary>
        /// Find a path through a mesh navigation grid that travels between two points while
        /// avoiding structures on the grid.  
        /// </summary>
        /// <param name="navGrid">The navigation grid that defines game world space</param>
        /// <param name="start">The position that the path must start at</param>
        /// <param name="goal">The position that the path must end at</param>
        /// <returns>A list of navigation nodes defining a path through the grid</returns>
        public static List<NavNode> FindPath(WorldGrid navGrid, Vec2 start, Vec2 goal, MeshRegion.TraversalCostMultiplier costMultiplier, bool cachePathResults = true)
        {
            List<NavNode> path = null;

            // A cached hit returns early, so none of the off-mesh or structure adjustments below
            // apply to it.
            if (FindMatchingCachedPath(navGrid, start, goal, out path))
            {
                return path;
            }

            path = new List<NavNode>();

            path.Add(new NavNode(start, false));

            List<Vec2> offMeshPath = null;
            bool startingOffMesh = true;

            if (navGrid.NavMesh.OffMeshPathCoords != null)
            {
                Vec2 startClampedToWorld = navGrid.GetPosClampedToWorld(start);
                Vec2 endClampedToWorld = navGrid.GetPosClampedToWorld(goal);
                bool startInWorld = startClampedToWorld.IsPracticallyEqual(start);
                bool endInWorld = goal.IsPracticallyEqual(endClampedToWorld);

                // The goal lies outside the world, so the goal is moved onto the off-mesh path
                // whose last point is closest to it. A path is chosen only if it beats the
                // distance to the clamped position.
                if (!endInWorld)
                {
                    float shortestDist = (goal - endClampedToWorld).sqrMagnitude;
                    for (int i = 0; i < navGrid.NavMesh.OffMeshPathCoords.Count; i++)
                    {
                        List<Vec2> candidatePath = navGrid.NavMesh.OffMeshPathCoords[i];
                        float dist = (candidatePath[candidatePath.Count - 1] - goal).sqrMagnitude;
                        if (dist < shortestDist)
                        {
                            shortestDist = dist;
                            offMeshPath = candidatePath;
                            startingOffMesh = true;
                        }
                    }

                    // Both ends are off the world, so the route is just the chosen off-mesh path,
                    // with points farther from the goal than the start dropped. i-- keeps the
                    // index in place after a removal.
                    if (!startInWorld && offMeshPath != null)
                    {
                        if (start.IsPracticallyEqual(offMeshPath[offMeshPath.Count - 1]))
                        {
                            return new List<NavNode>();
                        }
                        else
                        {
                            List<Vec2> pathCopy = new List<Vec2>(offMeshPath);

                            for (int i = 0; i < pathCopy.Count; i++)
                            {
                                if ((goal - start).sqrMagnitude < (goal - pathCopy[i]).sqrMagnitude)
                                {
                                    pathCopy.RemoveAt(i--);
                                }
                            }
                            return pathCopy.ConvertAll<NavNode>((Vec2 vec2) => new NavNode(vec2, false));
                        }
                    }

                    // The mesh route now leads to where the off-mesh path begins, and the off-mesh
                    // points are appended after it further down.
                    if (offMeshPath != null)
                    {
                        goal = offMeshPath[0];
                    }
                }
                else if (!startInWorld && endInWorld)
                {
                    // Same selection for a start outside the world, matched on each path's last
                    // point. The path is prepended later, so startingOffMesh is set to false here.
                    float shortestDist = (start - startClampedToWorld).sqrMagnitude;
                    for (int i = 0; i < navGrid.NavMesh.OffMeshPathCoords.Count; i++)
                    {
                        List<Vec2> testPath = navGrid.NavMesh.OffMeshPathCoords[i];
                        float dist = (testPath[testPath.Count - 1] - start).sqrMagnitude;
                        if (dist < shortestDist)
                        {
                            shortestDist = dist;
                            offMeshPath = testPath;
                            startingOffMesh = false;
                        }
                    }

                    if (offMeshPath != null)
                    {
                        start = offMeshPath[0];
                    }
                }
            }
            GridSquare goalGridSquare = navGrid.GetGridSquareContainingPosition(goal, true);
            if (goalGridSquare.OccupyingStructure != null)
            {
                // goal is contained inside an object, we'll move it outside or right beside it
                if (goal.IsPracticallyEqual(goalGridSquare.OccupyingStructure.Position))
                {
                    // goal is exactly equal the position of the structure, maybe it's an incinerator
                    // just get the closest point on the object to the start position
                    goal = goalGridSquare.OccupyingStructure.GetClosestPointOnObject(start);
                }
                else
                {
                    // Pushes the probe 20 units out toward the quadrant of the structure the goal
                    // lies in, along each axis. The nearer of the two resulting surface points
                    // becomes the goal.
                    Vec2 boundsRelativeToGoalPos = goal - goalGridSquare.OccupyingStructure.Position;
                    Vec2 xOffset = new Vec2(boundsRelativeToGoalPos.x > 0 ? 1f : -1f, 0f) * 20f;
                    Vec2 yOffset = new Vec2(0f, boundsRelativeToGoalPos.y > 0 ? 1f : -1f) * 20f;

                    Vec2 xComponentPointOnObject = goalGridSquare.OccupyingStructure.GetClosestPointOnObject(goal + xOffset);
                    Vec2 yComponentPointOnObject = goalGridSquare.OccupyingStructure.GetClosestPointOnObject(goal + yOffset);

                    goal = ((xComponentPointOnObject - goal).sqrMagnitude < (yComponentPointOnObject - goal).sqrMagnitude) ? xComponentPointOnObject : yComponentPointOnObject;
                }
            }

            MeshRegion startRegion = navGrid.NavMesh.GetRegionContainingPoint(start);
            MeshRegion goalRegion = navGrid.NavMesh.GetRegionContainingPoint(goal);

            // the character is in a blocked but otherwise clear region, we should move it outside the
            // region before it tries to start moving otherwise he might walk into a tree and then
            // look like an idiot trying to walk in the straight(ish) line that's the wrong way to get
            // out of a forest
            if (startRegion != null && !startRegion.IsClear)
            {
                MeshRegion offsetRegion = navGrid.NavMesh.GetOffsetRegion(start, startRegion, 0.2f, true);
                if (offsetRegion != null)
                {
                    startRegion = offsetRegion;
                }
            }

            // start or end point was contained in the off-mesh region
            // move it to the nearest region, we will treat any position inside a nearby region
            // as jagged wall when we move the path but that is actually okay because we already
            // cleared the off mesh region
            if (startRegion == null)
            {
                // Both ends are snapped into the nearest region, so that FindRegionPath always
                // gets non-null regions.
                startRegion = navGrid.NavMesh.GetClosestMeshRegion(start);
                start = startRegion.Bounds.ClosestPoint(start);
            }
            if (goalRegion == null)
            {
                goalRegion = navGrid.NavMesh.GetClosestMeshRegion(goal);
                goal = goalRegion.Bounds.ClosestPoint(goal);
            }

            // Returns null when no region chain exists, and then the path holds only the start.
            List<MeshRegion> regionPath = FindRegionPath(startRegion, goalRegion, costMultiplier);
            if (regionPath == null)
            {
                return path;
            }

            // create a list of portals between the mesh regions on the path
            List<FunPortal> portals = new List<FunPortal>();
            FunPortal pathStartPortal = new FunPortal
            {
                Left = start,
                Right = start
            };
            portals.Add(pathStartPortal);
            // we start at 0 since there's no entry into a region for the first region of the path
            for (int i = 0; i < regionPath.Count - 1; i++)
            {
                var portalBounds = regionPath[i].GetPortalBounds(regionPath[i + 1]);
                var funPortal = new FunPortal();
				funPortal.EnteringRegion = regionPath[i + 1];
                // use max and min here so the left / right designations are not directional
                if (IsLeftTurn(regionPath[i].Bounds.center, portalBounds.min, portalBounds.max))
                {
                    funPortal.Right = portalBounds.min;
                    funPortal.Left = portalBounds.max;
                }
                else
                {
                    funPortal.Right = portalBounds.max;
                    funPortal.Left = portalBounds.min;
                }
                portals.Add(funPortal);
            }
            FunPortal pathEndPortal = new FunPortal
            {
                Left = goal,
                Right = goal
            };
            portals.Add(pathEndPortal);

            int funnelIndex = 0;
            int funnelRightIndex = 0;
            int funnelLeftIndex = 0;

            Vec2 apex = start;
            Vec2 funnelLeft = start;
            Vec2 funnelRight = start;


            for (int i = 0; i < portals.Count; i++)
            {
                // A region that is not clear breaks the funnel. The route goes through the portal
                // midpoint, which becomes the new apex, and that node is flagged true.
                if (portals[i].EnteringRegion != null && !portals[i].EnteringRegion.IsClear)
                {
					apex = portals[i].MidPoint ();

					funnelIndex = i;
					funnelRight = apex;
					funnelRightIndex = funnelIndex;
					funnelLeft = apex;
					funnelLeftIndex = funnelIndex;

					path.Add(new NavNode(apex, true));
                    continue;
                }
                // update right
                if (funnelRight == apex || IsLeftTurn(apex, funnelRight, portals[i].Right))
                {
                    funnelRight = portals[i].Right;
                    funnelRightIndex = i;
                    // whoa, pinch
                    if (funnelLeft != apex)
                    {
                        if (IsLeftTurn(apex, funnelLeft, funnelRight))
                        {
                            apex = funnelLeft;
                            funnelIndex = funnelLeftIndex;
                            funnelRight = apex;
                            funnelRightIndex = funnelIndex;
                            // pinch point
                            var pinchNode = new NavNode(apex, false);
                            path.Add(pinchNode);
                            // Restarts the scan from the new apex portal. The loop increment then
                            // moves to the next portal after it.
                            i = funnelIndex;
                            continue;
                        }
                    }
                }
                // update left
                if (funnelLeft == apex || !IsLeftTurn(apex, funnelLeft, portals[i].Left))
                {
                    funnelLeft = portals[i].Left;
                    funnelLeftIndex = i;
                    // whoa, pinch
                    if (funnelRight != apex)
                    {
                        if (!IsLeftTurn(apex, funnelRight, funnelLeft))
                        {
                            apex = funnelRight;
                            funnelIndex = funnelRightIndex;
                            funnelLeft = apex;
                            funnelLeftIndex = funnelIndex;
                            // pinch point
                            var pinchNode = new NavNode(apex, false);
                            path.Add(pinchNode);

                            i = funnelIndex;
                            continue;
                        }
                    }   
                }


            }

            // add the final point if needed
            if ((path[path.Count - 1].Position - goal).sqrMagnitude > 0.1f * 0.1f)
            {
                path.Add(new NavNode(goal, false));
            }

            if (offMeshPath != null)
            {
                if (startingOffMesh)
                {
                    // skip start pos as it should already be covered above
                    for (int i = 1; i < offMeshPath.Count; i++)
                    {
                        path.Add(new NavNode(offMeshPath[i], false));
                    }
                }
                else
                {
                    // Drops the mesh start node. Each point is inserted at index 0, so the
                    // off-mesh path comes out reversed and ends where the mesh route begins.
                    path.RemoveAt(0);
                    for (int i = 0; i < offMeshPath.Count; i++)
                    {
                        path.Insert(0, new NavNode(offMeshPath[i], false));
                    }
                }
            }

            if (cachePathResults)
            {
                CachePath(path);
            }

            return path;
        }

		public static void InvalidatePathCache()
		{
			cachedPaths.Clear ();
		}

        private static void CachePath(List<NavNode> path)
        {
            // Paths shorter than this are cheap to recompute. The oldest entries are dropped
            // beyond MaxPathsToCache.
            if (path.Count >= MinPathLengthToCache)
            {
                cachedPaths.AddFirst(new List<NavNode>(path));

                while (cachedPaths.Count > AStarSolver.MaxPathsToCache)
                {
                    cachedPaths.RemoveLast();
                }
            }
        }

        /// <summary>
        /// Finds a path that is similar to the specified start and end positions
        /// but starts and ends at those exact positions instead
        /// </summary>
        /// <param name="navGrid">The navigation grid that defines game world space</param>
        /// <param name="startPoint">The start point to look for in the cache</param>
        /// <param name="endPoint">The end point to look for in the cache</param>
        /// <param name="matchingPath">The path that best matches the start and end positions specified</param>
        /// <returns>True if a path matching the specification was found</returns>
        private static bool FindMatchingCachedPath(WorldGrid navGrid, Vec2 startPoint, Vec2 endPoint, out List<NavNode> matchingPath)
        {
            // Only a few near misses are examined. The limit reuses MinPathLengthToCache (3) as
            // the count.
            int pathsChecked = 0;
            var pathsEnumerator = cachedPaths.GetEnumerator();
            while(pathsEnumerator.MoveNext())
            {
                var path = pathsEnumerator.Current;

                // only match paths whose start and end are close to the requested ones
                var cachedPathStart = path[0].Position;
                if ((startPoint - cachedPathStart).sqrMagnitude > AStarSolver.DistanceToUseCachedPath * AStarSolver.DistanceToUseCachedPath)
                {
                    continue;
                }
                var cachedPathEnd = path[path.Count - 1].Position;
                if ((endPoint - cachedPathEnd).sqrMagnitude > AStarSolver.DistanceToUseCachedPath * AStarSolver.DistanceToUseCachedPath)
                {
                    continue;
                }

                // don't use these cached paths if joining them would leave the mesh
                if (navGrid.NavMesh.IsLineOnMesh(startPoint, cachedPathStart, onlyClearRegions: true) && navGrid.NavMesh.IsLineOnMesh(endPoint, cachedPathEnd, onlyClearRegions: true))
                {
                    // check where the path coincides with the exact start and end points given
                    var cachedPathStartsAfter = path[1].Position;
                    Vec2 startPos;
                    if (!FindEarliestAccessiblePointOnSection(navGrid, startPoint, cachedPathStartsAfter, cachedPathStart, out startPos))
                    {
                        startPos = startPoint;
                    }
                    var cachedPathEndsBefore = path[path.Count - 2].Position;
                    Vec2 endPos;
                    if (!FindEarliestAccessiblePointOnSection(navGrid, endPoint, cachedPathEndsBefore, cachedPathEnd, out endPos))
                    {
                        endPos = cachedPathEnd;
                    }

                    // don't manipulate the cache copy
                    matchingPath = new List<NavNode>(path);
                    // The result is the new start, the join point, the cached interior, the join
                    // point near the end, and the new end. The cached path's own end nodes are
                    // replaced.
                    matchingPath[0] = new NavNode(startPoint, false);
                    matchingPath.Insert(1, new NavNode(startPos, false));
                    matchingPath.Insert(matchingPath.Count - 1, new NavNode(endPos, false));
                    matchingPath[matchingPath.Count - 1] = new NavNode(endPoint, false);

                    // move this to the top of the list so we find it faster next time
                    cachedPaths.Remove(path);
                    cachedPaths.AddFirst(path);
                    return true;
                }

                pathsChecked += 1;
                if (pathsChecked >= MinPathLengthToCache)
                {
                    // don't bother, give up
                    break;
                }
            }

            matchingPath = null;
            return false;
        }

        /// <summary>
        /// Walks from sectionStart toward sectionEnd in 1-unit steps and returns the first point
        /// visible on the mesh from testPosition. A squared length of 10 gives steps i = 0..3. If
        /// none is found, it returns false with sectionEnd.
        /// </summary>
        private static bool FindEarliestAccessiblePointOnSection(WorldGrid navGrid, Vec2 testPosition, Vec2 sectionStart, Vec2 sectionEnd, out Vec2 accessPoint)
        {
            var sectionDirection = (sectionEnd - sectionStart).normalized * 1f;
            var sectionLength = (sectionEnd - sectionStart).sqrMagnitude;

            for (int i = 0; ((i * i) < sectionLength); i++)
            {
                var testPos = sectionStart + (sectionDirection * i);
                if (navGrid.NavMesh.IsLineOnMesh(testPosition, testPos, onlyClearRegions: true))
                {
                    accessPoint = testPos;
                    return true;
                }
            }

            accessPoint = sectionEnd;
            return false;

        }

        /// <summary>
        /// Find a series of connected regions starting from the starting region and ending at the goal region
        /// </summary>
        /// <param name="start">Region to start path from</param>
        /// <param name="goal">Region to end path at</param>
        /// <returns>The series of connected regions that lead from the start to the goal region</returns>
        private static List<MeshRegion> FindRegionPath(MeshRegion start, MeshRegion goal, MeshRegion.TraversalCostMultiplier costMultiplier)
        {
            if (closedSet == null)
            {
                closedSet = new HashSet<MeshRegion>();
            }
            closedSet.Clear();
            if (openSet == null)
            {
                openSet = new SortedOpenSet();
            }
            openSet.Clear();
            if (cameFrom == null)
            {
                cameFrom = new Dictionary<MeshRegion, MeshRegion>();
            }
            cameFrom.Clear();
            if (gScore == null)
            {
                gScore = new Dictionary<MeshRegion, float>();
            }
            gScore.Clear();

            // The heuristic is straight-line distance between region centres. It matches the
            // unscaled edge cost only when the multiplier is at least 1.
            gScore.Add(start, 0);
            HeuristicEstimate heuristic = (MeshRegion region) => (region.Bounds.center - goal.Bounds.center).magnitude;
            openSet.AddOrUpdate(start, gScore[start] + heuristic(start));

            while (!openSet.Empty())
            {
                MeshRegion current = openSet.GetLowest();
                if (current == goal)
                {
                    var regionPath = new List<MeshRegion> { current };
                    while (cameFrom.ContainsKey(current))
                    {
                        current = cameFrom[current];
                        regionPath.Add(current);
                    }
                    regionPath.Reverse();
                    return regionPath;
                }
                closedSet.Add(current);

                for (int i = 0; i < current.Portals.Count; i++)
                {
                    MeshRegion region = current.Portals[i].GetOtherRegion(current);
                    if (closedSet.Contains(region))
                    {
                        continue;
                    }

                    // if the region is the goal region, allow mesh regions near it to be more expensive
                    // such that units can't prefer to go around instead of through
                    MeshRegion.TraversalCostMultiplier actualMultiplier = costMultiplier;
                    if (region == goal)
                    {
                        // Stepping into the goal region always costs plain distance, so a blocked
                        // goal is not penalised.
                        actualMultiplier = MeshRegion.IgnoreWallsTraversalCostMultiplier;
                    }

                    float tentativeGScore = gScore[current] + current.GetCostToNeighbour(region, actualMultiplier); // traverse the list of neighbours for the dist we have now
                    // A region that was already popped still counts as contained, but the
                    // closed-set check above skips those.
                    if (!openSet.Contains(region) || (tentativeGScore < gScore[region]))
                    {
                        if (!cameFrom.ContainsKey(region))
                        {
                            cameFrom.Add(region, current);
                        }
                        else
                        {
                            cameFrom[region] = current;
                        }

                        if (!gScore.ContainsKey(region))
                        {
                            gScore.Add(region, tentativeGScore);
                        }
                        else
                        {
                            gScore[region] = tentativeGScore;
                        }

                        openSet.AddOrUpdate(region, gScore[region] + heuristic(region));
                    }
                }
            }
            return null; // Could not find optimal path
        }
	}
}
