/*
 * Starts an upgrade of a cargo truck entity, optionally instant, sending the entity id and payment
 * choice with the session data. The reply is typed CommandResponseWithTime.
 */
namespace Obbenor.Game.Network
{
    public class StartCargoTruckUpgradeCommand: ServerCommand<StartCargoTruckUpgradeCommand.Payload, StartCargoTruckUpgradeCommand.Response>
    {
        public enum Result
        {
            Fail = -1,
            Success = 0
        }

        const string CommandUrl = "/cargo_truck/upgrade/1";

        public StartCargoTruckUpgradeCommand(string entityItemID, bool isInstant, bool payWithExtraDiamonds)
        {
            commandUrl = CommandUrl;
            // payWithExtraDiamonds moves from last place in this constructor to second place in
            // Payload, ahead of the entity id and the instant flag.
            payload = new Payload(networkManager, payWithExtraDiamonds, entityItemID, isInstant);
        }

        public class Payload: PaymentCommandPayload
        {
            public string EntityItemID;
            public bool IsInstant;

            public Payload(NetworkManager networkManager, bool payWithExtraDiamonds, string entityItemId, bool isInstant): base(networkManager, payWithExtraDiamonds)
            {
                EntityItemID = entityItemId;
                IsInstant = isInstant;
            }
        }

        public class Response : CommandResponseWithTime
        {
        }
    }
}
