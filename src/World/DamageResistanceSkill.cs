/*
 * Scales the base movement speed bonus by the data's MovementSpeed factor and takes damage
 * resistance straight from the data.
 */
using UnityEngine;
using Obbenor.Game.Data;

namespace Obbenor.Game.World
{
	public class DamageResistanceSkill : Skill
	{
		public DamageResistanceSkill (WorldEngine worldEngine, WorldObject owner, SkillData skillData) : base (worldEngine, owner, skillData)
		{
		}

		public override float GetBonusMovementSpeed()
		{
			// A base bonus of 1 with a factor of 0.5 gives 0.5.
			return base.GetBonusMovementSpeed () * data.MovementSpeed;
		}

		public override float GetDamageResistance()
		{
			return data.DamageResistance;
		}
	}
}
