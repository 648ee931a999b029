/*
 * Connects game code to an external service through delegates that are assigned from outside. A
 * caller starts a connect or friend-list request with its callbacks, and the request is forwarded
 * to the handler in Connect or GetFriends. That handler later reports back through the matching
 * callback method, which passes the result to the stored caller callback. Status and id queries go
 * through assignable Func fields and fall back to defaults when none is set. Only the latest
 * callbacks per request are kept, so a second request made before the first reply overwrites the
 * first caller's callbacks.
 */
using Obbenor.Game.Core;
using Obbenor.Game.IOC;
using System;
using System.Collections.Generic;
    
namespace Obbenor.Game.Util
{
    public class GameCenterManager
    {
        private Action<string> connectSuccess;
        private Action<string> connectFail;

        private Action<List<string>> getFriendsSuccess;
        private Action<string> getFriendsFail;

        /// <summary>
        /// When Connect or GetFriends is unassigned, the start methods still store the callbacks
        /// but nothing ever invokes them.
        /// </summary>
        public Action Connect;
        public Action GetFriends;
        
        public Func<bool> AuthenticateStatus;
        public Func<string> GameCenterId;

        private const string FoundOldDataDescription = "popup_data_migration";
        /// <summary>
        /// Created without locking on the first read of Instance.
        /// </summary>
        private static GameCenterManager instance;

        /// <summary>
        /// The context and managers are looked up on every access instead of being cached.
        /// </summary>
        private Context context
        {
            get { return MainContext.Instance; }
        }

        private ILoggerHandler logger
        {
            get { return context.GetInstance<ILoggerHandler>(); }
        }

        private GlobalManager globalManager
        {
            get { return GlobalManager.Instance; }
        }

        private LocalizationManager localizationManager
        {
            get { return context.GetInstance<LocalizationManager>(); }
        }

        public static GameCenterManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameCenterManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Either callback may be null, and the matching reply is then ignored.
        /// </summary>
        public void ConnectStart(Action<string> connectSuccessCallback = null, Action<string> connectFailCallback = null)
        {
            connectSuccess = connectSuccessCallback;
            connectFail = connectFailCallback;

            if (Connect != null)
                Connect();
        }
        
        public void ConnectSuccessCallBack(string gameCenterId)
        {
            if (connectSuccess != null)
                connectSuccess(gameCenterId);
        }

        public void ConnectFailCallBack(string errorMessage)
        {
            if (connectFail != null)
                connectFail(errorMessage);
        }

        public void GetFriendList(Action<List<string>> getFriendsSuccessCallback = null, Action<string> getFriendsFailCallback = null)
        {
            getFriendsSuccess = getFriendsSuccessCallback;
            getFriendsFail = getFriendsFailCallback;

            if (GetFriends != null)
                GetFriends();
        }

        public void FriendsListSuccessCallback(List<string> identifiers)
        {
            if (getFriendsSuccess != null)
                getFriendsSuccess(identifiers);
        }

        public void FriendsListFailCallback(string error)
        {
            if (getFriendsFail != null)
                getFriendsFail(error);
        }

        /// <summary>
        /// Returns false when no status delegate is assigned, so an unwired setup reads as not
        /// authenticated.
        /// </summary>
        public bool IsAuthenticate()
        {
            if (AuthenticateStatus != null)
                return AuthenticateStatus();

            return false;
        }

        /// <summary>
        /// Returns an empty string when no id delegate is assigned.
        /// </summary>
        public string GetGameCenterId()
        {
            if (GameCenterId != null)
                return GameCenterId();

            return string.Empty;
        }
    }
}
