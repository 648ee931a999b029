// Stand-in for UnityEngine.Camera, Ray and Screen: nothing is drawn. A camera's points are turned
// between world, viewport and screen by a perspective projection from its transform, field of
// view and the screen's size. Camera.main is the active camera tagged MainCamera; when the scenes
// hold none, the stand-in makes one.
using System;
using System.Linq;

namespace UnityEngine {
    public struct Ray {
        public Vector3 origin { get; set; }
        Vector3 directionValue;
        public Vector3 direction { get { return directionValue; } set { directionValue = value.normalized; } }

        public Ray(Vector3 origin, Vector3 direction) {
            this.origin = origin;
            directionValue = direction.normalized;
        }
    }

    // A phone's screen held sideways.
    public static class Screen {
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
    }

    public class Camera : Behaviour {
        const float NearClipPlane = 0.3f;

        public float fieldOfView { get; set; } = 60f;
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public Rect pixelRect { get { return new Rect(0f, 0f, pixelWidth, pixelHeight); } }

        public static Camera main {
            get {
                Camera found = FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));
                if(found == null) {
                    GameObject go = new GameObject("Main Camera");
                    go.tag = "MainCamera";
                    found = go.AddComponent<Camera>();
                }
                return found;
            }
        }

        float HalfHeight { get { return (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5); } }
        float Aspect { get { return (float)pixelWidth / pixelHeight; } }

        // x and y from 0 to 1 across the view, z the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position) {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            if(p.z == 0f)
                return new Vector3(0.5f, 0.5f, 0f);
            return new Vector3(0.5f + p.x / (p.z * HalfHeight * Aspect) * 0.5f, 0.5f + p.y / (p.z * HalfHeight) * 0.5f, p.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position) {
            Vector3 p = new Vector3((position.x - 0.5f) * 2f * HalfHeight * Aspect * position.z, (position.y - 0.5f) * 2f * HalfHeight * position.z, position.z);
            return transform.position + transform.rotation * p;
        }
        public Vector3 ViewportToScreenPoint(Vector3 position) { return new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z); }
        public Vector3 ScreenToViewportPoint(Vector3 position) { return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z); }
        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

        // From the near plane through the screen point.
        public Ray ScreenPointToRay(Vector3 position) {
            Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, NearClipPlane));
            return new Ray(near, near - transform.position);
        }
    }
}
