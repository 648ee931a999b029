/*
 * Cancels a mission for a refugee. It reuses the start-mission payload type, filled by an object
 * initializer with the mission and refugee entities, and sends it to the mission-cancel endpoint.
 */
namespace Obbenor.Game.Network
{
    public class CancelMissionCommand : ServerCommand<StartMissionCommand.Payload, CommandResponse>
    {
		private const string CommandUrl = "/g4d/v1.0/mission/cancel";

		public CancelMissionCommand(string missionEntity, string refugeeEntity)
		{
			commandUrl = CommandUrl;
			payload = new StartMissionCommand.Payload(networkManager) { MissionEntity = missionEntity, RefugeeEntity = refugeeEntity };
		}

        public class Payload : SessionCommandPayload
        {
            public string MissionEntity;
            public string RefugeeEntity;

            public Payload(
                NetworkManager networkManager) : base(networkManager)
            {
            }
        }
    }
}
