/*
 * Buys a refugee pack by name. The refugee ids the server returns go to one callback, and the pack
 * name goes to an error callback when the purchase fails.
 */
using System;
using System.Collections.Generic;

namespace Obbenor.Game.Network
{
	public class BuyRefugeePackCommand : ServerCommand<BuyRefugeePackCommand.Payload, BuyRefugeePackCommand.Response>
	{
		private const string CommandUrl = "/paid_products/refugee_pack/buy/1";

		private Action<List<string>> getRefugeesCallback;
		private Action<string> errorCallback;

		public BuyRefugeePackCommand(string refugeePackName, Action<List<string>> onGetRefugees, Action<string> onError)
		{
			commandUrl = CommandUrl;
			payload = new Payload(networkManager, refugeePackName);
			getRefugeesCallback = onGetRefugees;
			errorCallback = onError;
		}

		public enum Result
		{
			Fail = -1,
			Success = 0,
		}

		protected override void HandleResponse(Response response)
		{
			Result result = (Result)response.Result;

			// A success code alone is not enough: a null or empty id list also counts as failure.
			// For example, Result 0 with zero ids takes the error path.
			if (result != Result.Success || response.RefugeeIDs == null || response.RefugeeIDs.Count == 0)
			{
				if (errorCallback != null)
				{
					// The return sits inside the null check. When no error callback was given, a
					// failed response falls through to the refugee callback, which then gets the
					// list as it came, possibly null.
					errorCallback(payload.EntityName);
					return;
				}
			}

			if (getRefugeesCallback != null)
			{
				getRefugeesCallback(response.RefugeeIDs);
			}
		}

		public class Payload : SessionCommandPayload
        {
            public string EntityName;

            public Payload(NetworkManager networkManager, string entityName) : base(networkManager)
            {
				EntityName = entityName;
            }
        }

		public class Response : CommandResponse
		{
			public List<string> RefugeeIDs;
		}
	}
}
