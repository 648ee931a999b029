/*
 * Registers the device's push notification token with the server by sending it with the session
 * data.
 */
using Obbenor.Game.Data;
using UnityEngine;

namespace Obbenor.Game.Network
{
    public class SetRemoteNotificationTokenCommand : ServerCommand<SetRemoteNotificationTokenCommand.Payload, CommandResponse>
    {
        const string CommandUrl = "/user/set_device_token/1";

        public SetRemoteNotificationTokenCommand(string newDeviceToken)
        {
            commandUrl = CommandUrl;
            payload = new Payload(networkManager, newDeviceToken);
        }

        public class Payload : SessionCommandPayload
        {
            /// <summary>
            /// Holds the token string as handed to the constructor; an empty or null value is sent
            /// as is, because nothing here checks it.
            /// </summary>
            public string DeviceToken;

            public Payload(NetworkManager networkManager, string deviceToken) : base(networkManager)
            {
                DeviceToken = deviceToken;
            }
        }
    }
}
