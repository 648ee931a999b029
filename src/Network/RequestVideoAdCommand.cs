/*
 * Asks the server to create a video ad offer and reports its reward type and index. On a non-null
 * response, HandleResponse passes true, the AdType integer cast to AdRewardType, and the
 * RewardIndex to the callback. A null response makes no call at all, and the result code is not
 * checked.
 */
using Obbenor.Game.Data;
using System;

namespace Obbenor.Game.Network
{
    public class RequestVideoAdCommand : ServerCommand<RequestVideoAdCommand.Payload, RequestVideoAdCommand.Response>
    {
        private const string CommandUrl = "/ad/create/1";

        public enum Result
        {
            Fail = -1,
            Success = 0
        }

        private Action<bool, AdRewardType, int> onResponseCallback;

        public RequestVideoAdCommand(Action<bool, AdRewardType, int> callback)
        {
            commandUrl = CommandUrl;

            onResponseCallback = callback;
            payload = new Payload(networkManager);
        }

        protected override void HandleResponse(Response response)
        {
            if (response != null)
            {
                // An enum cast in C# does not validate, so an AdType with no matching AdRewardType
                // member still reaches the callback as its raw number.
                onResponseCallback.Invoke(true, (AdRewardType)response.AdType, response.RewardIndex);
            }
        }

        public class Payload : SessionCommandPayload
        {
            public Payload(NetworkManager networkManager) : base(networkManager) { }
        }

        public class Response : CommandResponseWithTime
        {
            public int AdType;
            public int RewardIndex;
        }
    }
}
