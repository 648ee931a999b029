/*
 * Resizes a button's image on pointer events: pressing applies ClickScale and releasing restores
 * IdleScale. Each resize starts again from the image's native size.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Obbenor.Game.UI 
{
  public class ButtonScaleAnimation : UnityEngine.MonoBehaviour, IPointerDownHandler, IPointerUpHandler, 
                                                        IPointerEnterHandler, IPointerExitHandler
  {
    public Image TargetImage;
    public float IdleScale = 1.00f;
    public float ClickScale = 1.00f;
    
    /// <summary>
    /// True from pointer down on this button until pointer up.
    /// </summary>
    private bool isPressed = false;

    public void OnPointerDown(PointerEventData eventData)
    {
      isPressed = true;
      SetImageSize(ClickScale); 
    }

    public void OnPointerUp(PointerEventData eventData)
    {
      isPressed = false;
      SetImageSize(IdleScale); 
    }

    public void OnPointerExit(PointerEventData eventData)
    {
      if(isPressed)
      {
        SetImageSize(ClickScale);
      }
    }
    
    public void OnPointerEnter(PointerEventData eventData)
    {
      if(isPressed)
      {
        SetImageSize(IdleScale);
      }
    }

    private void SetImageSize(float scaleSize)
    {
      // to reset the last scaled size so the transition is not bigger than the exact scale size
      TargetImage.SetNativeSize();
      
      // Worked example: a native size of 100 by 40 with a scale of 0.9 becomes 90 by 36.
      UnityEngine.Vector2 size = TargetImage.rectTransform.sizeDelta;
      size *= scaleSize;
      TargetImage.rectTransform.sizeDelta = size;
    }
  }
}
