/*
 * Collects the resources held by one building, identified by id in a session payload. The response
 * carries the result code and the server's result time; Result names -1 as failure and 0 as
 * success.
 */
namespace Obbenor.Game.Network
{
	public class CollectResourcesCommand : ServerCommand<CollectResourcesCommand.Payload, CollectResourcesCommand.Response>
	{
		private const string CommandUrl = "/building/collect_resources/1";

		public CollectResourcesCommand(string buildingId)
		{
			commandUrl = CommandUrl;
			payload = new Payload(networkManager, buildingId);
		}

		public enum Result
		{
			Fail = -1,
			Success = 0,
		}

        public class Payload : SessionCommandPayload
        {

            public string BuildingId;

            public Payload(
                NetworkManager networkManager,
                string buildingId)
                : base(networkManager)
            {
                BuildingId = buildingId;
            }
        }

        public class Response : CommandResponseWithTime
        {
		}
    }
}
