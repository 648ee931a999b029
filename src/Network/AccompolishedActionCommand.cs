/*
 * Reports an accomplished action to the server by its integer id, sent in a session payload; the
 * nested Response adds nothing beyond the result code.
 */
namespace Obbenor.Game.Network
{
    public class AccompolishedActionCommand : ServerCommand<AccompolishedActionCommand.Payload, CommandResponse>
    {
		private const string CommandUrl = "/common/update_accomplished_action/1";

		public AccompolishedActionCommand(int id)
		{
			commandUrl = CommandUrl;
			payload = new Payload(networkManager, id);
		}

        public class Payload : SessionCommandPayload
        {
            public int ActionId;

            public Payload(
                NetworkManager networkManager,
                int id) : base(networkManager)
            {
                ActionId = id;
            }
        }

		public class Response : CommandResponse
		{
			public Response () {}
		}
    }
}
