/*
 * After the tutorial is complete, keeps one guide indicator attached to a target. The target is
 * the first idle defense-team refugee (not occupying anything, not banished, with no station or
 * assignment). When there is none, the target is the headquarters. Start, or OnTutorialCompleted,
 * subscribes to timer, banish and assignment events. Each handler decides whether the current
 * target is still valid, and if not, re-picks through InitializeGuideMissionUI.
 * HookupActivatedGuideMission reuses the single indicator instance and moves the ObsessAboutQS
 * flag to the new pawn. Most handlers destroy this component once all guide missions are complete,
 * and OnDestroy then removes the subscriptions.
 */
using System;
using UnityEngine;
using Obbenor.Game.IOC;
using System.Collections;
using Obbenor.Game.World;
using Obbenor.Game.Data;
using Obbenor.Game.Core;
using Obbenor.Game.UI;
using System.Collections.Generic;
using Obbenor.Game.Tutorial;


namespace Obbenor.Game.Unity
{
    public class GuideMissionUIController : MonoBehaviour {
        public GameObject IndicatorUIPrefab;

        /// <summary>
        /// Current target state. ObjectId and WorldObject name the target, IsHQ marks the
        /// headquarters fallback, and GuideMissionUI is the indicator instance that is reused
        /// across targets.
        /// </summary>
        private class ActivatedGuideMission
        {
            public bool IsHQ;
            public string ObjectId;
            public WorldObject WorldObject;
            public GuideMissionIndicatorUI GuideMissionUI;
        }

        ///////////////////////////////////////////////////////////////////////////////////////
        // Editor Props/Methods
        ///////////////////////////////////////////////////////////////////////////////////////
        #region Editor Props/Methods

        private ActivatedGuideMission activatedGuideMission;
        private bool initialized;
        /// <summary>
        /// Set by OnBanished so that OnRefugeeAbadoned will not point the indicator at that
        /// survivor.
        /// </summary>
        private string banishedSurvivorId;
        /// <summary>
        /// A fixed refugee id. When the target is the headquarters, the indicator looks at this
        /// refugee's physical object.
        /// </summary>
        private const string LisaRefugeeId = "1Junior1801";

        private static Context context {
            get { return MainContext.Instance; }
        }

        private IStaticDataModel staticData
        {
            get { return context.GetInstance<IStaticDataModel>(true); }
        }

        private GuideMissionManager guideMissionManager {
            get { return context.GetInstance<GuideMissionManager>(true); }
        }

        private WorldEngine worldEngine {
            get { return context.GetInstance<WorldEngine>(true); }
        }

        private SimulationManager simulationManager
        {
            get { return context.GetInstance<SimulationManager>(true); }
        }

        private UserDataModel userData
        {
            get { return context.GetInstance<UserDataManager>(true).GetLocalUserData(); }
        }

        private UserDataManager userDataManager
        {
            get { return context.GetInstance<UserDataManager>(true); }
        }

        private UserRefugeeManager userRefugeeManager
        {
            get { return context.GetInstance<UserRefugeeManager>(true); }
        }

        private AssignmentManager assignmentManager
        {
            get { return context.GetInstance<AssignmentManager>(true); }
        }

        private TimerManager timerManager {
            get { return context.GetInstance<TimerManager>(true); }
        }

        private TutorialManager tutorialManager {
            get { return context.GetInstance<TutorialManager>(true); }
        }

        private UserSiteManager userSiteManager {
            get { return context.GetInstance<UserSiteManager>(true); }
        }

        private IEnumerator Start() {
            // Before the tutorial is completed, nothing is subscribed and initialized stays false.
            // OnTutorialCompleted performs the same setup later.
            if (tutorialManager.HasTutorialBeenCompleted()) {
                this.initialized = true;
                this.timerManager.OnTimerStarted += OnCheckHQUpgradeStarted;
                this.timerManager.OnTimerCanceled += OnCheckHQUpgradeCanceled;
                this.timerManager.OnTimerCompleted += OnCheckHQUpgraded;
                this.userRefugeeManager.OnBanish += OnBanished;
                this.assignmentManager.OnAssignment += OnAssigned;
                assignmentManager.OnAutoAssign += OnAutoAssigned;

                if (this.guideMissionManager.IsAllGuideMissionCompleted()) {
                    // Destroying after the subscriptions are made is covered, because initialized
                    // is already true and OnDestroy removes them.
                    Destroy(this);
                    yield break;
                }

                // Waits half a second before the first pick.
                yield return new WaitForSeconds(0.5f);
                InitializeGuideMissionUI();
            }
        }

