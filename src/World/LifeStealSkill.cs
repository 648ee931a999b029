/*
 * For a pawn owner, hooks every weapon's OnDamage event and adds a fixed amount of health on each
 * hit. OnSkillFinished removes the same handler from each weapon.
 */
using UnityEngine;
using Obbenor.Game.Data;

namespace Obbenor.Game.World
{
	public class LifeStealSkill : Skill
	{
		public LifeStealSkill (WorldEngine worldEngine, WorldObject owner, SkillData skillData) : base (worldEngine, owner, skillData)
		{
		}

		private float GetRecoverConstantHpPerAttack()
		{
			return data.RecoverConstantHpPerAttack;
		}

		protected override void OnSkill()
		{
			if (owner.IsPawn()) 
			{
				Pawn pawn = (Pawn) owner;
				for ( int i = 0; i < pawn.Weapons.Count; ++i)
				{
					pawn.Weapons [i].OnDamage += OnWeaponImpact;
				}
			}
		}

		protected override void OnSkillFinished()
		{
			if (owner.IsPawn()) 
			{
				Pawn pawn = (Pawn) owner;
				for ( int i = 0; i < pawn.Weapons.Count; ++i)
				{
					// Walks the current weapon list. Removing a handler that was never added
					// leaves the event unchanged.
					pawn.Weapons [i].OnDamage -= OnWeaponImpact;
				}
			}
		}

		private void OnWeaponImpact(float finalDamage)
		{
			// The heal is the same whatever finalDamage is, so a hit of 5 and a hit of 50 restore
			// the same amount.
			owner.Health += GetRecoverConstantHpPerAttack (); 
		}
	}
}
