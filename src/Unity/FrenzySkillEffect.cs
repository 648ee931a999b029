/*
 * Plays the skill animation on start; FinishSkill resets materials and stops every ZombieSkill
 * effect on the handler, including any started elsewhere.
 */
using Obbenor.Game.Data;
using Obbenor.Game.World;
using UnityEngine;

namespace Obbenor.Game.Unity
{
    public class FrenzySkillEffect : SkillEffectHandler
    {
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
    }
}
