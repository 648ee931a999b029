/*
 * Implements RemoteNotificationManager.IRemoteNotification; the constructor, InitializeAction and
 * SendTokenAction have empty bodies. The private properties fetch the logger, tutorial manager,
 * task manager and local user data from MainContext.Instance on each read rather than storing
 * them.
 */
using UnityEngine;
using Obbenor.Game.IOC;
using Obbenor.Game.Tutorial;
using Obbenor.Game.Core;
using Obbenor.Game.Data;

namespace Obbenor.Game.Util
{
    public class IOSRemoteNotification : RemoteNotificationManager.IRemoteNotification
    {
        #region UnityContext
        private static Context context
        {
            get
            {
                return MainContext.Instance;
            }
        }

        private ILoggerHandler logger
        {
            get
            {
                return context.GetInstance<ILoggerHandler>(true);
            }
        }

        private TutorialManager tutorialManager
        {
            get
            {
                return context.GetInstance<TutorialManager>(true);
            }
        }

        private TaskManager taskManager
        {
            get
            {
                return context.GetInstance<TaskManager>(true);
            }
        }


        /// <summary>
        /// Goes through UserDataManager, so each read returns whatever GetLocalUserData gives at
        /// that moment.
        /// </summary>
        private UserDataModel userData
        {
            get
            {
                return context.GetInstance<UserDataManager>(true).GetLocalUserData();
            }
        }
        #endregion

        public IOSRemoteNotification()
        {
        }

        public void InitializeAction(RemoteNotificationManager remoteNotificationManager)
        {
        }

        public void SendTokenAction()
        {
        }
    }
}
