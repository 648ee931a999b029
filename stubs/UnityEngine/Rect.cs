// Stand-in for UnityEngine's Rect: written from the game's calls, computing for real.
using System;
using System.Globalization;

namespace UnityEngine {
    // An axis-aligned rectangle from (x, y) spanning width by height.
    [Serializable]
    public struct Rect {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height) {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Rect(Rect source) : this(source.x, source.y, source.width, source.height) {
        }

        public Vector2 size { get { return new Vector2(width, height); } }

        // Moving min keeps max where it is, and the other way round.
        public Vector2 min {
            get { return new Vector2(x, y); }
            set {
                float xMax = x + width;
                float yMax = y + height;
                x = value.x;
                y = value.y;
                width = xMax - x;
                height = yMax - y;
            }
        }

        public Vector2 max {
            get { return new Vector2(x + width, y + height); }
            set {
                width = value.x - x;
                height = value.y - y;
            }
        }

        // The low edges are inside, the high edges are not.
        public bool Contains(Vector2 point) {
            return point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
        }

        // z is ignored.
        public bool Contains(Vector3 point) {
            return Contains(new Vector2(point.x, point.y));
        }

        public override string ToString() {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
        }
    }
}
