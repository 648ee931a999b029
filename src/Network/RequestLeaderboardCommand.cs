/*
 * Fetches the leaderboard ranking for one named field and can send a list of friend ids with it.
 * The field name is kept on the command and passed back to the callback with a success flag and
 * the ranking list. A non-null Success gives true and response.Ranking. A null response or any
 * other code gives false and null.
 */
using System.Collections.Generic;
using System;
using Obbenor.Game.Data;

namespace Obbenor.Game.Network
{
    public class RequestLeaderboardCommand : ServerCommand<SessionCommandPayload, RequestLeaderboardCommand.Response>
    {
        private const string CommandUrl = "/combat/request_leader_board/1";

        /// <summary>
        /// Fail is 1 and SessionTimedOut is 2 here, not the negative values other commands use, so
        /// only 0 counts as success.
        /// </summary>
        public enum Result
        {
            Success = 0,
            Fail = 1,
            SessionTimedOut = 2
        }

        private string requestedFieldName;
        private Action<string, bool, List<LeaderboardUserData>> onResponseCallback;

        public RequestLeaderboardCommand(string leaderboardFieldName, Action<string, bool, List<LeaderboardUserData>> callback, List<string> friendsIds = null)
        {
            commandUrl = CommandUrl;

            requestedFieldName = leaderboardFieldName;
            onResponseCallback = callback;
            // friendsIds defaults to null and is stored in Friends unchanged.
            payload = new Payload(networkManager, requestedFieldName, friendsIds);
        }

        protected override void HandleResponse(Response response)
        {
            if (response != null && response.Result == (int)Result.Success)
            {
                onResponseCallback.Invoke(requestedFieldName, true, response.Ranking);
            }
            else
            {
                onResponseCallback.Invoke(requestedFieldName, false, null);
            }
        }

        public class Payload : SessionCommandPayload
        {
            public string FieldName;
            public List<string> Friends;

            public Payload(NetworkManager networkManager, string fieldName, List<string> friends) : base(networkManager)
            {
                FieldName = fieldName;
                Friends = friends;
            }
        }

        public class Response : CommandResponse
        {
            public List<LeaderboardUserData> Ranking;
        }
    }
}
