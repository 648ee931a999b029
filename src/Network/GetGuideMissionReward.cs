/*
 * Claims the reward for a guide mission by its numeric id. The id is stored on the command as well
 * as in the payload, so HandleResponse can pass it back to the optional callback with a success
 * flag.
 */
using System;

namespace Obbenor.Game.Network
{
    public class GetGuideMissionReward : ServerCommand<GetGuideMissionReward.Payload, CommandResponse>
    {
        private const string CommandUrl = "/guide_mission/get_mission_reward/1";

        System.Action<int, bool> responseCallback;
        private int id;

        public GetGuideMissionReward(int id, System.Action<int, bool> responseCallback)
        {
            commandUrl = CommandUrl;

            this.id = id;
            payload = new Payload(networkManager, id);

            this.responseCallback = responseCallback;
        }

        protected override void HandleResponse(CommandResponse response)
        {
            // Example: for id 7, result 0 calls callback(7, true), and result -1 calls callback(7,
            // false). A null callback is skipped.
            responseCallback?.Invoke(id, response.Result == 0);
        }

        public class Payload : SessionCommandPayload
        {
            public int Id;

            public Payload(NetworkManager networkManager, int id) : base(networkManager)
            {
                Id = id;
            }
        }
    }
}
