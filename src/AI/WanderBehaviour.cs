/*
 * Moves a pawn to random reachable points, pausing between moves. DoAction alternates two phases
 * using the timer flag. After the pawn arrives, it arms the wander wait once. When that wait has
 * passed, it tries up to 30 random targets, then starts a move to one of them or to a fallback.
 */
using Obbenor.Game.World;

namespace Obbenor.Game.AI
{
    public class WanderBehaviour : PawnBehaviour
    {

        private const int MaxWanderLocationAttempts = 30;
        private const float NearWallDist = 2.5f;

        /// <summary>
        /// True once the wait after the last move has been armed. It starts true, so no wait is
        /// armed before the first move.
        /// </summary>
        private bool timer = true;

        public WanderBehaviour(WorldEngine worldEngine) : base(worldEngine)
        {
        }

        protected override bool DoAction(Pawn actingPawn)
        {
            // A behaviour that is not yet running counts as arrived, so it can start its first
            // wander.
            bool arrived = actingPawn.PawnController.NavManager.Arrived() || !isRunning;
            if (arrived && !timer)
            {
                actingPawn.PawnController.ActionTimer = actingPawn.PawnController.WaitingIntervalForWander;
                timer = true;
            }

            if (actingPawn.PawnController.ActionTimer < 0 && arrived)
            {
                // World bounds are centred on the origin, so a SizeX of 100 gives x from -50 to
                // 50.
                float minX = -worldEngine.World.SizeX / 2f;
                float maxX = worldEngine.World.SizeX / 2f;

                float minY = -worldEngine.World.SizeY / 2f;
                float maxY = worldEngine.World.SizeY / 2f;

                bool foundTarget = false;
                Vec2 target = Vec2.zero;

                for (int i = 0; i < MaxWanderLocationAttempts && !foundTarget; i++)
                {
                    if (!actingPawn.PawnController.OnlyWanderNearSpawn)
                    {
                        target = new Vec2(minX + rand.NextFloat() * (maxX - minX), minY + rand.NextFloat() * (maxY - minY));
                    }
                    else
                    {
                        // Near-spawn wandering picks a target within WanderRangeFromSpawn of the
                        // pawn's current position on each axis.
                        target = new Vec2(actingPawn.Position.x + (rand.NextFloat() - 0.5f) * 2 * actingPawn.PawnController.WanderRangeFromSpawn, 
                            actingPawn.Position.y + (rand.NextFloat() - 0.5f) * 2 * actingPawn.PawnController.WanderRangeFromSpawn);
                    }

                    if (actingPawn.PawnController.PreventWanderNearWalls)
                    {
                        Vec2 buildingMin = worldEngine.GetBuildingMinPoint();
                        // Rejects a target whose x or y lies within 2.5 of the building minimum
                        // point's matching coordinate; a buildingMin.x of 10 rejects a target.x of
                        // 11. A rejected try still counts toward the 30 attempts.
                        if (System.Math.Abs(buildingMin.x - target.x) < NearWallDist || System.Math.Abs(buildingMin.y - target.y) < NearWallDist)
                        {
                            continue;
                        }
                    }

                    // A target is accepted only when no structure blocks the straight line from
                    // the pawn to it.
                    foundTarget = worldEngine.World.NavGrid.GetBlockingStructureOnLine(actingPawn.Position, target, false) == null;
                }

                if (foundTarget)
                {
                    actingPawn.PawnController.NavManager.MoveToTarget(target);
                }
                else if ((actingPawn.PawnController.SpawnPoint - actingPawn.Position).sqrMagnitude > 1)
                {
                    // With no target found, a pawn more than 1 unit from its spawn heads back
                    // there. Otherwise it moves to the nearest nav node that has connections.
                    actingPawn.PawnController.NavManager.MoveToTarget(actingPawn.PawnController.SpawnPoint);
                }
                else
                {
                    actingPawn.PawnController.NavManager.MoveToTarget(worldEngine.World.NavGrid.GetNearestNavNodeWithConnections(actingPawn.Position).Position);
                }
                timer = false;
            }

            return true;
        }

    }
}
