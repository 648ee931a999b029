/*
 * Schedules and cancels local notifications by calling static methods on a Java plugin class
 * through Unity's Android bridge. Each call creates a new AndroidJavaClass handle. The public
 * SendNotification always turns on sound, vibration and lights and passes an empty big icon.
 */
using UnityEngine;

namespace Obbenor.Game.Util
{
    public class AndroidNotification
    {

        private const string NotificationActivityName = "com.obbenor.notificationPlugins.UnityNotificationManager";
        private const string UnityActivityName = "com.unity3d.player.UnityPlayerActivity";

        public AndroidNotification()
        {

        }

        public void SendNotification(int id, string title, string message, int delay)
        {
            // The argument order differs from the private overload: delay comes before title.
            SendNotification(id, delay, title, message, true, true, true, "");
        }

        private void SendNotification(int id, int delay, string title, string message, bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "")
        {
            AndroidJavaClass notificationPlugin = new AndroidJavaClass(NotificationActivityName);

            if (notificationPlugin != null)
            {
                // The arguments are positional and must match the plugin's SetNotification
                // signature; the message fills two of the slots.
                notificationPlugin.CallStatic(
                    "SetNotification"
                    , id
                    , delay
                    , title
                    , message
                    , message
                    , sound
                    , vibrate
                    , lights
                    , bigIcon
                    , "app_icon"
                    , UnityActivityName
                );
            }
        }

        public void CancelNotification(int id)
        {
            AndroidJavaClass notificationPlugin = new AndroidJavaClass(NotificationActivityName);
            if (notificationPlugin != null)
            {
                // Uses the same id that was passed when the notification was scheduled.
                notificationPlugin.CallStatic("CancelNotification", id);
            }
        }

        public void CancelAllNotifications()
        {
            AndroidJavaClass notificationPlugin = new AndroidJavaClass(NotificationActivityName);

            if (notificationPlugin != null)
            {
                notificationPlugin.CallStatic("CancelAll");
            }
        }
    }
}
