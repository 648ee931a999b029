/*
 * Downloads a battle replay by battle log id and decompresses it. It then post-processes both the
 * attacker's and the defender's user data and passes the replay to the callback. There is no
 * result-code branch and no error callback: HandleResponse runs the same steps for every response
 * it receives.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using System;

namespace Obbenor.Game.Network
{
    public class FetchReplayDataCommand : ServerCommand<FetchReplayDataCommand.Payload, FetchReplayDataCommand.Response>
    {
        private const string CommandUrl = "/combat/fetch_replay_data/1";

        public delegate void FetchCallback(ReplayData replayData);
        private FetchCallback callback;

        public FetchReplayDataCommand(string battleLogId, FetchCallback callback)
        {
            commandUrl = CommandUrl;
            this.callback = callback;

            payload = new Payload(networkManager, battleLogId);
        }

        protected override void HandleResponse(Response response)
        {
            // Decompression must produce non-null AttackerData and DefenderData, because both are
            // passed to post-processing right away.
            ReplayData replayData = ReplayDataManager.DecompressReplayData(response.CompressedReplayData);
            userDataManager.PostProcessUserData(replayData.AttackerData);
            userDataManager.PostProcessUserData(replayData.DefenderData);
            // The callback is called directly, not with ?.Invoke, so a callback is needed whenever
            // this handler runs.
            callback(replayData);
        }

        public class Payload : SessionCommandPayload
        {
            public string BattleLogId;

            public Payload(NetworkManager networkManager, String battleLogId) : base(networkManager)
            {
                BattleLogId = battleLogId;
            }
        }

        public class Response : CommandResponse
        {
            public string StaticDataVersion;
            public string CompressedReplayData;
        }
    }
}
