/*
 * Pulls a pawn toward the war truck while the truck is attracting zombies and has stopped. The
 * truck must be able to pick this pawn up, the pawn must be within WarTruckAttractDistance, and
 * the pawn must not be past the site's minimum point on both axes. The pawn walks to the nearer
 * rear corner of the truck and is picked up on arrival. wasGoingToWarTruck links the calls: it
 * fires OnAttracted once per approach and stops the pawn once when the conditions lapse.
 */
using Obbenor.Game.World;
using Obbenor.Game.Util;

namespace Obbenor.Game.AI
{
    public class GoToAttackingWarTruckBehaviour : PawnBehaviour
    {
        private const string AttractDistanceConstantName = "WarTruckAttractDistance";

        /// <summary>
        /// True while an approach is under way. It lets a lapsed approach issue a single Stop and
        /// keeps OnAttracted to the first call of each approach.
        /// </summary>
        private bool wasGoingToWarTruck;
        
        private float attractDistance;

        private ICombatEventHandler combatEventHandler => context.GetInstance<ICombatEventHandler>();
        
        public GoToAttackingWarTruckBehaviour(WorldEngine worldEngine) : base(worldEngine)
        {
            DataUtil.TryGetFloatConstantWithName(staticData, AttractDistanceConstantName, out attractDistance);
        }

        protected override bool DoAction(Pawn actingPawn)
        {
            var warTruck = worldEngine.World.GetWarTruck();
            if (warTruck != null && warTruck.AttractingZombies)
            {
                var zombieIsAttracted = (warTruck.Position - actingPawn.Position).sqrMagnitude < System.Math.Pow(attractDistance, 2);
                var buildingMinPoint = worldEngine.GetBuildingMinPoint();
                // A pawn whose x and y both exceed the site's minimum point is inside the site and
                // is not pulled.
                if (warTruck.WarTruckController.Arrived() == false ||
                    warTruck.CanPickUpZombie(actingPawn) == false ||
                    zombieIsAttracted == false ||
                    (actingPawn.Position.x > buildingMinPoint.x && actingPawn.Position.y > buildingMinPoint.y))
                {
                    if (wasGoingToWarTruck)
                    {
                        actingPawn.PawnController.NavManager.Stop();
                        wasGoingToWarTruck = false;
                    }
                    return false;
                }
            
                var warTruckPerpendicular = warTruck.LastMovedDirection.GetPerpendicular();
                var delta = warTruckPerpendicular * warTruck.Width / 2;
                
                // Back-centre of the truck, half its length behind its position along the last
                // movement direction.
                var warTruckBack = warTruck.Position - warTruck.LastMovedDirection * warTruck.Length / 2;
                // For example, a truck at (0,0) moving (1,0) with length 6 and width 2 gives a
                // back-centre of (-3,0). If GetPerpendicular returns (0,1), the corners are (-3,1)
                // and (-3,-1).
                var v1 = warTruckBack + delta;
                var v2 = warTruckBack - delta;

                var warTruckAttachPoint = Vec2.zero;
                if ((actingPawn.Position - v1).sqrMagnitude < (actingPawn.Position - v2).sqrMagnitude)
                {
                    warTruckAttachPoint = v1;
                }
                else
                {
                    warTruckAttachPoint = v2;
                }

                if (!wasGoingToWarTruck)
                {
                    // Only do this the first update of the pawn being attracted
                    combatEventHandler.OnAttracted(actingPawn);
                }
                wasGoingToWarTruck = true;
                
                actingPawn.PawnController.NavManager.MoveToTarget(warTruckAttachPoint);

                // On arrival the truck takes the pawn. The behaviour still returns true for this
                // call.
                if (actingPawn.PawnController.NavManager.Arrived())
                {
                    warTruck.PickUpZombie(actingPawn);
                }

                return true;
            }

            return false;
        }
    }
}
