/*
 * Builds a named CHANGE_SHIELD command whose text is made from the command name and a time span.
 */
using System;

namespace Obbenor.Game.Network
{
	public class ChangeShieldCommand : ServerCommand<CommandPayload, CommandResponse>
    {
		private const string CommandName = "CHANGE_SHIELD";

        public ChangeShieldCommand(TimeSpan timeScale)
        {
            SetCommandTextFromParameters(CommandName, timeScale);
        }
    }
}
