/*
 * Requests a new player name and hands the requested name plus the server's raw result code to a
 * callback. This lets the caller tell Invalid or NotUnique apart from Success.
 */
using System;

namespace Obbenor.Game.Network
{
    public class SetNameCommand : ServerCommand<SetNameCommand.Payload, CommandResponse>
    {
        public enum Result
        {
            Success = 0,
            Fail = 1,
            Invalid = 2,
            NotUnique = 3,
        }

        private const string CommandUrl = "/user/setname/1";

        private string userName;
        /// <summary>
        /// Receives the name passed to the constructor, not a name echoed back by the server,
        /// together with the integer code matching Result.
        /// </summary>
        private Action<string, int> callback;

        public SetNameCommand(string newName, Action<string, int> callback)
        {
            commandUrl = CommandUrl;
            this.userName = newName;
            this.callback = callback;
            payload = new Payload(networkManager, newName);
        }

        protected override void HandleResponse(CommandResponse response)
        {
            // The callback is optional; when it is null, the response is ignored.
            if (callback != null)
            {
                callback(userName, response.Result);
            }
        }

        public class Payload : SessionCommandPayload
        {
            public string UserName;

            public Payload(NetworkManager networkManager, string userName) : base(networkManager)
            {
                UserName = userName;
            }

            public Payload()
            {
            }
        }

        public class Response : CommandResponse
        {
            public Response()
            {
            }
        }
    }
}
