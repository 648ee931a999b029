/*
 * Ends a PvP combat. It stamps the replay data with the game version, the static data version and
 * a hash of the static data in use. It then compresses the replay data and the enemy site recovery
 * data into strings and sends them, with the battle results, in a session payload. The battle log
 * id from the server's response is passed to the supplied callback.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Util;
using System.Collections.Generic;
using UnityEngine;

namespace Obbenor.Game.Network
{
    public class EndPvpCombatCommand : ServerCommand<EndPvpCombatCommand.Payload, EndPvpCombatCommand.Response>
    {
		private EndPvpCombatCommand.EndCombatCallback callback;

        /// <summary>
        /// Receives the battle log id that the server returned for this combat.
        /// </summary>
        public delegate void EndCombatCallback(string battleLogId);

        private const string CommandUrl = "/combat/end_pvp_combat/1";

		public EndPvpCombatCommand(
			bool userQuit,
			string opponentName,
			int score,
			List<DeployedUnitRecord> deployedUnits,
			float buildingsDestroyedPct,
			float peopleKilledPct,
			List<StoragePlunderedRecord> plunderResults,
			ReplayData replayDataForCombat,
			SiteRecoveryData enemySiteRecoveryData,
			EndCombatCallback endCombatCallback)
		{
			commandUrl = CommandUrl;

			// The version is read once and used for both the replay data and the payload, so the
			// two always agree.
			int staticDataVersion = networkManager.GetStaticDataVersion();

			callback = endCombatCallback;

			// The replay object passed in is changed in place before compression, so the caller's
			// instance keeps these stamps.
			replayDataForCombat.GameVersion = Application.version;
			replayDataForCombat.StaticDataVersion = staticDataVersion;

            // The hash comes from whichever static data source is in use: the hash stored with the
            // embedded data, or one computed from the file at the persistent static data path.
            if (networkManager.IsUsingEmbeddedData())
			{
				int embeddedDataVersion = 0;
				string embeddedDataHash = "";
				StaticDataUtil.GetEmbeddedStaticDataVersionAndHash(out embeddedDataVersion, out embeddedDataHash);

				replayDataForCombat.StaticDataFileHash = embeddedDataHash;
			}
			else
			{
				replayDataForCombat.StaticDataFileHash = StaticDataUtil.GetDataFileHash(StaticDataUtil.GetPersistentStaticDataFilePath());
			}

			// Compression happens after all the stamps are set, so the compressed string includes
			// the version and hash fields.
			string compressedReplayData = ReplayDataManager.CompressReplayData(replayDataForCombat);
            string compressedEnemySiteRecoveryData = CompressionUtil.CompressJsonObject(enemySiteRecoveryData);

			// The quit flag is sent as 1 or 0, and the percentages and plunder records are passed
			// through as given.
			payload = new Payload(
				networkManager,
				userQuit ? 1 : 0,
				opponentName,
				score,
				deployedUnits,
				buildingsDestroyedPct,
				peopleKilledPct,
				plunderResults,
				compressedReplayData,
				compressedEnemySiteRecoveryData,
				staticDataVersion);
		}

		protected override void HandleResponse(Response response)
		{
			// The response's battle log id goes straight to the callback, whatever the result
			// code.
			callback(response.BattleLogId);
		}

        public enum Result
		{
			SessionTimedOut = -11,
			Fail = -1,
			Success = 0,
        }

        public class Payload : SessionCommandPayload
        {
            public int Quit;
            public string OpponentUserName;
            public int Score;
            public List<DeployedUnitRecord> DeployedUnits;
            public float BuildingsDestroyedPct;
			public float PeopleKilledPct;
			public List<StoragePlunderedRecord> PlunderResults;
            public string CompressedReplayData;
            public string CompressedEnemySiteRecoveryData;
            public int StaticDataVersion;

            public Payload(
				NetworkManager networkManager,
				int quit,
				string opponentUserName,
				int score,
				List<DeployedUnitRecord> deployedUnits,
				float buildingsDestroyedPct,
				float peopleKilledPct,
				List<StoragePlunderedRecord> plunderResults,
				string compressedReplayData,
				string compressedEnemyRecoveryData,
				int staticDataVersion) : base(networkManager)
			 {
				Quit = quit;
				OpponentUserName = opponentUserName;
				Score = score;
				DeployedUnits = deployedUnits;
				BuildingsDestroyedPct = buildingsDestroyedPct;
				PeopleKilledPct = peopleKilledPct;
				PlunderResults = plunderResults;
				CompressedReplayData = compressedReplayData;
                CompressedEnemySiteRecoveryData = compressedEnemyRecoveryData;

                StaticDataVersion = staticDataVersion;
			 }
        }

        public class Response : CommandResponse
        {
            public string BattleLogId;
        }
    }
}
