/*
 * Starts zombie research in a given building, optionally instant, sending the zombie entity name,
 * the building id and the payment choice with the session data.
 */
namespace Obbenor.Game.Network
{
    public class StartZombieUpgradeCommand: ServerCommand<StartZombieUpgradeCommand.Payload, CommandResponse>
    {
        const string CommandUrl = "/building/research/zombie/1";

        public StartZombieUpgradeCommand(string zombieEntityName, string buildingId, bool isInstant, bool payWithExtraDiamonds)
        {
            commandUrl = CommandUrl;
            // payWithExtraDiamonds is the last constructor argument but goes second to Payload,
            // which forwards it to its payment base.
            payload = new Payload(networkManager, payWithExtraDiamonds, zombieEntityName, buildingId, isInstant);
        }

        public class Payload: PaymentCommandPayload
        {
            public string ZombieEntityName;
            public string BuildingId;
            public bool IsInstant;

            public Payload(NetworkManager networkManager, bool payWithExtraDiamonds, string zombieEntityName, string buildingId, bool isInstant) : base(networkManager, payWithExtraDiamonds)
            {
                ZombieEntityName = zombieEntityName;
                BuildingId = buildingId;
                IsInstant = isInstant;
            }
        }
    }
}
