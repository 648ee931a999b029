/*
 * Asks the server to pick a PvP opponent. The opponent's base is prepared, then passed on with the
 * trophy amounts for a win and for a loss. Only the session payload is sent. On a non-null Success
 * response, HandleResponse decompresses the enemy data without recovery data and removes buildings
 * unknown to static data. It post-processes the data only when no Headquarters-tagged building is
 * left, converts it to the two-wall layout when both wall ends are null, and then calls the
 * callback. A null response or any other code calls the error callback.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Unity;
using System;
using System.Linq;

namespace Obbenor.Game.Network
{
    public class FetchPvPOpponentCommand : ServerCommand<SessionCommandPayload, FetchPvPOpponentCommand.FetchPvPOpponentCommandResponse>
    {
        private const string CommandUrl = "/combat/fetch_pvp_opponent/1";

        public delegate void FetchCallback(UserDataModel opponent, int winTrophy, int loseTrophy);
        private FetchCallback callback;
        public delegate void ErrorCallback();
        private Action errorCallback;

        public enum Result
        {
            InsufficentFunds = -21,
            SessionTimedOut = -11,
            Fail = -1,
            Success = 0,
            NoOpponentAvailable = 1,
        }

        public FetchPvPOpponentCommand(FetchCallback callback, Action errorCallback)
        {
            commandUrl = CommandUrl;
            this.callback = callback;
            this.errorCallback = errorCallback;

            payload = new SessionCommandPayload(networkManager);
        }

        /// <summary>
        /// Resolves static data from the shared context on every read instead of holding a
        /// reference.
        /// </summary>
        static IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(true); } }

        protected override void HandleResponse(FetchPvPOpponentCommandResponse response)
        {
            if (response != null && response.Result == (int)Result.Success)
            {
                // Null is passed for the site recovery data, unlike the player and former-opponent
                // fetches, which pass a second compressed string.
                UserDataModel opponent = UserDataModel.DecompressUserData(response.CompressedEnemyData, null);

                // Remove any unknown entities from the buildings list
                for (int i = 0; i < opponent.Buildings.Count; i++)
                {
                    // The loop steps by index and does i-- after RemoveAt, so the element that
                    // shifts into slot i is checked next. Example: with 5 buildings, removing
                    // index 2 moves the old index 3 to slot 2, and i-- then i++ checks slot 2
                    // again. Count is re-read on each pass, so the loop ends at the shortened
                    // length.
                    StructureUserData buildingUserData = opponent.Buildings[i];
                    var buildingData = staticData.GetFirstDataComponent<StructureData>(buildingUserData.ObjectName);
                    if (buildingData == null)
                    {
                        logger.LogWarning("Removing unknown building from enemy user data: " + buildingUserData.ObjectName);
                        opponent.Buildings.RemoveAt(i--);
                    }
                }

                // If Building list contains Headquarter then it's already processed, so ignore
                if (opponent.Buildings.Find((building) => building.HasTag(StructureTag.Headquarters)) == null)
                {
                    userDataManager.PostProcessUserData(opponent);
                }

                // Both wall ends must be null before migration runs. Data with just one of them
                // set is passed on unchanged.
                if (opponent.SouthWallEnd == null && opponent.WestWallEnd == null)
                {
                    userDataManager.MigrateUserDataToTwoWallSystem(opponent);
                }

                // The trophy amounts come straight from the response and are not adjusted here.
                callback.Invoke(opponent, response.WinTrophy, response.LoseTrophy);
            }
            else
            {
                errorCallback.Invoke();
            }
        }

        public class FetchPvPOpponentCommandResponse : CommandResponse
        {
            public int WinTrophy;
            public int LoseTrophy;
            public String CompressedEnemyData;
        }
    }
}
