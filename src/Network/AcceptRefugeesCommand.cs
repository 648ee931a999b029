/*
 * Builds a command asking the server to accept a list of named refugees at one station, packing
 * the station id and the name list into a session payload.
 */
using System.Collections.Generic;

namespace Obbenor.Game.Network
{
	public class AcceptRefugeesCommand : ServerCommand<AcceptRefugeesCommand.Payload, AcceptRefugeesCommand.Response>
	{
		private const string CommandUrl = "/refugee/accept/1";

		public AcceptRefugeesCommand(string stationId, List<string> refugeeNames)
		{
			commandUrl = CommandUrl;
			payload = new Payload(networkManager, stationId, refugeeNames);
		}

		public class Payload : SessionCommandPayload
		{
			public string StationId;
			public List<string> RefugeeNames;

			public Payload(
				NetworkManager networkManager,
				string stationId,
				List<string> refugeeNames) : base(networkManager)
			{
				StationId = stationId;
				// The list is stored by reference, so changes made to it before the command is
				// sent show up in the payload.
				RefugeeNames = refugeeNames;
			}
		}


		public class Response : CommandResponse
		{
			public Response () { }
		}
	}
}
