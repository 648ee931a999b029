/*
 * Targets the closest enemy pawn that is inside both the acting pawn's maximum weapon range and
 * that enemy's own maximum weapon range. The chosen enemy goes to the shared attack routine. When
 * no such enemy exists, the behaviour reports that it did not act.
 */
using System;
using Obbenor.Game.World;

namespace Obbenor.Game.AI 
{
    public class AttackPotentialAttackerBehaviour : PawnBehaviour 
    {
        public AttackPotentialAttackerBehaviour (WorldEngine worldEngine)
            : base (worldEngine)
        {
        }

        protected override bool DoAction(Pawn actingPawn)
        {
            Pawn targetPawn = null;
            float lastDistance = float.MaxValue;

            var pawns = this.worldEngine.World.GetPawns();
            while (pawns.MoveNext())
            {
                // Distances stay squared and are compared with squared ranges, so no square root
                // is taken; a range of 5 gives a cut-off of 25.
                float distance = (pawns.Current.Position - actingPawn.Position).sqrMagnitude;

                if (
                    actingPawn.IsEnemyToward(pawns.Current)
                    && distance < Math.Pow(pawns.Current.GetMaxWeaponRange(), 2)
                    && distance < Math.Pow(actingPawn.GetMaxWeaponRange(), 2)
                    && distance < lastDistance)
                {
                    lastDistance = distance;
                    targetPawn = pawns.Current;
                }
            }

            if (targetPawn == null)
            {
                return false;
            }

            return TryToAttackTarget(actingPawn, targetPawn, actingPawn.PawnController.MoveToAttack, true, true);
        }
    }
}
