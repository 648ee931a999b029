namespace Obbenor.Game.Core
{
    /// <summary>
    /// Saved as numbers, and the value picks the currency icon in image lists; add new currencies
    /// only at the end.
    /// </summary>
    public enum Currency
    {
        Supply,
        Gas,
        Diamond,
        ZChemical
    }
}
