/*
 * Posts a session-only request to the app store rating reward endpoint. The reply is left to the
 * base command handling.
 */
namespace Obbenor.Game.Network
{
    public class SetRatingAppStoreCommand: ServerCommand<SetRatingAppStoreCommand.Payload, CommandResponse>
    {
        private const string CommandUrl = "/reward/rateAppStore/1";

        public SetRatingAppStoreCommand()
        {
            commandUrl = CommandUrl;
            payload = new Payload(networkManager);
        }

        public class Payload: SessionCommandPayload
        {
            public Payload(NetworkManager networkManager): base(networkManager)
            {
            }
        }
    }
}
