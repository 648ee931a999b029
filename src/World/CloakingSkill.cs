/*
 * Sets a pawn owner's Invisible flag in OnSkill and clears it in OnSkillFinished; owners that are
 * not pawns are left unchanged by both methods.
 */
using UnityEngine;
using Obbenor.Game.Data;

namespace Obbenor.Game.World
{
	public class CloakingSkill : Skill 
	{
		public CloakingSkill(WorldEngine worldEngine, WorldObject owner, SkillData skillData) : base(worldEngine, owner, skillData)
		{
		}

		protected override void OnSkill()
		{
			if (owner.IsPawn()) 
			{
				Pawn pawn = (Pawn) owner;
				pawn.Invisible = true;
			}
		}

		protected override void OnSkillFinished()
		{
			if (owner.IsPawn()) 
			{
				Pawn pawn = (Pawn) owner;
				pawn.Invisible = false;
			}
		}
	}
}
