/*
 * Runs one rewarded-ad show at a time for a given ad type. It tries each provider registered for
 * that type in registration order, then a final entry with no delegate. For each entry it sends a
 * start command to the server. The provider's delegate then plays the ad and must report back
 * through RequestSuccess or RequestFail. An end command carrying the start key decides whether the
 * success or fail callback runs. All of this uses the state of one shared instance.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Network;
using Obbenor.Game.Tutorial;

namespace Obbenor.Game.Util
{
    public class AdEventListener
    {
        /// <summary>
        /// One registered provider: the delegate that plays the ad, the name sent in the start
        /// command, and the key taken from the start reply and reused in the end command.
        /// </summary>
        private class AdAction
        {
            public Delegate TargetDelegate;
            public String Name;

            //서버 전송시 사용
            public String ServerKey;
        }

        /// <summary>
        /// For each ad type, providers in the order they were added; a name may appear more than
        /// once and each copy is tried.
        /// </summary>
        private Dictionary<AdEventType, List<AdAction>> advertisingEvent =
            new Dictionary<AdEventType, List<AdAction>>();

        private static Obbenor.Game.Util.AdEventListener instance;

        private AdEventType adEventType;
        /// <summary>
        /// Position in the current show's order, where Current is the entry whose request or ad is
        /// in progress; null once the show has ended.
        /// </summary>
        private IEnumerator<AdAction> enumActionOrder;

        private Action<string, bool> adShowSuccess;
        private Action adShowFail;

        private const string noneAd = "None";

        public bool IsAdPlaying;

        private static IOC.Context context => IOC.MainContext.Instance;
        private ILoggerHandler logger => context.GetInstance<ILoggerHandler>(true);
        private TutorialManager tutorialManager => context.GetInstance<TutorialManager>(true);
        protected static GlobalManager globalManager => GlobalManager.Instance;

        /// <summary>
        /// Created on first access and shared by all callers, so a new ShowAdvertising replaces the
        /// callbacks and order of a show still running.
        /// </summary>
        public static Util.AdEventListener Instance
        {
            get
            {
                if (instance == null)
                    instance = new Util.AdEventListener();
                return instance;
            }
        }

        /// <summary>
        /// Appends without checking for an existing entry with the same name.
        /// </summary>
        public void AddAdEvent(AdEventType adEventType, String name, Action eventAction)
        {
            List<AdAction> adEvent = null;
            if (!advertisingEvent.TryGetValue(adEventType, out adEvent))
            {
                adEvent = new List<AdAction>();
                advertisingEvent.Add(adEventType, adEvent);
            }

            AdAction action = new AdAction() {TargetDelegate = eventAction, Name = name, ServerKey = null};
            adEvent.Add(action);
        }

        /// <summary>
        /// Removes only the first entry with a matching name. A show already running keeps the
        /// order it started with.
        /// </summary>
        public void RemoveAdEvent(AdEventType adEventType, String name)
        {
            List<AdAction> adEvent = new List<AdAction>();
            if (!advertisingEvent.TryGetValue(adEventType, out adEvent))
                return;

            for (int i = 0; i < adEvent.Count; i++)
            {
                if (adEvent[i].Name == name)
                {
                    adEvent.RemoveAt(i);
                    break;
                }
            }
        }

        public void ShowAdvertising(AdEventType type, Action<String, bool> successAction = null,
            Action failAction = null)
        {
            // While a tutorial is active it returns without showing the indicator or calling
            // either callback.
            if (tutorialManager.IsTutorialActive())
            {
                return;
            }

            IsAdPlaying = false;
            adEventType = type;
            adShowSuccess = successAction;
            adShowFail = failAction;

            // The indicator stays up until the order runs out, a start reply has no key, or the
            // end reply arrives.
            globalManager.GetLoadingIndicator().Show();

            SetActionOrder();

            NextAdvertisingShow();
        }

        private void SetActionOrder()
        {
            List<AdAction> adEvent = null;
            if (!advertisingEvent.TryGetValue(adEventType, out adEvent))
                adEvent = new List<AdAction>();

            if (adEvent.Count == 0)
                logger.LogWarning("There is no advertising list.");

            // This entry has no delegate and is tried last, so the server is still contacted when
            // every provider fails. It goes on a copy of this show's order: kept in the provider
            // list, it would come before a provider registered again later.
            AdAction noneAdAction = new AdAction() {TargetDelegate = null, Name = noneAd};
            adEvent = new List<AdAction>(adEvent) {noneAdAction};

            enumActionOrder = adEvent.GetEnumerator();
        }

        private bool IsTarget(String delegateFullName, String targetName)
        {
            if (String.IsNullOrEmpty(targetName))
                return false;

            return delegateFullName.Contains(targetName);
        }

        private void NextAdvertisingShow()
        {
            // Each call moves on by one entry. With A and B registered, the first call starts A;
            // if A's delegate calls RequestFail, the next call starts B, then the no-delegate
            // entry, and after that the else branch reports failure.
            if (enumActionOrder != null && enumActionOrder.MoveNext())
            {
                AdAction action = enumActionOrder.Current;
                bool isNoneAd = action.Name == noneAd;
                //try to load the nextAd
                StartVideoAdCommand request =
                    new StartVideoAdCommand(action.Name, false, OnStartAdCallback, isNoneAd);
                request.Send();
            }
            else
            {
                globalManager.GetLoadingIndicator().Hide();

                InitializeAdvertisementData();

                if (adShowFail != null)
                    adShowFail();
            }
        }

        private void OnStartAdCallback(String key, bool errorOnRequest)
        {
            // A missing key ends the whole show as failed, without trying the remaining providers.
            if (String.IsNullOrEmpty(key))
            {
                InitializeAdvertisementData();

                if (adShowFail != null)
                    adShowFail();

                globalManager.GetLoadingIndicator().Hide();
                return;
            }

            AdAction action = enumActionOrder.Current;
            action.ServerKey = key;

            // The show continues only when RequestSuccess or RequestFail is called after the
            // delegate runs.
            if (!errorOnRequest && action.TargetDelegate != null)
            {
                action.TargetDelegate.DynamicInvoke();
            }
            else
            {
                // A request error or the no-delegate entry skips playback and sends the end
                // command with the failure flag, so an error on a real provider ends the show
                // instead of moving to the next one.
                RequestSuccess(null, 0, true);
            }
        }

        /// <summary>
        /// Gives up on the current provider and starts the next entry in the order.
        /// </summary>
        public void RequestFail()
        {
            NextAdvertisingShow();
        }

        public void RequestSuccess(String itemName, int amount, bool requestFail = false)
        {
            // Needs a show in progress, because the server key is read from the current entry.
            AdAction action = enumActionOrder.Current;

            EndVideoAdCommand request = new EndVideoAdCommand(action.ServerKey, OnEndAdCallback, requestFail);
            request.Send();
            // The order is cleared as soon as the end command is sent, so only the end reply now
            // decides which callback runs.
            InitializeAdvertisementData();
        }

        private void OnEndAdCallback(Boolean result, String reward, Boolean getRewardWithoutAd)
        {
            // The server's reward string and flag are passed to the success callback unchanged.
            globalManager.GetLoadingIndicator().Hide();

            if (!result)
            {
                //error
                if (adShowFail != null)
                    adShowFail();
            }
            else
            {
                if (adShowSuccess != null)
                    adShowSuccess(reward, getRewardWithoutAd);
            }
        }

        private void InitializeAdvertisementData()
        {
            enumActionOrder = null;
        }
    }
}
