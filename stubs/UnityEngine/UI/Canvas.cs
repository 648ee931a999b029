// Stand-in for UnityEngine's Canvas, CanvasGroup and RenderMode: they keep what is set; nothing is drawn.
namespace UnityEngine {
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour {
        public RenderMode renderMode { get; set; }
    }

    public sealed class CanvasGroup : Behaviour {
        public float alpha { get; set; } = 1f;
    }
}
