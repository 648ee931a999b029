using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// Named sprites for one button image; ImageNames[i] names Sprites[i].
    /// </summary>
    public class ButtonImageList : MonoBehaviour
    {
        public Image ButtonImage;
        public List<string> ImageNames = new List<string>();
        public List<Sprite> Sprites = new List<Sprite>();

        /// <summary>
        /// An unknown name leaves the image unchanged.
        /// </summary>
        public void ChangeButton(string imageName)
        {
            int index = ImageNames.IndexOf(imageName);

            if (index > -1 && index < Sprites.Count)
            {
                ButtonImage.sprite = Sprites[index];
            }
        }
    }
}
