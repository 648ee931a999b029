/*
 * Sends the player's new language code to the server along with the session data.
 */
namespace Obbenor.Game.Network
{
    public class SetLanguageCommand : ServerCommand<CommandPayload, CommandResponse>
    {
        public enum Result
        {
            Fail = -1,
            Success = 0,
        }

        const string CommandUrl = "/user/set_langcd/1";

        public SetLanguageCommand(string newLanguage)
        {
            commandUrl = CommandUrl;
            // The object initializer runs after the Payload constructor. So Duid, SessionID and
            // NewLanguage keep the values written here, which are read from networkManager at
            // construction time.
            payload = new Payload(networkManager, newLanguage)
            {
                Duid = networkManager.DeviceId,
                SessionID = networkManager.CurrentSessionId,
                NewLanguage = newLanguage
            };
        }

        public class Payload : SessionCommandPayload
        {
            public string NewLanguage;

            public Payload(NetworkManager networkManager, string newLanguage) : base(networkManager)
            {
                NewLanguage = newLanguage;
            }
        }
    }
}
