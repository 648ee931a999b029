/*
 * Tells the server a building has moved to a new grid cell. The payload sends the building id plus
 * the new X and Y grid coordinates, named PosX and PosY. This class defines no response handler or
 * callback.
 */
using Obbenor.Game.Data;
using UnityEngine;

namespace Obbenor.Game.Network
{
    public class MoveBuildingCommand : ServerCommand<CommandPayload, CommandResponse>
    {
        private const string CommandUrl = "/building/move/1";

        public enum Result {
            Fail = -1,
            Success = 0
        }

        public MoveBuildingCommand(string buildingId, int newGridX, int newGridY)
        {
            commandUrl = CommandUrl;

            // The generic payload type is CommandPayload, so storing this derived Payload there
            // works through inheritance.
            payload = new Payload(networkManager, buildingId, newGridX, newGridY);
        }

        public class Payload : SessionCommandPayload
        {
            public string BuildingId;
            public int PosX;
            public int PosY;

            public Payload(NetworkManager networkManager, string buildingId, int x, int y) : base(networkManager)
            {
                BuildingId = buildingId;
                PosX = x;
                PosY = y;
            }
        }
    }
}
