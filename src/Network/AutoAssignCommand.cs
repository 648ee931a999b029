/*
 * Sends an automatic people assignment to the server as a map from string keys to lists of
 * strings, wrapped in a session payload. The map is stored by reference, unchanged.
 */
using Obbenor.Game.Data;
using Obbenor.Game.Util;
using System.Collections.Generic;

namespace Obbenor.Game.Network
{
	public class AutoAssignCommand : ServerCommand<AutoAssignCommand.Payload, AutoAssignCommand.Response>
	{
		private const string CommandUrl = "/people/auto_assign/1";

		public AutoAssignCommand(Dictionary<string, List<string>> answer)
		{
			commandUrl = CommandUrl;
			payload = new Payload(networkManager, answer);
		}

		public class Payload : SessionCommandPayload
		{
			public Dictionary<string, List<string>> Answer;

			public Payload(
				NetworkManager networkManager,
				Dictionary<string, List<string>> answer) : base(networkManager)
			{
				Answer = answer;
			}
		}

		public class Response : CommandResponse
		{
			public Response () { }
		}
	}
}
