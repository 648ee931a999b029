using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Obbenor.Game.UI
{
  /// <summary>
  /// SliderSideButton will handle slider with accelerating value and slider fixed to the specified constant value
  /// </summary>
  public class SliderSideButton : MonoBehaviour
  {
    #region Field(s)

    /// <summary>
    /// Retrieve reference of UnityEngine.UI.Slider to handle value change
    /// </summary>
    public Slider Slider;

    /// <summary>
    /// Boolean to handle button state is pressed or not
    /// </summary>
    private bool holdDownIncreaseButton;

    /// <summary>
    /// Boolean to handle button state is pressed or not
    /// </summary>
    private bool holdDownDecreaseButton;

    /// <summary>
    /// Property to handle calculated time of pressing the button
    /// </summary>
    private float pressTime;

    /// <summary>
    /// Minimum percentage velocity to increase a slider value
    /// Default float value = 0.005 (0.5%)
    /// </summary>
    public float MinimumPctVelocity = 0.005f;

    /// <summary>
    /// Acceleration value for pressTime
    /// Default float value = 0.05f (5%)
    /// </summary>
    public float PctAcceleration = 0.05f;

    /// <summary>
    /// FixedConstant boolean to enable/disable this feature to increase slider with fixed constant.
    /// Default boolean value = false
    /// </summary>
    public bool FixedConstant;

    /// <summary>
    /// FixedIncreaseValue property which will increase fixed value based on holding the button
    /// Default value = 0
    /// </summary>
    public int FixedIncreaseValue;

    #endregion Field(s)

    #region Unity Lifecycle(s)

    /// <summary>
    /// Easy hook for MonoBehaviour Update.
    /// Will handle slider update based on context of @holdDownIncreaseButton, @holdDownDecreaseButton
    /// </summary>
    private void Update()
    {
      // Hold time drives the speed-up. Either down handler resets it, so pressing the other button
      // restarts acceleration.
      if (holdDownDecreaseButton || holdDownIncreaseButton)
      {
        pressTime += Time.deltaTime;
      }

      if (holdDownIncreaseButton)
      {
        int nextIntValue = 0;
        if (!FixedConstant)
        {
          // The step grows linearly with hold time and is applied every frame. With the defaults
          // after 2 s, 0.005 + 0.05 * 2 = 0.105, which is 10.5% of the range per frame.
          float velocity = MinimumPctVelocity + (PctAcceleration * pressTime);
          velocity = Mathf.Min(1, Slider.normalizedValue + velocity);

          // The new value maps the clamped fraction onto the slider range, truncated to int.
          nextIntValue = (int)(Slider.minValue + ((Slider.maxValue - Slider.minValue) * velocity));
        }
        else
        {
          // In fixed mode the step is FixedIncreaseValue times the whole seconds held plus one.
          // With 5 at 2.3 s the step is 5 * 3 = 15 per frame, capped at maxValue.
          nextIntValue = (int)Mathf.Min(Slider.maxValue, Slider.value + (FixedIncreaseValue * (int)(1 + pressTime)));
        }

        Slider.value = nextIntValue;
      }

      // If both buttons are held, the increase is applied and then the decrease in the same frame.
      if (holdDownDecreaseButton)
      {
        int nextIntValue = 0;
        if (!FixedConstant)
        {
          float velocity = MinimumPctVelocity + (PctAcceleration * pressTime);
          velocity = Mathf.Max(0, Slider.normalizedValue - velocity);

          nextIntValue = (int)(Slider.minValue + ((Slider.maxValue - Slider.minValue) * velocity));
        }
        else
        {
          nextIntValue = (int)Mathf.Max(Slider.minValue, Slider.value - (FixedIncreaseValue * (int)(1 + pressTime)));
        }

        Slider.value = nextIntValue;
      }
    }

    #endregion Unity Lifecycle(s)

    #region Property Handlers

    /// <summary>
    /// Callback function which bind to EventTrigger component
    /// Invoke when pointer down 
    /// </summary>
    /// <param name="eventData">UnityEngine.EventSystems.BaseEventData</param>
    public void OnIncreaseButtonDown(BaseEventData eventData)
    {
      // Presses are ignored on a non-interactable slider. The up handlers always clear the hold.
      if (Slider.interactable)
      {
        holdDownIncreaseButton = true;
        pressTime = 0.0f;
      }
    }

    /// <summary>
    /// Callback function which bind to EventTrigger component
    /// Invoke when pointer up 
    /// </summary>
    /// <param name="eventData">UnityEngine.EventSystems.BaseEventData</param>
    public void OnIncreaseButtonUp(BaseEventData eventData)
    {
      holdDownIncreaseButton = false;
    }

    /// <summary>
    /// Callback function which bind to EventTrigger component
    /// Invoke when pointer down 
    /// </summary>
    /// <param name="eventData">UnityEngine.EventSystems.BaseEventData</param>
    public void OnDecreaseButtonDown(BaseEventData eventData)
    {
      if (Slider.interactable)
      {
        holdDownDecreaseButton = true;
        pressTime = 0.0f;
      }
    }

    /// <summary>
    /// Callback function which bind to EventTrigger component
    /// Invoke when pointer up 
    /// </summary>
    /// <param name="eventData">UnityEngine.EventSystems.BaseEventData</param>
    public void OnDecreaseButtonUp(BaseEventData eventData)
    {
      holdDownDecreaseButton = false;
    }

    #endregion Property Handlers
  }
}
