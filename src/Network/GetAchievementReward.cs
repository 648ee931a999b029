/*
 * Claims the reward for an achievement entity at a given reward score and reports whether the
 * server accepted it. The payload carries the entity name and the score. HandleResponse gives the
 * optional callback true only for result code 0 and false for any other code.
 */
using System;

namespace Obbenor.Game.Network
{
    public class GetAchievementReward : ServerCommand<GetAchievementReward.Payload, CommandResponse>
    {
        private const string CommandUrl = "/achievement/get_reward/1";

        System.Action<bool> responseCallback;

        public GetAchievementReward(String entityName, int rewardScore, System.Action<bool> responseCallback)
        {
            commandUrl = CommandUrl;

            payload = new Payload(networkManager, entityName, rewardScore);

            this.responseCallback = responseCallback;
        }

        protected override void HandleResponse(CommandResponse response)
        {
            // The null-conditional call lets callers pass a null callback. Example: result 0 gives
            // true, and result -1 gives false.
            responseCallback?.Invoke(response.Result == 0);
        }

        public class Payload : SessionCommandPayload
        {
            public string EntityName;
            public int RewardScore;

            public Payload(NetworkManager networkManager, string entityName, int rewardScore) : base(networkManager)
            {
                EntityName = entityName;
                RewardScore = rewardScore;
            }
        }
    }
}
