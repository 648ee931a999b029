namespace Obbenor.Game.Data
{
    /// <summary>
    /// What a news popup shows and what its button does. Static data holds these as numbers, so
    /// the retired DEPRECATED_LinkIn keeps its place.
    /// </summary>
    public enum NewsPopupType
    {
        NoPopup,
        StandardWithImage,
        StandardWithMessage,
        LinkOut,
        DEPRECATED_LinkIn,
        GoToStore,
        PaidHardcurrency,
        PaidUpgrade,
        VideoLink,
        ArrowGuide,
        MaintenanceBreak,
        GoToHelpshift
    }
}
