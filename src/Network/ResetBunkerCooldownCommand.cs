/*
 * Asks the server to reset the cooldown timer of one bunker building, identified by its building
 * id and sent with the session data.
 */
using Obbenor.Game.Core;
using UnityEngine;

namespace Obbenor.Game.Network
{
    public class ResetBunkerCooldownCommand: ServerCommand<ResetBunkerCooldownCommand.Payload, CommandResponse>
    {
        private const string CommandUrl = "/building/bunker/resetCooldownTime/1";

        public ResetBunkerCooldownCommand(string buildingId)
        {
            commandUrl = CommandUrl;
            payload = new Payload(networkManager, buildingId);
        }

        public class Payload: SessionCommandPayload
        {
            /// <summary>
            /// Id of the bunker whose cooldown is reset, passed through unchanged from the
            /// constructor.
            /// </summary>
            public string BuildingId;

            public Payload(NetworkManager networkManager, string buildingId): base(networkManager)
            {
                BuildingId = buildingId;
            }
        }
    }
}
