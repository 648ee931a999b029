namespace Obbenor.Game.World
{
    public static class GameConstants
    {
        /// <summary>
        /// World units per grid square.
        /// </summary>
        public const float WorldToPosition = World.GridSpacing;
    }
}
