/*
 * Asks for the under-attack state and reports it to the callback as a flag and a time. The
 * constructor sets no payload. HandleResponse does not read the response and calls back with false
 * plus a time five seconds after the local clock.
 */
using Obbenor.Game.Data;
using Obbenor.Game.UI;
using System;

namespace Obbenor.Game.Network
{
    public class RequestUnderAttackStateCommand : ServerCommand<RequestUnderAttackStateCommand.Payload, RequestUnderAttackStateCommand.Response>
    {
        private const string CommandUrl = "REQUEST_UNDER_ATTACK_STATE";

        private Action<bool, DateTime> callback;

        public RequestUnderAttackStateCommand(Action<bool, DateTime> callback)
        {
            commandUrl = CommandUrl;

            this.callback = callback;
        }

        protected override void HandleResponse(Response response)
        {
            // DateTime.Now is local time. Example: a reply handled at 12:00:00 gives the callback
            // false and 12:00:05.
            callback(false, DateTime.Now + TimeSpan.FromSeconds(5));
        }

        public class Payload : SessionCommandPayload
        {
            public Payload(NetworkManager networkManager) : base(networkManager) { }
        }

        public class Response : CommandResponse
        { }
    }
}
