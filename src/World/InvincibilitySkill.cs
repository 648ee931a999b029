/*
 * While the skill is active, a pawn owner stops its attack, is marked mindless and is rooted. Its
 * damage resistance comes from the data. OnSkillFinished clears the mindless and rooted states.
 */
using UnityEngine;
using Obbenor.Game.Data;

namespace Obbenor.Game.World
{
	public class InvincibilitySkill : Skill 
	{
		public InvincibilitySkill(WorldEngine worldEngine, WorldObject owner, SkillData skillData) : base(worldEngine, owner, skillData)
		{
		}

		public override float GetDamageResistance()
		{
			return data.DamageResistance;
		}

		protected override void OnSkill()
		{
			if (owner.IsPawn()) 
			{
				Pawn pawn = (Pawn) owner;
				if (pawn != null) 
				{
					pawn.PawnController.IsMindless = true;
					pawn.PawnController.StopAttack ();
					pawn.SetRooted (true);
				}
			}
		}

		protected override void OnSkillFinished()
		{
			if (owner.IsPawn ()) 
			{
				Pawn pawn = (Pawn) owner;
				if (pawn != null) 
				{
					pawn.PawnController.IsMindless = false;
					pawn.SetRooted (false);
				}
			}
		}

		public override bool Available()
		{
			// The skill needs armor above zero. Pawns must also not be flying, while owners that
			// are not pawns need only the armor.
			return owner.Armor > 0f && (!owner.IsPawn () || !((Pawn) owner).IsFlying);
		}
	}
}
