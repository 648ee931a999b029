/*
 * Plays the skill animation and sets the HoldingSkill animator flag until FinishSkill clears it,
 * resets every material and stops ZombieSkill effects.
 */
using UnityEngine;
using Obbenor.Game.World;
using Obbenor.Game.Data;

namespace Obbenor.Game.Unity
{
    public class InvincibilitySkillEffect : SkillEffectHandler
    {
        public MaterialHandler MaterialHandler;
        public EffectHandler EffectHandler;
        public Animator Animator;

        public override void ShowSkill(Skill skill)
        {          
            physicalObject.PlayAnimation("Skill", 0f);
            Animator.SetBool("HoldingSkill", true);
        }

        public override void FinishSkill(Skill skill)
        {            
            Animator.SetBool("HoldingSkill", false);
            MaterialHandler.ResetAll();
            // Stops every ZombieSkill effect on this handler, including ones this skill did not
            // add.
            EffectHandler.StopEffectsByType(Effects.ZombieSkill);
        }
    }
}
