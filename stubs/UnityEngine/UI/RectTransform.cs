// Stand-in for UnityEngine.RectTransform and RectTransformUtility: the rectangle a UI element
// covers, worked out from its anchors, pivot and size the way the engine does; nothing is laid out.
namespace UnityEngine {
    public class RectTransform : Transform {
        public enum Axis { Horizontal, Vertical }

        Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
        Vector2 pivotValue = new Vector2(0.5f, 0.5f);
        Vector2 sizeDeltaValue = new Vector2(100f, 100f);

        public Vector2 anchorMin { get { return anchorMinValue; } set { anchorMinValue = value; } }
        public Vector2 anchorMax { get { return anchorMaxValue; } set { anchorMaxValue = value; } }
        public Vector2 pivot { get { return pivotValue; } set { pivotValue = value; } }
        public Vector2 sizeDelta { get { return sizeDeltaValue; } set { sizeDeltaValue = value; } }

        // The parent's rectangle, in the parent's local space; none outside a RectTransform.
        Rect ParentRect {
            get {
                RectTransform p = parent as RectTransform;
                return p == null ? new Rect(0f, 0f, 0f, 0f) : p.rect;
            }
        }

        // The pivot's position relative to the anchors' reference point in the parent.
        public Vector2 anchoredPosition {
            get {
                Vector2 reference = AnchorReference();
                return new Vector2(localPosition.x - reference.x, localPosition.y - reference.y);
            }
            set {
                Vector2 reference = AnchorReference();
                localPosition = new Vector3(value.x + reference.x, value.y + reference.y, localPosition.z);
            }
        }
        Vector2 AnchorReference() {
            Rect p = ParentRect;
            return new Vector2(p.x + p.width * (anchorMinValue.x + (anchorMaxValue.x - anchorMinValue.x) * pivotValue.x),
                p.y + p.height * (anchorMinValue.y + (anchorMaxValue.y - anchorMinValue.y) * pivotValue.y));
        }

        // The rectangle in local space: the anchors' span of the parent plus sizeDelta, placed by the pivot.
        public Rect rect {
            get {
                Rect p = ParentRect;
                float width = sizeDeltaValue.x + p.width * (anchorMaxValue.x - anchorMinValue.x);
                float height = sizeDeltaValue.y + p.height * (anchorMaxValue.y - anchorMinValue.y);
                return new Rect(-pivotValue.x * width, -pivotValue.y * height, width, height);
            }
        }

        // The lower left corner relative to the lower left anchor; moving it keeps offsetMax.
        public Vector2 offsetMin {
            get {
                Vector2 a = anchoredPosition;
                return new Vector2(a.x - sizeDeltaValue.x * pivotValue.x, a.y - sizeDeltaValue.y * pivotValue.y);
            }
            set {
                Vector2 old = offsetMin;
                Vector2 move = new Vector2(value.x - old.x, value.y - old.y);
                Vector2 a = anchoredPosition;
                sizeDeltaValue = new Vector2(sizeDeltaValue.x - move.x, sizeDeltaValue.y - move.y);
                anchoredPosition = new Vector2(a.x + move.x * (1f - pivotValue.x), a.y + move.y * (1f - pivotValue.y));
            }
        }
        // The upper right corner relative to the upper right anchor; moving it keeps offsetMin.
        public Vector2 offsetMax {
            get {
                Vector2 a = anchoredPosition;
                return new Vector2(a.x + sizeDeltaValue.x * (1f - pivotValue.x), a.y + sizeDeltaValue.y * (1f - pivotValue.y));
            }
            set {
                Vector2 old = offsetMax;
                Vector2 move = new Vector2(value.x - old.x, value.y - old.y);
                Vector2 a = anchoredPosition;
                sizeDeltaValue = new Vector2(sizeDeltaValue.x + move.x, sizeDeltaValue.y + move.y);
                anchoredPosition = new Vector2(a.x + move.x * pivotValue.x, a.y + move.y * pivotValue.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size) {
            Rect p = ParentRect;
            if(axis == Axis.Horizontal)
                sizeDeltaValue.x = size - p.width * (anchorMaxValue.x - anchorMinValue.x);
            else
                sizeDeltaValue.y = size - p.height * (anchorMaxValue.y - anchorMinValue.y);
        }

        // Lower left, upper left, upper right, lower right.
        public void GetLocalCorners(Vector3[] fourCornersArray) {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.x, r.y, 0f);
            fourCornersArray[1] = new Vector3(r.x, r.y + r.height, 0f);
            fourCornersArray[2] = new Vector3(r.x + r.width, r.y + r.height, 0f);
            fourCornersArray[3] = new Vector3(r.x + r.width, r.y, 0f);
        }
        public void GetWorldCorners(Vector3[] fourCornersArray) {
            GetLocalCorners(fourCornersArray);
            for(int i = 0; i < 4; i++)
                fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }
    }
}
