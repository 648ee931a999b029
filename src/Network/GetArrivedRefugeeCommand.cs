/*
 * Asks the server which refugee has arrived at a given station. The station id is sent in the
 * payload and also kept on the command, so HandleResponse can pass it back to the callback with
 * the refugee name. On Success the callback receives the arrived refugee string. On NotYet,
 * QuarantineStationFull, Fail or any other code it receives null, so callers can tell outcomes
 * apart only by null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Obbenor.Game.Network
{
    public class GetArrivedRefugeeCommand : ServerCommand<GetArrivedRefugeeCommand.Payload, GetArrivedRefugeeCommand.Response>
    {
        private const string CommandUrl = "/refugee/get_arrived/1";

        public enum Result
        {
            QuarantineStationFull = -102,
            NotYet = -101,
            Fail = -1,
            Success = 0,
        }

        private System.Action<string, string> onResponseCallback;
        /// <summary>
        /// Kept so each callback is told which station its answer belongs to.
        /// </summary>
        private string stationId;
        private List<string> RefugeesPreventClonesList;

        public GetArrivedRefugeeCommand(string stationId, System.Action<string, string> callback)
        {
            commandUrl = CommandUrl;

            onResponseCallback = callback;
            this.stationId = stationId;

            payload = new Payload(networkManager, stationId);
        }

        protected override void HandleResponse(Response response)
        {
            if (response.Result == (int)Result.Success)
            {
                onResponseCallback.Invoke(stationId, response.ArrivedRefugee);
            }
            else
            {
                // The failure code itself is dropped here, and the callback only sees null in
                // place of a name.
                onResponseCallback.Invoke(stationId, null);
            }
        }

        public class Payload : SessionCommandPayload
        {
            public string StationId;

            public Payload(NetworkManager networkManager, String stationId) : base(networkManager)
            {
                StationId = stationId;
            }
        }

        public class Response : CommandResponseWithTime
        {
            public string ArrivedRefugee;
        }
    }
}
