/*
 * Builds a parameterless DEBUG_RESET_USER_DATA command whose text is just the command name.
 */
namespace Obbenor.Game.Network
{
	public class DebugResetUserDataCommand : ServerCommand<CommandPayload, CommandResponse>
	{
		private const string CommandName = "DEBUG_RESET_USER_DATA";

        public DebugResetUserDataCommand()
        {
            SetCommandTextFromParameters(CommandName);
        }
    }
}