        private void OnDestroy()
        {
            // Unsubscribes only when Start or OnTutorialCompleted has subscribed, matching the
            // initialized flag.
            if (this.initialized) {
                this.timerManager.OnTimerStarted -= OnCheckHQUpgradeStarted;
                this.timerManager.OnTimerCanceled -= OnCheckHQUpgradeCanceled;
                this.timerManager.OnTimerCompleted -= OnCheckHQUpgraded;
                this.userRefugeeManager.OnBanish -= OnBanished;
                this.assignmentManager.OnAssignment -= OnAssigned;
                this.assignmentManager.OnAutoAssign -= OnAutoAssigned;
            }
        }

        public void OnRefugeeAbadoned(Structure structure, Pawn occupant)
        {
            if (this.guideMissionManager.IsAllGuideMissionCompleted()) {
                Destroy(this);
                return;
            }

            // Does nothing before initialization, and does nothing for structures tagged as
            // quarantine stations.
            if (!this.initialized  || structure.HasTag(StructureTag.QuarantineStation)) return;
            // Retargets only when there is no target, or when the target is the headquarters and
            // its indicator is enabled. A refugee target is never replaced here.
            if (activatedGuideMission == null ||
                (activatedGuideMission.IsHQ && this.activatedGuideMission.GuideMissionUI.enabled)) {
                // The occupant qualifies only when it has no station, no current assignment and is
                // not the last banished survivor.
                if (String.IsNullOrEmpty(userRefugeeManager.GetStationIdForRefugee(userData, occupant.Id)) && 
                    assignmentManager.GetPersonsCurrentAssignment(userData, occupant.Id) == null &&
                    occupant.Id != this.banishedSurvivorId) {
                    HookupActivatedGuideMission(occupant, false);
                }
            }
        }

        private void OnAutoAssigned(UserDataModel userData, string refugeeName, string unassignRefugeeId, AssignmentUserData assignmentUserData) {
            if (this.guideMissionManager.IsAllGuideMissionCompleted()) {
                Destroy(this);
                return;
            }

            if (activatedGuideMission != null) {
                // Re-picks only when the current target is a refugee who now has an assignment.
                if (!this.activatedGuideMission.IsHQ && assignmentManager.GetPersonsCurrentAssignment(userData, activatedGuideMission.ObjectId) != null) {
                    InitializeGuideMissionUI();
                }
            }
        }

        private void OnAssigned(UserDataModel userData, string refugeeName, string unassignRefugeeId, AssignmentUserData assignmentUserData) {
            if (this.guideMissionManager.IsAllGuideMissionCompleted()) {
                Destroy(this);
                return;
            }

            var isF = false;
            // isF is set when a headquarters-targeted mission sees an unassignment with no refugee
            // name. It becomes true when the unassigned pawn now occupies nothing, which makes it
            // a candidate again.
            if (activatedGuideMission != null && this.activatedGuideMission.IsHQ && String.IsNullOrEmpty(refugeeName) && !String.IsNullOrEmpty(unassignRefugeeId)) {
                var unassignPawn = this.worldEngine.GetWorldObjectFromId(unassignRefugeeId) as Pawn ;
                isF = unassignPawn.OccupyingObject == null;
            }

            // Also re-picks when no target exists, or when the assigned id equals the current
            // target's id.
            if (activatedGuideMission == null || this.activatedGuideMission.WorldObject.Id == refugeeName || isF) {
                InitializeGuideMissionUI();  
            }
        }

        private void OnBanished(string refugeeName)
        {
            if (this.guideMissionManager.IsAllGuideMissionCompleted()) {
                Destroy(this);
                return;
            }

            // Remembered before the check so that later calls to OnRefugeeAbadoned skip this
            // survivor.
            this.banishedSurvivorId = refugeeName;

            if (activatedGuideMission == null || this.activatedGuideMission.WorldObject.Id == refugeeName) {
                InitializeGuideMissionUI();
            }
        }

