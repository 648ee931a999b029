/*
 * Asks the server to start a PvP combat. The request carries only the base session payload, with
 * no fields of its own.
 */
namespace Obbenor.Game.Network
{
    public class StartPvpCombatCommand : ServerCommand<SessionCommandPayload, CommandResponse>
    {
        public enum Result
        {
            SessionTimedOut = -11,
            Fail = -1,
            Success = 0
        }

        private const string CommandUrl = "/combat/start_pvp_combat/1";

        public StartPvpCombatCommand()
        {
            commandUrl = CommandUrl;
            payload = new SessionCommandPayload(networkManager);
        }
    }
}
