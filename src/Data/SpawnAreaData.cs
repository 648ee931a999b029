namespace Obbenor.Game.Data
{
    public class SpawnAreaData : StaticDataComponent
    {
        /// <summary>
        /// Json.NET stores this enum as a number by default. Inserting a member before Attack would
        /// change what saved values mean.
        /// </summary>
        public enum SpawnTeam
        {
            Defense,
            Attack,
        }

        public string PawnType; // Type of pawn that will spawn in this location
        public int PawnCount; // Amount of pawns that will spawn there
        public SpawnTeam Team; // Team the spawned pawns will be on
    }
}
