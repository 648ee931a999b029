using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Obbenor.Game.UI
{
  /// <summary>
  /// RadialSlider handle slider with Radial
  /// </summary>
  public class RadialSlider : MonoBehaviour
  {
    #region Field(s)

    /// <summary>
    /// Background UI.Image refer to background image of slider
    /// </summary>
    public Image Background;

    /// <summary>
    /// Background UI.Image refer to progress bar image of slider
    /// </summary>
    public Image[] FillImages;

    /// <summary>
    /// UnitEngine.RectTransform refer to handler UI that point to position of value
    /// </summary>
    public RectTransform PointHandler;

    /// <summary>
    /// Text to displaying value that refer to this slider
    /// </summary>
    public Text UIText;

    /// <summary>
    /// Minimum amount that this slider can reach
    /// </summary>
    [SerializeField]
    [Tooltip("Minimum Start Slider Position 0 ~ 1 Value")]
    private float minSliderValue;

    /// <summary>
    /// Slider value that normalized to 0 ~ 1 representation
    /// </summary>
    private float sliderValue;

    /// <summary>
    /// Maximum amount that this slider can reach
    /// </summary>
    [SerializeField]
    [Tooltip("Maximum End Slider Position 0 ~ 1 Value")]
    private float maxSliderValue = 1;

    /// <summary>
    /// Minimum amount that will equal sliderValue on 0% position
    /// </summary>
    [SerializeField]
    private float minAmount;

    /// <summary>
    /// Maximum amount that will equal sliderValue on 100% position
    /// </summary>
    [SerializeField]
    public float maxAmount = 1;

    /// <summary>
    /// Property to handle Clockwise support
    /// Default true.
    /// </summary>
    public bool Clockwise = true;

    /// <summary>
    /// Amount value that will be displayed
    /// </summary>
    private float amount;

    #endregion Field(s)

    #region Properties

    #region Public

    /// <summary>
    /// Get/Set minimum amount that this slider can reach.
    /// </summary>
    public float MinAmount
    {
      get { return minAmount; }
      set
      {
        // Negative values clamp to 0. The serialized field set in the inspector bypasses this
        // setter.
        minAmount = value;

        if (minAmount < 0)
        {
          minAmount = 0;
        }
      }
    }

    /// <summary>
    /// Get/Set maximum amount that this slider can reach.
    /// </summary>
    public float MaxAmount
    {
      get { return maxAmount; }
      set
      {
        // Zero or negative values become 1. The serialized field set in the inspector bypasses
        // this setter.
        maxAmount = value;

        if (maxAmount <= 0)
        {
          maxAmount = 1;
        }
      }
    }

    #endregion Public

    #region Private

    /// <summary>
    /// Degree value of radial slider
    /// </summary>
    private float degree
    {
      get
      {
        return _degree;
      }
      set
      {
        // Stores the angle with the direction sign applied, so Clockwise gives a negative angle
        // about Z.
        _degree = GetClockwiseValue() * 360.0f * value;
      }
    }

    /// <summary>
    /// Get Amount anytime (Read Only)
    /// </summary>
    public float Amount
    {
      get
      {
        return amount;
      }
    }

    #endregion Private

    #endregion Properties

    #region Unity Lifecycle(s)


    /// <summary>
    /// Unity hook creating reference and call at first frame
    /// </summary>
    private void Awake()
    {
      // sliderValue is not serialized and is still 0 on Awake, so this draws the minimum position
      // and fires OnValueChanged with 0.
      SetSliderValue(sliderValue);
    }

    /// <summary>
    /// Attach in Unity's UI events. Just drag the gameobject with this script into the event's object field
    /// And select the (SetAmount) function after selecting 
    /// </summary>
    /// <param name="value">
    /// Value that will be pass to radial slider to represent radial
    /// </param>
    [ExecuteInEditMode]
    public void SetAmount(float value)
    {
      amount = value;

      // Clamps the amount to MinAmount..MaxAmount before normalizing.
      if(amount< MinAmount)
      {
        amount = MinAmount;
      } else if(amount > MaxAmount)
      {
        amount = MaxAmount;
      }

      // MaxAmount must differ from MinAmount, because equal bounds give 0/0 (NaN). For example,
      // range 0..200 with amount 50 gives 0.25.
      float percentageValue = ((amount - MinAmount) / (MaxAmount - MinAmount));

      SetSliderValue(percentageValue);
    }

    /// <summary>
    /// Calculate slider value based on percentage value
    /// </summary>
    /// <param name="percentageValue">
    /// Value that represent current percentage 0 ~ 1 value of slider
    /// </param>
    private void SetSliderValue(float percentageValue)
    {
      // Maps the 0..1 percentage onto minSliderValue..maxSliderValue. With 0.1..0.9, a percentage
      // of 0.25 gives 0.8 * 0.25 + 0.1 = 0.3.
      float _value = (maxSliderValue - minSliderValue) * percentageValue + minSliderValue;

      if(_value < minSliderValue)
      {
        _value = minSliderValue;
      } else if(_value > maxSliderValue)
      {
        _value = maxSliderValue;
      }

      sliderValue = _value;

      foreach (Image fillImage in FillImages)
      {
        fillImage.fillAmount = _value;
      }

      // The degree setter applies the Clockwise sign before the handle is rotated.
      degree = _value;

      if (PointHandler != null)
      {
        PointHandler.transform.localRotation = Quaternion.AngleAxis(degree, Vector3.forward);
      }

      // Listeners receive the 0..1 amount percentage, not the mapped slider position.
      if (OnValueChanged != null)
      {
        OnValueChanged.Invoke(percentageValue);
      }
    }

    /// <summary>
    /// Return Clockwise value for assigning degree into fill image.
    /// </summary>
    /// <returns>Return -1 if in clockwise 1 if opposite</returns>
    private float GetClockwiseValue()
    {
      return (Clockwise) ? -1 : 1;
    }

    #endregion

    #region Callback Function(s)
    /// <summary>
    /// CurrentDegree represent to current degree.
    /// </summary>
    private float _degree;

    /// <summary>
    /// OnValueChange refer to event which trigger on value changed of slider, custom event: you can register any function.
    /// </summary>
    [System.Serializable]
    public class OnValueChange : UnityEvent<float> { }

    /// <summary>
    /// ValueChange that implemented above OnValueChange this variable will be invoke when user drag the slider control
    /// </summary>
    [SerializeField]
    public OnValueChange OnValueChanged;

    #endregion Callback Function(s)
  }
}
