/*
 * Asks the server to banish one refugee by name. The command is typed on the base CommandPayload,
 * so the nested session payload holding the name is stored through that base type.
 */
namespace Obbenor.Game.Network
{
	public class BanishRefugeeCommand : ServerCommand<CommandPayload, CommandResponse>
	{
		private const string CommandUrl = "/refugee/banish/1";

		public BanishRefugeeCommand(string refugeeName)
		{
			commandUrl = CommandUrl;
			payload = new Payload(networkManager, refugeeName);
		}

		public class Payload : SessionCommandPayload
		{
			public string RefugeeName;

			public Payload(
				NetworkManager networkManager,
				string refugeeName) : base(networkManager)
			{
				RefugeeName = refugeeName;
			}
		}

		public class Response : CommandResponse
		{
			public Response () { }
		}
    }
}
