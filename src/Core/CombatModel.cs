/*
 * Holds the shared state of one combat (the two sides' user data, the PvE stage, the replay
 * inputs, the objective and the random seed). Reset clears most of it and draws a new seed. Fields
 * that Reset does not assign, such as PveStageNumber, StartCombat, StartTime and AttackIsRevenge,
 * keep their previous values.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;

namespace Obbenor.Game.Core
{
    public class CombatModel : ISingleton
    {
        public UserDataModel DefenderData;
        public UserDataModel AttackerData;


        public int PveStageNumber;
        public string PveStageName;
        public bool StartCombat;
        public int WinTrophy;
        public int LoseTrophy;

        public bool LocalCombat;

        public bool IsReplay;
        public List<CombatInputEvent> ReplayInputs;

        public ObjectiveData Objective;

        public int RandomSeed;
        public DateTime StartTime;
        public bool SkipScore;
        public bool AttackIsRevenge;
        public bool AutoCollectingAtStart;

        public void Reset()
        {
            DefenderData = null;
            AttackerData = null;
            PveStageName = null;
            WinTrophy = 0;
            LoseTrophy = 0;
            LocalCombat = false;
            IsReplay = false;
            ReplayInputs = null;
            Objective = null;
            // Each reset draws a new non-negative seed from a fresh Random.
            RandomSeed = new Random().Next();
            SkipScore = false;
            AutoCollectingAtStart = false;
        }

        /// <summary>
        /// Any combat without a PvE stage name counts as PvP, so a model just after Reset reports
        /// PvP until PveStageName is set.
        /// </summary>
        public bool IsPvp()
        {
            return string.IsNullOrEmpty(PveStageName);
        }

        public CombatModel()
        {
            RandomSeed = new Random().Next();
        }
    }
}
