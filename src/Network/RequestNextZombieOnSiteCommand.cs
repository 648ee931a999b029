/*
 * Sends a payload that carries only the session to the next-arrival endpoint, then reports through
 * one callback: true with the server's zombie type on a zero result, otherwise false with null,
 * which also covers a null response.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.UI;

namespace Obbenor.Game.Network
{
    /// <summary>
    /// Asks the server which zombie type arrives next on the site.
    /// </summary>
    public class RequestNextZombieOnSiteCommand : ServerCommand<SessionCommandPayload, RequestNextZombieOnSiteCommand.Response>
    {
        private const string CommandUrl = "/siteZombies/nextArrival/1";

        /// <summary>
        /// Invoked without a null check, so the caller must pass a non-null callback.
        /// </summary>
        private System.Action<bool, string> onResponseCallback;

        public RequestNextZombieOnSiteCommand(System.Action<bool, string> callback)
        {
            commandUrl = CommandUrl;

            onResponseCallback = callback;
            payload = new SessionCommandPayload(networkManager);
        }

        static IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(true); } }
        static UserDataModel userData { get { return context.GetInstance<UserDataManager>(true).GetLocalUserData(); } }

        protected override void HandleResponse(Response response)
        {
            // Any non-zero result reports false with a null type.
            if (response != null && response.Result == 0)
            {
                // The type string is passed on exactly as the server sent it.
                onResponseCallback.Invoke(true, response.ZombieType);
            }
            else
            {
                onResponseCallback.Invoke(false, null);
            }
        }

        /// <summary>
        /// ZombieType is read only when Result is zero.
        /// </summary>
        public class Response : CommandResponse
        {
            public string ZombieType;
        }
    }
}
