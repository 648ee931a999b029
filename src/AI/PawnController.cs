/*
 * Chooses what a pawn does by running ordered lists of PawnBehaviour objects, asking each in turn
 * through RunAction until one reports that it acted. The constructor reads tuning values and the
 * data-driven priority list for the pawn's name from static data. It then builds the NavManager,
 * which needs WallBehaviour already set. Update, given the elapsed seconds, gives behaviours with
 * fast updates enabled a chance to act, while the ThoughtUpdate override does the full pass and
 * records which priority last won. Scripted one-time behaviours queued through AddOneTimeBehaviour
 * are tried before the data priorities in both passes and can shut them out through
 * LockScriptedPriorities.
 */
namespace Obbenor.Game.AI
{
    using System.Collections.Generic;
    using Data;
    using IOC;
    using World;

    public class PawnController : AiController
    {
        public enum WallBehaviours
        {
            BreakWallsIfNoOption,
            BreakWallsIfBadAlternative,
            BreakWallsForShortcuts,
            AlwaysBreakWalls
        }

        public enum FleeModes
        {
            FleeWhenTargetted,
            FleeWhenMinDistanceFromRange,
            FleeWhenMinDistanceFromAttacker
        }

        private World world;
        private Pawn pawn;
        /// <summary>
        /// Data-driven behaviours in priority order: the first whose RunAction returns true wins,
        /// and the rest are not tried in that pass.
        /// </summary>
        private List<PawnBehaviour> priorities;
        /// <summary>
        /// Queue of one-time behaviours from AddOneTimeBehaviour, consumed from the front in
        /// ThoughtUpdate unless LockScriptedPriorities is set.
        /// </summary>
        private List<PawnBehaviour> scriptedPriorities;

        public PawnController(WorldEngine worldEngine, Pawn pawn, string pawnName)
            : base (worldEngine, pawn)
        {
            this.world = worldEngine.World;
            this.pawn = pawn;
            this.SpawnPoint = pawn.Position;

            priorities = new List<PawnBehaviour>();
            scriptedPriorities = new List<PawnBehaviour>();

            // When no data is found, every tuning property keeps its default and priorities stays
            // empty, so the pawn only acts on scripted behaviours.
            PawnControllerData data = this.staticData.GetFirstDataComponent<PawnControllerData>(pawnName, false);

            if (data != null)
            {
                MoveToAttack = data.MoveToAttack;
                OnlyWanderNearSpawn = data.OnlyWanderNearSpawn;
                WanderRangeFromSpawn = data.WanderRangeFromSpawn;
                WaitingIntervalForWander = data.WaitingIntervalForWander;
                PreventWanderNearWalls = data.PreventWanderNearWall;
                DefendSelfRange = data.DefendSelfRange;
                DefendOnlyWhenAttacked = data.DefendOnlyWhenAttacked;
                HqDefendInterval = data.HqDefendInterval;
                HqRangeView = data.HqRangeView;
                FleeMode = data.FleeMode;
                FleeMinDistance = data.FleeMinDistance;
                PreferredTarget = data.PreferredTarget;
                WallBehaviour = data.WallBehaviour;
                HelpFriendsRange = data.HelpFriendsRange;
                PassengerReleaseInterval = data.PassengerReleaseInterval;
                NeverAttackQuarantineStations = data.NeverAttackQuarantineStations;

                for (int i = 0; i < data.Priorities.Count; i++)
                {
                    PawnBehaviour fileData = PawnBehaviour.GetAiAction(worldEngine, data.Priorities[i]);
                    // Entries that GetAiAction returns as null are dropped, so later entries shift
                    // down and the list never holds nulls.
                    if (fileData == null)
                    {
                        continue;
                    }

                    this.priorities.Add(fileData);
                }
            }

            // This has to be constructed after the wall behaviour is determined
            this.NavManager = new NavManager(this.worldEngine, pawn, WallBehaviour, this.world.NavGrid);

            // Time to wait between performing new actions
            ActionTimer = 0f;

            Attackers = new List<WorldObject>();

            HasBeenInWarTruck = false;

            LockScriptedPriorities = false;
        }

        private Context context { get { return this.worldEngine.Context; } }
        private Util.ILoggerHandler logger { get { return this.context.GetInstance<Util.ILoggerHandler>(); } }
        private Data.IStaticDataModel staticData { get { return this.context.GetInstance<Data.IStaticDataModel>(); } }

        public NavManager NavManager { get; private set; }

        public Vec2 SpawnPoint { get; set; }
        public bool MoveToAttack { get; private set; }
        public bool OnlyWanderNearSpawn { get; private set; }
        public float WanderRangeFromSpawn { get; private set; }
        public float WaitingIntervalForWander { get; private set; }
        public bool PreventWanderNearWalls { get; private set; }
        public float DefendSelfRange { get; private set; }
        public bool DefendOnlyWhenAttacked { get; private set; }
        public float HqDefendInterval { get; private set; }
        public float HqRangeView { get; private set; }
        public FleeModes FleeMode { get; private set; }
        public float FleeMinDistance { get; private set; }
        public PawnBehaviour.PreferredTargetType PreferredTarget { get; private set; }
        public WallBehaviours WallBehaviour { get; private set; }
        public float HelpFriendsRange { get; private set; }
        public bool NeverAttackQuarantineStations { get; private set; }
        public float PassengerReleaseInterval { get; private set; }
        public List<WorldObject> Attackers { get; set; }
        public List<Structure> WallsToDestroy { get; set; }
        public PawnBehaviour CurrentPriority { get; private set; }
        public bool HasBeenInWarTruck { get; set; }
        public Vec2 InitialActionPosition { get; set; }
        public WorldObject ManualTarget { get; set; }
        public int TotalAttackCount { get; private set; }

