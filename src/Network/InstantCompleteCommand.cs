/*
 * Asks the server to finish a timed event on a building at once. The constructor puts the timer
 * event type and the building id into a session payload. This class defines no response handler
 * and no callback, so callers get no result from it.
 */
using Obbenor.Game.Data;

namespace Obbenor.Game.Network
{
    public class InstantCompleteCommand : ServerCommand<InstantCompleteCommand.Payload, CommandResponse>
    {
        private const string CommandUrl = "/common/instant_complete/1";

        public InstantCompleteCommand(string buildingId, TimerEvent.EventType eventType)
        {
            commandUrl = CommandUrl;

            // The payload constructor takes the event type first and the building id second, the
            // reverse of this constructor's order.
            payload = new Payload(networkManager, eventType, buildingId);
        }

        public class Payload : SessionCommandPayload
        {
            public TimerEvent.EventType EventType;
            public string BuildingId;

            public Payload(NetworkManager networkManager, TimerEvent.EventType eventType, string buildingId) : base(networkManager)
            {
                EventType = eventType;
                BuildingId = buildingId;
            }
        }
    }
}
