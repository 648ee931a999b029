/*
 * Asks the server to activate a buff effect on a bunker building, using a payment payload that
 * carries the building id and the flag choosing payment with extra diamonds.
 */
namespace Obbenor.Game.Network
{
    public class ActiveBuffEffectCommand : ServerCommand<ActiveBuffEffectCommand.Payload, CommandResponse>
    {
		private const string CommandUrl = "/building/bunker/activeBuffEffect/1";

		public ActiveBuffEffectCommand(string buildingId, bool payWithExtraDiamonds)
		{
			commandUrl = CommandUrl;
            // The argument order differs from the constructor's: the pay flag comes before the
            // building id, matching the Payload constructor.
            payload = new Payload(networkManager, payWithExtraDiamonds, buildingId);
        }

        public class Payload : PaymentCommandPayload
        {
            public string BuildingId;

            public Payload(
                NetworkManager networkManager,
                bool payWithExtraDiamonds,
                string buildingId) : base(networkManager, payWithExtraDiamonds)
            {
                BuildingId = buildingId;
            }
        }
    }
}
