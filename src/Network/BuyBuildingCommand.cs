/*
 * Buys a building at a grid position. The payload carries the building name, the X and Y
 * coordinates and the extra-diamond payment flag, and the response adds the server's result time.
 */
using Obbenor.Game.Util;

namespace Obbenor.Game.Network
{
	public class BuyBuildingCommand : ServerCommand<BuyBuildingCommand.Payload, CommandResponseWithTime>
	{
		private const string CommandUrl = "/building/buy/1";

		public BuyBuildingCommand(string buildingName, int posX, int posY, bool payWithExtraDiamonds)
		{
			commandUrl = CommandUrl;
			payload = new Payload(networkManager, payWithExtraDiamonds, buildingName, posX, posY);
		}

		public enum Result
		{
			/// <summary>
			/// These values mirror the response's integer result code: -1 is failure and 0 is
			/// success.
			/// </summary>
			Fail = -1,
			Success = 0,
		}

		public class Payload : PaymentCommandPayload
        {
            public string EntityName;
            public int PosX;
            public int PosY;

            public Payload(
                NetworkManager networkManager,
                bool payWithExtraDiamonds,
				string entityName,
                int x,
                int y) : base(networkManager, payWithExtraDiamonds)
            {
                EntityName = entityName;
                PosX = x;
                PosY = y;
            }
        }
    }
}
