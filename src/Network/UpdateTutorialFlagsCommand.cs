/*
 * Sends the player's tutorial flags to the server as one comma-separated string.
 */
using System.Collections.Generic;

namespace Obbenor.Game.Network
{
    public class UpdateTutorialFlagsCommand: ServerCommand<CommandPayload, CommandResponse>
    {
        public enum Result
        {
            Fail = -1,
            Success = 0,
        }

        public const string LocalTutorialFlagsSeparator = ",";
        private const string CommandUrl = "/common/update_tutorial_flags/1";

        public UpdateTutorialFlagsCommand(List<string> tutorialFlags)
        {
            commandUrl = CommandUrl;
            // Flags are joined in list order, so ["intro", "build"] becomes "intro,build". An
            // empty list gives an empty string, and a null list throws. Flags must not contain the
            // separator, or they cannot be split apart again.
            payload = new Payload(networkManager, string.Join(LocalTutorialFlagsSeparator, tutorialFlags.ToArray()));
        }

        public class Payload : SessionCommandPayload
        {
            public string TutorialFlags;

            public Payload(NetworkManager networkManager, string tutorialFlags): base(networkManager)
            {
                TutorialFlags = tutorialFlags;
            }
        }

        public class Response : CommandResponse
        {
            public Response()
            {
            }
        }
    }
}
