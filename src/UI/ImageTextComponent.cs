/*
 * Assigns a sprite and a text to its two linked UI elements in one Initialize call.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI {
	public class ImageTextComponent : MonoBehaviour {
		public Image PortraitImage;
		public Text ContextText;

		public void Initialize(Sprite image, string context) {
			PortraitImage.sprite = image;
			ContextText.text = context;
		}
	}
}
