namespace Obbenor.Game.UI
{
    /// <summary>
    /// The popups that GlobalManager creates from its global popup list.
    /// </summary>
    public enum GlobalPopupType
    {
        AlertPopup,
        SystemPopup,
        ReviewAndRatingPopup,
        LoadingIndicator,
        WaitingSignal
    }
}
