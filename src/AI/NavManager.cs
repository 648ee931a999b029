/*
 * Steers one pawn along a list of waypoints toward a move target on the nav grid. MoveToTarget
 * builds the path: a single straight-line waypoint, or an A* path that attacking pawns may get a
 * random detour on and that is then bent away from walls. UpdatePathProgress, reached again
 * through Arrived, pops waypoints the pawn has reached and raises OnArrived once the list is
 * empty. GetMoveWaypoint exposes the next point to walk to. GetNextUpcomingObstacle exposes the
 * structure on a blocked waypoint, cached until a new move, Stop, or that structure's death resets
 * it.
 */
using Obbenor.Game.World;
using System;
using System.Collections.Generic;
using Obbenor.Game.Util;
using Obbenor.Game.Core;

namespace Obbenor.Game.AI
{
    public class NavManager
    {
        private WorldEngine worldEngine;
        private Pawn pawn;

        /// <summary>
        /// Supplies the mesh and grid squares for line checks, A* and obstacle lookups; the random
        /// detour instead reads worldEngine.World.NavGrid.
        /// </summary>
        private WorldGrid navGrid;

        /// <summary>
        /// True from a replan until the path empties; while true, MoveToTarget keeps the current
        /// path unless the new target lies more than pathRecalcRange from its last node.
        /// </summary>
        private bool movingToTarget;

        private List<NavNode> path;

        /// <summary>
		/// How close to the target grid square a pawn must get to before it's considered to have arrived there.
		/// </summary>
		public const float ArrivalThreshold = 0.2f;
        /// <summary>
        /// Squared form (0.04) so arrival tests can compare sqrMagnitude directly.
        /// </summary>
        public const float ArrivalThresholdSqr = ArrivalThreshold * ArrivalThreshold;
        
        /// <summary>
        /// Used as both the replan tolerance for a moved target and the size of the attackers'
        /// random detour, in world units.
        /// </summary>
        private const float pathRecalcRange = 1;

        public delegate void ArrivedCallback();
        public ArrivedCallback OnArrived;

        /// <summary>
        /// A scan that finds nothing leaves the cache null but marked checked, so later calls
        /// return null without rescanning until something resets it.
        /// </summary>
        private bool hasCheckedForObstacles = false;
        private Structure cachedUpcomingObstacle = null;

        /// <summary>
        /// When true, paths are a straight line, blocked nodes never hold progress and no obstacle
        /// is reported.
        /// </summary>
        private bool canPassThroughWalls = false;

        /// <summary>
        /// BreakWallsIfNoOption and any unlisted behaviour fall through to the very expensive
        /// multiplier.
        /// </summary>
        public NavManager(WorldEngine worldEngine, Pawn pawn, PawnController.WallBehaviours wallBehavior, WorldGrid navGrid)
        {
            this.worldEngine = worldEngine;
            this.pawn = pawn;
            this.navGrid = navGrid;

            movingToTarget = false;
            path = new List<NavNode>();

            switch (wallBehavior)
            {
                case PawnController.WallBehaviours.AlwaysBreakWalls:
                    TraversalCostMultiplier = MeshRegion.IgnoreWallsTraversalCostMultiplier;
                    break;
                case PawnController.WallBehaviours.BreakWallsForShortcuts:
                    TraversalCostMultiplier = MeshRegion.CheapWallsTraversalCostMultiplier;
                    break;
                case PawnController.WallBehaviours.BreakWallsIfBadAlternative:
                    TraversalCostMultiplier = MeshRegion.ExpensiveWallsTraversalCostMultiplier;
                    break;
                case PawnController.WallBehaviours.BreakWallsIfNoOption:
                default:
                    TraversalCostMultiplier = MeshRegion.VeryExpensiveWallsTraversalCostMultiplier;
                    break;
            }
        }

		public Vec2 MoveTarget
		{
			get;
			private set;
		}

        public MeshRegion.TraversalCostMultiplier TraversalCostMultiplier
        {
            get;
            private set;
        }

