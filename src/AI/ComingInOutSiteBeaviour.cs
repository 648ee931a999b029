/*
 * Moves a pawn through a site entrance in a direction fixed at construction. Entering walks to the
 * inside entrance point and stops there. Leaving first walks to the inside point, then to the
 * outside point, where the pawn's health is set to zero. Each arrival raises the arrival event
 * with the direction and leg flags as they stand at that moment.
 */
using Obbenor.Game.Util;
using Obbenor.Game.World;

namespace Obbenor.Game.AI 
{
    public class ComingInOutSiteBeaviour : PawnBehaviour
    {
        private Vec2 insideEntrancePosition;
        private Vec2 outsideEntrancePosition;
        private bool isEnterAction;
        private bool goingToInsideExit;
        public ComingInOutSiteBeaviour(WorldEngine worldEngine, bool enter, Vec2 insideEntrance, Vec2 outsideEntrance)
            : base(worldEngine)
        {
            this.insideEntrancePosition = insideEntrance;
            this.outsideEntrancePosition = outsideEntrance;
            this.isEnterAction = enter;
            this.goingToInsideExit = false;
            if(this.isEnterAction == false)
            {
                // Leaving starts with the inside leg; the entering branch never reads this flag.
                this.goingToInsideExit = true;
            }
        }
        private IWorldEventHandler worldEventHandler
        {
            get { return context.GetInstance<IWorldEventHandler>(); }
        }
        protected override bool DoAction(Pawn actingPawn)
        {
            bool shouldContinue = true;

            if (isEnterAction)
            {
                actingPawn.PawnController.NavManager.MoveToTarget(insideEntrancePosition, true);

                if (actingPawn.PawnController.NavManager.Arrived())
                {
                    shouldContinue = false;
                    worldEventHandler.OnIcecreamTruckArrivedAtPoint(actingPawn.Id, isEnterAction, this.goingToInsideExit);
                }
            }
            else if(goingToInsideExit)
            {
                actingPawn.PawnController.NavManager.MoveToTarget(insideEntrancePosition, false);

                if (actingPawn.PawnController.NavManager.Arrived())
                {
                    worldEventHandler.OnIcecreamTruckArrivedAtPoint(actingPawn.Id, isEnterAction, this.goingToInsideExit);
                    // Clearing the flag after the event sends the next call along the outside leg,
                    // while the event itself still reports the inside leg.
                    this.goingToInsideExit = false;
                }
            }
            else
            {
                actingPawn.PawnController.NavManager.MoveToTarget(outsideEntrancePosition, true);

                if (actingPawn.PawnController.NavManager.Arrived())
                {
                    // Zero health removes the pawn once it has reached the outside point.
                    actingPawn.Health = 0;
                    shouldContinue = false;
                    worldEventHandler.OnIcecreamTruckArrivedAtPoint(actingPawn.Id, isEnterAction, this.goingToInsideExit);
                }
            }           

            return shouldContinue;
        }
    }
}
