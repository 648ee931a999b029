using Obbenor.Game.Core;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
  /// <summary>
  /// CurrencySlider represent special slider with specific representation of money currency
  /// </summary>
  public class CurrencySlider : SmoothTransitionSlider
  {
    #region Field(s)

    /// <summary>
    /// Represent to amount text that easy to read for player
    /// </summary>
    public Text AmountText;

    /// <summary>
    /// Represent to max amount text that easy to read for player
    /// </summary>
    public Text MaxText;

    /// <summary> 
    /// Fx animator for animate.
    /// </summary>
    public Animator collectAnimator;

    /// <summary>
    /// Indecation to check that CurrencySlider is currently animating or not
    /// </summary>
    private bool isAnimatorRunning;

    /// <summary>
    /// Cached string for animating parameter name
    /// </summary>
    private const string AnimatorBoolParameterName = "Collecting";

    /// <summary>
    /// Represent to amount value before animator start playing
    /// </summary>
    private int previousAmountInt;

    #endregion Field(s)

    #region Properties

    #region Public

    /// <summary>
    /// Overriding amount property to get if current value is different to set value, then active animator parameter
    /// </summary>
    /// <remarks>
    /// Value getter will have the same functionality as base getter
    /// </remarks>
    public override float Amount
    {
      // Starts the collect animation only when the new target differs from the displayed slider
      // value. The interpolation below restarts on every assignment either way.
      set
      {
        if (!Mathf.Approximately(value, Amount))
        {
          ToggleAnimator(true);
        }

        base.Amount = value;
      }
    }

    #endregion Public

    #endregion Properties

    #region Unity Lifecycle(s)

    private void Start()
    {
      // Seeds the text and previousAmountInt so that Update rewrites the text only when the
      // whole-number value changes.
      AmountText.text = string.Format(amountTextFormat, CurrentValueToInt());
      previousAmountInt = CurrentValueToInt();

      // isAnimatorRunning is still false here unless Amount was set earlier, so SetBool is skipped
      // and only the flag is cleared.
      ToggleAnimator(false);
    }

    protected override void Update()
    {
      // Returning before base.Update also skips its reset of TimeToAnimating, so this slider keeps
      // a custom time after a transition ends.
      if (!valueInterpolator.IsRunning)
      {
        return;
      }

      base.Update();

      // Text is rebuilt only when the truncated value changes, not on every frame.
      int currentAmountInt = CurrentValueToInt();
      if (previousAmountInt != currentAmountInt)
      {
        AmountText.text = string.Format(amountTextFormat, currentAmountInt);
        previousAmountInt = currentAmountInt;
      }

      // Once the count reaches MaxAmount, the text is pinned to MaxAmount and the animation stops,
      // even while interpolation continues.
      if (currentAmountInt >= MaxAmount)
      {
        AmountText.text = string.Format(amountTextFormat, MaxAmount);
        ToggleAnimator(false);
      }
    }

    #endregion Unity Lifecycle(s)

    #region Methods(s)

    #region Protected

    /// <summary>
    /// Callback method for handling after applying value interpolation
    /// </summary>
    protected override void OnValueInterpolationFinished()
    {
      base.OnValueInterpolationFinished();
      AmountText.text = string.Format(amountTextFormat, CurrentValueToInt());

      ToggleAnimator(false);
    }

    /// <summary>
    /// Casting from current value as float to int
    /// </summary>
    /// <returns>
    /// CurrentInt that represent int value
    /// </returns>
    private int CurrentValueToInt()
    {
      // The cast truncates toward zero, so 99.9 shows as 99.
      return (int)valueInterpolator.CurrentValue;
    }

    /// <summary>
    /// Handling toggle for animator by using @param enable.
    /// </summary>
    private void ToggleAnimator(bool enable)
    {
      if (collectAnimator != null)
      {
        // SetBool is called only on a real state change. The flag below is updated even when no
        // animator is assigned.
        if ((!isAnimatorRunning && enable) || (isAnimatorRunning && !enable))
        {
          collectAnimator.SetBool(AnimatorBoolParameterName, enable);
        }
      }

      isAnimatorRunning = enable;
    }

    #endregion Protected

    #endregion Methods(s)
  }
}
