/*
 * Keeps the server session from expiring by sending one keep-alive command after half the session
 * lifetime, run as a coroutine on the shared TaskManager.
 */
using System.Collections;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using UnityEngine;
using Context = Obbenor.Game.IOC.Context;

namespace Obbenor.Game.Network
{
    public class KeepConnectionAlive
    {
        /// <summary>
        /// The server's session lifetime; the ping is sent after half of it.
        /// </summary>
        public const float HeartbeatTimeSec = 120f; // サーバー側のセッション有効時間

        protected static Context context => MainContext.Instance;
        protected static TaskManager taskManager => context.GetInstance<TaskManager>(true);
        /// <summary>
        /// Handle to the pending wait, kept so that a restart can stop it; at most one wait started
        /// here is pending at a time.
        /// </summary>
        static Coroutine runningKeepAliveCoroutine = null;

        public static void StartKeepAliveSequence()
        {
            // Stopping the earlier coroutine first means repeated calls push the ping back instead
            // of stacking several pings.
            if (runningKeepAliveCoroutine != null) {
                taskManager.StopCoroutine(runningKeepAliveCoroutine);
            }
            runningKeepAliveCoroutine = taskManager.StartCoroutine(WaitAndPingServer());
        }

        /// <summary>
        /// Waits 120 / 2 = 60 seconds, then sends a single ping and ends; nothing here schedules
        /// another ping.
        /// </summary>
        public static IEnumerator WaitAndPingServer()
        {
            yield return new WaitForSeconds(HeartbeatTimeSec / 2f);
            var command = new KeepConnectionAliveCommand();
            command.Send();
        }
    }
}
