/*
 * Axis-aligned box of grid cells whose corners are inclusive, so a box from 2 to 5 on X is 4 cells
 * wide. Intersects drives the other queries: Intersection clips two boxes to their shared cells or
 * returns null, and Borders finds boxes that touch along an edge without sharing a cell.
 */
using System;

namespace Obbenor.Game.Util
{
    public class GridBounds
    {
        public int MinX;
        public int MinY;
        public int MaxX;
        public int MaxY;

        public GridBounds(int minX, int minY, int maxX, int maxY)
        {
            MinX = minX;
            MinY = minY;
            MaxX = maxX;
            MaxY = maxY;
        }

        public int Width
        {
            get
            {
                return (MaxX - MinX + 1);
            }
        }

        public int Height
        {
            get
            {
                return (MaxY - MinY + 1);
            }
        }

        /// <summary>
        /// Edges are inclusive, so MaxX 3 against MinX 3 counts as overlap, since both boxes hold
        /// column 3.
        /// </summary>
        public bool Intersects(GridBounds otherBounds)
        {
            //Use XOR to determine if arguments are greater than specified value.
            return ((MaxX >= otherBounds.MinX) != (MinX > otherBounds.MaxX) &&
                (MaxY >= otherBounds.MinY) != (MinY > otherBounds.MaxY));
        }

        public GridBounds Intersection(GridBounds otherBounds)
        {
            if (Intersects(otherBounds) == false)
            {
                return null;
            }

            // Example: (0,0,4,4) with (3,2,6,8) gives (3,2,4,4).
            return new GridBounds(
                Math.Max(MinX, otherBounds.MinX), Math.Max(MinY, otherBounds.MinY),
                Math.Min(MaxX, otherBounds.MaxX), Math.Min(MaxY, otherBounds.MaxY));
        }

        /// <summary>
        /// Grows this box by one cell on X, then on Y. Cells touching only at a corner miss both
        /// checks, so (0,0) against (1,1) gives false.
        /// </summary>
        public bool Borders(GridBounds otherBounds)
        {
            if (Intersects(otherBounds))
            {
                return false;
            }

            GridBounds expandedBounds = new GridBounds(MinX - 1, MinY, MaxX + 1, MaxY);
            if (expandedBounds.Intersects(otherBounds))
            {
                return true;
            }

            expandedBounds = new GridBounds(MinX, MinY - 1, MaxX, MaxY + 1);
            if (expandedBounds.Intersects(otherBounds))
            {
                return true;
            }

            return false;
        }

    }
}
