/*
 * Serializable record pairing an ad reward type with a count, an older event type and the last
 * watch time.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Obbenor.Game.Data
{
    [Serializable]
    public class AdvertisementUserData
    {
        public AdRewardType AdType;
        public int Count;

        public AdEventType OldAdType;

        public DateTime LastWatchedTime;
    }
}
