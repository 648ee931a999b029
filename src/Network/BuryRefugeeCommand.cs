/*
 * Builds a named BURY_REFUGEE command whose text comes from the command name and the refugee's
 * name.
 */
namespace Obbenor.Game.Network
{
	public class BuryRefugeeCommand : ServerCommand<CommandPayload, CommandResponse>
	{
		private const string CommandName = "BURY_REFUGEE";

        public BuryRefugeeCommand(string refugeeName)
        {
            SetCommandTextFromParameters(CommandName, refugeeName);
        }
    }
}
