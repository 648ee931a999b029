/*
 * Stores bunker storage caps and a cooldown that is entered as four separate time parts.
 */
namespace Obbenor.Game.Data
{
    using System;
    public class BunkerData : StaticDataComponent
    {
        public int MaxSupplyStorage = 0;
        public int MaxGasStorage = 0;

        public int CooldownTimeDays = 0;
        public int CooldownTimeHours = 0;
        public int CooldownTimeMinutes = 0;
        public int CooldownTimeSeconds = 0;

        /// <summary>
        /// Joins the parts into one TimeSpan, which carries extra units over; for example, 1 hour
        /// and 90 minutes gives 2.5 hours.
        /// </summary>
        public TimeSpan GetCooldownTime(){
            return new TimeSpan(CooldownTimeDays, CooldownTimeHours, CooldownTimeMinutes, CooldownTimeSeconds);
        }
    }

}
