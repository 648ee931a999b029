/*
 * Starts an upgrade of one building entity, optionally instant, with the payment choice held in
 * the base payload. The reply is typed CommandResponseWithTime and goes to the base handling,
 * since HandleResponse is not overridden here.
 */
namespace Obbenor.Game.Network
{
    public class StartBuildingUpgradeCommand : ServerCommand<StartBuildingUpgradeCommand.Payload, StartBuildingUpgradeCommand.Response>
    {
        public enum Result
        {
            Fail = -1,
            Success = 0
        }

        private const string CommandUrl = "/building/upgrade/1";

        public StartBuildingUpgradeCommand(string entityItemID, bool isInstant, bool payWithExtraDiamonds)
        {
            commandUrl = CommandUrl;
            payload = new Payload(networkManager, payWithExtraDiamonds, entityItemID, isInstant);
        }

        public class Payload : PaymentCommandPayload
        {
            public string EntityItemID;
            public bool IsInstant;

            /// <summary>
            /// The argument order differs from the outer constructor: here payWithExtraDiamonds
            /// comes before entityItemId and isInstant.
            /// </summary>
            public Payload(NetworkManager networkManager, bool payWithExtraDiamonds, string entityItemId, bool isInstant) : base(networkManager, payWithExtraDiamonds)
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
