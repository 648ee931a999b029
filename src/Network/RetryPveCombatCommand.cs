/*
 * Sends a request to retry a PvE stage, carrying the stage name and the list of deployed unit
 * records along with the session data.
 */
using System.Collections.Generic;
using Obbenor.Game.Data;

namespace Obbenor.Game.Network
{
    public class RetryPveCombatCommand: ServerCommand<RetryPveCombatCommand.Payload, CommandResponse>
    {
        /// <summary>
        /// These are the Fail and Success codes. This command does not inspect them, since it does
        /// not override HandleResponse.
        /// </summary>
        public enum Result
        {
            Fail = -1,
            Success = 0
        }

        private const string CommandUrl = "/combat/retry_pve_combat/1";

        public RetryPveCombatCommand(string stageName, List<DeployedUnitRecord> deployedUnits)
        {
            commandUrl = CommandUrl;
            payload = new Payload(networkManager, stageName, deployedUnits);
        }

        public class Payload: SessionCommandPayload
        {
            public string StageName;
            /// <summary>
            /// The payload stores the caller's list reference as given; no copy of the list is made
            /// here.
            /// </summary>
            public List<DeployedUnitRecord> DeployedUnits;

            public Payload(NetworkManager networkManager, string stageName, List<DeployedUnitRecord> deployedUnits) : base(networkManager)
            {
                StageName = stageName;
                DeployedUnits = deployedUnits;
            }
        }
    }
}
