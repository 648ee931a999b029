/*
 * Plays the skill animation when the skill starts, and creates the ZombieSkill effects through two
 * public methods that nothing in this class calls. FinishSkill resets materials and stops every
 * ZombieSkill effect on the handler, whichever method created it.
 */
using Obbenor.Game.Data;
using Obbenor.Game.World;
using UnityEngine;

namespace Obbenor.Game.Unity
{
    public class DamageResistanceSkillEffect : SkillEffectHandler
    {
        /// <summary>
        /// These ids go in as the last AddEffect argument and tell the activation effect apart from
        /// the persistence effect.
        /// </summary>
        private const int ActivationSkillId = 0;
        private const int PersistenceSkillId = 1;
      
        public MaterialHandler MaterialHandler;
        public EffectHandler EffectHandler;

        public override void ShowSkill(Skill skill)
        {
            physicalObject.PlayAnimation("Skill", 0f);
        }

        public override void FinishSkill(Skill skill)
        {
            MaterialHandler.ResetAll();
            EffectHandler.StopEffectsByType(Effects.ZombieSkill);
        }

        public void CreateActivationEffect()
        {
            EffectHandler.AddEffect(Effects.ZombieSkill, true, true, false, false, false, ActivationSkillId);
        }

        public void CreatePersistenceEffect()
        {
            EffectHandler.AddEffect(Effects.ZombieSkill, true, false, false, false, false, PersistenceSkillId);
        }
    }
}
