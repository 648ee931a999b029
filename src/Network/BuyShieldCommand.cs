/*
 * Buys a paid shield product by its entity name. The command is typed on the base payload and
 * response types, so the nested Response, with its result time, is not the response type the
 * command uses.
 */
namespace Obbenor.Game.Network
{
	public class BuyShieldCommand : ServerCommand<CommandPayload, CommandResponse>
	{
		private const string CommandUrl = "/paid_products/shield/buy/1";

		public BuyShieldCommand(string entityName)
        {
			commandUrl = CommandUrl;
			payload = new Payload(networkManager, entityName);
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

        public class Response : CommandResponseWithTime
        {
        }
    }
}
