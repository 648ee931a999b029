/*
 * Models a unit on the world grid. The constructor reads walk and run speed, sight ranges, size,
 * weapons, passengers, death and landing weapons and an optional skill from static data keyed by
 * the pawn name, adjusted by optional spawn attributes. Each frame, Update counts down the timed
 * states (rage, daze, slow, buff, drop), ticks damage-over-time effects and weapon timers, then
 * either follows the navigation path (attacking or stopping at blocking structures) or slides on
 * momentum, and finally updates the skill and controller. The timed states feed multipliers that
 * GetMoveSpeed, GetAttackDamageMultiplier and the reload rate read back. TakeDamage and
 * LastStandingUpdate drive the death-triggered weapon, and the Apply methods keep at most one
 * damage-over-time effect per damage type.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game;
using Obbenor.Game.Data;
using Obbenor.Game.Core;
using Obbenor.Game.AI;
using Obbenor.Game.IOC;

namespace Obbenor.Game.World
{
    /// <summary>
    /// The base class for all units, whether they'd be friendly or enemy.
    /// A unit is a powerful entity that can attack, move, have their health
    /// affected, etc.
    /// </summary>
    public class Pawn : MobileObject
    {
        /// <summary>
        /// Seat requirement at or above which an attacking zombie counts as large; checked once in
        /// the constructor.
        /// </summary>
        private const int LargeSeatCount = 3;

        /// <summary>
        /// Buff fields are written by Buff and read only while buffTimeRemaining is positive; the
        /// multipliers are not reset on expiry, and every reader checks the timer first.
        /// </summary>
        private float buffTimeRemaining;
        private float buffSpeedBonusMultiplier;
        private float buffReloadMultiPlier;
        private float dazeTimeRemaining;
        private float speedSlowTimeRemaining;
        /// <summary>
        /// Signed percentage, which speedSlowMultiplier maps to a factor: -30 becomes 0.7.
        /// </summary>
        private float speedSlowPercentage;
        /// <summary>
        /// Zero means no terrain effect, because GetMoveSpeed applies it only when positive;
        /// UpdateEnvironmentSpeedMultiplier recomputes it each frame.
        /// </summary>
        private float environmentSpeedMultiplier;
        /// <summary>
        /// Starting value of EraseCompletlyCountdown in seconds; LastStandingUpdate decrements it.
        /// </summary>
        private const float EraseCompletlyTime = 5.0f;

        /// <summary>
        /// Negative until SetDropping is called, so IsDropping starts false; Update only counts it
        /// down while it is positive.
        /// </summary>
        private float dropTimeRemaining = -1.0f;
        /// <summary>
        /// Holds at most one effect per damage type, because each Apply method merges a new effect
        /// into an existing one of its type; cleared when armor breaks.
        /// </summary>
        private List<DamageOverTimeEffect> dotEffects;
        /// <summary>
        /// Supplies the speed, damage and reload multipliers while RageTimeRemaining is positive;
        /// Rage replaces it when a different effect arrives.
        /// </summary>
        private WarTruckAbility rageEffect;

        /// <summary>
        /// PawnSize threshold used by IsBigObject.
        /// </summary>
        const float CriterionToJudgeBigObject = 1.5f;

        /// <summary>
        /// Both sounds are overwritten from pawn data in the constructor.
        /// </summary>
        public AudioDataType DeadSound = AudioDataType.Max;
        public AudioDataType WalkSound = AudioDataType.Max;

        public Pawn(WorldEngine worldEngine, Vec2 position, string pawnName,
                    string id, GameTeam team, UserSpawnAttributes spawnAttributes = null) :
            base(worldEngine, pawnName, id, spawnAttributes)
        {
            Position = position;
            Destructable = true;
            Team = team;

            PawnData pawnData = staticData.GetFirstDataComponent<PawnData>(pawnName, false);
            // Walk speed scaled by the spawn bonus coefficient: walk 2 with coefficient 0.5 gives
            // 3; without spawn attributes the bonus is zero.
            baseSpeed = pawnData.WalkSpeed * (1.0f + (spawnAttributes != null ? spawnAttributes.MovementSpeedBonusCoef : 0.0f));
            // Stored as the ratio of run to walk speed: run 4 over walk 2 gives 2.
            RunSpeedMultiplier = pawnData.RunSpeed / pawnData.WalkSpeed;

            ViewRangePawn = pawnData.ViewRangePawn;
            ViewRangeStructure = pawnData.ViewRangeStructure;
            FieldOfViewDegrees = pawnData.FieldOfViewDegrees;
            FieldOfViewDegreesStructure = pawnData.FieldOfViewDegreesStructure;
            BaseDamageMultiplier = 1.0f;

            IsAdvertisementPawn = pawnData.ForAdvertisement;
            PawnSize = pawnData.PawnSize;

            Weapons = new List<Weapon>();
            // Default weapon; the person's current status below may replace it.
            string weaponName = pawnData.DefaultWeapon;
            // Only pawns with people-variant data consult assignment status for their weapon.
            PeopleVariantsData people = staticData.GetFirstDataComponent<PeopleVariantsData>(pawnName, false);

            if (people != null)
            {
                bool isRefugee = false;
                bool isAssigned = false;
                bool isResting = false;
                // Status comes from the site's assignment records for this Id, so the chosen
                // weapon reflects the person's role at spawn time.
                assignmentManager.GetPersonStatus(worldEngine.SiteUserData, Id, out isRefugee, out isAssigned, out isResting);

                // Refugee takes precedence over assigned; resting is checked separately and
                // overrides both when set.
                if (isRefugee)
                {
                    weaponName = people.RefugeeWeapon;

                }
                else if (isAssigned)
                {
                    weaponName = people.AssignedWeapon;
                }

                if (isResting)
                {
                    weaponName = people.RestingWeapon;
                }
            }

            // An empty weapon name leaves the list empty, so the pawn is unarmed; the obstacle
            // handling in Update stops unarmed pawns instead of letting them push on.
            if (!string.IsNullOrEmpty(weaponName))
            {
                WeaponData weaponData = staticData.GetFirstDataComponent<WeaponData>(weaponName, false);
                // The spawn-level weapon attributes, when present, apply to the default weapon.
                WeaponSpawnAttributes weaponAttributes = spawnAttributes != null ? spawnAttributes.WeaponAttributes : null;
                Weapons.Add(new Weapon(worldEngine, weaponData, weaponAttributes));
            }

            // Sort in increasing order of range, so that units prefer to use
            // their weapons with a longer range when they can, instead of
            // closing in to put everything in a short-range firefight.
            Weapons.Sort((Weapon weapon1, Weapon weapon2) => {
                return weapon1.MaxRange.CompareTo(weapon2.MaxRange);
            });

            // Spawn passengers replace the data list only when that list is non-empty;
            // ReleasePassengersOnDestruction is read from data only in the else branch, so it
            // stays false when spawn passengers are used.
            if (spawnAttributes != null && spawnAttributes.PassengersOrResidents != null && spawnAttributes.PassengersOrResidents.Count > 0)
            {
                Passengers = new List<ObjectSpec>(spawnAttributes.PassengersOrResidents);
            }
            else
            {
                Passengers = new List<ObjectSpec>(pawnData.Passengers.ConvertAll(passenger => new ObjectSpec(passenger, null)));
                ReleasePassengersOnDestruction = pawnData.ReleasePassengersOnDestruction;
            }

            Controller = new PawnController(worldEngine, this, pawnName);
            IsSpawnedByUser = false;
            if (spawnAttributes != null)
            {
                IsRefugee = spawnAttributes.IsRefugee;
            }

            // Load the weapon for when this unit dies.
            if (!string.IsNullOrEmpty(pawnData.WeaponTriggeredOnDeath))
            {
                WeaponData weaponData = staticData.GetFirstDataComponent<WeaponData>(pawnData.WeaponTriggeredOnDeath, false);
                WeaponSpawnAttributes weaponAttributes = spawnAttributes != null ? spawnAttributes.WeaponOnDeathAttributes : null;
                // The death weapon takes its own spawn attributes, separate from the default
                // weapon's.
                WeaponTriggeredOnDeath = new Weapon(worldEngine, weaponData, weaponAttributes);
            }
            if (!string.IsNullOrEmpty(pawnData.WeaponTriggeredOnLand))
            {
                WeaponData weaponData = staticData.GetFirstDataComponent<WeaponData>(pawnData.WeaponTriggeredOnLand, false);
                // The landing weapon always gets null attributes, unlike the default and death
                // weapons.
                WeaponTriggeredOnLand = new Weapon(worldEngine, weaponData, null);
            }

            this.DeadSound = pawnData.DeadSound;
            this.WalkSound = pawnData.WalkSound;

            this.EraseCompletlyCountdown = EraseCompletlyTime;  // Default

            AttackZombieData attackZombieData = staticData.GetFirstDataComponent<AttackZombieData>(pawnName, false);
            // Large only when the zombie needs 3 or more seats; pawns without attack-zombie data
            // are never large.
            IsLargeZombie = (attackZombieData != null && attackZombieData.RequiredSeats >= LargeSeatCount) ? true : false;

            this.dotEffects = new List<DamageOverTimeEffect>();

            GoingForOccupying = false;
            ObsessAboutQS = false;
            Banished = false;
            // A skill name that matches no data leaves Skill null, which every skill check in this
            // class handles.
            if (!string.IsNullOrEmpty(pawnData.Skill))
            {
                SkillData skilldata = staticData.GetFirstDataComponent<SkillData>(pawnData.Skill, false);
                if (skilldata != null)
                {
                    Skill = Obbenor.Game.World.Skill.CreateSkill(worldEngine, this, skilldata);
                }
            }

            Invisible = false;
        }

        /// <summary>
        /// Services are looked up from the context on every access rather than cached.
        /// </summary>
        private Context context { get { return worldEngine.Context; } }
        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(true); } }
        private AssignmentManager assignmentManager { get { return context.GetInstance<AssignmentManager>(true); } }
        private ICombatEventHandler combatEventHandler { get { return context.GetInstance<ICombatEventHandler>(true); } }
        private UserRefugeeManager userRefugeeManager { get { return context.GetInstance<UserRefugeeManager>(true); } }

        /// <summary>
        /// There may be multiple weapons, some short-range, some long-range.
        /// </summary>
        public List<Weapon> Weapons { get; private set; }

        /// <summary>
        /// View range to resources or other unmapped refugees
        /// </summary>
        public float ViewRangePawn { get; private set; }

        /// <summary>
        /// View range to structures
        /// </summary>
        public float ViewRangeStructure { get; private set; }
        public float FieldOfViewDegrees { get; private set; }
        public float FieldOfViewDegreesStructure { get; private set; }

        /// <summary>
        /// The unit's passengers. Certain units may be able to have passengers
        /// and use them to let the passengers attack. This could include
        /// hostages or things like that.
        /// </summary>
        public List<ObjectSpec> Passengers { get; set; }

        /// <summary>
        /// Whether or not to release all the passengers when this unit is destroyed.
        /// </summary>
        public bool ReleasePassengersOnDestruction { get; private set; }

        /// <summary>
        /// Gets the unit's controller, wrapped as a unit controller, since we may
        /// want to perform unit-specific commands. Will return null if the
        /// unit's controller is not a unit controller. Read-only.
        /// </summary>
        public PawnController PawnController { get { return this.Controller as PawnController; } }

        /// <summary>
        /// When a unit is occupying a structure, this field should be non-null and
        /// contain the structure it's occupying.
        /// Note: This is only set when the pawn is interacting with a dome. Other dome
        /// interactions will have the pawn set as a child.
        /// </summary>
        public WorldObject OccupyingObject { get; set; }

        /// <summary>
        /// An spwaned pawn by spending the house cleaning cost
        /// </summary>
        public bool IsSpawnedByUser { get; set; }

        /// <summary>
        /// A refugee gained while in last stand
        /// </summary>
        public bool IsRefugee { get; private set; }

        /// <summary>
        /// Raging, increasing its speed and damage, can not be interrupted
        /// </summary>
        public float RageTimeRemaining { get; private set; }
        /// <summary>
        /// Nonzero momentum takes over movement in Update: the pawn slides and does not follow its
        /// path until friction brings momentum below the threshold.
        /// </summary>
        public Vec2 Momentum { get; set; }
        public float RunSpeedMultiplier { get; private set; }
        public Weapon WeaponTriggeredOnDeath { get; private set; }
        public Weapon WeaponTriggeredOnLand { get; set; }

        /// <summary>
        /// This is the multiplier of damage which is completely dependent on the inner status.
        /// For example, wanderers have damage multipliers related to inter-wanderer relationships.
        /// It is multiplied at the top of all the other damage multipliers on GetAttackDamageMultiplier.
        /// </summary>
        public float BaseDamageMultiplier { get; set; }

        public PeopleAbilityCategory Category { get; private set; }
        public List<RefugeeAbilityData> RefugeeAbilityDataList { get; private set; }
        public List<RefugeeLegendaryAbilityData> RefugeeLegendaryAbilityDataList { get; private set; }
        public float EraseCompletlyCountdown { get; private set; }

        /// <summary>
        /// Converts between the stored percentage and a multiplier: 25 gives 1.25 and -30 gives
        /// 0.7; the setter applies the reverse mapping.
        /// </summary>
        private float speedSlowMultiplier
        {
            get { return speedSlowPercentage / 100.0f + 1.0f; }
            set { speedSlowPercentage = (value - 1.0f) * 100.0f; }
        }

        public bool ShootPassenger { get; set; }
        public bool IsLargeZombie { get; set; }

        public bool IsAdvertisementPawn { get; private set; }
        public float PawnSize { get; private set; }

        public bool GoingForOccupying { get; set; }
        public bool ObsessAboutQS { get; set; }
        public bool Banished { get; set; }
        public Skill Skill { get; private set; }
        public bool Invisible { get; set; }

        /// <summary>
        /// Rescales health and the primary weapon from refugee data. Health 100 with HpBonusPct 20
        /// gives MaxHealth 120, truncated to int, and current health is refilled to that value.
        /// Only Weapons[0] is readjusted, which after sorting is the shortest-range weapon.
        /// </summary>
        public void ReadjustPeopleStat(RefugeeData refugeeData, UserSpawnAttributes spawnAttributes = null)
        {
            float hpBonus = spawnAttributes != null ? (refugeeData.Health * (spawnAttributes.HpBonusPct / 100.0f)) : 0.0f;
            float damageBonusCoef = spawnAttributes != null ? spawnAttributes.WeaponAttributes.DamageMultiplier : 1.0f;

            this.MaxHealth = (int)(refugeeData.Health + hpBonus);
            this.Health = this.MaxHealth;
            this.Category = refugeeData.AbilityCategory;
            this.RefugeeAbilityDataList = refugeeData.AbilityList;
            this.RefugeeLegendaryAbilityDataList = refugeeData.LegendaryAbilityList;

            if (this.Weapons.Count > 0)
            {
                this.Weapons[0].ReadjustPeopleWeaponData(refugeeData, damageBonusCoef);
            }
        }

        /// <summary>
        /// Delegates to the controller's navigation manager, so the controller must be a
        /// PawnController for this to work.
        /// </summary>
        protected override Vec2 GetMoveWaypoint()
        {
            return this.PawnController.NavManager.GetMoveWaypoint();
        }

        /// <summary>
        /// Runs after death. It counts down the erase timer and, on each call, prepares and fires
        /// the death weapon at the pawn's own position until the weapon reports its last shot, then
        /// drops the weapon so it never fires again.
        /// </summary>
        public void LastStandingUpdate(float deltaSeconds)
        {
            this.EraseCompletlyCountdown -= deltaSeconds;

            if (WeaponTriggeredOnDeath != null)
            {
                WeaponTriggeredOnDeath.UpdatePrepare(deltaSeconds);
                WeaponTriggeredOnDeath.Attack(this, this.Position);

                if (WeaponTriggeredOnDeath.LastStandingShot)
                {
                    WeaponTriggeredOnDeath = null;
                }
            }
        }

        /// <summary>
        /// (based on the seconds elapsed)
        /// </summary>
        public override void Update(float deltaSeconds)
        {
            // When rage runs out, the combat handler is notified once, on the frame the timer
            // crosses zero.
            if (this.RageTimeRemaining > 0.0f)
            {
                this.RageTimeRemaining -= deltaSeconds;

                if (this.RageTimeRemaining <= 0.0f)
                {
                    combatEventHandler.SetRaging(this, false);
                }
            }

            if (this.dazeTimeRemaining > 0.0f)
            {
                this.dazeTimeRemaining -= deltaSeconds;
            }

            if (this.speedSlowTimeRemaining > 0.0f)
            {
                this.speedSlowTimeRemaining -= deltaSeconds;
            }

            if (this.buffTimeRemaining > 0.0f)
            {
                this.buffTimeRemaining -= deltaSeconds;
            }

            if (this.dropTimeRemaining > 0.0f)
            {
                this.dropTimeRemaining -= deltaSeconds;
            }

            // RemoveAt(i--) steps the index back so the element shifted into slot i is not
            // skipped; an effect is dropped once its Update returns false.
            for (int i = 0; i < dotEffects.Count; ++i)
            {
                if ((dotEffects[i].Update(deltaSeconds)) == false)
                {
                    dotEffects.RemoveAt(i--);
                }
            }

            // Reload time advances at a scaled rate. Rage 1.5 with a 20 percent buff (1.2) gives
            // 1.8 seconds of reload per real second, while daze multiplies by zero and freezes
            // reload regardless of other bonuses.
            float reloadDeltaSeconds = deltaSeconds;
            if (this.RageTimeRemaining > 0.0f)
            {
                reloadDeltaSeconds *= rageEffect.RageReloadMultiplier;
            }

            if (this.dazeTimeRemaining > 0.0f)
            {
                reloadDeltaSeconds *= 0.0f;
            }

            if (this.buffTimeRemaining > 0.0f)
            {
                reloadDeltaSeconds *= this.buffReloadMultiPlier;
            }

            if (this.Skill != null && this.Skill.IsActivated())
            {
                reloadDeltaSeconds *= this.Skill.GetBonusAttackSpeed();
            }

            // Update the preparing and reload times for the weapons.
            for (int i = 0; i < this.Weapons.Count; i++)
            {
                // A pawn still travelling loses its weapon preparation every frame, so preparing
                // only progresses once navigation reports arrival. Preparation and recovery run on
                // real time; only reload uses the scaled rate.
                if (!this.PawnController.NavManager.Arrived())
                {
                    this.Weapons[i].ResetPreparing();
                }
                this.Weapons[i].Update(deltaSeconds);
                this.Weapons[i].UpdateReload(reloadDeltaSeconds);

                if (this.Weapons[i].IsPreparing)
                {
                    this.Weapons[i].UpdatePrepare(deltaSeconds);
                }

                if (this.Weapons[i].IsRecovering())
                {
                    this.Weapons[i].UpdateRecovery(deltaSeconds);
                }
            }

            // A pawn inside a structure during combat skips movement, skill and controller
            // updates, but the timers and weapons above have already ticked.
            if (this.OccupyingObject != null && worldEngine.Mode == WorldEngine.SimMode.Combat)
            {
                return;
            }

            // Refreshed before any movement this frame so GetMoveSpeed reads the terrain under the
            // pawn's current square.
            this.UpdateEnvironmentSpeedMultiplier();

            // Move base update.
            base.Update(deltaSeconds);

            // Check to make sure our momentum is zero, so we can
            // move or attack.
            if (this.Momentum.sqrMagnitude < 0.010000001f)
            {
                // Path following only happens when momentum is negligible, and a blocking
                // structure is dealt with before the pawn moves.
                if (this.PawnController.NavManager != null && !this.PawnController.NavManager.Arrived())
                {
                    // Don't do anything if we're pushing or being pushed by another unit.
                    // Don't stop if the object we're waiting for is a unit, because it may have moved.
                    Structure nextUpcomingObstacle = this.PawnController.NavManager.GetNextUpcomingObstacle();
                    // Set when a structure blocks the path, the pawn is armed, but no weapon can
                    // hit it yet; the pawn then keeps walking instead of stopping.
                    bool ignoreNearbyBlockingObjects = false;
                    if (nextUpcomingObstacle != null)
                    {
                        // At this point, target structure is in the way.
                        Weapon weaponForStructure = this.GetWeaponToHitTarget(nextUpcomingObstacle);
                        // Unarmed pawns stop at the obstacle, while armed pawns that cannot reach
                        // it keep moving closer.
                        if (weaponForStructure == null)
                        {
                            if (this.Weapons.Count > 0)
                            {
                                ignoreNearbyBlockingObjects = true;
                            }
                            else
                            {
                                this.PawnController.NavManager.Stop();
                            }
                        }
                        else if (nextUpcomingObstacle.Team != this.Team)	// Can not attack teams within the same team
                        {
                            // The pawn attacks instead of moving this frame and advances only once
                            // the obstacle no longer blocks the path.
                            weaponForStructure.Attack(this, nextUpcomingObstacle);
                        }
                        else
                        {
                            this.PawnController.NavManager.Stop();  // Finally, if we're blocked by a friendly unit, just stop.
                        }
                    }

                    if (nextUpcomingObstacle == null || ignoreNearbyBlockingObjects)
                    {
                        UpdatePosition(deltaSeconds);
                    }
                }
            }
            else
            {
                // Update the position based on momentum.
                Vec2 translation = this.Momentum * deltaSeconds;
                Vec2 newPosition = this.Position + translation;

                // Allow translation if there's nothing in the way in the new position.
                if (worldEngine.World.NavGrid.GetGridSquareContainingPosition(newPosition, true).OccupyingStructure == null)
                {
                    // Momentum only carries the pawn onto squares without a structure; otherwise
                    // the pawn stays put while its momentum still decays.
                    this.Position = newPosition;
                }

                // Decay the momentum based on world friction.
                float deceleration = worldEngine.WorldFriction * deltaSeconds;
                // Friction is subtracted along the momentum direction: friction 2 over 0.5 seconds
                // removes 1 unit of speed.
                this.Momentum -= this.Momentum.normalized * deceleration;

                // Make it obvious that we stopped moving (if there's any more nav
                // left where we were going) by checking for threshholds where we
                // won't be moving ever because we're going too slow.
                if (this.Momentum.sqrMagnitude < 0.010000001f || this.Momentum.sqrMagnitude < (deceleration * deceleration))
                {
                    // Zeroed when tiny or when one more frame's deceleration would exceed it,
                    // which keeps the subtraction from pushing momentum past zero and reversing
                    // its direction.
                    this.Momentum = Vec2.zero;

                    // If we haven't reached our target yet, just reset the point we're going to
                    // and re-compute the path from the new tile we're standing on.
                    if (!this.PawnController.NavManager.Arrived())
                    {
                        // Restarts navigation to the same target from the current tile, since the
                        // slide may have moved the pawn off its path.
                        Vec2 target = this.PawnController.NavManager.MoveTarget;
                        this.PawnController.NavManager.Stop();
                        this.PawnController.NavManager.MoveToTarget(target, false, null, true);
                    }

                    // Update controller thoughts, because we're going to be a bit jumpy.
                    this.Controller.ScheduleThoughtUpdate();
                }
            }

            // Skill and controller update last, after this frame's position change.
            if (this.Skill != null)
            {
                this.Skill.Update(deltaSeconds);
            }

            this.Controller.Update(deltaSeconds);
        }

        /// <summary>
        /// Gets the maximum range of the longest range weapon.
        /// </summary>
        /// <returns>The max weapon range.</returns>
        public float GetMaxWeaponRange()
        {
            if(this.Weapons != null && this.Weapons.Count > 0)
            {
                // Weapons are sorted by ascending MaxRange, so the last one has the longest range;
                // the result is zero when unarmed.
                return this.Weapons[this.Weapons.Count - 1].MaxRange;
            }
            return 0;
        }

        /// <summary>
        /// Gets the first weapon that can hit the target.
        /// </summary>
        /// <returns>The weapon to hit target.</returns>
        /// <param name="target">Target.</param>
        /// <param name="useMaxRange">If set to <c>true</c> use maximum range.</param>
        public Weapon GetWeaponToHitTarget(WorldObject target, bool useMaxRange = false)
        {
            if (Weapons != null)
            {
                // First make sure we have clear line of sight
                if (!HasClearLineToTarget(target, null))
                {
                    return null;
                }

                // Weapons are checked in their sorted ascending-range order and the first whose
                // InRange passes is returned; the third argument passed to InRange is the negation
                // of useMaxRange.
                for (int i = 0; i < Weapons.Count; i++)
                {
                    if (Weapons[i].InRange(this, target, !useMaxRange))
                    {
                        return Weapons[i];
                    }
                }
            }
            return null;
        }

        public override float GetEffectiveSightRange()
        {
            // Returns the larger of the two view ranges; GetSightRangeMin returns the smaller.
            if (this.ViewRangePawn >= this.ViewRangeStructure)
            {
                return this.ViewRangePawn;
            }
            else
            {
                return this.ViewRangeStructure;
            }
        }

        public float GetSightRangeMin()
        {
            if (this.ViewRangePawn < this.ViewRangeStructure)
            {
                return this.ViewRangePawn;
            }
            else
            {
                return this.ViewRangeStructure;
            }
        }

        public float GetSightRangePawn()
        {
            return ViewRangePawn;
        }

        public float GetSightRangeStructure()
        {
            return ViewRangeStructure;
        }

        public override bool IsAttackable()
        {
            // Pawns inside a structure or flying cannot be targeted.
            return this.IsAlive() && OccupyingObject == null && IsFlying == false;
        }

        public void Rage(WarTruckAbility rageEffect, float durationSeconds)
        {
            // Reapplying the same effect while it is active only refreshes the duration, with no
            // second raging event. A different effect, or one applied after rage expired, replaces
            // the stored effect and notifies the handler.
            if (this.rageEffect == rageEffect && this.RageTimeRemaining > float.Epsilon)
            {
                RageTimeRemaining = durationSeconds;
            }
            else
            {
                this.rageEffect = rageEffect;
                this.RageTimeRemaining = durationSeconds;

                this.combatEventHandler.SetRaging(this, true);
            }
        }

        public void Daze(float durationSeconds)
        {
            // Overwrites any remaining daze rather than extending it, even with a shorter
            // duration.
            dazeTimeRemaining = durationSeconds;
        }

        public void SpeedSlow(float speedSlowPercentage, float durationSeconds)
        {
            // A new slow replaces both the percentage and the duration of any existing one.
            this.speedSlowPercentage = speedSlowPercentage;
            speedSlowTimeRemaining = durationSeconds;
        }

        protected override float GetMoveSpeed()
        {
            // Bleeding pins the pawn in place regardless of other bonuses.
            if (GetBleeding() != null)
            {
                return 0.0f;
            }

            // Multipliers compound: rage 1.5 with a -30 percent slow (0.7) gives 1.05 times base
            // speed, and daze zeroes the result.
            float speedBonusMultiplier = 1.0f;
            if (this.RageTimeRemaining > 0.0f)
            {
                speedBonusMultiplier *= rageEffect.RageSpeedMultiplier;
            }

            if (this.dazeTimeRemaining > 0.0f)
            {
                speedBonusMultiplier *= 0.0f;
            }

            if (this.buffTimeRemaining > 0.0f)
            {
                speedBonusMultiplier *= this.buffSpeedBonusMultiplier;
            }

            if (this.speedSlowTimeRemaining > 0.0f)
            {
                speedBonusMultiplier *= this.speedSlowMultiplier;
            }

            if (this.environmentSpeedMultiplier > 0.0f)
            {
                speedBonusMultiplier *= this.environmentSpeedMultiplier;
            }
            if (this.Skill != null && this.Skill.IsActivated())
            {
                speedBonusMultiplier *= this.Skill.GetBonusMovementSpeed();
            }
            return base.GetMoveSpeed() * speedBonusMultiplier;
        }

        public override float GetAttackDamageMultiplier()
        {
            // Base multiplier times the rage and skill bonuses, then times the inherited
            // multiplier.
            float multiplier = this.BaseDamageMultiplier;

            if (this.RageTimeRemaining > 0.0f)
            {
                multiplier *= rageEffect.RageDamageMultiplier;
            }
            if (this.Skill != null && this.Skill.IsActivated())
            {
                multiplier *= this.Skill.GetBonusDamage();
            }
            return base.GetAttackDamageMultiplier() * multiplier;
        }

        public override void TakeDamage(float damageAmount)
        {
            // Old values are captured so the checks below fire only on the transition, not on
            // every later hit once armor or health is at zero.
            float oldHealth = this.Health;
            float oldArmor = this.Armor;

            base.TakeDamage(damageAmount);

            if (this.Armor <= 0 && oldArmor > 0)
            {
                combatEventHandler.OnArmorBroken(this);
                // Breaking armor clears every damage-over-time effect, not just one type.
                dotEffects.Clear();
            }

            // Trigger the special effect if this unit just died.
            if (this.WeaponTriggeredOnDeath != null && Health <= 0 && oldHealth > 0)
            {
                // Fires once at the moment of death; LastStandingUpdate keeps firing the same
                // weapon afterwards.
                this.WeaponTriggeredOnDeath.Attack(this, this.Position);
            }
        }

        public override bool IsPawn()
        {
            return true;
        }

        public void ApplyAcid(float duration, float interval, float damagePerInterval, WorldObject attacker)
        {
            // A second application merges into the existing acid effect through Combine instead of
            // adding a separate entry.
            DamageOverTimeEffect acidDamage = new DamageOverTimeEffect(worldEngine, this, duration, interval, damagePerInterval, true, attacker);

            DamageOverTimeEffect acid = GetAcid();
            if (acid != null)
            {
                acid.Combine(acidDamage);
            }
            else
            {
                dotEffects.Add(acidDamage);
            }
        }

        public void ApplyBurning(float duration, float damagePerSecond, WorldObject attacker)
        {
            DamageOverTimeEffect burnDamage = new DamageOverTimeEffect(worldEngine, this, duration, damagePerSecond, attacker, DamageOverTimeEffect.DamageTypes.Burning);

            DamageOverTimeEffect burning = GetBurning();
            if (burning != null)
            {
                burning.Combine(burnDamage);
            }
            else
            {
                dotEffects.Add(burnDamage);
            }
        }

        public void ApplyPoison(float duration, float interval, float damagePerInterval, int cumulMax, WorldObject attacker)
        {
            // cumulMax is passed to the new effect; merging with an existing poison goes through
            // Combine, as for the other types.
            DamageOverTimeEffect PoisonDamage = new DamageOverTimeEffect(worldEngine, this, duration, interval, damagePerInterval, cumulMax, true, attacker);

            DamageOverTimeEffect poisoned = GetPoisoned();
            if (poisoned != null)
            {
                poisoned.Combine(PoisonDamage);
            }
            else
            {
                dotEffects.Add(PoisonDamage);
            }
        }

        public void ApplyBleeding(float duration, float damagePerSecond, WorldObject attacker)
        {
            DamageOverTimeEffect burnDamage = new DamageOverTimeEffect(worldEngine, this, duration, damagePerSecond, attacker, DamageOverTimeEffect.DamageTypes.Bleeding);

            DamageOverTimeEffect bleeding = GetBleeding();
            if (bleeding != null)
            {
                bleeding.Combine(burnDamage);
            }
            else
            {
                dotEffects.Add(burnDamage);
            }
        }

        /// <summary>
        /// Each of these getters returns the single effect of its type, or null when none is
        /// active.
        /// </summary>
        public DamageOverTimeEffect GetBurning()
        {
            return dotEffects.Find((DamageOverTimeEffect effect) => effect.DamageType == DamageOverTimeEffect.DamageTypes.Burning);
        }

        public DamageOverTimeEffect GetPoisoned()
        {
            return dotEffects.Find((DamageOverTimeEffect effect) => effect.DamageType == DamageOverTimeEffect.DamageTypes.Poison);
        }

        public DamageOverTimeEffect GetAcid()
        {
            return dotEffects.Find((DamageOverTimeEffect effect) => effect.DamageType == DamageOverTimeEffect.DamageTypes.Acid);
        }

        public DamageOverTimeEffect GetBleeding()
        {
            return dotEffects.Find((DamageOverTimeEffect effect) => effect.DamageType == DamageOverTimeEffect.DamageTypes.Bleeding);
        }

        public bool IsBuffable()
        {
            // Buff itself does not check this, so calling Buff while a buff runs overwrites it.
            return (buffTimeRemaining <= 0.0f);
        }

        public void Buff( float buffSpeedBonus, float buffReloadBonus, float buffDuration)
        {
            // Percent bonuses become multipliers: 20 gives 1.2 and -10 gives 0.9.
            this.buffSpeedBonusMultiplier = 1.0f + (buffSpeedBonus / 100.0f);
            this.buffReloadMultiPlier = 1.0f + (buffReloadBonus / 100.0f);
            this.buffTimeRemaining = buffDuration;
        }

        public void UpgradeGreatZombie(int levelUpgrade)
        {
            // Find target data
            GreatZombieData data = staticData.GetFirstDataComponent<GreatZombieData>(this.Name, false);
            if (data == null)
            {
                logger.LogError("Great zombie datas are missing");
                return;
            }

            // Hp recovery
            this.Health = Math.Min(this.MaxHealth, this.Health + (this.MaxHealth * data.HealthRecoveredOnEatingPct / 100.0f));

            // Damage upgrade
            if (Weapons.Count <= 0 || Weapons[0] == null)
            {
                logger.LogWarning("Great zombie weapon is missing");
                return;
            }
            // levelUpgrade indexes data.Damage directly, so it must lie within that array.
            Weapons[0].DamageUpgrade(data.Damage[levelUpgrade]);
        }

        public bool IsSafeFromAttack(bool includingCloaking = true)
        {
            // Returns true only for attack-team pawns that are on a square whose structure is
            // flagged SafeFromAttack, flying, dropping, carrying passengers, or invisible unless
            // includingCloaking is false.
            Structure target = worldEngine.World.NavGrid.GetGridSquareContainingPosition(Position, true).OccupyingStructure;

            return (Team == WorldObject.GameTeam.Attack &&
                   (((target != null && target.SafeFromAttack == true) || (IsFlying || IsDropping() || Passengers.Count > 0)) ||
                    (includingCloaking && Invisible)));
        }

        public float GetDazeTimeRemaining()
        {
            return dazeTimeRemaining;
        }

        public void SetDropping()
        {
            // Marks a 0.3 second drop, which Update counts down.
            dropTimeRemaining = 0.3f;
        }

        public bool IsDropping()
        {
            return (dropTimeRemaining > 0.0f);
        }

        public float GetDropTime()
        {
            return dropTimeRemaining;
        }

        public bool CanSeeWholePath(List<NavNode> path)
        {
            // True when no node lies beyond the structure view range, comparing squared distances
            // to avoid a square root; an empty path returns true.
            return (path.Find((NavNode node) =>
                                {
                                    return ((node.Position - Position).sqrMagnitude > ((ViewRangeStructure * ViewRangeStructure)));
                                }
                            ) == null);

        }

        private void UpdateEnvironmentSpeedMultiplier()
        {
            // Slow down by target structure. And only for rampaging ground zombie.
            if (worldEngine.Mode != WorldEngine.SimMode.Combat || Team != WorldObject.GameTeam.Attack || (Passengers != null && Passengers.Count > 0))
            {
                environmentSpeedMultiplier = 0.0f;
                return;
            }

            GridSquare square = worldEngine.World.NavGrid.GetGridSquareContainingPosition(Position, true);
            Structure target = square.OccupyingStructure;
            if (target == null)
            {
                environmentSpeedMultiplier = 0.0f;
                return;
            }

            SlowEnemiesNearbyData data = staticData.GetFirstDataComponent<SlowEnemiesNearbyData>(target.Name, false);
            // A SlowPercentage of -40 gives 0.6; a structure without slow data gives zero, which
            // GetMoveSpeed ignores.
            environmentSpeedMultiplier = (data != null) ? (data.SlowPercentage / 100.0f + 1.0f) : 0.0f;
        }

        public bool IsBigObject()
        {
            return PawnSize >= CriterionToJudgeBigObject;
        }

        public Structure GetHomeStation()
        {
            // The current assignment takes precedence over accommodation; each looks up the world
            // object by id and casts it to Structure.
            AssignmentUserData assignmentData = assignmentManager.GetPersonsCurrentAssignment(worldEngine.SiteUserData, Id);
            if (assignmentData != null)
            {
                return (Structure)worldEngine.GetWorldObjectFromId(assignmentData.Id);
            }

            AccommodationData accommodationData = userRefugeeManager.GetAccommodationContainingRefugee(worldEngine.SiteUserData, Id);
            if (accommodationData != null)
            {
                return (Structure)worldEngine.GetWorldObjectFromId(accommodationData.StructureId);
            }

            return null;
        }

        public override float GetDamageResistance()
        {
            float resist = base.GetDamageResistance();
            if (this.Skill != null && this.Skill.IsActivated())
            {
                // Skill resistance scales the base value down: base 1.0 with skill resistance 0.25
                // gives 0.75.
                resist *= (1.0f - this.Skill.GetDamageResistance());
            }
            return resist;
        }

        public void UseSkill()
        {
            // Does nothing when there is no skill or it is not available.
            if (this.Skill != null && this.Skill.Available())
            {
                this.Skill.DoSkill();
            }
        }

        public void StopAttack()
        {
            // Stops every weapon, not only one that is currently attacking.
            for(int i=0;i<Weapons.Count; i++)
            {
                Weapons[i].StopAttack();
            }
        }
    }
}
