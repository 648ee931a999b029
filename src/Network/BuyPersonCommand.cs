/*
 * Buys a paid person product by its entity name through the paid-products endpoint. The Result
 * enum names the response codes: -1 is failure and 0 is success.
 */
using Obbenor.Game.Util;

namespace Obbenor.Game.Network
{
	public class BuyPersonCommand : ServerCommand<BuyPersonCommand.Payload, BuyPersonCommand.Response>
	{
		private const string CommandUrl = "/paid_products/person/buy/1";

		public BuyPersonCommand(string personName)
		{
			commandUrl = CommandUrl;
			payload = new Payload(networkManager, personName);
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
