/*
 * Ends a video ad view with the server by its key and reports the outcome to an optional callback.
 * On success the callback gets the rewarded entity name and the no-ad flag; on failure it gets
 * false, null and false.
 */
using System;

namespace Obbenor.Game.Network
{
	public class EndVideoAdCommand : ServerCommand<EndVideoAdCommand.Payload, EndVideoAdCommand.Response>
	{
		private const string CommandUrl = "/ad/end/1";

		private Action<bool, string, bool> onResponseCallback;
		/// <summary>
		/// Set from the constructor's flag and only passed back to the callback on success.
		/// </summary>
		private bool getRewardWithoutAd;

		public EndVideoAdCommand(string key, Action<bool, string, bool> callback, bool noWathcingAd)
		{
			commandUrl = CommandUrl;
			onResponseCallback = callback;
			getRewardWithoutAd = noWathcingAd;
			payload = new Payload(networkManager, key);
		}

		public enum Result
		{
			Fail = -1,
			Success = 0,
			Invalid = 4
		}

		protected override void HandleResponse(Response response)
		{
			if (onResponseCallback == null)
			{
				return;
			}

			// A null response is treated as failure. A code other than 0, -1 or 4, such as 1,
			// invokes no callback at all.
			if (response != null && response.Result == (int)Result.Success)
			{
				onResponseCallback.Invoke(true, response.EntityName, getRewardWithoutAd);
			}
			else if (response == null || response.Result == (int)Result.Fail || response.Result == (int)Result.Invalid)
			{
				onResponseCallback.Invoke(false, null, false);
			}
		}

		public class Payload : SessionCommandPayload
        {
			public string Key;

			public Payload(
				NetworkManager networkManager,
				string key) : base(networkManager)
			{
				Key = key;
			}
		}

		public class Response : CommandResponseWithTime
		{
			public string EntityName;
		}
	}
}
