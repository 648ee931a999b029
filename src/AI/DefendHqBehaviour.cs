/*
 * Moves a pawn that has a current assignment to the headquarters structure and then guards it.
 * While no enemy is in view, it patrols around the building. Between moves it faces away from the
 * building. It attacks the nearest visible enemy within HqRangeView. The fields keep state between
 * calls: hqReached ends the approach phase, headQuarters caches the building until it dies, and
 * nearestEnemy is kept until it dies or turns invisible. DoAction returns false only when there is
 * no assignment, no living headquarters, or the pawn cannot see the whole path to the building.
 */
using Obbenor.Game.Core;
using Obbenor.Game.World;

namespace Obbenor.Game.AI
{
    public class DefendHqBehaviour : PawnBehaviour
    {
        /// <summary>
        /// Set when the pawn first arrives at the headquarters. Nothing in this class clears it, so
        /// every later call skips the approach phase and goes straight to guarding.
        /// </summary>
        private bool hqReached;
        /// <summary>
        /// Chosen by FetchClosestZombie and reused on later calls without looking for a closer
        /// enemy, until the pawn dies or turns invisible.
        /// </summary>
        private Pawn nearestEnemy;
        /// <summary>
        /// Patrol destination picked by GetMovePositionAroundBuilding. It is reissued on every call
        /// while the pawn is still walking.
        /// </summary>
        private Vec2 nextPosition;
        private Structure headQuarters;

        private static MeshRegion.TraversalCostMultiplier traversalCostMultiplier;

        public DefendHqBehaviour(WorldEngine worldEngine) : base(worldEngine)
        {
        }

        protected override bool DoAction(Pawn actingPawn)
        {
            var currentAssignment = assignmentManager.GetPersonsCurrentAssignment(worldEngine.SiteUserData, actingPawn.Id);
            if (currentAssignment == null)
            {
                return false;
            }
            
            // FetchHeadquarters clears a dead cached building, so the null check below covers both
            // "never found" and "destroyed".
            FetchHeadquarters();
            if (headQuarters == null || !headQuarters.IsAlive())
            {
                return false;
            }

            if (!hqReached)
            {
                // Aims for the entrance when the building has one. Otherwise it aims for the point
                // on the building nearest the pawn.
                var hqEntrance = headQuarters.HasEntrancePosition
                    ? headQuarters.GetEntrancePosition()
                    : headQuarters.GetClosestPointOnObject(actingPawn.Position);
                var hqPath = AStarSolver.FindPath(worldEngine.World.NavGrid, actingPawn.Position,
                    hqEntrance, MeshRegion.ExpensiveWallsTraversalCostMultiplier, true);

                // The approach is abandoned, with no move order issued, unless every step of the
                // path is visible to the pawn.
                if (!actingPawn.CanSeeWholePath(hqPath))
                {
                    return false;
                }
                actingPawn.PawnController.BehaviourSpeedMultiplier = actingPawn.RunSpeedMultiplier;
                var pathFollower = actingPawn.PawnController.NavManager;
                pathFollower.MoveToTarget(hqEntrance, false, hqPath);
                // Arrived is checked right after MoveToTarget in the same call. On arrival, the
                // current position becomes the spawn point and ActionTimer is set to
                // HqDefendInterval, so the first patrol move waits for that interval.
                if (pathFollower.Arrived())
                {
                    hqReached = true;
                    actingPawn.PawnController.SpawnPoint = actingPawn.Position;
                    actingPawn.PawnController.ActionTimer = actingPawn.PawnController.HqDefendInterval;
                }
                return true;
            }
            
            FetchClosestZombie(actingPawn);
            if (nearestEnemy == null)
            {
                if (actingPawn.PawnController.NavManager.Arrived())
                {
                    // A negative timer means the waiting time is over, so a new patrol point is
                    // chosen.
                    if (actingPawn.PawnController.ActionTimer < 0)
                    {
                        nextPosition = GetMovePositionAroundBuilding(actingPawn, headQuarters);
                        actingPawn.PawnController.NavManager.MoveToTarget(nextPosition);
                    }
                    else
                    {
                        // Faces outward: the negated vector from pawn to building points from
                        // building to pawn. For example, building at (10,10) and pawn at (12,10)
                        // give a direction of (1,0).
                        actingPawn.LastMovedDirection = -(headQuarters.Position - actingPawn.Position).normalized;
                    }
                }
                
                // While the pawn is moving, the move is reissued and the timer is held at
                // HqDefendInterval. The negative-timer check above can therefore only pass once
                // the pawn has stopped.
                if (!actingPawn.PawnController.NavManager.Arrived())
                {
                    actingPawn.PawnController.NavManager.MoveToTarget(nextPosition);
                    actingPawn.PawnController.ActionTimer = actingPawn.PawnController.HqDefendInterval;
                }
                return true;
            }
            
            // If the enemy cannot be attacked, the pawn falls back to the side of the building
            // facing that enemy. Once there, it drops the target so the next call searches afresh.
            if (!TryToAttackTarget(actingPawn, nearestEnemy, actingPawn.PawnController.MoveToAttack))
            {
                
                // Go near the structure instead
                var destination = headQuarters.GetClosestPointOnObject(nearestEnemy.Position);
                actingPawn.PawnController.NavManager.MoveToTarget(destination);
                
                if (actingPawn.PawnController.NavManager.Arrived())
                {
                    nearestEnemy = null;
                }
            }
            return true;
        }

        /// <summary>
        /// Takes the first structure tagged Headquarters and caches it. A dead cached building is
        /// cleared, so the next call searches the world again.
        /// </summary>
        private void FetchHeadquarters()
        {
            if (headQuarters == null)
            {
                var enumerator = worldEngine.World.GetStructures();
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current.HasTag(StructureTag.Headquarters))
                    {
                        headQuarters = enumerator.Current;
                        break;
                    }
                }
            }

            if (headQuarters != null && !headQuarters.IsAlive())
            {
                headQuarters = null;
            }
        }

        private void FetchClosestZombie(Pawn actingPawn)
        {
            // The squared view range is the starting best distance, so only enemies strictly
            // inside HqRangeView can be chosen. For example, a range of 10 gives 100, and an enemy
            // 8 units away (64) qualifies.
            var closestDistance = actingPawn.PawnController.HqRangeView * actingPawn.PawnController.HqRangeView;
            var enumerator = worldEngine.World.GetPawns();
            
            // A kept target is dropped once it dies or turns invisible, which lets the scan below
            // run.
            if (nearestEnemy != null)
            {
                if (!nearestEnemy.IsAlive() || nearestEnemy.Invisible)
                {
                    nearestEnemy = null;
                }
            }
            
            if (nearestEnemy == null)
            {
                while (enumerator.MoveNext())
                {
                    if (actingPawn.IsEnemyToward(enumerator.Current) && enumerator.Current.IsAttackable() &&
                        !enumerator.Current.Invisible)
                    {
                        var distance = (enumerator.Current.Position - actingPawn.Position).sqrMagnitude;
                        if (distance < closestDistance)
                        {
                            closestDistance = distance;
                            nearestEnemy = enumerator.Current;
                        }
                    }
                }
            }
        }
    }
}
