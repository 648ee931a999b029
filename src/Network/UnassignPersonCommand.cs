/*
 * Removes one person from a building's assignment by sending the person and the building id with
 * the session data.
 */
namespace Obbenor.Game.Network
{
    public class UnassignPersonCommand : ServerCommand<UnassignPersonCommand.Payload, UnassignPersonCommand.Response>
    {
        private const string CommandUrl = "/people/unassign/1";

        public UnassignPersonCommand(string person, string buildingId)
        {
            commandUrl = CommandUrl;
            payload = new Payload(networkManager, person, buildingId);
        }

        public class Payload: SessionCommandPayload
        {
            /// <summary>
            /// Although the field is named People, it holds the single person string passed to the
            /// constructor.
            /// </summary>
            public string People;
            public string BuildingId;

            public Payload(NetworkManager networkManager, string people, string buildingId): base(networkManager)
            {
                People = people;
                BuildingId = buildingId;
            }
        }

        public class Response : CommandResponse
        {
        }
    }
}
