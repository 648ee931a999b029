/*
 * Lures a pawn to a flare whose attract range it is inside. It picks the one with the largest
 * Lifetime, but only among flares whose Lifetime exceeds that of the flare last reached. Each
 * newly chosen flare gets a random offset so that pawns spread around it. If a building sits on
 * the flare's square, the pawn attacks that building; otherwise it paths to the offset point, and
 * the flare counts as reached within one unit. Speed is multiplied by a data-driven factor, and
 * the attracted event fires only when the chosen flare changes.
 */
using System;
using Obbenor.Game.Util;
using Obbenor.Game.World;

namespace Obbenor.Game.AI 
{
    public class BeAttractedToFlareBehaviour : PawnBehaviour
    {
        public const string FlareAttractSpeedUpConstantName = "FlareAttractSpeedUp";
        public const string FlareAttractPointVariationRadiusConstantName = "FlareAttractPointVariationRadius";

        private const float FlareReachedDistance = 1f;

        /// <summary>
        /// Flare currently being walked to; once it should be removed, it is cleared and navigation
        /// stops.
        /// </summary>
        private Flare targetFlare;
        /// <summary>
        /// Flare last reached; later candidates need a larger Lifetime than it, so the pawn does
        /// not return to it.
        /// </summary>
        private Flare previousFlare;
        /// <summary>
        /// Flare chosen on the previous call; a change triggers a new offset and the attracted
        /// event.
        /// </summary>
        private Flare attractedFlare;

        private float attractSpeedUp;
        private float attractPointVariationRadius;

        private Vec2 attractPointOffset;

        public BeAttractedToFlareBehaviour(WorldEngine worldEngine) 
            : base (worldEngine)
        {
            // Both constants fall back to 2 when the static data lacks them.
            DataUtil.TryGetFloatConstantWithName(staticData, FlareAttractSpeedUpConstantName, out attractSpeedUp, 2f);
            DataUtil.TryGetFloatConstantWithName(staticData, FlareAttractPointVariationRadiusConstantName, out attractPointVariationRadius, 2f);
        }

        private ICombatEventHandler combatEventHandler
        {
            get { return context.GetInstance<ICombatEventHandler>(); }
        }

        protected override bool DoAction(Pawn actingPawn)
        {
            if (targetFlare != null && targetFlare.ShouldBeRemoved())
            {
                targetFlare = null;
                actingPawn.PawnController.NavManager.Stop();

                return false;
            }

            bool runEvent = false;
            Flare nearestGooeyFlare = null;
            float curLifeTime = 0f;
            var flares = worldEngine.World.GetFlares();

            while (flares.MoveNext())
            {
                float distance = (flares.Current.Position - actingPawn.Position).sqrMagnitude;
                if (distance < Math.Pow(flares.Current.AttractRange, 2))
                {
                    // curLifeTime starts at zero, so a flare with a Lifetime of zero or less is
                    // never chosen.
                    if (flares.Current.Lifetime > curLifeTime && (previousFlare == null || flares.Current.Lifetime > previousFlare.Lifetime))
                    {
                        curLifeTime = flares.Current.Lifetime;
                        nearestGooeyFlare = flares.Current;
                        runEvent = true;
                    }
                }
            }

            if (nearestGooeyFlare == null)
            {
                return false;
            }

            bool shouldContinue = true;

            bool changedFlare = nearestGooeyFlare != attractedFlare;
            if (changedFlare)
            {
                // Each axis lies between minus and plus the variation radius; with radius 2, an
                // offset like (1.4, -0.6) is possible.
                attractPointOffset = new Vec2(
                    (rand.NextFloat() * 2 - 1) * attractPointVariationRadius,
                    (rand.NextFloat() * 2 - 1) * attractPointVariationRadius);
            }

            Vec2 attractPosition = nearestGooeyFlare.Position + attractPointOffset;

            var occupyingGridSquare = worldEngine.World.NavGrid.GetGridSquareContainingPosition(nearestGooeyFlare.Position);
            if (occupyingGridSquare != null && occupyingGridSquare.OccupyingStructure != null && occupyingGridSquare.OccupyingStructure.IsBuilding(true))
            {
                // Multiplies the existing speed multiplier rather than setting it.
                actingPawn.PawnController.BehaviourSpeedMultiplier *= attractSpeedUp;
                shouldContinue = TryToAttackTarget(
                    actingPawn,
                    occupyingGridSquare.OccupyingStructure,
                    true,
                    true,
                    true);
            }
            else if ((attractPosition - actingPawn.Position).sqrMagnitude < Math.Pow(FlareReachedDistance, 2))
            {
                // Recording the reached flare excludes it, and any flare whose Lifetime is not
                // above it, from later choices.
                previousFlare = nearestGooeyFlare;
                shouldContinue = false;
            }
            else
            {
                var path = AStarSolver.FindPath(
                    worldEngine.World.NavGrid, 
                    actingPawn.Position, 
                    attractPosition,
                    MeshRegion.ExpensiveWallsTraversalCostMultiplier,
                    true);

                if (actingPawn.CanSeeWholePath(path))
                {
                    actingPawn.PawnController.BehaviourSpeedMultiplier *= attractSpeedUp;
                    targetFlare = nearestGooeyFlare;
                    actingPawn.PawnController.NavManager.MoveToTarget(attractPosition, false, path, true);
                    // Arrival schedules a thought update so that the behaviours are evaluated
                    // again.
                    actingPawn.PawnController.NavManager.OnArrived = () => {
                        actingPawn.PawnController.ScheduleThoughtUpdate();
                    };
                }
                else
                {
                    shouldContinue = false;
                }
            }
            attractedFlare = nearestGooeyFlare;

            // Both flags hold whenever a flare different from the previous one was chosen.
            if (runEvent && changedFlare)
            {
                combatEventHandler.OnAttracted(actingPawn);
            }

            return shouldContinue;
        }

        /// <summary>
        /// Only the walk target is cleared; the reached flare, the previous choice and the offset
        /// are kept.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.targetFlare = null;
        }
    }
}
