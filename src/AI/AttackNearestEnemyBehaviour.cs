/*
 * Picks the closest attackable enemy pawn for a pawn and hands it to the base class's
 * TryToAttackTarget. DoAction first stops idle refugees on the defending side from hunting.
 * GetEnemyToAttack then scans the candidates by squared distance, and DoActionWithTarget starts
 * the attack using the pawn's MoveToAttack setting.
 */
namespace Obbenor.Game.AI
{
	using System.Collections.Generic;
	using Obbenor.Game.World;
	
	public class AttackNearestEnemyBehaviour : PawnBehaviour
	{
		public AttackNearestEnemyBehaviour(WorldEngine worldEngine) : base (worldEngine)
		{ }

		protected override bool DoAction(Pawn actingPawn)
		{
			// refugees who aren't working don't go looking for enemies
			if(actingPawn.Team == WorldObject.GameTeam.Defense && 
				worldEngine.SiteUserData.Refugees.Contains(actingPawn.Id) && 
				assignmentManager.GetPersonsCurrentAssignment(worldEngine.SiteUserData, actingPawn.Id) == null)
				return false;
			
			Pawn target = GetEnemyToAttack(actingPawn);
			return target != null && DoActionWithTarget(actingPawn, target);
		}

		public bool DoActionWithTarget(Pawn actingPawn, Pawn targetPawn)
		{
			return TryToAttackTarget(actingPawn, targetPawn, actingPawn.PawnController.MoveToAttack, true, false);
		}

		public Pawn GetEnemyToAttack(Pawn actingPawn)
		{
			if (actingPawn.Weapons.Count == 0)
				return null;
			
			// The list of enemies is not the same for both sides, so we decide what to look at here.
			IEnumerator<Pawn> allEnemyPawns = actingPawn.Team == WorldObject.GameTeam.Defense ? worldEngine.World.GetPawns() : worldEngine.AttackableDefenders.GetEnumerator();

			Pawn closestEnemyPawn = null;
			float closestEnemyDistanceSq = float.MaxValue;
			while (allEnemyPawns.MoveNext())
			{
				// Squared distances rank the same way as real distances without needing a square
				// root, and a tie keeps the earlier pawn because the test is strict.
				if ((allEnemyPawns.Current.IsAttackable()) && actingPawn.IsEnemyToward(allEnemyPawns.Current) && !allEnemyPawns.Current.IsSafeFromAttack(true))
				{
					float currentEnemyDistanceSq = (allEnemyPawns.Current.Position - actingPawn.Position).sqrMagnitude;
					if (currentEnemyDistanceSq < closestEnemyDistanceSq)
					{
						closestEnemyDistanceSq = currentEnemyDistanceSq;
						closestEnemyPawn = allEnemyPawns.Current;
					}
				}
			}
			return closestEnemyPawn;
		}
	}
}
