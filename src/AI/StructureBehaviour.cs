/*
 * Provides structure AI actions. GetAiAction maps a Priority to one of the evaluation methods,
 * each of which checks the world's pawns for one structure and returns true when it acted that
 * tick. The instance keeps state between calls: persistentTarget ties AttackNearestNewEnemy to one
 * pawn across ticks, and appeared lets DetonateOnTrigger fire only after AppearOnTrigger has
 * revealed the structure. Range checks compare squared distances against squared radii, so no
 * square root is needed. Attack methods pick a target and hand it to the structure's controller.
 */
using Obbenor.Game.IOC;
using Obbenor.Game.World;

namespace Obbenor.Game.AI
{
    public class StructureBehaviour
    {
        public delegate bool EvaluateAction(Structure actingStructure);

        private WorldEngine worldEngine;
        /// <summary>
        /// Pawn chosen by AttackNearestNewEnemy. It is kept until it dies, leaves weapon range,
        /// becomes safe from attack, or the controller's attack target changes.
        /// </summary>
        private Pawn persistentTarget;
        /// <summary>
        /// Set only by AppearOnTrigger. DetonateOnTrigger does nothing until it is true.
        /// </summary>
        private bool appeared;

        public enum Priority
        {
            AttackNearestNewEnemy = 0,
            ReleaseOccupants,
            AppearOnTrigger,
            DetonateOnTrigger,
            AttackNearestEnemy,
            ActivateOnTrigger,
            AreaAttackSelfWhenTargetsInRange,
        }

        public StructureBehaviour(WorldEngine worldEngine)
        {
            this.worldEngine = worldEngine;
        }

        private Context context
        {
            get
            {
                return worldEngine.Context;
            }
        }

        /// <summary>
        /// Resolved from the context on every access, not cached.
        /// </summary>
        private ICombatEventHandler combatEventHandler
        {
            get
            {
                return context.GetInstance<ICombatEventHandler>();
            }
        }

        public EvaluateAction GetAiAction(Priority priority)
        {
            switch (priority)
            {
                case Priority.AttackNearestNewEnemy:
                    return AttackNearestNewEnemy;

                case Priority.ReleaseOccupants:
                    return ReleaseOccupants;

                case Priority.AppearOnTrigger:
                    return AppearOnTrigger;

                case Priority.DetonateOnTrigger:
                    return DetonateOnTrigger;

                case Priority.AttackNearestEnemy:
                    return AttackNearestEnemy;

                case Priority.ActivateOnTrigger:
                    return ActivateOnTrigger;

                case Priority.AreaAttackSelfWhenTargetsInRange:
                    return AreaAttackSelfWhenTargetsInRange;

            }

            // Any Priority value without a case gets an action that never acts.
            return delegate(Structure actingStructure)
                       {
                           return false;
                       }; 
        }

        public bool AttackNearestEnemy(Structure actingStructure)
        {
            if (actingStructure.DefenceWeapon == null)
            {
                return false;
            }

            return AttackNearestEnemy(actingStructure, actingStructure.DefenceWeapon);
        }

        public bool AttackNearestEnemy(Structure actingStructure, Weapon weapon)
        {
            Pawn foundTarget = null;
            float foundDistance = float.MaxValue;

            var pawns = worldEngine.World.GetPawns();
            while (pawns.MoveNext())
            {
                // A candidate must be an enemy, visible, within weapon range and not safe from
                // attack.
                if (actingStructure.IsEnemyToward(pawns.Current) && pawns.Current.Visible && weapon.InRange(actingStructure, pawns.Current))
                {
                    if (pawns.Current.IsSafeFromAttack())
                    {
                        continue;
                    }

                    // Squared distance is enough for ordering nearest targets. A pawn offset (3,4)
                    // from the structure scores 25.
                    float targetDistance = (pawns.Current.Position - actingStructure.Position).sqrMagnitude;
                    // The line-of-sight check runs only for pawns nearer than the current best, so
                    // farther pawns skip it.
                    if (targetDistance < foundDistance && actingStructure.HasClearLineToTarget(pawns.Current))
                    {
                        foundDistance = targetDistance;
                        foundTarget = pawns.Current;
                    }
                }
            }

            if (foundTarget == null)
            {
                return false;
            }

            // Turns the structure to face the chosen target before the attack starts.
            actingStructure.TargetRotation = Vec2.GetClockwiseRotationFromNorth((foundTarget.Position - actingStructure.Position).normalized);

            actingStructure.Controller.StartAttack(foundTarget, weapon);
            return true;
        }

        public bool AttackNearestNewEnemy(Structure actingStructure)
        {
            if (actingStructure.DefenceWeapon == null)
            {
                return false;
            }

            // If the controller is attacking something else, the kept target no longer applies,
            // and a fresh search follows.
            if (actingStructure.StructureController.AttackTarget != persistentTarget)
            {
                persistentTarget = null;
            }

            if (persistentTarget == null)
            {
                if (AttackNearestEnemy(actingStructure, actingStructure.DefenceWeapon))
                {
                    // A successful search stores whatever pawn the controller now targets, so
                    // later ticks track it.
                    persistentTarget = actingStructure.Controller.AttackTarget as Pawn;
                    return true;
                }
            }
            else
            {
                // While the kept target stays valid, the method falls through and returns false,
                // leaving the running attack untouched. Once the target is invalid, the attack is
                // stopped.
                if (!persistentTarget.IsAlive() || !actingStructure.DefenceWeapon.InRange(actingStructure, persistentTarget) || persistentTarget.IsSafeFromAttack())
                {
                    persistentTarget = null;
                    actingStructure.StructureController.StopAttack();
                    return false;
                }
            }

            return false;
        }

