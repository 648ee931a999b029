/*
 * Looks up another player by name and returns their base as a user data model. The constructor
 * puts the name in a session payload. On Success, HandleResponse decompresses the player data and
 * site recovery data, post-processes them and calls the FetchCallback. Any other code calls the
 * error callback, including CouldNotFind.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.UI;
using System;

namespace Obbenor.Game.Network
{
    public class FetchPlayerDataCommand : ServerCommand<FetchPlayerDataCommand.Payload, FetchPlayerDataCommand.Response>
    {
        private const string CommandUrl = "/user/player_info/1";

        /// <summary>
        /// The success signature here is also used by FetchFormerOpponentDataCommand, so changing
        /// it affects both commands.
        /// </summary>
        public delegate void FetchCallback(UserDataModel otherPlayerData);
        private FetchCallback callback;
        private Action errorCallback;

        public enum Result
        {
            SessionTimedOut = -11,
            Fail = -1,
            Success = 0,
            CouldNotFind = 1
        }

        public FetchPlayerDataCommand(string otherPlayerName, FetchCallback callback, Action errorCallback)
        {
            commandUrl = CommandUrl;
            this.callback = callback;
            this.errorCallback = errorCallback;

            payload = new Payload(networkManager, otherPlayerName);
        }

        protected override void HandleResponse(Response response)
        {
            // CouldNotFind (1), Fail (-1) and SessionTimedOut (-11) all take the else branch, so
            // the caller cannot tell which one happened.
            if (response.Result == (int)Result.Success)
            {
                UserDataModel userData = UserDataModel.DecompressUserData(response.CompressedPlayerData, response.CompressedSiteRecoveryData);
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
            public string PlayerName;

            public Payload(NetworkManager networkManager, string playerName) : base(networkManager)
            {
                PlayerName = playerName;
            }
        }

        public class Response : CommandResponse
        {
            public string CompressedPlayerData;
            public string CompressedSiteRecoveryData;
        }
    }
}
