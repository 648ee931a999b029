namespace Obbenor.Game.Data
{
    /// <summary>
    /// War truck abilities that are toggled on and off rather than fired.
    /// </summary>
    public enum SubAbilityType
    {
        AutoCollecting
    }
}
