/*
 * A promotion with start and end times, a bonus diamond amount and a bonus rate. Times are stored
 * as separate fields and turned into DateTime values when needed.
 */
namespace Obbenor.Game.Data
{
    using UnityEngine;

    public class PromotionData : StaticDataComponent
    {
        public SerializableDateTime StartTime;
        public SerializableDateTime EndTime;
        public int BonusDiamond;
        public int BonusRate;

        /// <summary>
        /// A Year or Month of 0 means the time is unset and gives DateTime.MinValue; otherwise
        /// seconds are set to 0. Day is not checked, so a Day of 0 or one past the month's end
        /// makes the DateTime constructor throw.
        /// </summary>
        public static System.DateTime GetDateTime(SerializableDateTime sDateTime)
        {
            if (sDateTime.Year == 0 || sDateTime.Month == 0)
            {
                return System.DateTime.MinValue;
            }
            return new System.DateTime(sDateTime.Year, sDateTime.Month, sDateTime.Day, sDateTime.Hour, sDateTime.Minute, 0);
        }

        public System.DateTime GetStartTime()
        {
            return GetDateTime(StartTime);
        }

        public System.DateTime GetEndTime()
        {
            return GetDateTime(EndTime);
        }
    }

    [System.Serializable]
    public class SerializableDateTime
    {
        public int Year = 0;
        public int Month = 0;
        public int Day = 0;
        public int Hour = 0;
        public int Minute = 0;
    }
}
