/*
 * Switches a sorting toggle's text and image between on and off colours. Awake applies the off
 * colours, so the button starts unselected until OnToggled(true) is called.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class SortingPeopleToggleButton : MonoBehaviour
    {
        public Text ToggleText;
        public Image ToggleImage;

        public Color ToggleOnTextColor;
        public Color ToggleOnImageColor;

        public Color ToggleOffTextColor;  
        public Color ToggleOffImageColor;

        private void Awake()
        {
            // The initial look always uses the off colours, whatever state the Toggle starts in.
            OnToggled(false);
        }

        public void OnToggled(bool toggled)
        {
            if (toggled)
            {
                // Each part is optional; a button with only text or only an image still recolours
                // the part it has.
                if (ToggleText != null)
                {
                    ToggleText.color = ToggleOnTextColor;
                }
                if (ToggleImage != null)
                {
                    ToggleImage.color = ToggleOnImageColor;
                }
            }
            else
            {
                if (ToggleText != null)
                {
                    ToggleText.color = ToggleOffTextColor;
                }
                if (ToggleImage != null)
                {
                    ToggleImage.color = ToggleOffImageColor;
                }
            }
        }
    }
}
