/*
 * Loads the local player's data with a payload that holds only the session, and the command is
 * marked as not a write command. HandleResponse passes the whole response, including the
 * PlayerData model, to the callback if one was given. It makes no result check, so the callback
 * must inspect the response itself.
 */
using UnityEngine;
using Obbenor.Game.Data;
using Obbenor.Game.Unity;

namespace Obbenor.Game.Network
{
	public class LoadPlayerDataCommand : ServerCommand<LoadPlayerDataCommand.Payload, LoadPlayerDataCommand.Response>
	{
		private const string CommandUrl = "/temporary/load_player_data";

		public delegate void OnLoadPlayerDataCommand(Response response);
		private OnLoadPlayerDataCommand callback;

		public LoadPlayerDataCommand(OnLoadPlayerDataCommand callback)
		{
			commandUrl = CommandUrl;
			this.callback = callback;
			isWriteCommand = false;

			payload = new Payload(networkManager);
		}

		protected override void HandleResponse(Response response)
		{
            // A null callback is allowed and simply skips delivery.
            if(callback != null)
            {
                callback(response);
            }
		}

        public class Payload : SessionCommandPayload
        {
            public Payload(NetworkManager networkManager) : base(networkManager)
            {
            }
        }

        public class Response : CommandResponse
		{
			public UserDataModel PlayerData;
		}
    }
}
