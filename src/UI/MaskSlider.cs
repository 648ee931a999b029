using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
  /// <summary>
  /// MaskSlider use to handleing slider with representing it's value with mask
  /// </summary>
  public class MaskSlider : MonoBehaviour
  {
    #region Field(s)

    /// <summary>
    /// Reference to Unity built-in UI.Slider
    /// <see cref="Slider"/>
    /// </summary>
    public Slider Slider;

    /// <summary>
    /// Mask UnityEngine
    /// <see cref="RectTransform"/>
    /// for mask transform
    /// </summary>
    public RectTransform MaskTransform;

    /// <summary>
    /// FillImageTransform represent to fill image transform
    /// <see cref="RectTransform"/>
    /// </summary>
    public RectTransform FillImageTransform;

    /// <summary>
    /// Maximum that x coordinate will extend
    /// </summary>
    public float OffsetMaxX;

    /// <summary>
    /// Minimum that x coordinate will retract
    /// </summary>
    public float OffsetMinX;

    #endregion Field(s)

    #region Methods(s)

    #region Public

    /// <summary>
    /// Callback function that will call when slider value are changing
    /// </summary>
    /// <param name="value">
    /// Value that represent value of slider
    /// </param>
    public void OnSliderValueChange(float value)
    {
      // Reads Slider.normalizedValue rather than the value argument, so the result is always a
      // 0..1 fraction of the fill width.
      Vector2 rectSize = FillImageTransform.rect.size;
      // Unfilled width. A fill 200 wide at 0.25 gives 200 - 50 = 150.
      rectSize.x = rectSize.x - (rectSize.x * Slider.normalizedValue);

      Vector2 offsetMax = MaskTransform.offsetMax;
      Vector2 offsetMin = MaskTransform.offsetMin;

      // A negative right offset pulls the mask's right edge in by OffsetMaxX plus the unfilled
      // width. The left edge stays at OffsetMinX.
      offsetMax.x = -(OffsetMaxX + rectSize.x);
      offsetMin.x = OffsetMinX;

      MaskTransform.offsetMax = offsetMax;
      MaskTransform.offsetMin = offsetMin;
    }

    #endregion Public

    #endregion Method(s)
  }
}
