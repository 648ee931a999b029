/*
 * Shows the one of three state images that matches the given ButtonState and hides the other two
 * by toggling each image's GameObject.
 */
using UnityEngine.UI;

namespace Obbenor.Game.UI 
{
  public class ButtonStateSwitcher : UnityEngine.MonoBehaviour 
  {
    public enum ButtonState
    {
      NotSelected,
      Selected,
      Disabled
    }

    public Image NotSelectedStateImage;
    public Image SelectedStateImage;
    public Image DisabledStateImage;

    public void SetButtonState(ButtonState state)
    {
      NotSelectedStateImage.gameObject.SetActive(state == ButtonState.NotSelected);
      SelectedStateImage.gameObject.SetActive(state == ButtonState.Selected);
      DisabledStateImage.gameObject.SetActive(state == ButtonState.Disabled);
    }
  }
}
