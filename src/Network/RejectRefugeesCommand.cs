/*
 * Tells the server to reject the listed refugees at a station. The payload holds the station id
 * and the caller's own list object rather than a copy. The Response type is empty, and no handler
 * is defined here.
 */
using System.Collections.Generic;

namespace Obbenor.Game.Network
{
    public class RejectRefugeesCommand : ServerCommand<RejectRefugeesCommand.Payload, RejectRefugeesCommand.Response>
    {
        private const string CommandUrl = "/refugee/reject/1";

        public RejectRefugeesCommand(string stationId, List<string> refugeeNames)
        {
            commandUrl = CommandUrl;

            payload = new Payload(networkManager, stationId, refugeeNames);
        }

        public class Payload : SessionCommandPayload
        {
            public string StationId;
            public List<string> RefugeeNames;

            public Payload(NetworkManager networkManager, string stationId, List<string> refugeeNames) : base(networkManager)
            {
                StationId = stationId;
                // The list is stored by reference, so the payload sees any later change the caller
                // makes to it.
                RefugeeNames = refugeeNames;
            }
        }

        public class Response : CommandResponse
        {
        }
    }
}
