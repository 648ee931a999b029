/*
 * Requests the base of an opponent from a stored battle, found by battle log id, and hands it back
 * as a decoded user data model. The constructor puts the id in a session payload and keeps the
 * success and error callbacks. On a Success result, HandleResponse decompresses the opponent data
 * and the site recovery data, runs the user data manager's post-processing, and calls the
 * callback. Any other result code calls only the error callback, which gets no details.
 */
using Obbenor.Game.Data;
using System;

namespace Obbenor.Game.Network
{
    public class FetchFormerOpponentDataCommand : ServerCommand<FetchFormerOpponentDataCommand.Payload, FetchFormerOpponentDataCommand.Response>
    {
        private const string CommandUrl = "/user/fetch_former_opponent_data/1";
        /// <summary>
        /// Reuses the delegate type declared by FetchPlayerDataCommand, so both commands give their
        /// callers the same single-model signature.
        /// </summary>
        private FetchPlayerDataCommand.FetchCallback callback;
        private Action errorCallback;

        /// <summary>
        /// Only Success is checked by name, so SessionTimedOut and Fail both end up at the error
        /// callback.
        /// </summary>
        public enum Result
        {
            SessionTimedOut = -11,
            Fail = -1,
            Success = 0
        }

        public FetchFormerOpponentDataCommand(string battleLogId, FetchPlayerDataCommand.FetchCallback callback, Action errorCallback)
        {
            commandUrl = CommandUrl;
            this.callback = callback;
            this.errorCallback = errorCallback;

            payload = new Payload(networkManager, battleLogId);
        }


        protected override void HandleResponse(Response response)
        {
            if (response.Result == (int)Result.Success)
            {
                UserDataModel userData = UserDataModel.DecompressUserData(response.CompressedOpponentData, response.CompressedOpponentSiteRecoveryData);
                // Post-processing runs before the callback, so the callback receives the model
                // only after the manager has processed it.
                userDataManager.PostProcessUserData(userData);
                callback.Invoke(userData);
            }
            else
            {
                errorCallback.Invoke();
            }
        }

        public class Payload : SessionCommandPayload
        {
            public string BattleLogId;

            public Payload(NetworkManager networkManager, string battleLogId) : base(networkManager)
            {
                BattleLogId = battleLogId;
            }
        }

        public class Response : CommandResponse
        {
            public string CompressedOpponentData;
            public string CompressedOpponentSiteRecoveryData;
        }
    }
}
