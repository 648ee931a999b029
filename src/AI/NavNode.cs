/*
 * Path waypoint with a fixed position, a settable blocked flag and two lists of links to other
 * nodes; NavManager holds a pawn on a blocked node until it clears.
 */
using System.Collections.Generic;
using Obbenor.Game.World;

namespace Obbenor.Game.AI
{
    public class NavNode
    {
        public NavNode(Vec2 position, bool blocked = false)
        {
            Position = position;
            Blocked = blocked;

            Neighbours = new List<NavNode>();
            InternalConnections = new List<NavNode>();
        }

        public Vec2 Position
        {
            get;
            private set;
        }

        public bool Blocked
        {
            get;
            set;
        }

        public List<NavNode> Neighbours
        {
            get;
            private set;
        }

        public List<NavNode> InternalConnections
        {
            get;
            private set;
        }


        /// <summary>
        /// Unlinks this node from each neighbour's list, then empties its own; InternalConnections
        /// stay, and Remove drops only the first match.
        /// </summary>
        public void DisconnectConnections()
        {
            for (int i = 0; i < this.Neighbours.Count; i++)
            {
                if (this.Neighbours[i].Neighbours.Contains(this))
                {
                    this.Neighbours[i].Neighbours.Remove(this);
                }
            }

            this.Neighbours.Clear();
        }
    }
}
