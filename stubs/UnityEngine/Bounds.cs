// Stand-in for UnityEngine's Bounds: written from the game's calls, computing for real.
using System;

namespace UnityEngine {
    // An axis-aligned box held as its centre and half-size. The default box is a point at the
    // origin.
    [Serializable]
    public struct Bounds {
        private Vector3 centerValue;
        private Vector3 extentsValue;

        public Bounds(Vector3 center, Vector3 size) {
            centerValue = center;
            extentsValue = size * 0.5f;
        }

        public Vector3 center {
            get { return centerValue; }
            set { centerValue = value; }
        }

        // Setting the size keeps the centre.
        public Vector3 size {
            get { return extentsValue * 2f; }
            set { extentsValue = value * 0.5f; }
        }

        public Vector3 extents {
            get { return extentsValue; }
            set { extentsValue = value; }
        }

        public Vector3 min { get { return centerValue - extentsValue; } }

        public Vector3 max { get { return centerValue + extentsValue; } }

        // Faces count as inside.
        public bool Contains(Vector3 point) {
            Vector3 low = min;
            Vector3 high = max;
            return point.x >= low.x && point.x <= high.x
                && point.y >= low.y && point.y <= high.y
                && point.z >= low.z && point.z <= high.z;
        }

        // Grows the box, if needed, so that it holds the point.
        public void Encapsulate(Vector3 point) {
            SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
        }

        // Grows the box, if needed, so that it holds the other box.
        public void Encapsulate(Bounds bounds) {
            SetMinMax(Vector3.Min(min, bounds.min), Vector3.Max(max, bounds.max));
        }

        public override string ToString() {
            return "Center: " + centerValue + ", Extents: " + extentsValue;
        }

        private void SetMinMax(Vector3 low, Vector3 high) {
            extentsValue = (high - low) * 0.5f;
            centerValue = low + extentsValue;
        }
    }
}
