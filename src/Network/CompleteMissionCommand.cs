/*
 * Tells the server a mission is complete and reports the outcome through two optional callbacks:
 * one for a zero result and one for everything else.
 */
using Obbenor.Game.Util;
using System;

namespace Obbenor.Game.Network
{
    public class CompleteMissionCommand : ServerCommand<CompleteMissionCommand.Payload, CommandResponse>
    {
		private const string CommandUrl = "/g4d/v1.0/mission/complete";

		private Action completeServerCallback;
        private Action errorCallback;

        public CompleteMissionCommand(Action completeServerCallback, Action errorCallback)
		{
			commandUrl = CommandUrl;
            // This payload is built on the base CommandPayload, not on a session payload.
            payload = new Payload(networkManager);
            this.completeServerCallback = completeServerCallback;
            this.errorCallback = errorCallback;
		}

        protected override void HandleResponse(CommandResponse response)
        {
            // A null response counts as failure, as does any non-zero code; for example, -1 calls
            // errorCallback.
            if (response != null && response.Result == 0)
            {
                if (completeServerCallback != null)
                {
                    completeServerCallback();
                }
            }
            else
            {
                if (errorCallback != null)
                {
                    errorCallback();
                }
            }
        }

        public class Payload : CommandPayload
        {
            bool BanishSurvivor;

            public Payload(
                NetworkManager networkManager) : base(networkManager)
            {
            }
        }
	}
}
