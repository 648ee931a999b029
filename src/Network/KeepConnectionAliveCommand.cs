/*
 * Pings the server to keep the session alive and acts on the reply. HandleResponse passes the
 * server time to the optional callback. It starts another keep-alive round only if the user has
 * not been idle past the inactivity threshold. When the server flags maintenance, it opens the
 * maintenance notice with the response's Time value.
 */
using System;
using Obbenor.Game.Unity;
using Obbenor.Game.Core;

namespace Obbenor.Game.Network
{
    public class KeepConnectionAliveCommand : ServerCommand<SessionCommandPayload, KeepConnectionAliveCommand.Response>
    {
        private const string CommandUrl = "/common/keep_connection_alive/1";

        private Action<DateTime> onGetServerTimeCallback;

        public KeepConnectionAliveCommand(Action<DateTime> onGetServerTime = null)
        {
            commandUrl = CommandUrl;
            payload = new SessionCommandPayload(networkManager);
            this.onGetServerTimeCallback = onGetServerTime;
        }

        IMaintenanceHandler maintenanceHandler { get { return context.GetInstance<IMaintenanceHandler>(true); } }

        protected override void HandleResponse(Response response)
        {
            // The time callback is skipped when none was given or the response is null.
            if (onGetServerTimeCallback != null && response != null)
            {
                onGetServerTimeCallback(response.ServerTime);
            }

            // This check runs even for a null response. When the player has been idle too long,
            // the call is skipped, so this reply does not start another keep-alive round.
            if (!LastClickTime.InactivityExceededThreshold())
            {
                KeepConnectionAlive.StartKeepAliveSequence();
            }

            if (response != null && response.Maintenance)
            {
                maintenanceHandler.MaintenanceNoticePopup(response.Time);
            }
        }

        public class Response : CommandResponse
        {
            public bool Maintenance;
            public string StartTime;
            public string EndTime;
            public int Time;
            public DateTime ServerTime;
        }
    }
}
