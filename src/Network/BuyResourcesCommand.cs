/*
 * Buys a paid resources product identified by its entity name, sent in a session payload. The
 * Result enum names the response codes: -1 is failure and 0 is success.
 */
namespace Obbenor.Game.Network
{
	public class BuyResourcesCommand : ServerCommand<BuyResourcesCommand.Payload, BuyResourcesCommand.Response>
	{
		private const string CommandUrl = "/paid_products/resources/buy/1";

		public BuyResourcesCommand(string resourceName)
		{
			commandUrl = CommandUrl;
			payload = new Payload(networkManager, resourceName);
		}

		public enum Result
		{
			Fail = -1,
			Success = 0,
		}

		public class Payload : SessionCommandPayload
        {
            public string EntityName;

            public Payload(
                NetworkManager networkManager,
				string entityName) : base(networkManager)
            {
				EntityName = entityName;
            }
        }

		public class Response : CommandResponse
		{
		}
	}
}
