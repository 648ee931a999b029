/*
 * Draws a pawn toward an active, non-disabled loudspeaker structure whose current radius it stands
 * in, scanning every structure on each call. While the pawn is attracted, it is slowed by the
 * loudspeaker's walk speed bonus. It then either attacks the structure on the trap's grid square
 * or walks an A* path to the trap. The trap is remembered between calls so that the attracted
 * event fires only when a pawn with no live target enters a radius.
 */
using System;
using Obbenor.Game.Util;
using Obbenor.Game.World;

namespace Obbenor.Game.AI
{
    public class BeAttractedByTrapBehaviour : PawnBehaviour
    {
        public BeAttractedByTrapBehaviour (WorldEngine worldEngine)
            : base (worldEngine)
        {
            
        }

        /// <summary>
        /// Trap chosen on the previous call; it is cleared once its health reaches zero, so a later
        /// capture raises the attracted event again.
        /// </summary>
        private Structure targetTrap;
        private const float slowTime = 0.5f;

        private ICombatEventHandler combatEventHandler
        {
            get { return context.GetInstance<ICombatEventHandler>(); }
        }

        private bool InRange(Vec2 pawnPosition, Vec2 trapPosition, float range)
        {
            float sqrDistance = (pawnPosition - trapPosition).sqrMagnitude;
            // Compares squared values; a radius of 3 attracts pawns whose squared distance is
            // below 9, that is, closer than 3 units.
            return Math.Pow(range, 2) > sqrDistance;
        }

        protected override bool DoAction(Pawn actingPawn)
        {
            if (targetTrap != null)
            {
                targetTrap = targetTrap.Health <= 0 ? null : targetTrap;
            }

            var previousTrap = targetTrap;
            targetTrap = null;
            int numberOfTraps = 0;
            bool runEvent = false;
            var structures = worldEngine.World.GetStructures();

            while (structures.MoveNext())
            {
                // Only structures with an active loudspeaker and no remaining disabled time count
                // as traps.
                if (structures.Current != null &&
                    structures.Current.AttachedLoudspeaker != null &&
                    structures.Current.AttachedLoudspeaker.IsActive 
                    && structures.Current.DisabledTimeRemaining <= 0)
                {
                    numberOfTraps++;
                    var trap = structures.Current;
                    float range = trap.AttachedLoudspeaker.CurrentRadius;

                    if (InRange(actingPawn.Position, trap.Position, range))
                    {
                        if (previousTrap == null)
                        {
                            runEvent = true;
                        }

                        // When radii overlap, the last qualifying structure in enumeration order
                        // wins.
                        targetTrap = structures.Current;
                    }
                }
            }

            if (numberOfTraps == 0 || targetTrap == null)
            {
                targetTrap = null;
                runEvent = false;
                return false;
            }

            if (runEvent)
            {
                combatEventHandler.OnAttracted(actingPawn);
            }

            // The slow is reapplied with the same bonus and slowTime on every call the pawn stays
            // attracted.
            actingPawn.SpeedSlow(targetTrap.AttachedLoudspeaker.WalksSpeedBonus, slowTime);

            GridSquare occupyingTrap = worldEngine.World.NavGrid.GetGridSquareContainingPosition(targetTrap.Position);

            // If a structure occupies the trap's square, the pawn attacks it instead of walking
            // there.
            if (occupyingTrap != null && occupyingTrap.OccupyingStructure != null)
            {
                return TryToAttackTarget(actingPawn, occupyingTrap.OccupyingStructure, true, true, true);
            }

            var path = AStarSolver.FindPath(
                worldEngine.World.NavGrid, 
                actingPawn.Position,
                targetTrap.Position,
                MeshRegion.ExpensiveWallsTraversalCostMultiplier,
                true);

            // The pawn walks only if it can see the whole path; otherwise the behaviour yields for
            // this call.
            if (!actingPawn.CanSeeWholePath(path))
            {
                return false;
            }

            actingPawn.PawnController.NavManager.MoveToTarget(targetTrap.Position, false, path, true);

            return true;
        }
    }
}
