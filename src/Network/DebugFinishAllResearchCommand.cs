/*
 * Builds a parameterless DEBUG_FINISH_ALL_RESEARCH command whose text is just the command name.
 */
namespace Obbenor.Game.Network
{
	public class DebugFinishAllResearchCommand : ServerCommand<CommandPayload, CommandResponse>
	{
		private const string CommandName = "DEBUG_FINISH_ALL_RESEARCH";

        public DebugFinishAllResearchCommand()
        {
            SetCommandTextFromParameters(CommandName);
        }
	}
}
