namespace Obbenor.Game.Data
{
    using Obbenor.Game.Core;
    using System;
    /// <summary>
    /// Contains all the data for a buff effect
    /// </summary>
    public class BuffEffectData : StaticDataComponent
    {
        //Defines the Cost type of this Buff
        public Currency CostType;
        //Cost of the Buff
        public int CostAmount = 0;
        //Protection duration in Days
        public int DurationDays = 0;
        //Protection duration in Hours
        public int DurationHours = 0;
        //Protection duration in Minutes
        public int DurationMinutes = 0;
        //Protection duration in Seconds
        public int DurationSeconds = 0;

        /// <summary>
        /// Builds the TimeSpan from the four fields, which TimeSpan normalises, so 0 days and 30
        /// hours becomes 1 day and 6 hours.
        /// </summary>
        public TimeSpan GetProtectionDurationTime()
        {
            return new TimeSpan(DurationDays, DurationHours, DurationMinutes, DurationSeconds);
        }
    }
}
