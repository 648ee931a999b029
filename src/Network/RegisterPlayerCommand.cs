/*
 * Registers a new player name for a device and records the session id the server sends back. The
 * name and device id go in a plain CommandPayload rather than a session payload, and the command
 * is marked as not a write command. HandleResponse stores the returned SessionID on the network
 * manager and passes the result code and the id to the callback. On a null response it stores "-1"
 * and reports Fail with an empty id.
 */
using System;

namespace Obbenor.Game.Network
{
    public class RegisterPlayerCommand : ServerCommand<RegisterPlayerCommand.Payload, RegisterPlayerCommand.Response>
    {
        private const string CommandUrl = "/sirm/v1.0/register/player";

        /// <summary>
        /// Failures here are positive codes, unlike the negative failure codes of commands such as
        /// FetchPlayerDataCommand.
        /// </summary>
        public enum Result
        {
            Success = 0,
            Fail = 1,
            AlreadyRegistered = 2,
            NameNotAvailable = 3     // Duplicate name
        }

        public delegate void RegisterCallback(int errorCode, string sessionId);
        private RegisterCallback callback;

        public RegisterPlayerCommand(string playerName, string deviceId, RegisterCallback callback)
        {
            commandUrl = CommandUrl;
            payload = new Payload(networkManager);
            payload.Name = playerName;
            payload.Did = deviceId;
            this.callback = callback;
            isWriteCommand = false;
        }

        protected override void HandleResponse(Response response)
        {
            if (response != null)
            {
                // The session id is stored for every non-null response, whatever the result, so a
                // failed registration still replaces CurrentSessionId with the SessionID the
                // server sent.
                networkManager.CurrentSessionId = response.SessionID;
                callback(response.Result, response.SessionID);
            }
            else
            {
                networkManager.CurrentSessionId = "-1";
                callback((int)Result.Fail, String.Empty);
            }
        }

        public class Payload : CommandPayload
        {
            public string Name;
            public string Did;

            public Payload(NetworkManager networkManager) : base(networkManager)
            {
            }
        }

        public class Response : CommandResponse
        {
            public string SessionID;
        }
    }
}
