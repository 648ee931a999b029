namespace Obbenor.Game.Data
{
    /// <summary>
    /// The server sends these as numbers, saves keep them as numbers, and the value picks the
    /// reward icon; add new types only at the end.
    /// </summary>
    public enum AdRewardType
    {
        Refugee,
        Supply,
        Gas,
        Diamond,
        Shield,
        DoubleCombatReward
    }
}
