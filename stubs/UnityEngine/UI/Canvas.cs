// Stand-in for UnityEngine's Canvas, CanvasGroup, RectTransformUtility and RenderMode: they keep what is set; nothing is drawn.
namespace UnityEngine {
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
    }

    public static class RectTransformUtility {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) {
            return cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }

        // Without a camera the screen point is taken in the rectangle's plane.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint) {
            Vector3 world = cam == null ? new Vector3(screenPoint.x, screenPoint.y, rect.position.z) : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
    }

    public sealed class CanvasGroup : Behaviour {
        public float alpha { get; set; } = 1f;
    }
}
