/*
 * Ends a PvE combat stage on the server. It sends the stage name, a quit flag, the score, the
 * plundered storage records and the deployed unit records in a session payload.
 */
using Obbenor.Game.Data;
using Obbenor.Game.World;
using System.Collections.Generic;

namespace Obbenor.Game.Network
{
	public class EndPveCombatCommand : ServerCommand<EndPveCombatCommand.Payload, CommandResponse>
    {
		private const string CommandUrl = "/combat/end_pve_combat/1";

        public EndPveCombatCommand(
            string stageName,
            bool quit,
			int score,
            List<StoragePlunderedRecord> destroyedBuildings,
            List<DeployedUnitRecord> deployedUnits)
		{
			commandUrl = CommandUrl;

			// The bool quit flag is sent as an int, 1 for quit and 0 otherwise; for example, a
			// player who quits sends Quit = 1. The destroyedBuildings list is what fills the
			// payload's StoragePlundered field.
			payload = new Payload(networkManager, stageName, (quit ? 1 : 0), score, destroyedBuildings, deployedUnits);
        }

        public enum Result
		{
			SessionTimedOut = -11,
			Fail = -1,
			Success = 0
        }

        public class Payload : SessionCommandPayload
        {
            public string StageName;
            public int Quit;
            public int Score;
            /// <summary>
            /// Both record lists are held by reference, so the caller's lists are the ones
            /// serialized when the command is sent.
            /// </summary>
            public List<StoragePlunderedRecord> StoragePlundered;
            public List<DeployedUnitRecord> DeployedUnits;

            public Payload(
                NetworkManager networkManager,
                string stageName,
                int quit,
                int score,
                List<StoragePlunderedRecord> storagePlundered,
                List<DeployedUnitRecord> deployedUnits) : base(networkManager)
            {
                StageName = stageName;
                Quit = quit;
                Score = score;
                StoragePlundered = storagePlundered;
                DeployedUnits = deployedUnits;
            }
        }
    }
}
