/*
 * Steers a pawn that is outside the site during combat toward the nearest broken wall. It acts
 * only when that wall is farther than three units but within the pawn's structure sight range. It
 * aims at a point 1.5 units below the wall on both axes. If a structure blocks the straight line,
 * it heads instead to a point 1.5 units below the building's minimum corner. It returns false in
 * every case where it does not act.
 */
using Obbenor.Game.World;

namespace Obbenor.Game.AI
{
    public class GetIntoSiteBehaviour : PawnBehaviour
    {
        private const float SouthWestOffsetDist = 1.5f;
        private const float CloseEnoughDistance = 3;
        
        public GetIntoSiteBehaviour(WorldEngine worldEngine) : base(worldEngine)
        {
            
        }
        
        protected override bool DoAction(Pawn actingPawn)
        {
            if (worldEngine.Mode != WorldEngine.SimMode.Combat)
            {
                return false;
            }
            
            if (!IsPawnOutsideSite(actingPawn))
            {
                return false;
            }

            if (worldEngine.World.AllWallsInTact)
            {
                return false;
            }
            
            var closestBrokenWall = GetNearestBrokenWall(actingPawn); 
            var sqrDistanceToClosestBrokenWall = (actingPawn.Position - closestBrokenWall.Position).sqrMagnitude;
            // Too close means the pawn is already at the gap. Too far means the wall is out of
            // sight.
            if (sqrDistanceToClosestBrokenWall < CloseEnoughDistance * CloseEnoughDistance
                || sqrDistanceToClosestBrokenWall > actingPawn.GetSightRangeStructure() * actingPawn.GetSightRangeStructure())
            {
                return false;
            }
            
            // For example, a wall at (10,10) gives a target of (8.5,8.5).
            var targetPosition = closestBrokenWall.Position - Vec2.one * SouthWestOffsetDist;
            var structure = worldEngine.World.NavGrid.GetBlockingStructureOnLine(actingPawn.Position, targetPosition, false);
            if (structure == null)
            {
                actingPawn.PawnController.NavManager.MoveToTarget(targetPosition, true);
                // Stays active only until the pawn reaches the point below the wall.
                return !actingPawn.PawnController.NavManager.Arrived();
            }
            var buildingMinPoint = worldEngine.GetBuildingMinPoint() - Vec2.one * SouthWestOffsetDist;
            actingPawn.PawnController.NavManager.MoveToTarget(buildingMinPoint, true);
            
            return true;
        }
    }
}
