/*
 * Plain snapshot of a pawn's id, 2D position, last movement direction and visibility.
 */
namespace Obbenor.Game.Data
{
    public class PawnState
    {
        public string Id;
        public float PositionX;
        public float PositionY;
        public float LastMovedDirectionX;
        public float LastMovedDirectionY;
        public bool IsVisible;
    }
}
