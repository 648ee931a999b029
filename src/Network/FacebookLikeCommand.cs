/*
 * Sends the Facebook-like reward request to a fixed endpoint with only session data, and reports
 * the outcome to two optional callbacks. Both callbacks get the event data passed at construction,
 * a success flag and the raw result code, first onResponse and then onResult.
 */
using System;
using Obbenor.Game.Data;

namespace Obbenor.Game.Network
{
    public class FacebookLikeCommand: ServerCommand<FacebookLikeCommand.Payload, FacebookLikeCommand.Response>
    {
        /// <summary>
        /// These are the result codes the server may return. AlreadyLiked is negative, and
        /// HandleResponse treats every value other than zero as failure.
        /// </summary>
        public enum Result
        {
            Success = 0,
            AlreadyLiked = -15,
        }

        const string CommandUrl = "/reward/likeFacebook/1";

        Action<PaidEventData, bool, int> onResponse;
        Action<PaidEventData, bool, int> onResult;
        PaidEventData facebookLikeData;

        public FacebookLikeCommand(PaidEventData facebookLikeData, Action<PaidEventData, bool, int> onResponse, Action<PaidEventData, bool, int> onResult)
        {
            commandUrl = CommandUrl;

            this.facebookLikeData = facebookLikeData;
            this.onResponse = onResponse;
            this.onResult = onResult;
            payload = new Payload(networkManager);
        }

        protected override void HandleResponse(FacebookLikeCommand.Response response)
        {
            // A null response counts as failure with code -1, which is not a member of this Result
            // enum. For example, a reply of -15 gives isSuccess false and result -15.
            bool isSuccess = response == null ? false : response.Result == (int)Result.Success;
            int result = response == null ? -1 : response.Result;

            if (onResponse != null)
                onResponse(facebookLikeData, isSuccess, result);

            if (onResult != null)
                onResult(facebookLikeData, isSuccess, result);
        }

        public class Payload: SessionCommandPayload
        {

            public Payload(NetworkManager networkManager): base(networkManager)
            {
            }
        }

        public class Response : CommandResponse
        {
            public Response() : base()
            {
            }
        }
    }
}
