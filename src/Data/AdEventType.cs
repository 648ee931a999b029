namespace Obbenor.Game.Data
{
    /// <summary>
    /// Where a video ad is offered. Saved as numbers; add new types only at the end.
    /// </summary>
    public enum AdEventType
    {
        OnIceCreamTruck
    }
}
