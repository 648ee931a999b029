/*
 * Tracks rewarded video ads for the local user. It looks up per-headquarters ad settings from
 * static data, counts how many ads of each reward type were watched today, and grants the matching
 * reward. Initialize hooks OnUpdate into the task manager's update, which clears every count once
 * UTC midnight passes. A request goes out through RequestVideoAdCommand and, on success, stamps
 * LastUpdatedTime; each Receive method then bumps that type's count, clears ForceSuggestionCount
 * and raises OnReceivedReward. The suggestion counter, LastUpdatedTime and the interval settings
 * together decide the time GetNextTruckArrivalTime returns, while AvailableAdvertisement decides
 * whether any reward type can still be offered.
 */
namespace Obbenor.Game.Core
{
    using Obbenor.Game.Util;
    using System;
    using UnityEngine;
    using Obbenor.Game.Data;
    using Obbenor.Game.Network;
    using Obbenor.Game.Unity;
    using Obbenor.Game.IOC;

    public class AdvertisementManager : ISingleton
    {
        /// <summary>
        /// Key passed to the static data model to find the AdvertisementData component holding
        /// every headquarters' ad settings.
        /// </summary>
        const string AdvertisementListDataName = "AdvertisementData";

        private static Context context => MainContext.Instance;

        private IStaticDataModel staticData => context.GetInstance<IStaticDataModel>();
        private ILoggerHandler logger => context.GetInstance<ILoggerHandler>();
        private CurrencyManager currencyManager => context.GetInstance<CurrencyManager>();
        private UserRefugeeManager userRefugeeManager => context.GetInstance<UserRefugeeManager>();
        private AudioManager audioManager => context.GetInstance<AudioManager>();
        private LockManager lockManager => context.GetInstance<LockManager>();
        /// <summary>
        /// Each of these properties resolves through the context on every access, so userData
        /// always returns whatever local user data the UserDataManager currently holds.
        /// </summary>
        private UserDataModel userData => context.GetInstance<UserDataManager>().GetLocalUserData();
        private UserDataManager userDataManager => context.GetInstance<UserDataManager>();
        /// <summary>
        /// Raised by every Receive method except ReceiveCombatReward, after that type's count and
        /// user data have already been updated, so listeners see the new state.
        /// </summary>
        public Action<AdRewardType> OnReceivedReward;

        /// <summary>
        /// Time left until the next UTC midnight as of the last update; OnUpdate compares against
        /// it to detect the day rolling over.
        /// </summary>
        TimeSpan previousLeftDay;

        public void Initialize()
        {
            // Starting at the full 24 hours means the first update can never look like a rollover,
            // since the computed remainder is at most 24 hours.
            previousLeftDay = TimeSpan.FromHours(24);
            context.GetInstance<TaskManager>().OnUpdate += OnUpdate;
            context.GetInstance<BootstrapManager>().NotifyBootstrapStepComplete();
        }

        /// <summary>
        /// Called on every task manager update; resets the daily counts exactly once per UTC day.
        /// </summary>
        private void OnUpdate(Data.UserDataModel userDataModel)
        {
            // The remainder shrinks through the day and jumps back up at midnight. For example, at
            // 23:59:59 UTC it is 1 second, and at 00:00:01 it is 23:59:59.
            TimeSpan LeftTime = TimeSpan.FromHours(24) - TimeZoneInfo.ConvertTimeToUtc(GlobalManager.Instance.GetTime()).TimeOfDay;

            // Only that midnight jump makes the new value larger than the previous one, so this
            // fires once per day.
            if (LeftTime > previousLeftDay)
            {
                ResetAdvertisementCount();
            }

            previousLeftDay = LeftTime;

        }

        public AdvertisementData GetAdvertisementData()
        {
            return staticData.GetFirstDataComponent<AdvertisementData>(AdvertisementListDataName, true);
        }

        public AdvertisementElement GetAdvertisementElementData()
        {
            AdvertisementData advertisementListData = GetAdvertisementData();
            return GetAdvertisementElementData(advertisementListData);
        }

