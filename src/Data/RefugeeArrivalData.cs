/*
 * Serializable refugee arrival schedule for one station, with start and next arrival times and
 * lists of current and dead inhabitants.
 */
using System;
using System.Collections.Generic;

namespace Obbenor.Game.Data
{
    [Serializable]
    public class RefugeeArrivalData
    {
        public string StationId;
        public DateTime StartArrivalTime;
        public DateTime NextArrivalTime;

        public List<string> CurrentInhabitants;
        public List<string> DeadInhabitants;

        /// <summary>
        /// Both inhabitant lists start empty so names can be added without null checks.
        /// </summary>
        public RefugeeArrivalData()
        {
            this.CurrentInhabitants = new List<string>();
            this.DeadInhabitants = new List<string>();
        }

    }
}
