/*
 * Starts a mission by sending the mission entity and the refugee entity along with the session
 * data.
 */
namespace Obbenor.Game.Network
{
    public class StartMissionCommand : ServerCommand<StartMissionCommand.Payload, CommandResponse>
    {
        private const string CommandUrl = "/g4d/v1.0/mission/start";

        public StartMissionCommand(string missionEntity, string refugeeEntity)
        {
            commandUrl = CommandUrl;
            // Both entity names are set through the object initializer after the base constructor
            // runs, because Payload's constructor takes neither of them.
            payload = new Payload(networkManager) { MissionEntity = missionEntity, RefugeeEntity = refugeeEntity };
        }

        public class Payload: SessionCommandPayload
        {
            public string MissionEntity;
            public string RefugeeEntity;

            public Payload(NetworkManager networkManager): base(networkManager)
            {
            }
        }
    }
}
