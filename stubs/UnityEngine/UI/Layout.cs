// Stand-in for UnityEngine.UI's layout components (LayoutGroup, GridLayoutGroup, VerticalLayoutGroup,
// ContentSizeFitter, LayoutRebuilder), CanvasScaler, Shadow/Outline and UnityEngine.RectOffset: they
// keep their settings; nothing is laid out, scaled or drawn.
using UnityEngine.EventSystems;

namespace UnityEngine {
    [System.Serializable]
    public class RectOffset {
        public int left { get; set; }
        public int right { get; set; }
    }
}

namespace UnityEngine.UI {
    public abstract class LayoutGroup : UIBehaviour {
        public RectOffset padding { get; set; } = new RectOffset();

        internal override void CopyFrom(Object original) {
            padding = new RectOffset { left = padding.left, right = padding.right };
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup {
        public float spacing { get; set; }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup {
        public enum Corner { UpperLeft, UpperRight, LowerLeft, LowerRight }

        public Corner startCorner { get; set; }
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        /// <summary>
        /// Any count is kept, zero and negative included, whereas Unity's GridLayoutGroup raises a
        /// value below 1 to 1.
        /// </summary>
        public int constraintCount { get; set; } = 2;
    }

    public class ContentSizeFitter : UIBehaviour {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    public static class LayoutRebuilder {
        public static void MarkLayoutForRebuild(RectTransform rect) { }
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public class CanvasScaler : UIBehaviour {
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public float matchWidthOrHeight { get; set; }
    }

    public class Shadow : UIBehaviour {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
    }

    public class Outline : Shadow { }
}
