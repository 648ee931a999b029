using Obbenor.Game.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
  /// <summary>
  /// SmoothTransitionSlider is base slider class that will help us
  /// easily managing Amount state and smooth transition between 2 value
  /// </summary>
  public class SmoothTransitionSlider : MonoBehaviour
  {
    #region Field(s)

    /// <summary>
    /// Cached default interpolation time
    /// </summary>
    private const float DefaultInterpolationTime = 0.5f;

    /// <summary>
    /// Reference to UI.Slider component
    /// </summary>
    [SerializeField]
    protected Slider uiSlider;

    /// <summary>
    /// Reference to string format. 
    /// Ex:
    /// {0}/{1}
    /// </summary>
    public string amountTextFormat = string.Empty;

    /// <summary>
    /// Time to animating slider value
    /// Default float value = 0.5f
    /// </summary>
    public float TimeToAnimating = DefaultInterpolationTime;

    /// <summary>
    /// Reference to SmoothValueInterpolation
    /// </summary>
    protected SmoothValueInterpolation valueInterpolator = new SmoothValueInterpolation();

    #endregion Field(s)

    #region Constructor

    /// <summary>
    /// Default constructor for SmoothTransitionSlider
    /// </summary>
    protected SmoothTransitionSlider()
    {
      // The field initializer has already created valueInterpolator when this body runs. The
      // subscription is never removed.
      valueInterpolator.OnValueInterpolationFinished += OnValueInterpolationFinished;
    }

	#endregion Constructor

	#region Properties

	#region Public

    /// <summary>
    /// Get/Set Maximum amount for the slider
    /// </summary> 
    public float MaxAmount
    {
      get
      {
        // MaxAmount and MinAmount write straight to the UI Slider, which clamps its value to the
        // new range.
        return uiSlider.maxValue;
      }

      set
      {
        uiSlider.maxValue = value;
      }
    }

    /// <summary>
    /// Get/Set Minimum amount for the slider
    /// </summary>
    public float MinAmount
    {
      get
      {
        return uiSlider.minValue;
      }

      set
      {
        uiSlider.minValue = value;
      }
    }

    /// <summary>
    /// Get/Set Amount property for the slider.
    /// Setter will handle the value animating/sliding
    /// </summary>
    public virtual float Amount
    {
      get
      {
        // Returns the displayed value. RealAmount returns the interpolator's RealValue instead.
        return uiSlider.value;
      }

      set
      {
        // Snaps the slider to the interpolator's current value so a retarget starts from what is
        // shown. Heading from 40 to 100 and at 70 when set to 20, it animates from 70 to 20.
        uiSlider.value = valueInterpolator.CurrentValue;
        // TimeToAnimating is read at this point, so a custom duration must be set just before
        // Amount. Update puts it back to 0.5 once the slider is idle.
        valueInterpolator.Initialize(valueInterpolator.CurrentValue, value, TimeToAnimating, SmoothValueInterpolation.InterpolationType.Linear);
      }
    }

    /// <summary>
    /// Read only property for Actual amount value
    /// </summary>
    public virtual float RealAmount
    {
      get
      {
        return valueInterpolator.RealValue;
      }
    }

    #endregion Public

    #endregion Properties

    #region Unity Callbacks

    /// <summary>
    /// Update is a hook function for monoBehaviour each frame, called before any Camera and Rendering.
    /// It will handle animating process for our slider
    /// </summary>
    protected virtual void Update()
    {
      if (!valueInterpolator.IsRunning)
      {
        TimeToAnimating = DefaultInterpolationTime;
        return;
      }

      valueInterpolator.Update(Time.deltaTime);

      uiSlider.value = valueInterpolator.CurrentValue;
    }

    /// <summary>
    /// Callback method for handling after applying value interpolation
    /// </summary>
    protected virtual void OnValueInterpolationFinished()
    {
      uiSlider.value = valueInterpolator.CurrentValue;
    }

    #endregion Unity Callbacks
  }
}
