/*
 * A timed job such as an upgrade, removal, buff or mission, with start and expiration times, the
 * building or truck and target it concerns, and the refugees assigned to it. Events can be ordered
 * by expiration through the static comparison.
 */
using System;
using System.Collections.Generic;

namespace Obbenor.Game.Data
{
    [Serializable]
    public class TimerEvent
    {
        public enum EventType
        {
            BuildingUpgrade,
            AbilityUpgrade,
            WarTruckUpgrade,
            ZombieUpgrade,
            ObjectRemoval,
            CargoTruckUpgrade,
            CargoTruckReinforce,
            BuffEffect,
            Mission,
            ObjectReplacing
        }

        public EventType Type;
        public DateTime StartTime;
        public DateTime ExpirationTime;

        public string EventName;
        public string BuildingOrTruckId;
        public string TargetOfEvent;

        /// <summary>
        /// Marked NonSerialized, so saved data does not carry it and loaded events have false.
        /// </summary>
        [NonSerialized]
        public bool IsInstant = false;

        public List<string> AssignedRefugeeList;


        public TimerEvent()
        {
            this.AssignedRefugeeList = new List<string>();
        }
        /// <summary>
        /// Comparison for List.Sort: earlier expiration sorts first, equal times compare as 0;
        /// neither argument may be null.
        /// </summary>
        public static int CompareByExpirationTime(TimerEvent event1, TimerEvent event2)
        {
            return event1.ExpirationTime.CompareTo(event2.ExpirationTime);
        }

    }
}
