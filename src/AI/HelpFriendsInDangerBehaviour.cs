/*
 * Finds an enemy attacking a friendly Scavenger near this pawn and attacks that enemy. The first
 * pass picks the Scavenger closest to the pawn, within HelpFriendsRange, that an enemy with a
 * controller is targeting. The second pass picks, among all objects whose controller targets that
 * Scavenger, the one nearest to it. It returns false when no Scavenger qualifies. Otherwise it
 * returns TryToAttackTarget's result.
 */
using System;
using System.Diagnostics;
using Obbenor.Game.World;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Obbenor.Game.AI
{
    public class HelpFriendsInDangerBehaviour : PawnBehaviour
    {
        public HelpFriendsInDangerBehaviour(WorldEngine worldEngine) : base(worldEngine)
        {
            
        }
        
        protected override bool DoAction(Pawn actingPawn)
        {
            // Find the object the zombies are attacking
            var zombies = worldEngine.World.GetWorldObjects();
            WorldObject attackedObject = null;
            var distance = float.MaxValue;
            // Only objects with a controller can have an attack target, so objects without one are
            // skipped.
            while (zombies.MoveNext())
            {
                var ai = zombies.Current.Controller;
                if (ai == null)
                {
                    continue;
                }
                
                if (!actingPawn.IsEnemyToward(zombies.Current))
                {
                    continue;
                }

                // The victim must be on the pawn's own team and carry the exact name "Scavenger".
                if (ai.AttackTarget == null ||
                    ai.AttackTarget.Team != actingPawn.Team ||
                    ai.AttackTarget.Name != "Scavenger")
                {
                    continue;
                }

                // Zombie is attacking a scavenger
                var sqrDist = (ai.AttackTarget.Position - actingPawn.Position).sqrMagnitude;
                // Keeps the closest qualifying victim, measured from the acting pawn.
                if (sqrDist < distance && sqrDist < Math.Pow(actingPawn.PawnController.HelpFriendsRange, 2))
                {
                    distance = sqrDist;
                    attackedObject = ai.AttackTarget;
                }
            }

            if (attackedObject == null)
            {
                return false;
            }

            zombies = worldEngine.World.GetWorldObjects();
            WorldObject attackingObject = null;
            distance = float.MaxValue;
            // Any object targeting the victim is considered here, without an enemy check. The
            // attacker found in the first pass guarantees at least one match.
            while (zombies.MoveNext())
            {
                if (zombies.Current.Controller == null || zombies.Current.Controller.AttackTarget != attackedObject)
                {
                    continue;
                }
                
                var sqrDist = (zombies.Current.Position - attackedObject.Position).sqrMagnitude;
                if (sqrDist < distance)
                {
                    distance = sqrDist;
                    attackingObject = zombies.Current;
                }
            }

            // The pawn's MoveToAttack setting decides whether the attack may move the pawn.
            return TryToAttackTarget(actingPawn, attackingObject, actingPawn.PawnController.MoveToAttack);
        }
    }
}
