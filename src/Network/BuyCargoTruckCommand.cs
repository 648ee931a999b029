/*
 * Buys a cargo truck. The payload holds only the session data and the extra-diamond payment flag,
 * and the response adds the server's result time to the result code.
 */
namespace Obbenor.Game.Network
{
	public class BuyCargoTruckCommand : ServerCommand<BuyCargoTruckCommand.Payload, BuyCargoTruckCommand.Response>
	{
		private const string CommandUrl = "/cargo_truck/buy/1";

		public BuyCargoTruckCommand(bool payWithExtraDiamonds)
		{
			commandUrl = CommandUrl;
			payload = new Payload(networkManager, payWithExtraDiamonds);
		}

		public enum Result
		{
			Fail = -1,
			Success = 0,
		}

		public class Payload : PaymentCommandPayload
        {
            public Payload(
                NetworkManager networkManager,
                bool payWithExtraDiamonds) : base(networkManager, payWithExtraDiamonds)
            {
            }
        }

		public class Response : CommandResponseWithTime
		{
		}
	}
}
