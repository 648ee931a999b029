/*
 * Tells the server a video ad is starting, sending where it was shown from and whether a combat
 * coupon is used, then passes the returned key to a callback.
 */
using System;

namespace Obbenor.Game.Network
{
    public class StartVideoAdCommand: ServerCommand<StartVideoAdCommand.Payload, StartVideoAdCommand.Response>
    {
        public enum Result
        {
            Fail = -1,
            Success = 0
        }

        const string CommandUrl = "/ad/start/1";
        Action<string, bool> onResponseCallback;
        /// <summary>
        /// This flag comes from the caller and is passed back to the callback unchanged; the server
        /// reply never alters it.
        /// </summary>
        bool errorOnRequest;

        public StartVideoAdCommand(string sourceOfAd, bool usingCombatCoupon, Action<string, bool> callback, bool errorOnRequest)
        {
            this.errorOnRequest = errorOnRequest;
            commandUrl = CommandUrl;
            onResponseCallback = callback;
            payload = new Payload(networkManager, sourceOfAd, usingCombatCoupon);
        }

        protected override void HandleResponse(Response response)
        {
            // With no callback, the reply is dropped.
            if (onResponseCallback == null)
                return;

            // Only a non-null reply with result 0 yields response.Key. A null reply or any other
            // code gives the callback null, so a null key means the request failed or got no
            // answer.
            if (response != null && response.Result == (int)Result.Success)
            {
                onResponseCallback(response.Key, errorOnRequest);
            }
            else
            {
                onResponseCallback(null, errorOnRequest);
            }
        }

        public class Payload: SessionCommandPayload
        {
            public string SourceOfAd;
            public bool CombatCoupon;

            public Payload(NetworkManager networkManager, string sourceOfAd, bool combatCoupon): base(networkManager)
            {
                SourceOfAd = sourceOfAd;
                CombatCoupon = combatCoupon;
            }
        }

        public class Response : CommandResponseWithTime
        {
            public string Key;
        }
    }
}
