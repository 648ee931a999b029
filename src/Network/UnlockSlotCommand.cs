/*
 * Asks the server to unlock a slot in one building, sending the building id with the session data.
 */
namespace Obbenor.Game.Network
{
    public class UnlockSlotCommand: ServerCommand<UnlockSlotCommand.Payload, CommandResponse>
    {
        private const string CommandUrl = "/g4d/v1.0/unlock/slot";

        public UnlockSlotCommand(string buildingId)
        {
            commandUrl = CommandUrl;
            // BuildingId is set by the initializer after the base constructor has filled the
            // session fields.
            payload = new Payload(networkManager) { BuildingId = buildingId };
        }

        public class Payload : SessionCommandPayload
        {
            public string BuildingId;

            public Payload(NetworkManager networkManager) : base(networkManager)
            {
            }
        }
    }
}