        /// <summary>
        /// Does nothing, not even stopping a current move, when the pawn is already within
        /// ArrivalThreshold of the target. An existingPath is kept by reference, so wall adjustment
        /// and waypoint removal edit the caller's list. Example: following a path ending at (10,0),
        /// a new target (10.5,0) is only 0.5 from it, so no replan happens.
        /// </summary>
        public void MoveToTarget(Vec2 moveTarget, bool canPassThroughWalls = false, List<NavNode> existingPath = null, bool cachePathResults = true)
        {
            cachedUpcomingObstacle = null;
            hasCheckedForObstacles = false;

            this.canPassThroughWalls = canPassThroughWalls;

            if ((moveTarget - pawn.Position).sqrMagnitude > ArrivalThresholdSqr)
            {
                if (!movingToTarget || (moveTarget - path[path.Count - 1].Position).sqrMagnitude > Math.Pow(pathRecalcRange, 2))
                {
                    MoveTarget = moveTarget;
                    movingToTarget = true;

                    // A segment crossing only clear regions needs no search, so the path becomes
                    // the target alone.
                    if (canPassThroughWalls || navGrid.NavMesh.IsLineOnMesh(pawn.Position, moveTarget, true))
                    {
                        this.path = new List<NavNode>();
                        this.path.Add(new NavNode(moveTarget));
                    }
                    else
                    {
                        if (existingPath == null)
                        {
                            this.path = AStarSolver.FindPath(navGrid, pawn.Position, moveTarget, TraversalCostMultiplier, cachePathResults);

                            if (pawn.Team == WorldObject.GameTeam.Attack)
                            {
                                // Help pawns out a little by giving them a small chance to adjust
                                // their path at the beginning, this makes it a bit less likely for
                                // groups of them to stampede each other.
                                if (this.path.Count > 1)
                                {
                                    // Example: a first leg heading (1,0) gives perpendicular
                                    // (0,-1); if NextFloat returns 0.75 the sideways factor is
                                    // 0.5, so the detour point is path[0] + (1,-0.5).
                                    var initDir = (this.path[1].Position - this.path[0].Position).normalized;
                                    var initPerp = new Vec2(initDir.y, -initDir.x);

                                    ApoRandom rand = worldEngine.Context.GetInstance<ApoRandom>();

                                    var adjustedPoint = this.path[0].Position + initDir * pathRecalcRange + pathRecalcRange * initPerp * (rand.NextFloat() * 2 - 1);
                                    // Inserted only if both new legs stay on clear regions.
                                    if (worldEngine.World.NavGrid.NavMesh.IsLineOnMesh(this.path[0].Position, adjustedPoint, true) &&
                                        worldEngine.World.NavGrid.NavMesh.IsLineOnMesh(adjustedPoint, this.path[1].Position, true))
                                    {
                                        this.path.Insert(1, new NavNode(adjustedPoint));
                                    }
                                }
                            }
                        }
                        else
                        {
                            this.path = existingPath;
                        }

                        // Runs for A* and caller-supplied paths, never for the straight-line case.
                        AdjustPathToAvoidWalls(this.path);
                    }

                    this.UpdatePathProgress();
                }
            }
		}

        /// <summary>
        /// Indexes path[0] directly, so it needs a non-empty path.
        /// </summary>
        public Vec2 GetMoveWaypoint()
        {
            return path[0].Position;
        }

        /// <summary>
        /// Scans every waypoint except the last for the first Blocked one and returns the structure
        /// on its grid square.
        /// </summary>
        public Structure GetNextUpcomingObstacle()
        {
            if (canPassThroughWalls)
            {
                return null;
            }

            if (hasCheckedForObstacles)
            {
                return cachedUpcomingObstacle;
            }

            hasCheckedForObstacles = true;

			// Ignore the last node (that's the move target and what I'm using as an attack target)
			for (int i = 0; i < path.Count - 1; i++)
			{
                if (path[i].Blocked)
                {
                    var gridSquare = navGrid.GetGridSquareContainingPosition(path[i].Position);
                    cachedUpcomingObstacle = gridSquare.OccupyingStructure;
                    return gridSquare.OccupyingStructure;
                }
			}
            
            return null;
        }

        /// <summary>
        /// Waypoints are consumed only here and at the end of a replan, so polling this is what
        /// advances the pawn along its path.
        /// </summary>
        public bool Arrived()
        {
            this.UpdatePathProgress();
            return !movingToTarget;
        }

        public bool IsMoving()
        {
            return this.movingToTarget;
        }

