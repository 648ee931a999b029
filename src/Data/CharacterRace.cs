namespace Obbenor.Game.Data
{
    /// <summary>
    /// A refugee's skin, chosen from the refugee's internal id.
    /// </summary>
    public enum CharacterRace
    {
        A,
        B
    }
}
