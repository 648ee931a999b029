/*
 * Chooses the nearest pawn that is not an enemy, is attackable and buffable, and has a different
 * Name, then targets it through the shared attack routine. Allies already targeted by other pawns
 * sharing the acting pawn's Name are skipped, so pawns of one kind spread their buffs over
 * different allies.
 */
using System.Collections.Generic;
using Obbenor.Game.World;

namespace Obbenor.Game.AI
{
    public class BuffAllyBehaviour : PawnBehaviour
    {
        private Pawn nearestAlly;

        public BuffAllyBehaviour(WorldEngine worldEngine) :
        base(worldEngine)
        {
        }


        protected override bool DoAction(Pawn actingPawn)
        {
            nearestAlly = GetAllyToBuff(actingPawn);

            // The chosen ally is stored in the field before the attack is attempted.
            return nearestAlly != null && DoActionWithTarget(actingPawn, nearestAlly);
        }

        public bool DoActionWithTarget(Pawn actingPawn, Pawn targetPawn)
        {
            return TryToAttackTarget(
                actingPawn,
                targetPawn,
                actingPawn.PawnController.MoveToAttack,
                true,
                true);
        }

        public Pawn GetAllyToBuff(Pawn actingPawn)
        {
            // A pawn without weapons has nothing to buff with, so no ally is chosen.
            if (actingPawn.Weapons.Count == 0)
            {
                return null;
            }

            List<Pawn> pawnsAttackingSameTypeTarget = new List<Pawn>();
            var attackingPawns = this.worldEngine.World.GetPawns();
            while (attackingPawns.MoveNext())
            {
                // Gathers the pawn targets of other same-Name pawns, compared by Id so that the
                // acting pawn's own target stays eligible.
                if (attackingPawns.Current.Name == actingPawn.Name && attackingPawns.Current.Id != actingPawn.Id)
                {
                    var target = attackingPawns.Current.PawnController.AttackTarget as Pawn;
                    if (target != null)
                    {
                        pawnsAttackingSameTypeTarget.Add(target);
                    }
                }
            }

            Pawn nearestAlly = null;
            float nearestAllyDistance = float.MaxValue;

            var pawns = this.worldEngine.World.GetPawns();
            while (pawns.MoveNext())
            {
                // The Name comparison also keeps the acting pawn and its own kind out of the
                // candidates.
                if(!actingPawn.IsEnemyToward(pawns.Current) && pawns.Current.IsAttackable() && pawns.Current.IsBuffable() && !pawnsAttackingSameTypeTarget.Contains(pawns.Current) && pawns.Current.Name != actingPawn.Name)
                {
                    float distance = (pawns.Current.Position - actingPawn.Position).sqrMagnitude;
                    if (distance < nearestAllyDistance)
                    {
                        nearestAllyDistance = distance;
                        nearestAlly = pawns.Current;
                    }
                }
            }
            
            return nearestAlly;
        }
    }
}
