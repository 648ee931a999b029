/*
 * Sets up remote push notifications once bootstrap completes. Initialize only subscribes to the
 * bootstrap event; InitializeAfterBootstrap then creates the platform implementation, adds its two
 * callbacks to multicast delegates, runs initialization with this manager, and sends the token.
 * SendToken can be called again, as it is when the tutorial ends, and does nothing if no callback
 * is registered. CheckEqualToken lets an implementation compare a device token with the one saved
 * in local user data.
 */
using System;
using UnityEngine;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;
using Obbenor.Game.Data;

namespace Obbenor.Game.Util
{
    /**
	 * Remote Notification Manager
	 */
    public class RemoteNotificationManager : UnitySingleton
    {
        private IRemoteNotification remoteNotification;
        
        /// <summary>
        /// Multicast delegates; every implementation added with += is invoked on each call.
        /// </summary>
        private Action<RemoteNotificationManager> initializeAction;

        private Action sendTokenAction;

        private static Context context { get { return UnityContext.Instance; } }
        private UserDataModel userData { get { return context.GetInstance<UserDataManager>().GetLocalUserData(); } }
        private BootstrapManager bootstrapManager { get { return context.GetInstance<BootstrapManager>(); } }
        
        public void Initialize()
        {
            bootstrapManager.OnBootstrapComplete += InitializeAfterBootstrap;
        }

        public void InitializeAfterBootstrap()
        {
            remoteNotification = CreateRemoteNotification();

            if (remoteNotification != null)
            {
                initializeAction += remoteNotification.InitializeAction;
                sendTokenAction += remoteNotification.SendTokenAction;
            }

            if (initializeAction != null)
            {
                // The implementation receives this manager, for example to call CheckEqualToken or
                // SendToken.
                initializeAction(this);
            }

            SendToken();
        }

        public void SendToken()
        {
            if (sendTokenAction != null)
            {
                sendTokenAction();
            }
        }
        
        public void OnTutorialComplete()
        {
            SendToken();
        }

        /// <summary>
        /// Check device token is matched with saved device token
        /// </summary>
        /// <param name="currentToken">Current device token.</param>
        public bool CheckEqualToken(string currentToken)
        {
            // A missing or empty saved token counts as no match.
            if (string.IsNullOrEmpty(userData.DeviceToken))
            {
                return false;
            }

            // string.Equals is ordinal and case-sensitive.
            return currentToken.Equals(userData.DeviceToken);
        }

        public IRemoteNotification CreateRemoteNotification()
        {
            // Always builds the Android implementation, whatever the platform.
            return new AndroidRemoteNotification();
        }

        public interface IRemoteNotification
        {
            void InitializeAction(RemoteNotificationManager remoteNotificationManager);
            void SendTokenAction();
        }
    }
}
