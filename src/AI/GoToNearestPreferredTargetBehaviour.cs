/*
 * Walks a pawn toward the nearest world object that IsPreferredTarget accepts, aiming at the point
 * on that object nearest the pawn. It stops acting once the target is within four units or when
 * none exists. While walking, it also tries to attack the nearest enemy pawn at any distance. The
 * move continues whether or not that attack succeeds.
 */
using Obbenor.Game.World;

namespace Obbenor.Game.AI
{
    public class GoToNearestPreferredTargetBehaviour : PawnBehaviour
    {
        public GoToNearestPreferredTargetBehaviour(WorldEngine worldEngine) : base(worldEngine)
        {
        }

        protected override bool DoAction(Pawn actingPawn)
        {
            var enumerator = worldEngine.World.GetWorldObjects();
            
            WorldObject closest = null;
            var closestDistance = float.MaxValue;

            while (enumerator.MoveNext())
            {
                if (IsPreferredTarget(actingPawn, enumerator.Current))
                {
                    float sqrDistance = (enumerator.Current.Position - actingPawn.Position).sqrMagnitude;
                    if (sqrDistance < closestDistance)
                    {
                        closestDistance = sqrDistance;
                        closest = enumerator.Current;
                    }
                }
            }

            
            // Squared comparison with 4² = 16, so a target closer than four units ends the
            // behaviour.
            if (closest == null ||
                (closest.Position - actingPawn.Position).sqrMagnitude < System.Math.Pow(4, 2))
            {
                return false;
            }
            
            actingPawn.PawnController.NavManager.MoveToTarget(closest.GetClosestPointOnObject(actingPawn.Position));

            // The enemy scan has no range limit and reuses closestDistance after resetting it.
            Pawn closestEnemy = null;
            closestDistance = float.MaxValue;
            var enumeratorP = worldEngine.World.GetPawns();
            while (enumeratorP.MoveNext())
            {
                if (actingPawn.IsEnemyToward(enumeratorP.Current))
                {
                    float sqrDistance = (enumeratorP.Current.Position - actingPawn.Position).sqrMagnitude;
                    if (sqrDistance < closestDistance)
                    {
                        closestDistance = sqrDistance;
                        closestEnemy = enumeratorP.Current;
                    }
                }
            }

            if (closestEnemy != null)
            {
                // The attack result is ignored, so the behaviour reports true whenever it is
                // walking.
                TryToAttackTarget(actingPawn, closestEnemy, false, false);
            }

            return true;
        }
    }
}
