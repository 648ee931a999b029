/*
 * Attacks the nearest attackable enemy within DefendSelfRange, but only when the pawn carries a
 * weapon. Candidates come from the opposing team's quad tree, then are filtered by a true circular
 * distance. Defence structures and invisible pawns are skipped. With DefendOnlyWhenAttacked, only
 * current attackers count. It returns false when no enemy qualifies or when the enemy stands
 * within one unit of the site's minimum corner, or beyond it on the low side, on either axis.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.Core;
using Obbenor.Game.World;
using UnityEngine;

namespace Obbenor.Game.AI
{
    public class DefendSelfBehaviour : PawnBehaviour
    {
        private const float ClosestDistToSiteEdge = 1f;
        private List<WorldObject> objectsNearby = new List<WorldObject>();
        
        public DefendSelfBehaviour(WorldEngine worldEngine) : base(worldEngine)
        {
        }
        
        protected override bool DoAction(Pawn actingPawn)
        {
            if (actingPawn.Weapons.Count == 0)
            {
                return false;
            }
            
            // Square query box centred on the pawn with side 2 × DefendSelfRange, so it fully
            // contains the range circle.
            var fetchArea = new Bounds2(actingPawn.Position, actingPawn.PawnController.DefendSelfRange * 2f * Vec2.one);

            objectsNearby.Clear();
            // Attackers search the defender tree and every other team searches the attacker tree.
            if (actingPawn.Team == WorldObject.GameTeam.Attack)
            {
                worldEngine.World.DefenderQuadTree.Query(fetchArea, objectsNearby);
            }
            else
            {
                worldEngine.World.AttackerQuadTree.Query(fetchArea, objectsNearby);
            }
            
            WorldObject closestEnemy = null;
            float closestDistance = float.MaxValue;
            foreach (var wo in objectsNearby)
            {
                float sqrDistance = (wo.Position - actingPawn.Position).sqrMagnitude;
                // The box corners reach past the range, so anything farther than DefendSelfRange
                // is dropped. For example, with a range of 5, a corner at (5,5) has a squared
                // distance of 50 > 25.
                if (sqrDistance > Math.Pow(actingPawn.PawnController.DefendSelfRange, 2))
                {
                    continue;
                }
                
                if (actingPawn.IsEnemyToward(wo) && wo.IsAttackable())
                {
                    if (wo.IsStructure() && ( wo as Structure ).HasTag(StructureTag.Defence))
                    {
                        continue;
                    }

                    if (wo.IsPawn() && (wo as Pawn).Invisible)
                    {
                        continue;    
                    }

                    if (sqrDistance < closestDistance)
                    {
                        // Only checked for an object that would become the new closest. A closer
                        // non-attacker is skipped and the search keeps looking.
                        if (actingPawn.PawnController.DefendOnlyWhenAttacked && !actingPawn.PawnController.Attackers.Contains(wo))
                        {
                            continue;
                        }
                        
                        closestDistance = sqrDistance;
                        closestEnemy = wo;
                    }
                }
            }

            var minPoint = worldEngine.GetBuildingMinPoint();
            // The enemy is ignored if it lies below minPoint + 1 on x or on y. For example, with
            // minPoint (0,0), an enemy at x = 0.5 is rejected.
            if (closestEnemy == null || (closestEnemy.Position.x < minPoint.x + ClosestDistToSiteEdge) || (closestEnemy.Position.y < minPoint.y + ClosestDistToSiteEdge))
            {
                // Return false as we are not yet in a defend action.
                return false;
            }

            // Passes true so the attack may move the pawn toward the enemy.
            return TryToAttackTarget(actingPawn, closestEnemy, true);
        }
    }
}
