/*
 * Cancels a timed request on the server. The request is identified by the target's id together
 * with the timer event type it belongs to.
 */
using Obbenor.Game.Data;

namespace Obbenor.Game.Network
{
    public class CancelCommand : ServerCommand<CancelCommand.Payload, CommandResponse>
    {
		private const string CommandUrl = "/common/cancel_request/1";

		public CancelCommand(string targetId, TimerEvent.EventType eventType)
		{
			commandUrl = CommandUrl;
			// The constructor takes the id first, but the Payload constructor takes the event type
			// first.
			payload = new Payload(networkManager, eventType, targetId);
		}

        public class Payload : SessionCommandPayload
        {
            public TimerEvent.EventType EventType;
            public string TargetId;

			public Payload(
                NetworkManager networkManager,
				TimerEvent.EventType eventType,
				string targetId) : base(networkManager)
            {
                EventType = eventType;
                TargetId = targetId;
            }
        }
    }
}
