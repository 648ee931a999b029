/*
 * Asks the server to start combat on a named PvE stage, sending the stage name with the session
 * data.
 */
namespace Obbenor.Game.Network
{
    public class StartPveCombatCommand : ServerCommand<StartPveCombatCommand.Payload, CommandResponse>
    {
        /// <summary>
        /// The negative codes are -11 (SessionTimedOut) and -1 (Fail); success is 0.
        /// </summary>
        public enum Result
        {
            SessionTimedOut = -11,
            Fail = -1,
            Success = 0,
            PveStageLocked = 1 // ロックされているPVEステージへの出撃
        }

        private const string CommandUrl = "/combat/start_pve_combat/1";

        public StartPveCombatCommand(string stageName)
        {
            commandUrl = CommandUrl;
            payload = new Payload(networkManager, stageName);
        }

        public class Payload : SessionCommandPayload
        {
            public string StageName;

            public Payload(NetworkManager networkManager, string stageName) : base(networkManager)
            {
                StageName = stageName;
            }
        }
    }
}
