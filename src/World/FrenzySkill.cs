/*
 * Scales the base movement speed bonus by the data's MovementSpeed, and reports the data's
 * AttackSpeed as the attack speed bonus without consulting the base value.
 */
using UnityEngine;
using Obbenor.Game.Data;

namespace Obbenor.Game.World
{
	public class FrenzySkill : Skill
	{
		public FrenzySkill (WorldEngine worldEngine, WorldObject owner, SkillData skillData) : base (worldEngine, owner, skillData)
		{
		}

		public override float GetBonusMovementSpeed()
		{
			return base.GetBonusMovementSpeed () * data.MovementSpeed;
		}

		public override float GetBonusAttackSpeed()
		{
			return data.AttackSpeed;
		}
	}
}
