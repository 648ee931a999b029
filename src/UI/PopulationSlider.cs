using UnityEngine.UI;

namespace Obbenor.Game.UI
{
  /// <summary>
  /// PopulationSlider represent UIPopulation type which using
  /// <see cref="Obbenor.Game.UI.SmoothTransitionSlider"/>
  /// </summary>
  public class PopulationSlider : SmoothTransitionSlider
  {
    #region Field(s)

    /// <summary>
    /// Reference to UnityEngine.Text
    /// </summary>
    public Text AmountText;

    #endregion Field(s)

    #region Properties

    #region Public

    /// <summary>
    /// Getter/Setter for PopulationSlider to set value directly to uiSlider
    /// </summary>
    public override float Amount
    {
      get
      {
        return uiSlider.value;
      }

      set
      {
        // Sets the slider directly with no interpolation. The base interpolator never advances
        // here because Update is empty.
        uiSlider.value = value;
        // The format receives value as {0} and MaxAmount as {1}, so "{0}/{1}" gives "30/50".
        AmountText.text = string.Format(amountTextFormat, value, MaxAmount);
      }
    }

    #endregion Public

    #endregion Properties

    #region Unity Lifecycle(s)

    /// <summary>
    /// Override since we will manage UIPopulation in different approach
    /// </summary>
    protected override void Update()
    {
    }

    #endregion Unity Lifecycle(s)
  }
}
