/*
 * Uploads a whole player data model to the server and then runs an optional callback.
 */
using System;
using Obbenor.Game.Core;
using Obbenor.Game.Data;

namespace Obbenor.Game.Network
{
    public class UpdatePlayerDataCommand: ServerCommand<UpdatePlayerDataCommand.Payload, CommandResponse>
    {
        const string CommandUrl = "/temporary/update_player_data";
        Action callback;

        public UpdatePlayerDataCommand(UserDataModel playerData, Action callback = null)
        {
            commandUrl = CommandUrl;
            this.callback = callback;
            payload = new Payload(networkManager) { PlayerData = playerData };
            // isWriteCommand is cleared here, as it is in the sign-in command.
            isWriteCommand = false;
        }

        protected override void HandleResponse(CommandResponse response)
        {
            // The callback runs for any response, including a failure code or null, because the
            // response is never inspected.
            callback?.Invoke();
        }

        public class Payload: SessionCommandPayload
        {
            public UserDataModel PlayerData;

            public Payload(NetworkManager networkManager) : base(networkManager)
            {
            }
        }
    }
}