        /// <summary>
        /// Picks the settings row whose HeadQuarterName matches the object name of the user's
        /// building tagged as Headquarters. Ad settings therefore follow the current headquarters.
        /// A null result is logged and passed back to the caller.
        /// </summary>
        public AdvertisementElement GetAdvertisementElementData(AdvertisementData listData)
        {
            StructureUserData hqUserData = userData.Buildings.Find(building => building.HasTag(StructureTag.Headquarters));
            AdvertisementElement element = listData.AdvertisementList.Find(adElement => adElement.HeadQuarterName == hqUserData.ObjectName);

            if (element == null)
            {
                logger.LogError("Can't find the advertisement element data!!");
            }

            return element;
        }
        /// <summary>
        /// Returns null for a null element, so callers such as GetCombatRewardAmount and
        /// AvailableAdvertisement can treat missing settings as no reward.
        /// </summary>
        public AdRewardData GetAdvertisementRewardData(AdvertisementElement adElement, AdRewardType type)
        {
            if(adElement == null)
            {
                return null;
            }

            AdRewardData element = adElement.RewardList.Find(adItem => adItem.AdType ==type);

            return element;
        }

        /// <summary>
        /// Gets the user's per-type counter, adding a new entry with Count 0 to ImplementedAd the
        /// first time a type is asked for. The list therefore only ever holds types that have been
        /// looked up.
        /// </summary>
        public AdvertisementUserData GetAdvertisementUserData(AdRewardType rewardType)
        {
            AdvertisementUserData data = null;

            for (int i = 0; i < userData.ImplementedAd.Count; i++)
            {
                if (userData.ImplementedAd[i].AdType == rewardType)
                {
                    data = userData.ImplementedAd[i];
                    break;
                }
            }

            if (data == null)
            {
                data = new AdvertisementUserData()
                {
                    AdType = rewardType,
                    Count = 0,
                };
                userData.ImplementedAd.Add(data);
            }

            return data;
        }


        /// <summary>
        /// The command carries the combined callback, which receives the result, the reward type
        /// and a reward index.
        /// </summary>
        public void RequestAdvertisement(Action<bool, AdRewardType, int> callback)
        {
            // Delegates run in the order they were combined, so LastUpdatedTime is set before the
            // caller's callback runs. With a null callback, only OnRequestedAdvertisement remains.
            callback = new Action<bool, AdRewardType, int>(OnRequestedAdvertisement) + callback;

            var cmd = new RequestVideoAdCommand(callback);
            cmd.Send();

        }

        /// <summary>
        /// A successful ad restarts the interval measured by GetNextTruckArrivalTime; a failed one
        /// leaves the time untouched.
        /// </summary>
        private void OnRequestedAdvertisement(bool result, AdRewardType adType, int rewardIndex)
        {
            if (result == true)
            {
                userData.AdInfoUserData.LastUpdatedTime = GlobalManager.Instance.GetTime();
            }
        }

        /// <summary>
        /// Declining an ad counts down the suggestion counter and restarts the interval, then tells
        /// the server.
        /// </summary>
        public void RejectAdvertisement()
        {
            // Once the counter reaches 0, it is refilled from static data. With a configured 3,
            // successive rejects give 3, 2, 1, 0, and then 3 again.
            if(userData.AdInfoUserData.ForceSuggestionCount <= 0)
            {
                AdvertisementData advertisementListData = staticData.GetFirstDataComponent<AdvertisementData>(AdvertisementListDataName, false);
                userData.AdInfoUserData.ForceSuggestionCount = advertisementListData.ForceSuggestionCount;
            }
            else
            {
                userData.AdInfoUserData.ForceSuggestionCount--;
            }

            userData.AdInfoUserData.LastUpdatedTime = GlobalManager.Instance.GetTime();

            var cmd = new RejectVideoAdCommand();
            cmd.Send();
        }



