/*
 * Defines the server command for abandoning a mission at a versioned mission endpoint; its payload
 * type declares a mission entity field and the response is a plain result code.
 */
using Obbenor.Game.Util;

namespace Obbenor.Game.Network
{
    public class AbandonMissionCommand : ServerCommand<AbandonMissionCommand.Payload, CommandResponse>
    {
		private const string CommandUrl = "/g4d/v1.0/mission/abandon";

		public AbandonMissionCommand(string missionEntity)
		{
			commandUrl = CommandUrl;
		}

        public class Payload : SessionCommandPayload
        {
            public string MissionEntity;

            public Payload(
                NetworkManager networkManager) : base(networkManager)
            {
            }
        }
	}
}
