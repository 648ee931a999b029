/*
 * Unloads a carrier pawn's passengers as new pawns, then kills the carrier. On the first call,
 * DoAction reads the release settings and the door delay, and arms the action timer. On later
 * calls, each time that timer has run out, it spawns passengers around a point offset along the
 * carrier's last movement direction. After each spawn it re-arms the timer with the release
 * interval. OnPassengerReleased is the spawn callback that sets up each released pawn.
 */
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using Obbenor.Game.World;

namespace Obbenor.Game.AI
{
    public class ReleasePassengersBehaviour : PawnBehaviour
    {
        private const string DoorOpenDelayName = "DoorOpenDelay";

        private float releaseSpreadRadius;
        private bool isUserPawn;

        /// <summary>
        /// Index of the next passenger to spawn. It persists across calls and is not reset here.
        /// </summary>
        private int passengersReleased;

        private float DoorOpenDelay = 1;
        private float releaseOffset = -1;

        public ReleasePassengersBehaviour(WorldEngine worldEngine) : base(worldEngine)
        {

        }

        protected override bool DoAction(Pawn actingPawn)
        {
            if (actingPawn.Passengers == null || actingPawn.Passengers.Count == 0)
            {
                return false;
            }

            // While isRunning is false only setup happens, and nothing spawns on this call. The
            // door delay becomes the first wait before any passenger leaves.
            if (!isRunning)
            {
                releaseOffset = staticData.GetFirstDataComponent<CargoTruckData>(actingPawn.Name).ReleaseOffset;
                releaseSpreadRadius = staticData.GetFirstDataComponent<CargoTruckData>(actingPawn.Name).ReleaseSpreadRadius;

                FastUpdatesEnabled = true;
                DataUtil.TryGetFloatConstantWithName(staticData, DoorOpenDelayName, out DoorOpenDelay);
                actingPawn.PawnController.ActionTimer = DoorOpenDelay;
                return true;
            }

            isUserPawn = actingPawn.IsSpawnedByUser;

            if (actingPawn.PawnController.ActionTimer <= 0f)
            {
                Vec2 releasePoint = actingPawn.Position + releaseOffset * actingPawn.LastMovedDirection;

                // Releases as many passengers as the timer allows. With a positive interval, one
                // passenger spawns each time the timer expires. With an interval of 0 or less, the
                // timer stays at or below 0, so every remaining passenger spawns in this call.
                while (actingPawn.PawnController.ActionTimer <= 0 && passengersReleased < actingPawn.Passengers.Count)
                {
                    // Random offset inside a square of side 2 × releaseSpreadRadius. If NextFloat
                    // yields values in 0..1, a radius of 2 and a draw of 0.75 give an offset of 1
                    // on that axis.
                    Vec2 offset = new Vec2((rand.NextFloat() - 0.5f) * 2 * releaseSpreadRadius, (rand.NextFloat() - 0.5f) * 2 * releaseSpreadRadius);
                    ObjectSpec releasedSpec = actingPawn.Passengers[passengersReleased++];
                    worldEngine.SpawnManager.SpawnPawn(releasedSpec.Name, releasedSpec.Id, releasePoint + offset, actingPawn.Team,
                        OnPassengerReleased, actingPawn.Id);

                    actingPawn.PawnController.ActionTimer = actingPawn.PawnController.PassengerReleaseInterval;
                }

                if (passengersReleased >= actingPawn.Passengers.Count)
                {
                    // Once every passenger is out, the carrier is killed and its target cleared.
                    // The release event is then raised with the release point.
                    actingPawn.Health = 0;
                    actingPawn.PawnController.AttackTarget = null;

                    Context context = worldEngine.Context;
                    ICombatEventHandler combatEventHandler = context.GetInstance<ICombatEventHandler>();
                    combatEventHandler.OnStartReleasingZombies(actingPawn, releasePoint);
                }

                return true;
            }
            // While the timer is still positive the behaviour keeps reporting true, so it stays
            // active until the release is done.
            return true;
        }

        private void OnPassengerReleased(WorldObject releasedObject)
        {
            Pawn releasedPawn = (Pawn)releasedObject;
            // Each component lies in -1..1 before normalizing, which gives each released pawn a
            // random facing.
            releasedPawn.LastMovedDirection = new Vec2((rand.NextFloat() - 0.5f) * 2, (rand.NextFloat() - 0.5f) * 2).normalized;
            releasedPawn.PawnController.HasBeenInWarTruck = true;
            // Reads the carrier's user-spawned flag from the field at the moment the callback
            // runs.
            releasedPawn.IsSpawnedByUser = isUserPawn;
            releasedPawn.SetDropping();
            releasedPawn.PawnController.AddOneTimeBehaviour(new WaitBehaviour(worldEngine, 0.3f));
            releasedPawn.PawnController.ScheduleThoughtUpdate();
        }
    }
}
