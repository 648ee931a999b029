/*
 * Sets which player data the account mapping should use by sending the service type and mapping
 * id, then restarts the game when the server reports success.
 */
using Obbenor.Game.Core;
using UnityEngine;

namespace Obbenor.Game.Network
{
    public class UserDataSelectCommand : ServerCommand<UserDataSelectCommand.Payload, CommandResponse>
    {
        public enum Result
        {
            Fail = -1,
            Success = 0, // 選択完了
        }

        private const string CommandUrl = "/user/set_mapping/1";

        public UserDataSelectCommand(string serviceType, string serviceId)
        {
            commandUrl = CommandUrl;
            payload = new Payload(networkManager, serviceType, serviceId);
        }

        protected override void HandleResponse(CommandResponse response)
        {
            // The loading indicator is hidden on every reply before the result is checked. A
            // non-success code only hides it and leaves the game running.
            globalManager.GetLoadingIndicator().Hide();
            if (response.Result == (int)Result.Success)
            {
                globalManager.RestartGame();
            }
        }

        public class Payload: SessionCommandPayload
        {
            public string Type;
            public string MappingId;

            public Payload(NetworkManager networkManager, string type, string mappingId): base(networkManager)
            {
                Type = type;
                MappingId = mappingId;
            }
        }
    }
}
