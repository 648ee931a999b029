/*
 * Switches a quick button between its enabled and disabled look and behavior in a single call.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
	public class QuickButtonStateChanger : MonoBehaviour
	{
		public Button QuickButton;
		public Image QuickButtonBackgroundImage;
		public Image QuickButtonImage;
		public Image QuickButtonClickAreaImage;
		public UIColorScaler QuickButtonColorScaler;
		public Color DisableBackgroundColor;

		public void SetButtonState(bool disable)
		{
			if(disable)
			{
				QuickButtonBackgroundImage.color = DisableBackgroundColor;
			}
			else
			{
				QuickButtonBackgroundImage.color = Color.white;
			}

			// Turning off the raycast targets of all three images stops the disabled button from
			// catching pointer events, on top of it no longer being interactable.
			QuickButtonBackgroundImage.raycastTarget = !disable;
			QuickButtonImage.raycastTarget = !disable;
			QuickButtonClickAreaImage.raycastTarget = !disable;
			QuickButton.interactable = !disable;
			QuickButtonColorScaler.ChangeColor(disable);
		}
	}
}
