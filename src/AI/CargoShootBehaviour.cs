/*
 * Empties a shoot-type cargo truck one passenger per call. Each spawned passenger appears at the
 * truck's position with the truck's team, hidden and flagged as having ridden in the truck. It
 * also copies the truck's user-spawned flag and initial action position. Once every passenger is
 * out, the truck sets its own health to zero. In home mode, for an attacking truck, it also zeroes
 * the stored passenger count.
 */
using Obbenor.Game.Core;
using Obbenor.Game.World;

namespace Obbenor.Game.AI 
{
    public class CargoShootBehaviour : PawnBehaviour
    {
        public CargoShootBehaviour(WorldEngine worldEngine) 
        : base (worldEngine)
        {
            FastUpdatesEnabled = true;
        }
        
        private CargoTruckManager cargoTruckManager 
        {
            get { return context.GetInstance<CargoTruckManager>(true); }
        }

        private bool isUserPawn;
        /// <summary>
        /// Index of the next passenger to release; it is compared with the passenger count to
        /// decide when the truck is empty.
        /// </summary>
        private int passengersReleased;
        private Vec2 releasePosition;

        protected override bool DoAction(Pawn actingPawn)
        {
            bool isShootTruck = cargoTruckManager.IsShootTruck(worldEngine.AttackerUserData, actingPawn.Id);
            if (!isShootTruck)
            {
                return false;
            }

            actingPawn.Visible = false;

            if (passengersReleased >= actingPawn.Passengers.Count)
            {
                // Time to die baby.
                actingPawn.Health = 0;
                actingPawn.PawnController.AttackTarget = null;

                // This is the result of the truck stopping within charging range of the structure so deduct the passenger count.
                if (worldEngine.Mode == WorldEngine.SimMode.Home && actingPawn.Team == WorldObject.GameTeam.Attack)
                {
                    var cargoTruck = worldEngine.AttackerUserData.CargoTrucks.Find(truck => truck.Id == actingPawn.Id);

                    if (cargoTruck != null)
                    {
                        cargoTruck.PassengerCount = 0;
                    }
                }

                return true;
            }

            // The values are copied before spawning, and releaseNumber is a local, so each
            // callback sees the index and flags of its own release.
            isUserPawn = actingPawn.IsSpawnedByUser;
            var passenger = actingPawn.Passengers[passengersReleased];
            releasePosition = actingPawn.PawnController.InitialActionPosition;
            int releaseNumber = passengersReleased;
            worldEngine.SpawnManager.SpawnPawn(
                passenger.Name,
                passenger.Id,
                actingPawn.Position,
                actingPawn.Team,
                (WorldObject releasedObject) =>
                {
                    var pawn = releasedObject as Pawn;

                    pawn.Visible = false;
                    pawn.PawnController.HasBeenInWarTruck = true;

                    pawn.IsSpawnedByUser = isUserPawn;
                    pawn.PawnController.InitialActionPosition = releasePosition;

                    // Only the first passenger keeps its land-triggered weapon; with three
                    // passengers, the second and third lose it.
                    if (releaseNumber > 0 && pawn.WeaponTriggeredOnLand != null)
                    {
                        pawn.WeaponTriggeredOnLand = null;
                    }
                },
                actingPawn.Id);
            
            passengersReleased++;
            return true;
        }
    }
}
