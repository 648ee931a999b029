/*
 * For a pawn owner, OnSkill queues the data's behaviours as one-time actions, switches the
 * controller's preferred target and locks scripted priorities. OnSkillFinished puts the saved
 * target back, clears scripted behaviour and unlocks the priorities. The movement speed bonus is
 * the base bonus scaled by the data.
 */
using UnityEngine;
using Obbenor.Game.Data;
using Obbenor.Game.AI;

namespace Obbenor.Game.World
{
	public class FrenzyToTargetSkill : Skill
	{
		/// <summary>
		/// OnSkill fills this so that OnSkillFinished can restore it. It holds a meaningful value
		/// only after OnSkill has run.
		/// </summary>
		private PawnBehaviour.PreferredTargetType originalPreferredTarget;

		public FrenzyToTargetSkill (WorldEngine worldEngine, WorldObject owner, SkillData skillData) : base (worldEngine, owner, skillData)
		{
		}
			
		public override float GetBonusMovementSpeed()
		{
			return base.GetBonusMovementSpeed () * data.MovementSpeed;
		}

		protected override void OnSkill()
		{
			if (owner.IsPawn()) 
			{
				Pawn pawn = (Pawn) owner;
				if (pawn != null)
				{
					// set skill behaviors
					for (int i = 0; i < data.Behaviours.Length; ++i)
					{
						pawn.PawnController.AddOneTimeBehaviour (PawnBehaviour.GetAiAction (worldEngine, data.Behaviours[i]));
					}

					// set preferred target
					originalPreferredTarget = pawn.PawnController.PreferredTarget;
					pawn.PawnController.SetPreferredTarget (data.PreferredTarget);
					pawn.PawnController.LockScriptedPriorities = true;
				}
			}
		}

		protected override void OnSkillFinished()
		{
			if (owner.IsPawn()) 
			{
				Pawn pawn = (Pawn) owner;
				if (pawn != null) 
				{
					pawn.PawnController.SetPreferredTarget (originalPreferredTarget);
					pawn.PawnController.ClearScriptedBehaviour ();
					pawn.PawnController.LockScriptedPriorities = false;
				}
			}
		}
	}
}
