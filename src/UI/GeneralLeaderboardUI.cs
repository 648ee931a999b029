using System.Collections.Generic;
using Obbenor.Game.Data;
using Obbenor.Game.Network;
using UnityEngine;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// One leaderboard tab: the ranking of its field is fetched on the first display and kept.
    /// </summary>
    public class GeneralLeaderboardUI : MonoBehaviour
    {
        public LeaderboardScrollRect ScrollRect;

        private string fieldName;
        private bool requested;

        public void Initialize(string fieldName)
        {
            this.fieldName = fieldName;
        }

        /// <summary>
        /// A failed fetch is tried again on the next display.
        /// </summary>
        public void DisplayUI()
        {
            if (requested)
            {
                return;
            }

            requested = true;
            RequestLeaderboardCommand command = new RequestLeaderboardCommand(fieldName, OnLeaderboardReceived);
            command.Send();
        }

        private void OnLeaderboardReceived(string fieldName, bool success, List<LeaderboardUserData> ranking)
        {
            if (!success)
            {
                requested = false;
                return;
            }

            ScrollRect.AddDataList(ranking, true);
        }
    }
}
