using System;

namespace Obbenor.Game.World
{
    /// <summary>
    /// A 2D axis aligned bounding box. NOTE: Bounds2 contract with other code is that
    /// between x and y, x is width and y is height
    /// </summary>
    public struct Bounds2
    {
        public Vec2 center;
        public Vec2 extents;

        public Bounds2(Vec2 center, Vec2 extents) {
            this.center = center;
            // half extents because extents is a misnomer, and this was easier to check than all the code providing the extents
            this.extents = extents / 2;
        }

        public Vec2 min { get { return center - extents; } set { SetMinMax(value, max); } }
        public Vec2 max { get { return center + extents; } set { SetMinMax(min, value); } }

        public Vec2 ClosestPoint(Vec2 point) {
            Vec2 closest = point;
            closest.x = Math.Max(center.x - extents.x, closest.x);
            closest.x = Math.Min(center.x + extents.x, closest.x);

            closest.y = Math.Max(center.y - extents.y, closest.y);
            closest.y = Math.Min(center.y + extents.y, closest.y);

            return closest;
        }

        public void SetMinMax(Vec2 min, Vec2 max) {
            // Writes half-sizes directly, with no second halving as in the constructor.
            extents = (max - min) * 0.5f;
            center = min + extents;
        }

        public void Encapsulate(Vec2 point) {
            SetMinMax(Vec2.Min(min, point), Vec2.Max(max, point));
        }

        public void Encapsulate(Bounds2 bounds) {
            Encapsulate(bounds.center - bounds.extents);
            Encapsulate(bounds.center + bounds.extents);
        }

        public bool Contains(Vec2 point) {
            return point.x >= center.x - extents.x &&
                   point.x <= center.x + extents.x &&
                   point.y >= center.y - extents.y &&
                   point.y <= center.y + extents.y;
        }

        public bool Contains(Bounds2 otherBounds) {
            return Contains(otherBounds.min) && Contains(otherBounds.max);
        }

        /// <summary>
        /// Strict comparison: boxes that only touch along an edge do not intersect.
        /// </summary>
        public bool Intersects(Bounds2 otherBounds) {
            return Math.Abs(center.x - otherBounds.center.x) < (extents.x + otherBounds.extents.x) &&
                   Math.Abs(center.y - otherBounds.center.y) < (extents.y + otherBounds.extents.y);
        }
    }
}
