/*
 * Drives a pawn through upgrade stages by eating nearby non-enemy pawns that CargoTruckManager
 * marks as eatable. Each stage starts only once the pawn's TotalAttackCount reaches that stage's
 * limit from attackCountLimits. The pawn then searches within ViewZombieDistance for as long as
 * its ActionTimer stays positive. It runs to the chosen target and eats it. When the target's own
 * timer runs out, the pawn upgrades, the target is despawned, and the next stage begins. The stage
 * counter and target are kept in fields across calls.
 */
using System.Collections.Generic;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Util;
using Obbenor.Game.World;

namespace Obbenor.Game.AI
{
    public class EatZombieBehaviour : PawnBehaviour
    {
        private const float EatRange = 2;
        
        /// <summary>
        /// Attack-count thresholds, one per upgrade stage, indexed by upgradeState.
        /// </summary>
        private readonly List<int> attackCountLimits;
        
        private GreatZombieData greatZombieData;
        private Pawn targetZombie;
        private int upgradeState;
        private float zombieTime;
        private float eatTime;
        private float viewDistance;
        private float resumeZombieTime;

        private CargoTruckManager cargoTruckManager => context.GetInstance<CargoTruckManager>();
        private ICombatEventHandler combatEventHandler => context.GetInstance<ICombatEventHandler>();
        
        public EatZombieBehaviour(WorldEngine worldEngine) : base(worldEngine)
        {
            attackCountLimits = DataUtil.GetGreatZombieAttacksData();
        }

        protected override bool DoAction(Pawn actingPawn)
        {
            // Loaded on the first call from the data entry matching the acting pawn's name, and
            // cached for this instance.
            if (greatZombieData == null)
            {
                greatZombieData = staticData.GetFirstDataComponent<GreatZombieData>(actingPawn.Name);
                eatTime = greatZombieData.EatTime;
                zombieTime = greatZombieData.ZombieTime;
                viewDistance = greatZombieData.ViewZombieDistance;
            }
            
            // Once every stage has been used, the behaviour stays inactive.
            if (upgradeState >= attackCountLimits.Count)
            {
                return false;
            }

            var totalAttackCount = actingPawn.PawnController.TotalAttackCount;
            
            // Below the threshold, the timer is re-primed to zombieTime so the search window
            // starts full. For example, with limits [5,12] at stage 0, an attack count of 3 waits.
            if (totalAttackCount < attackCountLimits[upgradeState])
            {
                actingPawn.PawnController.ActionTimer = zombieTime;
                return false;
            }
            
            // Searching happens only while the timer is positive. Returning true with no target
            // keeps the behaviour active during the search.
            if (targetZombie == null && actingPawn.PawnController.ActionTimer > 0)
            {
                targetZombie = FetchTargetZombie(actingPawn);
                if (targetZombie == null)
                {
                    return true;
                }

                // A positive value marks that a target has been locked for this stage. The check
                // below uses it to tell a finished search from an active hunt.
                resumeZombieTime = actingPawn.PawnController.ActionTimer;
            }

            // The search window expired without finding a target, so the attack count is cleared
            // and the pawn must build it up again.
            if (targetZombie == null && resumeZombieTime <= 0)
            {
                actingPawn.PawnController.ResetAttackCount();
                return false;
            }

            if (!ZombieReached(actingPawn, targetZombie))
            {
                actingPawn.PawnController.BehaviourSpeedMultiplier = actingPawn.RunSpeedMultiplier;
                actingPawn.PawnController.NavManager.MoveToTarget(targetZombie.Position);
                return true;
            }
            
            ProcessEatZombie(actingPawn, targetZombie);
            return true;
        }

        /// <summary>
        /// Picks the nearest eatable pawn that is not an enemy and lies strictly within
        /// viewDistance. It returns null if none qualifies.
        /// </summary>
        private Pawn FetchTargetZombie(Pawn actingPawn)
        {
            Pawn target = null;
            var distance = viewDistance * viewDistance;
            var enumerator = worldEngine.World.GetPawns();
            while (enumerator.MoveNext())
            {
                var eatable = cargoTruckManager.IsEatablePawn(enumerator.Current.Name);
                if (!actingPawn.IsEnemyToward(enumerator.Current) && eatable)
                {
                    var delta = (enumerator.Current.Position - actingPawn.Position).sqrMagnitude;
                    if (delta < distance)
                    {
                        distance = delta;
                        target = enumerator.Current;
                    }
                }
            }

            return target;
        }

        private bool ZombieReached(Pawn actingPawn, Pawn target)
        {
            // Strict check against EatRange: a target exactly 2 units away counts as not reached.
            return (actingPawn.Position - target.Position).sqrMagnitude < EatRange * EatRange;
        }

        private void ProcessEatZombie(Pawn actingPawn, Pawn target)
        {
            // The IsMindless flag makes the timer setup and event below happen only on first
            // contact. Later calls just wait on the target's timer.
            target.PawnController.NavManager.Stop();
            if (!target.PawnController.IsMindless)
            {
                target.PawnController.ActionTimer = eatTime;
                combatEventHandler.OnGreatZEat(actingPawn, target, upgradeState);
            }
            target.PawnController.IsMindless = true;

            // When the target's timer reaches zero or less, the meal completes.
            if (target.PawnController.ActionTimer <= 0)
            {
                // Upgrade the Great Z
                actingPawn.UpgradeGreatZombie(upgradeState);
                
                // Despawn the Airetic Being
                worldEngine.SpawnManager.DespawnPawn(target);
                // The speed multiplier goes back to 1 because the pawn was set to run speed while
                // chasing.
                actingPawn.PawnController.BehaviourSpeedMultiplier = 1;
                actingPawn.PawnController.ResetAttackCount();
                
                // Stop searching for Airetic Beings and go on with life.
                upgradeState++;
                // Clearing both fields means the next stage starts fresh from the attack-count
                // check.
                resumeZombieTime = 0;
                targetZombie = null;
            }
        }
    }
}