        // Set this to use only the scripted priorities
        // If this is set when all the scripted/direct priorities are done, pawns will idle
        public bool LockScriptedPriorities { get; set; }

        public override void Update(float deltaSeconds)
        {
            // The cooldown counts down before the early returns, so it keeps running while the
            // weapon recovers or the pawn is mindless; in those cases base.Update is skipped too.
            ActionTimer -= deltaSeconds;

            if (ActiveWeapon != null && ActiveWeapon.IsRecovering())
            {
                return;
            }
            else if (IsMindless)
            {
                return;
            }

            bool actionStarted = false;
            // Only behaviours with FastUpdatesEnabled take part in this pass; a scripted one that
            // acts sets actionStarted and shuts out the data priorities for this call.
            for (int i = 0; i < scriptedPriorities.Count; i ++)
            {
                if (scriptedPriorities[i].FastUpdatesEnabled)
                {
                    if (scriptedPriorities[i].RunAction(pawn))
                    {
                        actionStarted = true;
                        break;
                    }
                }
            }

            // Data priorities are also skipped whenever scripted priorities are locked and at
            // least one is queued, even if none acted; with the lock on and two queued entries
            // that both return false, nothing runs here.
            for (int i = 0; i < priorities.Count && !actionStarted && !(LockScriptedPriorities && scriptedPriorities.Count > 0); i ++)
            {
                if (priorities[i].FastUpdatesEnabled)
                {
                    if (priorities[i].RunAction(pawn))
                    {
                        break;
                    }
                }
            }

            base.Update(deltaSeconds);
        }

        protected override void ThoughtUpdate()
        {
            // Any attack in progress is stopped at the start of each thought, so it continues only
            // if a behaviour starts it again.
            StopAttack();

            if (!IsDazed)
            {
                // A dazed pawn keeps its current speed multiplier; otherwise it goes back to 1
                // before any behaviour may change it.
                BehaviourSpeedMultiplier = 1f;
            }

            bool actionStarted = false;
            if (scriptedPriorities.Count > 0)
            {
                for (int i = 0; i < scriptedPriorities.Count; i ++)
                {
                    if (scriptedPriorities[i].RunAction(pawn))
                    {
                        actionStarted = true;
                        break;
                    }
                    else
                    {
                        if (!LockScriptedPriorities)
                        {
                            // Without the lock, i is always 0 when an entry fails, so the entry
                            // just tried is the head and gets popped, and i-- makes the next pass
                            // try index 0 again; for [A, B] with A failing, A is removed and B is
                            // tried at once. The cooldown is zeroed so the next entry is not held
                            // back.
                            scriptedPriorities.RemoveAt(0);
                            this.ActionTimer = 0f;
                            i--;
                        }
                        else
                        {
                            // With the lock on, a failed entry stays queued and the loop moves on
                            // to the next one; actionStarted is still set, so the data priorities
                            // do not run and the pawn idles when every scripted entry fails.
                            actionStarted = true;
                        }
                    }
                }
            }

            if (!actionStarted)
            {
                float actionTimer = this.ActionTimer;
                for (int i = 0; i < priorities.Count; i++)
                {
                    if (priorities[i].RunAction(pawn))
                    {
                        // Switching priorities resets the one that last won. Example: the timer
                        // was 1.5 before the loop and the new behaviour left it at 1.5, so it is
                        // cleared to 0; had the behaviour set it to 3, the 3 would be kept.
                        if (CurrentPriority != null && CurrentPriority != priorities[i])
                        {
                            CurrentPriority.Reset();

                            // Allow the previously evaluated priority to mark the cooldown
                            // in case it runs a successful action
                            if (this.ActionTimer == actionTimer)
                            {
                                this.ActionTimer = 0f;
                            }
                        }
                        // Only data priorities are recorded here; scripted behaviours never change
                        // CurrentPriority.
                        CurrentPriority = priorities[i];

                        break;
                    }
                }
            }
        }

        public void AddOneTimeBehaviour(PawnBehaviour scriptedBehaviour)
        {
            // Appended at the back, so it runs after every scripted behaviour already queued.
            this.scriptedPriorities.Add(scriptedBehaviour);
        }

        public void ClearScriptedBehaviour()
        {
            this.scriptedPriorities.Clear();
        }

        public void IncrementAttackCount()
        {
            this.TotalAttackCount++;
        }

        public void ResetAttackCount()
        {
            this.TotalAttackCount = 0;
        }

        public void ResetPriority()
        {
            // With no current priority, the next winning priority neither resets a predecessor nor
            // clears the cooldown.
            CurrentPriority = null;
        }

        public void SetPreferredTarget(PawnBehaviour.PreferredTargetType preferredTarget)
        {
            PreferredTarget = preferredTarget;
        }
    }
}
