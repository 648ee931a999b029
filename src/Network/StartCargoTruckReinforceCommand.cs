/*
 * Requests reinforcing a cargo truck with a zombie entity, sending the truck id, the zombie name
 * and the payment choice. The reply is typed CommandResponseWithTime.
 */
namespace Obbenor.Game.Network
{
    public class StartCargoTruckReinforceCommand : ServerCommand<StartCargoTruckReinforceCommand.Payload, StartCargoTruckReinforceCommand.Response>
    {
        public enum Result
        {
            Fail = -1,
            Success = 0
        }

        private const string CommandUrl = "/cargo_truck/reinforce/1";

        public StartCargoTruckReinforceCommand(string cargoTruckId, string zombieEntityName, bool payWithExtraDiamonds)
        {
            commandUrl = CommandUrl;
            // The outer constructor takes the truck id first, but Payload takes the zombie name
            // first. Swapping these two arguments would send each value in the other's field.
            payload = new Payload(networkManager, payWithExtraDiamonds, zombieEntityName, cargoTruckId);
        }

        public class Payload : PaymentCommandPayload
        {
            public string ZombieEntityName;
            public string CargoTruckId;

            public Payload(NetworkManager networkManager, bool payWithExtraDiamonds, string zombieEntityName, string cargoTruckId) : base(networkManager, payWithExtraDiamonds)
            {
                ZombieEntityName = zombieEntityName;
                CargoTruckId = cargoTruckId;
            }
        }

        public class Response : CommandResponseWithTime
        {
        }
    }
}
