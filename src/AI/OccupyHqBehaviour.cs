/*
 * Each call scans the world's structures for the first headquarters on the pawn's own team and
 * walks the pawn toward the closest point on it, then stops and occupies it once close enough;
 * with no such headquarters it returns false and does nothing.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.World;
using Obbenor.Game.Core;

namespace Obbenor.Game.AI
{
	/// <summary>
	/// Walks to and enters the HQ, where point defences are located.
	/// </summary>
	public class OccupyHqBehaviour : PawnBehaviour
	{
		public OccupyHqBehaviour(WorldEngine worldEngine) : base(worldEngine)
		{
		}

		protected override bool DoAction(Pawn actingPawn)
		{
			Structure hq = null;
			IEnumerator<Structure> entries = worldEngine.World.GetStructures();
			while (entries.MoveNext())
			{
				if (entries.Current.Team == actingPawn.Team && entries.Current.HasTag(StructureTag.Headquarters))
				{
					hq = entries.Current;
					break;
				}
			}

			if (hq == null)
			{
				return false;
			}

			Vec2 closestPoint = hq.GetClosestPointOnObject(actingPawn.Position);

			// Math.Pow(1, 2) is 1, so this compares squared distance to one unit; a pawn 0.8 units
			// away gives 0.64 and occupies.
			if ((closestPoint - actingPawn.Position).sqrMagnitude > Math.Pow(1, 2))
			{
				actingPawn.PawnController.NavManager.MoveToTarget(closestPoint, true, null);
			}
			else
			{
				actingPawn.PawnController.NavManager.Stop();
				hq.Occupy(actingPawn, true);
			}

			return true;
		}
	}
}
