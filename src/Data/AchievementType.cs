namespace Obbenor.Game.Data
{
    /// <summary>
    /// Saved in achievement records as numbers; add new types only at the end.
    /// </summary>
    public enum AchievementType
    {
        UpgradeBuilding,
        WinBattle,
        DefenceHomeSite,
        KillEnemy,
        ThrowZombies,
        RefugeeGrade,
        PveStar,
        DestroyBuilding,
        BanishRefugees,
        CrashCargoTruck,
        JoinLeague,
        BuildCargoTruck,
        PlunderResouces,
        CompleteMission
    }
}
