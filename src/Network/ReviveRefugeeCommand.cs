/*
 * Builds a REVIVE_REFUGEE command text from the refugee name, without setting a URL or a payload.
 */
namespace Obbenor.Game.Network
{
    public class ReviveRefugeeCommand : ServerCommand<CommandPayload, CommandResponse>
    {
        const string CommandName = "REVIVE_REFUGEE";

        public ReviveRefugeeCommand(string refugeeName)
        {
            SetCommandTextFromParameters(CommandName, refugeeName);
        }
    }
}
