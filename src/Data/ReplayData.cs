/*
 * Everything needed to replay a combat: defender and attacker user data, a random seed, an
 * optional stage name, the input events, start and end times, version fields and the auto-collect
 * state at start. The constructor fixes the participants and seed, events are appended one by one
 * as they happen, and the setters record the times and auto-collect state.
 */
using System;
using System.Collections.Generic;

namespace Obbenor.Game.Data
{
    [Serializable]
    public class ReplayData
    {
        public DateTime StartTime;
        public DateTime EndTime;
        public UserDataModel DefenderData;
        public UserDataModel AttackerData;
        public List<CombatInputEvent> CombatInputs;
        public int RandomSeed;
        public string PveStageName;
        public string GameVersion;
        public int StaticDataVersion;
        public string StaticDataFileHash;

        public bool AutoCollectingAtStart;

        /// <summary>
        /// Times, version and hash fields stay at their defaults until set elsewhere; pveStageName
        /// stays null when not given.
        /// </summary>
        public ReplayData(UserDataModel defenderData, UserDataModel attackerData, int randomSeed, string pveStageName = null)
        {
            DefenderData = defenderData;
            AttackerData = attackerData;
            CombatInputs = new List<CombatInputEvent>();
            RandomSeed = randomSeed;
            PveStageName = pveStageName;
            AutoCollectingAtStart = false;
        }

        /// <summary>
        /// Appends without sorting or checking Step, so list order is simply the order of calls.
        /// </summary>
        public void AddTimeStepEvent(CombatInputEvent data)
        {
            CombatInputs.Add(data);
        }

        public void SetStartTime(DateTime startTime)
        {
            StartTime = startTime;
        }

        public void SetEndTime(DateTime endTime)
        {
            EndTime = endTime;
        }

        public void SetAutoCollectingStateAtStart(bool state) {
            AutoCollectingAtStart = state;
        }
    }
}