        /// <summary>
        /// Marks one watched ad of this type and clears the suggestion counter, then credits the
        /// currency.
        /// </summary>
        public void ReceiveResourceReward(AdRewardType type, CurrencyAmount rewardCurrency)
        {
            AdvertisementUserData adUserData = GetAdvertisementUserData(type);
            adUserData.Count++;
            userData.AdInfoUserData.ForceSuggestionCount = 0;

            currencyManager.Receive(userData, rewardCurrency.Currency, rewardCurrency.Amount, sendCallback: false);

            if (OnReceivedReward != null)
            {
                OnReceivedReward(type);
            }

            // 광고보고 얻는 다이아는 다이아회득철
            if (rewardCurrency.Currency == Currency.Diamond)
            {
                // Diamond rewards are reported with the "Ads" label to both tracking services;
                // other currencies are not reported.
                TrackingEventListener.Instance.PushForResourceSpent(
                    userData
                    , Currency.Diamond
                    , rewardCurrency.Amount
                    , "Ads"
                    , true);

                GoogleAnalyticsManager.Instance.PushForResourceSpent(
                    userData
                    , Currency.Diamond
                    , rewardCurrency.Amount
                  , "Ads"
                    , true);
            }
        }

        /// <summary>
        /// Same bookkeeping as the other rewards, for the Refugee type. It plays the entrance
        /// sound, then places the refugee in the given station.
        /// </summary>
        public void ReceiveRefugeeReward(string stationId, string rewardRefugee)
        {
            AdvertisementUserData adUserData = GetAdvertisementUserData(AdRewardType.Refugee);
            adUserData.Count++;
            userData.AdInfoUserData.ForceSuggestionCount = 0;
            audioManager.PlayOneShot(CustomAudioSource.Type.Effect, AudioDataType.Open_Entrance);
            userRefugeeManager.AddRefugeeInAnyStation(userData, rewardRefugee, stationId);

            if (OnReceivedReward != null)
            {
                OnReceivedReward(AdRewardType.Refugee);
            }
        }

        public void ReceiveShieldReward(float duration)
        {
            AdvertisementUserData adUserData = GetAdvertisementUserData(AdRewardType.Shield);
            adUserData.Count++;
            userData.AdInfoUserData.ForceSuggestionCount = 0;

            // The duration is in seconds, so 3600 gives a one-hour shield.
            TimeSpan time = TimeSpan.FromSeconds(duration);
            userDataManager.SetShield(userData, time);

            if (OnReceivedReward != null)
            {
                OnReceivedReward(AdRewardType.Shield);
            }
        }

        /// <summary>
        /// Grants no currency by itself. The ticket it sets is spent by the next
        /// ReceiveCombatReward, and AvailableAdvertisement will not offer this reward again while
        /// the ticket is held.
        /// </summary>
        public void ReceiveBonusCombatReward()
        {
            AdvertisementUserData adUserData = GetAdvertisementUserData(AdRewardType.DoubleCombatReward);
            adUserData.Count++;  // 계속 갱신해준다
            userData.AdInfoUserData.DoubleCombatRewardTicket = true; //이게 있으면 배틀을 할때 2배로 들어간다
            userData.AdInfoUserData.ForceSuggestionCount = 0;

            if (OnReceivedReward != null)
            {
                OnReceivedReward(AdRewardType.DoubleCombatReward);
            }
        }

        /// <summary>
        /// Pays the extra share of plundered resources only while the ticket is held, then clears
        /// it so one ad doubles one battle.
        /// </summary>
        public void ReceiveCombatReward(UserDataModel userData, int plunderedGas, int plunderedSupply)
        {
            if (!userData.AdInfoUserData.DoubleCombatRewardTicket)
                return;

            int bonusGas;
            int bonusSupply;

            GetCombatRewardAmount(plunderedGas, plunderedSupply, out bonusGas, out bonusSupply);

            if (bonusGas != 0)
                currencyManager.Receive(userData, Currency.Gas, bonusGas, false, true);

            if (bonusSupply != 0)
                currencyManager.Receive(userData, Currency.Supply, bonusSupply, false, true);

            userData.AdInfoUserData.DoubleCombatRewardTicket = false;
        }

        /// <summary>
        /// Amount acts as a multiplier, and the bonus is the part above 1, truncated and floored at
        /// 0. With Amount 2 and 150 gas plundered, bonusGas is 150; any Amount of 1 or less gives
        /// 0. Missing settings also give 0.
        /// </summary>
        public void GetCombatRewardAmount(int plunderedGas, int plunderedSupply, out int bonusGas, out int bonusSupply)
        {
            AdRewardData rewardData = GetAdvertisementRewardData(GetAdvertisementElementData(), AdRewardType.DoubleCombatReward);

            if (rewardData == null)
            {
                bonusGas = 0;
                bonusSupply = 0;
                return;
            }

            bonusGas = UnityEngine.Mathf.Max((int)(plunderedGas * (rewardData.Amount - 1)), 0);
            bonusSupply = UnityEngine.Mathf.Max((int)(plunderedSupply * (rewardData.Amount - 1)), 0);

        }

