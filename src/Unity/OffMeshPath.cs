/*
 * Finds a route between two world positions over a hand-placed graph of OffMeshPoint nodes.
 * FindPath snaps each position to the nearest wander point and runs a depth-first search between
 * them, then turns the nodes into 2D positions. The result is the first route found, not the
 * shortest, and null when the nodes are not connected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Obbenor.Game.World;
using Obbenor.Game.Util;

namespace Obbenor.Game.Unity
{
    public class OffMeshPath : MonoBehaviour
    {
        public List<GameObject> Waypoints;
        public List<OffMeshPoint> Wanderpoints;
        /// <summary>
        /// Visited set for one search; FindPath replaces it on every call.
        /// </summary>
        List<OffMeshPoint> remember;

        /// <summary>
        /// Squared distance to the last waypoint; Waypoints must not be empty.
        /// </summary>
        public float SqrMagnitudeWithEndPoint(Vec2 pos)
        {
            return (Waypoints[Waypoints.Count - 1].transform.position.Vec2() - pos).sqrMagnitude;
        }

        /// <summary>
        /// Linear scan for the closest point by squared distance; Wanderpoints must not be empty,
        /// and ties keep the earlier point.
        /// </summary>
        OffMeshPoint GetNearestWanderPoint(Vec2 pos)
        {
            float shortestDist = (pos - Wanderpoints[0].transform.position.Vec2()).sqrMagnitude;
            OffMeshPoint bestPoint = Wanderpoints[0];
            float nextDist;

            for (int i = 1; i < Wanderpoints.Count; i++)
            {
                nextDist = (pos - Wanderpoints[i].transform.position.Vec2()).sqrMagnitude;
                if (shortestDist > nextDist)
                {
                    shortestDist = nextDist;
                    bestPoint = Wanderpoints[i];
                }
            }

            return bestPoint;
        }

        // Finds the node path using Depth-First Search
        public List<Vec2> FindPath(Vec2 startPos, Vec2 destinationPos)
        {
            remember = new List<OffMeshPoint>();
            OffMeshPoint from = GetNearestWanderPoint(startPos);
            OffMeshPoint to = GetNearestWanderPoint(destinationPos);
            List<OffMeshPoint> points= DFS(from, to);
            if (points == null) return null;
            // DFS builds the list from destination back to start; for A–B–C it returns [C,B,A],
            // reversed here to [A,B,C].
            points.Reverse();
            return points.ConvertAll<Vec2>(delegate (OffMeshPoint item) { return item.transform.position.Vec2(); });
        }

        private List<OffMeshPoint> DFS(OffMeshPoint start, OffMeshPoint dest)
        {
            // Checked before the visited test, so reaching the destination always succeeds.
            if (start == dest) return new List<OffMeshPoint>() { start };

            if (remember.Contains(start)) return null;
            remember.Add(start);

            for (int i = 0; i < start.adjacentPoints.Count; i++)
            {
                var next = DFS(start.adjacentPoints[i], dest);
                if (next != null)
                {
                    next.Add(start);
                    return next;
                }
            }

            return null;
        }

    }
}
