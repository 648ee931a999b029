/*
 * Picks the pawn's healing weapon, finds the nearest hurt teammate other than itself and starts an
 * attack on that ally with the weapon, then stops or walks toward it depending on range. Returns
 * false when there is no such weapon or no hurt ally.
 */
using Obbenor.Game.World;

namespace Obbenor.Game.AI
{
    /// <summary>
    /// Heals the nearest hurt ally with a weapon whose Damage is negative.
    /// </summary>
    public class HealAlliesBehaviour : PawnBehaviour
    {
        public HealAlliesBehaviour(WorldEngine worldEngine) : base(worldEngine)
        {
        }

        protected override bool DoAction(Pawn actingPawn)
        {
            Weapon support = null;
            for (int i = 0; i < actingPawn.Weapons.Count; i++)
            {
                // When several weapons have negative damage, the last one in the list is used.
                if (actingPawn.Weapons[i].Damage < 0)
                {
                    support = actingPawn.Weapons[i];
                }
            }

            if (support == null)
            {
                return false;
            }
            
            Pawn closest = null;
            // Squared distances are compared, so float.MaxValue ensures the first hurt ally found
            // always replaces it.
            var closestDistance = float.MaxValue;
            
            var enumerator = worldEngine.World.GetPawns();
            while (enumerator.MoveNext())
            {
                // The strict comparison below keeps the earlier pawn in the enumeration when two
                // allies are equally close.
                if (enumerator.Current.Team == actingPawn.Team &&
                    enumerator.Current.Health < enumerator.Current.MaxHealth &&
                    enumerator.Current != actingPawn)
                {
                    // Squared distance orders allies the same as true distance without a square
                    // root.
                    var distance = (enumerator.Current.Position - actingPawn.Position).sqrMagnitude;
                    if (distance < closestDistance)
                    {
                        closestDistance = distance;
                        closest = enumerator.Current;
                    }
                }
            }
            
            if (closest == null)
            {
                return false;
            }

            var ai = actingPawn.Controller;
            // Healing goes through the same StartAttack call used for attacks, with the
            // negative-damage weapon passed in.
            ai.StartAttack(closest, support);

            // The pawn stops once in range and otherwise walks toward the ally.
            if (support.InRange(actingPawn, closest))
            {
                actingPawn.PawnController.NavManager.Stop();
            }
            else
            {
                actingPawn.PawnController.NavManager.MoveToTarget(closest.Position);
            }
            return true;
        }
    }
}
