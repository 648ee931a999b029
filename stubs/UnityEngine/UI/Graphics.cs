// Stand-in for UnityEngine.UI's graphics: Graphic, MaskableGraphic, Text and Image keep their values
// (text, colour, sprite, fill); nothing is drawn and text is not measured.
using UnityEngine.EventSystems;

namespace UnityEngine {
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}

namespace UnityEngine.UI {
    public abstract class Graphic : UIBehaviour {
        static Material defaultMaterial;

        Color colorValue = Color.white;
        Material materialValue;

        public virtual Color color { get { return colorValue; } set { colorValue = value; } }
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        // Without a material of its own, a graphic shows the one default material all graphics share.
        public virtual Material material {
            get {
                if(materialValue != null)
                    return materialValue;
                if(defaultMaterial == null)
                    defaultMaterial = new Material((Shader)null) { name = "Default UI Material" };
                return defaultMaterial;
            }
            set { materialValue = value; }
        }

        public virtual void SetAllDirty() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic {
        string textValue = "";

        public virtual string text { get { return textValue; } set { textValue = value ?? ""; } }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }

        // Text is not measured.
        public virtual float preferredWidth { get { return 0f; } }
        public virtual float preferredHeight { get { return 0f; } }
    }

    public class Image : MaskableGraphic {
        float fillAmountValue = 1f;

        public Sprite sprite { get; set; }
        public float fillAmount { get { return fillAmountValue; } set { fillAmountValue = Mathf.Clamp01(value); } }

        // The size of the sprite in pixels.
        public void SetNativeSize() {
            if(sprite != null && rectTransform != null)
                rectTransform.sizeDelta = sprite.rect.size;
        }
    }
}