        /// <summary>
        /// The empty-path check does not look at movingToTarget, so OnArrived fires on every call
        /// made while the path is empty, including repeated Arrived polls.
        /// </summary>
        private void UpdatePathProgress()
        {
            if (cachedUpcomingObstacle != null && !cachedUpcomingObstacle.IsAlive())
            {
                hasCheckedForObstacles = false;
                cachedUpcomingObstacle = null;
            }

            while (movingToTarget
                && path.Count > 0 
                && (pawn.Position - path[0].Position).sqrMagnitude < ArrivalThresholdSqr)
            {
                // path.Count > 1 lets the final node go even when blocked, so the pawn can still
                // count as arrived.
                if (!canPassThroughWalls && path.Count > 1 && path[0].Blocked)
                {
                    // Don't remove this node, it's blocked - if we continue removing nodes
                    // the path following will avoid trying to traverse to the next node until
                    // it has been cleared.
                    break;
                }

                path.RemoveAt(0);
            }

            if (path.Count == 0)
            { 
                this.movingToTarget = false;
                if (this.OnArrived != null)
                {
                    this.OnArrived();
                }
            }
        }

        /// <summary>
        /// Ends the move without raising OnArrived and keeps MoveTarget.
        /// </summary>
        public void Stop()
        {
            movingToTarget = false;
            this.path.Clear();
            this.hasCheckedForObstacles = false;
            this.cachedUpcomingObstacle = null;
        }

        /// <summary>
        /// Replans when the pawn is inside a region but its current waypoint is no longer reachable
        /// across clear regions. Stop must run first: clearing movingToTarget forces MoveToTarget
        /// to build a fresh path instead of keeping the old one for an unchanged target.
        /// </summary>
        public void RecalculatePathIfObstructed()
        {
            if (this.movingToTarget)
            {
                var currentRegionPos = this.pawn.Position;
                var currentRegion = navGrid.NavMesh.GetRegionContainingPoint(currentRegionPos);

                if (currentRegion != null && !navGrid.NavMesh.IsLineOnMesh(this.pawn.Position, GetMoveWaypoint(), true))
                {
                    this.Stop();
                    this.MoveToTarget(this.MoveTarget, this.canPassThroughWalls);
                }
                else
                {
                    // When no replan is needed, MoveTarget is kept as the final node of the
                    // current path.
                    this.MoveTarget = this.path[this.path.Count - 1].Position;
                }
            }
        }

        /// <summary>
        /// Leaves movingToTarget as it was; the next UpdatePathProgress sees the empty path, clears
        /// the flag and raises OnArrived.
        /// </summary>
        public void ClearPathAndMoveTarget()
        {
            this.path.Clear();
            this.MoveTarget = new Vec2();
        }

        private void AdjustPathToAvoidWalls(List<NavNode> path)
        {
            // Remove duplicate nodes (we're using triangles so there's often an overlap)
            for (int i = 0; i < path.Count - 1; i++)
            {
                // Nodes under 0.1 units apart collapse by dropping the later one; i-- rechecks the
                // same node against its new neighbour.
                if ((path[i].Position - path[i + 1].Position).sqrMagnitude < 0.1f * 0.1f)
                {
                    path.RemoveAt(i + 1);
                    i--;
                }
            }

            var worldGrid = worldEngine.World.NavGrid;

            // Runs left to right, so a shifted node becomes the start of the next triple.
            for (int i = 0; i < path.Count - 2; i++)
            {
                var blockingStructure = worldGrid.GetBlockingStructureOnLine(path[i].Position, path[i + 2].Position);

                if (blockingStructure != null && blockingStructure.HasTag(StructureTag.Wall))
                {
                    var p1 = path[i].Position;
                    var p2 = path[i + 1].Position;
                    var p3 = path[i + 2].Position;

                    // Shift p2 in a direction perpendicular to the p1->p3 line, such that we end up on the proper
                    // side of the wall.
                    var line = p3 - p1;
                    var perp = new Vec2(line.y, -line.x);
                    var isOriginallyLeft = Vec2.IsLeft(line, p2 - p1);
                    var isPerpLeft = Vec2.IsLeft(line, line + perp);

                    // Pushes p2 half a unit further from the p1→p3 line on the side it already
                    // lies. Example: p1 (0,0), p3 (2,0), p2 (1,0.2) gives perp (0,-1); since p2 is
                    // on the opposite side the sign is -1, so p2 becomes (1,0.7).
                    p2 += perp.normalized * 0.5f * (isOriginallyLeft == isPerpLeft ? 1 : -1);

                    // The replacement is a fresh node, so it is unblocked and has no links.
                    path[i + 1] = new NavNode(p2);
                }
            }
        }
    }
}