        private void OnCheckHQUpgradeStarted(TimerEvent timerEvent)
        {
            if (activatedGuideMission != null && this.activatedGuideMission.IsHQ &&
                timerEvent.Type == TimerEvent.EventType.BuildingUpgrade) {
                string hqId = GetHeadQuarterId();
                // Flips the indicator button only for an upgrade timer on the headquarters id.
                // OnCheckHQUpgradeCanceled flips it back.
                if (timerEvent.BuildingOrTruckId == hqId) {
                    this.activatedGuideMission.GuideMissionUI.ChangeButtonDirection(true);
                }
            }
        }

        private void OnCheckHQUpgradeCanceled(TimerEvent timerEvent)
        {
            if (activatedGuideMission != null && this.activatedGuideMission.IsHQ &&
                timerEvent.Type == TimerEvent.EventType.BuildingUpgrade) {
                string hqId = GetHeadQuarterId();
                if (timerEvent.BuildingOrTruckId == hqId) {
                    this.activatedGuideMission.GuideMissionUI.ChangeButtonDirection(false);
                }
            }
        }

        private void OnCheckHQUpgraded(TimerEvent timerEvent)
        {
            // Acts only on building-upgrade completions while HQUpgraded is set. A refugee target
            // is left unchanged.
            if (timerEvent.Type == TimerEvent.EventType.BuildingUpgrade &&
                this.userDataManager.HQUpgraded) {
                if (activatedGuideMission != null && this.activatedGuideMission.IsHQ) {
                    StartCoroutine(CheckHQUpgraded(timerEvent.BuildingOrTruckId));
                } else if (activatedGuideMission == null) {
                    StartCoroutine(CheckHQUpgraded(timerEvent.BuildingOrTruckId, true));
                }
            }
        }

        private IEnumerator CheckHQUpgraded(string hqId, bool initialize = false)
        {
            Structure headquarters = null;
            PhysicalObject hqPhysicalObj = null;
            // Polls once per frame until the upgraded building has a physical object, then
            // continues.
            while (hqPhysicalObj == null) {
                headquarters = this.worldEngine.GetWorldObjectFromId(hqId) as Structure;
                hqPhysicalObj = this.simulationManager.GetPhysicalObjectForWorldObject(headquarters);

                yield return null;
            }

            if (!initialize) {
                // Clearing the target first makes HookupActivatedGuideMission create a new
                // indicator instance for the headquarters.
                this.activatedGuideMission = null;
                this.HookupActivatedGuideMission(headquarters, true);
            } else {
                InitializeGuideMissionUI();
            }
        }

        private void InitializeGuideMissionUI() {
            var pawns = this.worldEngine.World.GetPawns();
            var nonOccupyRefugeeList = new List<Pawn>();
            while (pawns.MoveNext()) {
                Pawn pawn = pawns.Current;
                // A refugee candidate must be on defense, occupy nothing, not be banished, and
                // have neither a station nor a current assignment.
                if (pawn.Team == WorldObject.GameTeam.Defense && pawn.IsRefugee && pawn.OccupyingObject == null && !pawn.Banished &&
                    (String.IsNullOrEmpty(userRefugeeManager.GetStationIdForRefugee(userData, pawn.Id))) &&
                    assignmentManager.GetPersonsCurrentAssignment(userData, pawn.Id) == null) {
                    // The current target is excluded, so re-picking after it becomes busy or
                    // leaves moves to a different refugee.
                    if (activatedGuideMission == null || this.activatedGuideMission.ObjectId != pawn.Id) {
                        nonOccupyRefugeeList.Add(pawn);
                    }
                }
            }

            WorldObject guideMissionWorldObj = null;
            bool isHQ = false;
            // The first qualifying pawn in world order wins. With none, the target falls back to
            // the headquarters id.
            if (nonOccupyRefugeeList.Count > 0) {
                guideMissionWorldObj = nonOccupyRefugeeList[0];
            } else if (guideMissionWorldObj == null) {
                guideMissionWorldObj = this.worldEngine.GetWorldObjectFromId(GetHeadQuarterId());
                isHQ = true;
            }

            HookupActivatedGuideMission(guideMissionWorldObj, isHQ);
        }