        public bool ReleaseOccupants(Structure actingStructure)
        {
            if (actingStructure.AssignedOccupants.Count == 0)
            {
                return false;
            }

            var pawns = worldEngine.World.GetPawns();
            while (pawns.MoveNext())
            {
                if (actingStructure.IsEnemyToward(pawns.Current))
                {
                    // Squared distance is compared with the squared ReleaseRange, so a range of 5
                    // admits pawns closer than 25 squared units. Every enemy in range calls
                    // ExpelEveryone again.
                    if ((pawns.Current.Position - actingStructure.Position).sqrMagnitude < System.Math.Pow(actingStructure.StructureController.ReleaseRange, 2))
                    {
                        actingStructure.ExpelEveryone();
                    }
                }
            }

            // Returns false in every case, even after expelling occupants.
            return false;
        }

        public bool AppearOnTrigger(Structure actingStructure)
        {
            if (!actingStructure.Visible)
            {
                var pawns = worldEngine.World.GetPawns();
                while (pawns.MoveNext())
                {
                    // Only enemies carrying no passengers can reveal the structure.
                    if (actingStructure.IsEnemyToward(pawns.Current) && pawns.Current.Passengers.Count == 0)
                    {
                        if ((pawns.Current.Position - actingStructure.Position).sqrMagnitude < System.Math.Pow(actingStructure.StructureController.TriggerRadius, 2))
                        {
                            actingStructure.Visible = true;
                            // Starts the countdown that DetonateOnTrigger waits for.
                            actingStructure.StructureController.ActionTimer = actingStructure.StructureController.DetonationTimer;
                            appeared = true;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public bool DetonateOnTrigger(Structure actingStructure)
        {
            // Blocked while the countdown runs, in Home or Visit mode, or before the structure has
            // appeared.
            if (actingStructure.StructureController.ActionTimer > 0 || worldEngine.Mode == WorldEngine.SimMode.Home || worldEngine.Mode == WorldEngine.SimMode.Visit || !appeared)
            {
                return false;
            }

            if (actingStructure.DefenceWeapon != null)
            {
                // The structure attacks itself, then loses its weapon and its health, so the
                // detonation happens only once.
                actingStructure.Controller.AttackTarget = actingStructure;
                actingStructure.DefenceWeapon.Attack(actingStructure, actingStructure);
                combatEventHandler.OnDetonate(actingStructure);
                actingStructure.DefenceWeapon = null;
                actingStructure.Health = 0;
                return true;
            }

            return false;
        }

        public bool ActivateOnTrigger(Structure actingStructure)
        {
            if (actingStructure.AttachedLoudspeaker != null)
            {
                var pawns = worldEngine.World.GetPawns();
                while (pawns.MoveNext())
                {
                    if (actingStructure.IsEnemyToward(pawns.Current))
                    {
                        // Flying pawns do not trigger the loudspeaker, and neither does any pawn
                        // while the structure is disabled.
                        if ((pawns.Current.Position - actingStructure.Position).sqrMagnitude < System.Math.Pow(actingStructure.AttachedLoudspeaker.TriggerArea, 2)
                            && actingStructure.DisabledTimeRemaining <= 0
                            && !pawns.Current.IsFlying)
                        {
                            if (!actingStructure.AttachedLoudspeaker.IsActive)
                            {
                                actingStructure.AttachedLoudspeaker.SetActive(true);
                                combatEventHandler.OnLoudspeakerActive(actingStructure, true);
                            }

                            // Returns true for as long as an enemy stays in the area, even when
                            // the loudspeaker was already on.
                            return true;
                        }
                    }
                }

                // No enemy in trigger area, just deactivate loudspeaker
                if (actingStructure.AttachedLoudspeaker.IsActive)
                {
                    actingStructure.AttachedLoudspeaker.SetActive(false);
                    combatEventHandler.OnLoudspeakerActive(actingStructure, false);
                    // Switching off also restores the loudspeaker's radius.
                    actingStructure.AttachedLoudspeaker.ResetLoudspeakerRadius();
                }
            }
            return false;
        }

        public bool AreaAttackSelfWhenTargetsInRange(Structure actingStructure)
        {
            if (actingStructure.DefenceWeapon != null)
            {
                var pawns = worldEngine.World.GetPawns();

                while (pawns.MoveNext())
                {
                    // The first enemy inside the weapon's area radius that is neither flying nor
                    // invisible triggers a self-targeted area attack. Unlike DetonateOnTrigger,
                    // the structure keeps its weapon and its health.
                    if (actingStructure.IsEnemyToward(pawns.Current)
                        && (pawns.Current.Position - actingStructure.Position).sqrMagnitude < System.Math.Pow(actingStructure.DefenceWeapon.AreaDamageRadius, 2)
                        && !pawns.Current.IsFlying && !pawns.Current.Invisible)
                    {
                        actingStructure.Controller.AttackTarget = actingStructure;
                        actingStructure.DefenceWeapon.Attack(actingStructure, actingStructure);
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
