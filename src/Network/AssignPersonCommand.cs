/*
 * Assigns one person to a building on the server; the single person identifier is sent in the
 * payload's People field together with the building id.
 */
namespace Obbenor.Game.Network
{
	public class AssignPersonCommand : ServerCommand<AssignPersonCommand.Payload, AssignPersonCommand.Response>
	{
		private const string CommandUrl = "/people/assign/1";

		public AssignPersonCommand(string person, string buildingId)
		{
			commandUrl = CommandUrl;
			payload = new Payload(networkManager, person, buildingId);
		}

		public class Payload : SessionCommandPayload
		{
			public string People;
			public string BuildingId;

			public Payload(
				NetworkManager networkManager,
				string people,
				string buildingId) : base(networkManager)
			{
				People = people;
				BuildingId = buildingId;
			}
		}

		public class Response : CommandResponse
		{
			public Response () { }
		}
	}
}
