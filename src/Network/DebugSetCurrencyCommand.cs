/*
 * Builds a parameterless DEBUG_SET_CURRENCY command whose text is just the command name.
 */
namespace Obbenor.Game.Network
{
	public class DebugSetCurrencyCommand : ServerCommand<CommandPayload, CommandResponse>
	{
		private const string CommandName = "DEBUG_SET_CURRENCY";

        public DebugSetCurrencyCommand()
        {
            SetCommandTextFromParameters(CommandName);
        }
    }
}
