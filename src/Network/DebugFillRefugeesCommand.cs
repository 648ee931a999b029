/*
 * Builds a parameterless DEBUG_FILL_REFUGEES command whose text is just the command name.
 */
namespace Obbenor.Game.Network
{
	public class DebugFillRefugeesCommand : ServerCommand<CommandPayload, CommandResponse>
	{
		private const string CommandName = "DEBUG_FILL_REFUGEES";

        public DebugFillRefugeesCommand()
        {
            SetCommandTextFromParameters(CommandName);
        }
	}
}
