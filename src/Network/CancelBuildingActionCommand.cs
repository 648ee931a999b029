/*
 * Defines the command for cancelling a building upgrade at a versioned upgrade-cancel endpoint;
 * its payload type declares a building id field.
 */
namespace Obbenor.Game.Network
{
    public class CancelBuildingActionCommand : ServerCommand<CancelBuildingActionCommand.Payload, CommandResponse>
    {
		private const string CommandUrl = "/g4d/v1.0/upgrade/cancel";

		public CancelBuildingActionCommand(string buildingId)
		{
			commandUrl = CommandUrl;
		}

        public class Payload : SessionCommandPayload
        {
            public string BuildingId;

            public Payload(
                NetworkManager networkManager) : base(networkManager)
            {
            }
        }
    }
}
