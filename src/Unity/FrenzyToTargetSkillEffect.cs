/*
 * Starts three ZombieSkill effects at once, one activation effect and one persistence effect each
 * on the body and the neck, and applies material index 0. FinishSkill resets materials only and
 * leaves the effects to the handler.
 */
using Obbenor.Game.Data;
using Obbenor.Game.World;

namespace Obbenor.Game.Unity
{
    public class FrenzyToTargetSkillEffect : SkillEffectHandler
    {
        private const int PersistenceSkillOnBodyId = 0;
        private const int PersistenceSkillOnNeckId = 1;
        private const int ActivationSkillId = 2;

        public EffectHandler EffectHandler;
        public MaterialHandler MaterialHandler;

        public override void ShowSkill(Skill skill)
        {
            EffectHandler.AddEffect(Effects.ZombieSkill, 
                true,                            
                true, 
                false, 
                false, 
                false,
                ActivationSkillId);;
            // Both persistence effects get the skill's remaining duration, read at the moment
            // ShowSkill runs; the activation effect uses the overload without a duration.
            EffectHandler.AddEffect(Effects.ZombieSkill, 
                true, 
                false, 
                false, 
                false, 
                skill.GetRemainDuration(),
                false,
                PersistenceSkillOnBodyId);
            EffectHandler.AddEffect(Effects.ZombieSkill, 
                true, 
                false, 
                false, 
                false, 
                skill.GetRemainDuration(),
                false, 
                PersistenceSkillOnNeckId);
            MaterialHandler.ChangeMaterial(0);
        }

        public override void FinishSkill(Skill skill)
        {
            MaterialHandler.ResetAll();
        }
    }
}