        private void HookupActivatedGuideMission(WorldObject worldObject, bool isHQ) {
            var physicalObj = this.simulationManager.GetPhysicalObjectForWorldObject(worldObject); 
            PhysicalObject lookAtTarget = physicalObj;
            // The prefab is instantiated only when there is no current mission. Otherwise, the
            // existing indicator is moved to the new target.
            if (activatedGuideMission == null) {
                activatedGuideMission = new ActivatedGuideMission();
                GameObject go = Instantiate(IndicatorUIPrefab);
                GuideMissionIndicatorUI guideMissionUi = go.GetComponent<GuideMissionIndicatorUI>();
                this.activatedGuideMission.GuideMissionUI = guideMissionUi;
            }

            // Clears the flag on the previous pawn target before setting it on the new one, so at
            // most one pawn tracked here carries it.
            if (activatedGuideMission.WorldObject != null && activatedGuideMission.WorldObject.IsPawn()) {
                var pawn = (Pawn)activatedGuideMission.WorldObject;
                pawn.ObsessAboutQS = false;
            }

            if (worldObject.IsPawn()) {
                var pawn = (Pawn)worldObject;
                pawn.ObsessAboutQS = true;
            } else if (isHQ) {
                // A headquarters target keeps the indicator parented to the headquarters but aimed
                // at the fixed refugee.
                var lisaWorldObj = this.worldEngine.GetWorldObjectFromId(LisaRefugeeId);
                lookAtTarget = this.simulationManager.GetPhysicalObjectForWorldObject(lisaWorldObj);
            }

            this.activatedGuideMission.IsHQ = isHQ;    
            this.activatedGuideMission.ObjectId = worldObject.Id;
            this.activatedGuideMission.WorldObject = worldObject;
            this.activatedGuideMission.GuideMissionUI.OnDestroyed = OnIndicatorDestroyed;
            // The indicator is parented to the target's physical object. The lookup above needs a
            // physical object for the target.
            this.activatedGuideMission.GuideMissionUI.SetParent(physicalObj.transform);
            this.activatedGuideMission.GuideMissionUI.Initialize(lookAtTarget);

            // The button direction reflects whether the headquarters already has an upgrade timer
            // running when the indicator is attached.
            if (isHQ && timerManager.GetBuildingUpgradeTimer(userData, userSiteManager.GetHqId()) != null) {
                this.activatedGuideMission.GuideMissionUI.ChangeButtonDirection(true);
            } else {
                this.activatedGuideMission.GuideMissionUI.ChangeButtonDirection(false);
            }
        }
            
        private string GetHeadQuarterId() {
            return userSiteManager.GetHqId();
        }

        /// <summary>
        /// Performs the same subscriptions as Start, then picks a target right away, with no
        /// half-second wait.
        /// </summary>
        public void OnTutorialCompleted() {
            this.initialized = true;
            this.timerManager.OnTimerStarted += OnCheckHQUpgradeStarted;
            this.timerManager.OnTimerCanceled += OnCheckHQUpgradeCanceled;
            this.timerManager.OnTimerCompleted += OnCheckHQUpgraded;
            this.userRefugeeManager.OnBanish += OnBanished;
            this.assignmentManager.OnAssignment += OnAssigned;
            this.assignmentManager.OnAutoAssign += OnAutoAssigned;
            InitializeGuideMissionUI();
        }

        /// <summary>
        /// Called when the indicator object is destroyed. It clears the pawn flag and the target,
        /// so the next hookup instantiates a fresh indicator.
        /// </summary>
        private void OnIndicatorDestroyed() {
            if (activatedGuideMission != null) {
                if (activatedGuideMission.WorldObject != null && activatedGuideMission.WorldObject.IsPawn()) {
                    var pawn = (Pawn)activatedGuideMission.WorldObject;
                    pawn.ObsessAboutQS = false;
                }

                activatedGuideMission = null;
            }
        }
        #endregion Editor Props/Methods
    }
}
