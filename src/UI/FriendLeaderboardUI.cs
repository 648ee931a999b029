/*
 * Shows the friends-only ranking through a chain of callbacks. DisplayUI asks GameCenterManager
 * for friend ids. OnFriendListReceived sends a RequestLeaderboardCommand carrying those ids, and
 * OnLeaderboardReceived wraps each entry and adds it to ScrollRect. The requested flag is shared
 * by all steps: it blocks new requests while the chain runs or after it succeeds, and either
 * failure clears it. Initialize must run before DisplayUI, otherwise the command is sent with a
 * null field name.
 */
using System.Collections.Generic;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Network;
using Obbenor.Game.Util;
using UnityEngine;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// The friends tab: the friend list comes from the platform's game service, then the ranking of
    /// those friends is fetched once and kept.
    /// </summary>
    public class FriendLeaderboardUI : MonoBehaviour
    {
        public LeaderboardScrollRect ScrollRect;

        private string fieldName;
        private bool requested;

        private static Context context { get { return MainContext.Instance; } }
        private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(); } }

        public void Initialize(string fieldName)
        {
            this.fieldName = fieldName;
        }

        /// <summary>
        /// A failed step is tried again on the next display.
        /// </summary>
        public void DisplayUI()
        {
            if (requested)
            {
                return;
            }

            // Set before the asynchronous call, so a second display while the request is still
            // waiting sends nothing.
            requested = true;
            GameCenterManager.Instance.GetFriendList(OnFriendListReceived, OnFriendListFailed);
        }

        private void OnFriendListReceived(List<string> friendIds)
        {
            RequestLeaderboardCommand command = new RequestLeaderboardCommand(fieldName, OnLeaderboardReceived, friendIds);
            command.Send();
        }

        private void OnFriendListFailed(string error)
        {
            requested = false;
            logger.LogWarning("Could not get the friend list: " + error);
        }

        private void OnLeaderboardReceived(string fieldName, bool success, List<LeaderboardUserData> ranking)
        {
            if (!success)
            {
                requested = false;
                return;
            }

            List<LeaderboardUserData> friendRanking = new List<LeaderboardUserData>(ranking.Count);
            for (int i = 0; i < ranking.Count; i++)
            {
                // Each entry is wrapped in FriendLeaderboardData and kept in a list of the base
                // type.
                friendRanking.Add(new FriendLeaderboardData(ranking[i]));
            }

            ScrollRect.AddDataList(friendRanking, true);
        }
    }
}
