namespace Obbenor.Game.Data
{
    /// <summary>
    /// What the player must do to complete a guide mission.
    /// </summary>
    public enum GuideMissionType
    {
        BuildingUpgrade,
        ResearchAbility,
        ResearchZombie,
        RemoveObstable,
        WinPvP,
        WinPvPWithAbility,
        WinPvPWithZombie,
        HaveTrophy,
        WinPvE,
        AcceptSurvivor,
        AssignSurvivor,
        BuyProduct
    }
}
