/*
 * Moves a pawn away from enemies that currently have it as their AttackTarget. GetFleeTargets
 * chooses those enemies, with the distance rule depending on the pawn's FleeMode. DoAction
 * averages their directions and steps two units the opposite way, clamped to the world.
 */
using System.Collections.Generic;
using Obbenor.Game.World;

namespace Obbenor.Game.AI
{
    public class FleeFromAttackersBehaviour : PawnBehaviour
    {
        public FleeFromAttackersBehaviour(WorldEngine worldEngine) : base(worldEngine)
        {
        }

        /// <summary>
        /// In the two distance modes, an attacker counts only if it is strictly closer than the
        /// flee range. In FleeWhenMinDistanceFromRange, that range adds the attacker's longest
        /// weapon range: FleeMinDistance 3 plus range 5 gives 8, so an attacker 7 away counts. In
        /// any other mode, every targeting enemy counts.
        /// </summary>
        protected List<Pawn> GetFleeTargets(Pawn actingPawn)
        {
            var fleeTargets = new List<Pawn>();
            var enumerator = worldEngine.World.GetPawns();
            while (enumerator.MoveNext())
            {
                var pawnController = enumerator.Current.PawnController;
                if (actingPawn.IsEnemyToward(enumerator.Current) && pawnController.AttackTarget == actingPawn)
                {
                    var fleeRange = actingPawn.PawnController.FleeMinDistance;
                    if (actingPawn.PawnController.FleeMode == PawnController.FleeModes.FleeWhenMinDistanceFromRange)
                    {
                        fleeRange += enumerator.Current.GetMaxWeaponRange();
                    }

                    if (actingPawn.PawnController.FleeMode == PawnController.FleeModes.FleeWhenMinDistanceFromAttacker ||
                        actingPawn.PawnController.FleeMode == PawnController.FleeModes.FleeWhenMinDistanceFromRange)
                    {
                        if ((actingPawn.Position - enumerator.Current.Position).sqrMagnitude >=
                            System.Math.Pow(fleeRange, 2))
                        {
                            continue;
                        }
                    }

                    fleeTargets.Add(enumerator.Current);
                }
            }

            return fleeTargets;
        }
        
        protected override bool DoAction(Pawn actingPawn)
        {
            var fleeTargets = GetFleeTargets(actingPawn);
            if (fleeTargets.Count == 0)
            {
                return false;
            }

            // Unit vectors are summed, so every attacker pulls equally regardless of distance.
            var middle = Vec2.zero;
            for (var i = 0; i < fleeTargets.Count; i++)
            {
                middle += (fleeTargets[i].Position - actingPawn.Position).normalized;
            }

            // For example, attackers due east and due north give a sum of (1,1), so the pawn heads
            // toward about (-1.41,-1.41) from its position.
            var fleeingVector = (Vec2.zero - middle.normalized);
            fleeingVector *= 2;

            var targetPosition = actingPawn.Position + fleeingVector;
            targetPosition = worldEngine.World.ClampVectorToWorld(targetPosition);
            
            actingPawn.PawnController.NavManager.MoveToTarget(targetPosition);
            return true;
        }
    }
}
