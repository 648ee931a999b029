/*
 * Holds a pawn for a fixed time. The first DoAction call arms the action timer with waitTime, and
 * later calls return true until the timer runs out.
 */
using Obbenor.Game.World;

namespace Obbenor.Game.AI
{
    public class WaitBehaviour : PawnBehaviour
    {
        private bool startedWaiting = false;
        private float waitTime;

        public WaitBehaviour(WorldEngine worldEngine, float waitTime) : base(worldEngine)
        {
            this.waitTime = waitTime;
            FastUpdatesEnabled = true;
        }

        protected override bool DoAction(Pawn actingPawn)
        {
            if (!startedWaiting)
            {
                actingPawn.PawnController.ActionTimer = waitTime;
                startedWaiting = true;
                return true;
            }

            bool isWaiting = actingPawn.PawnController.ActionTimer > 0;

            // When the wait ends during a run, fast updates stop and the pawn is asked for a fresh
            // decision.
            if (isRunning && !isWaiting)
            {
                FastUpdatesEnabled = false;
                actingPawn.PawnController.ScheduleThoughtUpdate();
            }

            return isWaiting;
        }
    }
}
