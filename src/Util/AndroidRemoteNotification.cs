/*
 * Registers the device for remote notifications through a Java plugin and sends the resulting
 * token to the server. InitializeAction stores the manager, loads the plugin class and initializes
 * it with a proxy whose OnGotToken calls OnRegistered. SendTokenAction asks the plugin for a
 * token, but only once the tutorial is completed. OnRegistered stores a token that differs from
 * the current one on the local user data and sends it with a command, at most once per instance.
 */
using UnityEngine;
using Obbenor.Game.IOC;
using Obbenor.Game.Tutorial;
using Obbenor.Game.Data;
using Obbenor.Game.Core;
using Obbenor.Game.Network;

namespace Obbenor.Game.Util
{
    public class AndroidRemoteNotification : RemoteNotificationManager.IRemoteNotification
    {
        private RemoteNotificationManager remoteNotificationManager;
        private static Context context
        {
            get { return MainContext.Instance; }
        }

        private ILoggerHandler logger
        {
            get { return context.GetInstance<ILoggerHandler>(); }
        }

        private TutorialManager tutorialManager
        {
            get { return context.GetInstance<TutorialManager>(); }
        }

        private UserDataModel userData
        {
            get { return context.GetInstance<UserDataManager>().GetLocalUserData(); }
        }

        /// <summary>
        /// Must run before SendTokenAction, which does nothing while gcmPlugin is null.
        /// </summary>
        public void InitializeAction(RemoteNotificationManager remoteNotificationManager)
        {
            this.remoteNotificationManager = remoteNotificationManager;
            Debug.Log("Let Do Intialize Remote Notification");
            gcmPlugin = new AndroidJavaClass("com.obbenor.gcmplugin.GcmManager");
            if(gcmPlugin != null)
            {
                Debug.Log("Let Do Intialize Remote Notification2222");
                AndroidPluginCallback androidPluginCallback = new AndroidPluginCallback();
                androidPluginCallback.OnRegisteredCallback = new OnRegisteredCallback(OnRegistered);
                gcmPlugin.CallStatic("Initialize", SenderId, androidPluginCallback);
            }
        }

        public void SendTokenAction()
        {
            Debug.Log("Let Do SendTokenAction Remote Notification");
            if (gcmPlugin != null && tutorialManager.HasTutorialBeenCompleted())
            {
                Debug.Log("Let Do SendTokenAction Remote Notification222");
                gcmPlugin.CallStatic("GetToken");
            }
        }

        /// <summary>
        /// sentToken limits sending to once per instance, even if a later token differs; a token
        /// equal to the current one is never sent.
        /// </summary>
        private bool sentToken = false;
        public void OnRegistered(string registerId)
        {
            Debug.Log("Let Do OnRegistered Remote Notification " + registerId);
            var newToken = registerId;

            if (!remoteNotificationManager.CheckEqualToken(newToken) && !sentToken)
            {
                
                // The token is stored on the local user data before the command is sent, and the
                // command's outcome is not checked here.
                userData.DeviceToken = newToken;
                sentToken = true;
                Debug.Log("Let Do OnRegistered Remote Notification2222");
                var command = new SetRemoteNotificationTokenCommand(newToken);
                command.Send();
            }
        }

        private const string SenderId = "YOUR_GCM_SENDER_ID";
        private AndroidJavaClass gcmPlugin;
        public delegate void OnRegisteredCallback(string registerId);

        /// <summary>
        /// Java proxy for the plugin's callback interface. The Java side calls OnGotToken by name,
        /// so that method name must match.
        /// </summary>
        private class AndroidPluginCallback : AndroidJavaProxy
        {
            public OnRegisteredCallback OnRegisteredCallback;
            public AndroidPluginCallback() : base("com.obbenor.gcmplugin.PluginCallback")
            {
            }

            public void OnGotToken(string registerId)
            {
                Debug.Log("OnGotToken OnGotToken");
                if(OnRegisteredCallback != null)
                {
                    OnRegisteredCallback(registerId);
                }
            }
        }
    }
}
