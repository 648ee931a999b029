/*
 * Flies an airborne pawn to a randomised landing point once, at fly speed, with fast updates
 * enabled until it lands. On the first call it picks a point within landingAreaRadius of
 * InitialActionPosition. It keeps that point off the site's low edges and moves it off any
 * occupying structure. It shifts the pawn's own start by the same offset. Each call then shows the
 * pawn flying and moves it. On arrival the pawn lands, fires its landing weapon and raises an
 * event. After that, every call returns false.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Util;
using Obbenor.Game.World;

namespace Obbenor.Game.AI
{
    public class FlyToPositionBehaviour : PawnBehaviour
    {
        private const string AirborneZombieFlySpeedConstName = "AirborneZombieFlySpeed";
        private const string AirborneZombieLandingAreaRadius = "AirborneZombieLandingAreaRadius";
        private const float MinDistFromWall = 1.5f;
        
        protected ICombatEventHandler combatEventHandler => context.GetInstance<ICombatEventHandler>();

        private bool landed;
        private float flySpeed;
        private float landingAreaRadius;
        private Vec2 landingPoint;

        public FlyToPositionBehaviour(WorldEngine worldEngine) : base(worldEngine)
        {
            // Fly speed and landing radius are read once per instance from named constants.
            DataUtil.TryGetFloatConstantWithName(staticData, AirborneZombieFlySpeedConstName, out flySpeed);
            DataUtil.TryGetFloatConstantWithName(staticData, AirborneZombieLandingAreaRadius, out landingAreaRadius);
            FastUpdatesEnabled = true;
        }

        protected override bool DoAction(Pawn actingPawn)
        {
            // landed is never reset, so each instance performs only one flight.
            if (landed)
            {
                // Setting the FastUpdatesEnabled to false makes sure that once this actions is done
                // that FastUpdates are not being processed anymore.
                FastUpdatesEnabled = false;
                return false;
            }
            
            if (!isRunning)
            {
                // set the position where the zombie is actually supposed to land, and push it back in the world if needed.
                var minPoint = worldEngine.GetBuildingMinPoint();
                var deltaFromInitialActionPositionToLandingPoint = actingPawn.PawnController.InitialActionPosition;
                // Random offset inside a square of half-side landingAreaRadius, then cut down to
                // the circle. For example, with r = 4, (3, 3.5) has a squared length of 21.25 >
                // 16, so it is scaled to length 4.
                var deltaToLandingPoint = new Vec2((rand.NextFloat() - 0.5f) * 2 * landingAreaRadius, (rand.NextFloat() - 0.5f) * 2 * landingAreaRadius);
                if (deltaToLandingPoint.sqrMagnitude > landingAreaRadius * landingAreaRadius)
                {
                    deltaToLandingPoint = deltaToLandingPoint.normalized * landingAreaRadius;
                }
                // Both coordinates are kept at least MinDistFromWall above the site's minimum
                // point.
                landingPoint = deltaFromInitialActionPositionToLandingPoint + deltaToLandingPoint;
                landingPoint.x = System.Math.Max(landingPoint.x, minPoint.x + MinDistFromWall);
                landingPoint.y = System.Math.Max(landingPoint.y, minPoint.y + MinDistFromWall);
                
                var structure = worldEngine.World.NavGrid.GetGridSquareContainingPosition(landingPoint).OccupyingStructure;
                if (structure != null)
                {
                    // Pick another landingPoint if landing is on occupied square
                    landingPoint = structure.GetViablePositionAroundEdge();
                    // The offset is recomputed so the start shift below matches the replacement
                    // landing point.
                    deltaToLandingPoint = landingPoint - deltaFromInitialActionPositionToLandingPoint;
                }
                
                // InitialActionPosition is overwritten with the actual landing point.
                actingPawn.PawnController.InitialActionPosition = landingPoint;
                
                // set the position where the zombie is hallucinated as being for the player.
                actingPawn.Position = actingPawn.Position + deltaToLandingPoint;
                actingPawn.PawnController.SpawnPoint = actingPawn.Position;
                
                combatEventHandler.OnAirborneLaunched(actingPawn);
            }
            
            actingPawn.Visible = true;
            // Chosen so that base speed times the multiplier equals flySpeed. For example, a fly
            // speed of 12 and a base speed of 4 give 3.
            actingPawn.PawnController.BehaviourSpeedMultiplier = flySpeed / actingPawn.GetBaseSpeed();
            actingPawn.SetFlying(true);
            actingPawn.PawnController.NavManager.MoveToTarget(landingPoint, true);
            if (actingPawn.PawnController.NavManager.Arrived())
            {
                actingPawn.PawnController.BehaviourSpeedMultiplier = 1;
                landed = true;
                actingPawn.SetFlying(false);
                
                if (actingPawn.WeaponTriggeredOnLand != null)
                {
                    // The landing weapon attacks with the pawn as both attacker and target.
                    actingPawn.WeaponTriggeredOnLand.Attack(actingPawn, actingPawn);
                }
                
                combatEventHandler.OnAirborneLanded(actingPawn);
            }
            
            return true;
        }
    }
}
