/*
 * Requests a revenge attack against the opponent from a battle log, sending the log id. On
 * success, it unpacks the opponent's compressed user data and passes it, with the trophy amounts
 * for winning and losing, to a callback of the same type the PvP opponent fetch uses. Any other
 * result code goes to the error callback.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Util;

namespace Obbenor.Game.Network
{
    public class CommitRevengeCommand : ServerCommand<CommitRevengeCommand.CommitRevengeCommandPayload, CommitRevengeCommand.CommitRevengeCommandResponse>
    {
		private const string CommandUrl = "/combat/commit_revenge/1";

		private FetchPvPOpponentCommand.FetchCallback callback;
		private System.Action errorCallback;

		public CommitRevengeCommand(string battleLogId, FetchPvPOpponentCommand.FetchCallback callback, System.Action errorCallback)
		{
			commandUrl = CommandUrl;
			this.callback = callback;
			this.errorCallback = errorCallback;
			payload = new CommitRevengeCommandPayload(networkManager, battleLogId);
		}

		protected override void HandleResponse(CommitRevengeCommandResponse response)
		{
			if (response.Result == (int)Result.Success)
			{
				// The enemy data is decompressed and then post-processed by the user data manager
				// before the callback sees it.
				UserDataModel enemyUserData = UserDataModel.DecompressUserData(response.CompressedEnemyData, null);
				userDataManager.PostProcessUserData(enemyUserData);
				callback(enemyUserData, response.WinTrophy, response.LoseTrophy);
			}
			else
			{
				// Every non-zero code ends up here, including -11 for a timed-out session and 1
				// for no opponent, so the caller learns only that it failed, not which code came
				// back.
				errorCallback();
			}
		}

		public enum Result
		{
			SessionTimedOut = -11,
			Fail = -1,
			Success = 0,
			NoOpponentAvailable = 1
		}

        public class CommitRevengeCommandPayload : SessionCommandPayload
        {
            public string BattleLogId;

            public CommitRevengeCommandPayload(
                NetworkManager networkManager,
                string battleLogId)
                : base(networkManager)
            {
                BattleLogId = battleLogId;
            }
        }
		
        public class CommitRevengeCommandResponse : CommandResponse
        {
			public int WinTrophy;
			public int LoseTrophy;
            public string CompressedEnemyData;
        }
    }
}
