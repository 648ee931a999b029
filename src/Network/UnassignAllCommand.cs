/*
 * Builds an UNASSIGN_ALL command text from one assignment id, without setting a URL or a payload.
 */
namespace Obbenor.Game.Network
{
    public class UnassignAllCommand : ServerCommand<CommandPayload, CommandResponse>
    {
        const string CommandName = "UNASSIGN_ALL";

        public UnassignAllCommand(string assignmentId)
        {
            SetCommandTextFromParameters(CommandName, assignmentId);
        }
    }
}
