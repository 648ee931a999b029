/*
 * Records a combat for replay. RecordStart captures both players' user data, the random seed and
 * the stage name in a ReplayData, and later calls append player inputs stamped with the current
 * world step, plus start and end times. A recording is active exactly while that ReplayData is
 * non-null, so inputs added before RecordStart or after ResetRecording are dropped.
 * GetRecordedBattle returns the finished record, and CompressionUtil can turn it into a compressed
 * string and back.
 */
namespace Obbenor.Game.Core
{
    using IOC;
    using UI;
    using Newtonsoft.Json;
    using System;
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using Util;
    using World;
    using Data;

    public class ReplayDataManager
    {
        /// <summary>
        /// Null when no recording is active; every Add and Record method writes into this object.
        /// </summary>
        private ReplayData currentTimeStepData;

        private const string DirectoryName = "ReplayRecords";
        private const string BaseFileName = "ReplayData";
        private const string FilePathFormat = "{0}/{1}/{2}_{3}.Json";
        private const string DirectoryPathFormat = "{0}/{1}";

        private static Context context
        {
            get
            {
                return MainContext.Instance;
            }
        }

        private static ILoggerHandler logger
        {
            get
            {
                return context.GetInstance<ILoggerHandler>(true);
            }
        }

        private CombatModel combatModel
        {
            get
            {
                return context.GetInstance<CombatModel>(true);
            }
        }

        private static UserDataManager userDataManager
        {
            get
            {
                return context.GetInstance<UserDataManager>(true);
            }
        }

        private static WorldEngine worldEngine
        {
            get
            {
                return context.GetInstance<WorldEngine>(true);
            }
        }

        private static ITimeSource timeSource
        {
            get
            {
                return context.GetInstance<ITimeSource>(true);
            }
        }

        /// <summary>
        /// Turns a replay into a compressed string through CompressionUtil; DecompressReplayData
        /// reverses this for the ReplayData type.
        /// </summary>
        public static string CompressReplayData(ReplayData replayData)
        {
            string compressedReplayData = CompressionUtil.CompressJsonObject(replayData);
            return compressedReplayData;
        }

        public static ReplayData DecompressReplayData(string compressedReplayData)
        {
            return CompressionUtil.DecompressJsonObject<ReplayData>(compressedReplayData);
        }

        public void RecordStart()
        {
            // Passes the defender before the attacker, each through CopyUserData, together with
            // the seed and stage name the combat model holds at this moment. Calling it again
            // starts a new recording and discards the previous one.
            currentTimeStepData = new ReplayData(userDataManager.CopyUserData(combatModel.DefenderData), userDataManager.CopyUserData(combatModel.AttackerData), combatModel.RandomSeed, combatModel.PveStageName);
        }

        public ReplayData GetRecordedBattle()
        {
            return currentTimeStepData;
        }

        public void ResetRecording()
        {
            CurrentTimeDataInitialize();
        }

        private void CurrentTimeDataInitialize()
        {
            currentTimeStepData = null;
        }

        public bool IsRecording()
        {
            bool isRecording = currentTimeStepData != null;
            return isRecording;
        }

        public void AddCagoTruckRushEvent(Vec2 position, string truckId)
        {
            AddEvent(CombatInputEvent.InputAction.CargoTruckRush, position, truckId);
        }

        public void AddMovingWarTruckEvent(Vec2 position)
        {
            AddEvent(CombatInputEvent.InputAction.MovingWarTruck, position);
        }

        public void AddWarTruckActionEvent(Vec2 position, string warTruckAbility)
        {
            AddEvent(CombatInputEvent.InputAction.WarTruckAction, position, warTruckAbility);
        }

        /// <summary>
        /// This input has no position, so a zero Vec2 is stored; its on or off state is carried in
        /// actionState.
        /// </summary>
        public void AddWarTruckSubActionEvent(bool actionState, string warTruckAbility)
        {
            AddEvent(CombatInputEvent.InputAction.WarTruckSubAction, new Vec2(), warTruckAbility, actionState);
        }

        public void AddEndCombatEvent()
        {
            AddEvent(CombatInputEvent.InputAction.EndCombat);
        }

        public void AddSkillActionEvent(string truckId)
        {
            AddEvent(CombatInputEvent.InputAction.SkillAction, new Vec2(),truckId);
        }

        public void RecordStartCombatTime(DateTime startTime)
        {
            if (currentTimeStepData != null)
            {
                currentTimeStepData.SetStartTime(startTime);
            }
        }

        public void RecordEndCombatTime(DateTime endTime)
        {
            if (currentTimeStepData != null)
            {
                currentTimeStepData.SetEndTime(endTime);
            }
        }

        /// <summary>
        /// Unlike the start and end time setters, this has no recording check, so it must be called
        /// after RecordStart.
        /// </summary>
        public void RecordAutoCollectingStateAtStart(bool state)
        {
            currentTimeStepData.SetAutoCollectingStateAtStart(state);
        }

        /// <summary>
        /// Every public Add method goes through here; parameters a caller leaves out take their
        /// defaults, so AddEndCombatEvent, for example, stores a default Vec2 and a false
        /// actionState.
        /// </summary>
        private void AddEvent(CombatInputEvent.InputAction action, Vec2 position = new Vec2(), string arguments = "", bool actionState = false)
        {
            if(currentTimeStepData == null)
            {
                return;
            }
            // Stamps the event with the world's current step number: an input issued at step 120
            // is stored with 120, which ties it to the simulation step rather than to wall-clock
            // time.
            CombatInputEvent actionEvent = new CombatInputEvent(worldEngine.StepNumber, action, position, arguments, actionState);
            currentTimeStepData.AddTimeStepEvent(actionEvent);
        }

        private static JsonSerializerSettings GetJsonSettings()
        {
            return new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Objects };
        }
    }
}
