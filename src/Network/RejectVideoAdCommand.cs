
/*
 * Tells the server the player turned down a video ad. The payload holds only the session.
 * HandleResponse is overridden with an empty body, so this class takes no action on the reply,
 * which is a CommandResponseWithTime.
 */
namespace Obbenor.Game.Network
{
    public class RejectVideoAdCommand : ServerCommand<RejectVideoAdCommand.Payload, RejectVideoAdCommand.Response>
    {
        private const string CommandUrl = "/ad/reject/1";

        public RejectVideoAdCommand()
        {
            commandUrl = CommandUrl;

            payload = new Payload(networkManager);
        }

        protected override void HandleResponse(Response response)
        {
        }

        public class Payload : SessionCommandPayload
        {
            public Payload(NetworkManager networkManager) : base(networkManager) { }
        }

        public class Response : CommandResponseWithTime { }
    }
}
