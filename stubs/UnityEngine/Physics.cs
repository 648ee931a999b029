// Stand-in for UnityEngine's physics queries, colliders and layers: plain. A raycast hits nothing;
// colliders keep their size and centre.
using System.Collections.Generic;

namespace UnityEngine {
    public struct RaycastHit {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    public static class Physics {
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) { return new RaycastHit[0]; }
    }

    public class Collider : Component { }

    public class BoxCollider : Collider {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;
    }

    public struct LayerMask {
        // The built-in layers; the project's own layer settings are absent, so each other name
        // takes the next free user layer (8 to 31) when first asked for.
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

        public static int NameToLayer(string layerName) {
            if(string.IsNullOrEmpty(layerName))
                return -1;
            int layer = names.IndexOf(layerName);
            if(layer < 0 && names.Count < 32) {
                layer = names.Count;
                names.Add(layerName);
            }
            return layer;
        }
    }
}