        /// <summary>
        /// Daily allowance across all reward types: the sum of TimePerDay over the element's
        /// rewards.
        /// </summary>
        public int GetTotalAdvertisementCount(AdvertisementElement adElement)
        {
            int totalCount = 0;

            for (int i = 0; i < adElement.RewardList.Count; i++)
            {
                totalCount += adElement.RewardList[i].TimePerDay;
            }

            return totalCount;
        }

        /// <summary>
        /// Ads watched today across all types; the counts return to 0 at each UTC midnight.
        /// </summary>
        public int GetCurrentAdvertisementCount()
        {
            int currentCount = 0;

            for (int i = 0; i < userData.ImplementedAd.Count; i++)
            {
                currentCount += userData.ImplementedAd[i].Count;
            }

            return currentCount;
        }

        public DateTime GetNextTruckArrivalTime(AdvertisementElement advertisementData)
        {
            // While the suggestion counter is above 0, the suggestion interval applies instead of
            // the normal one. For example, with LastUpdatedTime at 12:00 and a 600-second
            // interval, the result is 12:10.
            float intervalTime = userData.AdInfoUserData.ForceSuggestionCount > 0 ? advertisementData.IntervalTimeForSuggestion : advertisementData.IntervalTime;
            return userData.AdInfoUserData.LastUpdatedTime + TimeSpan.FromSeconds(intervalTime);
        }

        private void ResetAdvertisementCount()
        {
            for (int i = 0; i < userData.ImplementedAd.Count; i++)
            {
                userData.ImplementedAd[i].Count = 0;
            }
        }

        /// <summary>
        /// Value from the most recent update; before any update it is the initial 24 hours.
        /// </summary>
        public TimeSpan GetLeftTimeToResetData()
        {
            return previousLeftDay;
        }

        /// <summary>
        /// True as soon as any type already in ImplementedAd has settings in this element and
        /// passes its checks. Types never looked up through GetAdvertisementUserData are not
        /// considered.
        /// </summary>
        public bool AvailableAdvertisement(AdvertisementElement adElementData)
        {
            bool result = false;

            for(int i=0;i<userData.ImplementedAd.Count;i++)
            {
                AdRewardData adRewardData = GetAdvertisementRewardData(adElementData, userData.ImplementedAd[i].AdType);

                // Types that have no reward settings for the current headquarters are skipped.
                if (adRewardData == null)
                {
                    continue;
                }

                //그냥 하루에 시간 정해져있는 보상들
                bool availableAd = AvailabieAdvertisement(userData.ImplementedAd[i], adRewardData);

                //보급 돈이 최대이거나 연료돈이 최대이거나 
                if (userData.ImplementedAd[i].AdType == AdRewardType.Supply)
                {
                    // Supply and gas rewards are only offered while that currency is below its
                    // cap.
                    availableAd = availableAd && (userData.Supply < currencyManager.GetCurrencyMax(userData, Currency.Supply));
                }
                else if (userData.ImplementedAd[i].AdType == AdRewardType.Gas)
                {
                    availableAd = availableAd && (userData.Gas < currencyManager.GetCurrencyMax(userData, Currency.Gas));
                }
                else if (userData.ImplementedAd[i].AdType == AdRewardType.DoubleCombatReward)
                {
                    // A second double-reward ad is not offered while an unused ticket is still
                    // held.
                    availableAd = availableAd && !userData.AdInfoUserData.DoubleCombatRewardTicket;
                }

                if (availableAd)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// The per-type daily limit: the types must match, and the watched count must be below
        /// TimePerDay.
        /// </summary>
        private bool AvailabieAdvertisement(AdvertisementUserData adUserData, AdRewardData adRewardData)
        {
            return (adUserData.AdType == adRewardData.AdType) && (adUserData.Count < adRewardData.TimePerDay);
        }
    }
}
