namespace Obbenor.Game.Data
{
    /// <summary>
    /// The kinds of work a refugee is good at. Tracking casts 0..n-1 to this enum, so the values
    /// must stay contiguous from zero.
    /// </summary>
    public enum PeopleAbilityCategory
    {
        None,
        Defence,
        Attack,
        Production,
        Storage,
        Research,
        Quarantine,
        Workshop
    }
}
