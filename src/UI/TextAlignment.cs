/*
 * Gives every listed Text the same width, either on demand or every frame. The width is the widest
 * preferred width among them, never less than MinWidth.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI {
    public class TextAlignment : MonoBehaviour {

        public Text[] TextArray;
        public float MinWidth;
        public bool UpdateEveryFrame;

        public TextAlignment() : base() {
        }

        private void Update() {
            if(UpdateEveryFrame == true) { 
                UpdateText();
            }
        }

        public void UpdateText() { 
            // With MinWidth 100 and preferred widths 80 and 140, every text gets a width of 140.
            // An empty array changes nothing.
            float maxWith = MinWidth;

            for (int i = 0; i < TextArray.Length; i++) {
                if (maxWith < TextArray[i].preferredWidth) {
                    maxWith = TextArray[i].preferredWidth;
                }
            }

            for (int i = 0; i < TextArray.Length; i++) {
                Vector3 Size = TextArray[i].rectTransform.sizeDelta;
                Size.x = maxWith;
                TextArray[i].rectTransform.sizeDelta = Size;
            }
        }
    }
}
