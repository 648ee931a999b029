/*
 * Plays the cloaking look while the skill is active: the skill animation flag is set, the
 * ZombieSkill effect plays, material index 0 is applied and the shadow object is hidden.
 * FinishSkill undoes each of these, apart from the effect.
 */
using Obbenor.Game.Data;
using Obbenor.Game.World;
using UnityEngine;

namespace Obbenor.Game.Unity
{
    public class CloakingSkillEffect : SkillEffectHandler
    {
        public MaterialHandler MaterialHandler;
        public GameObject ShadowObject;

        public override void ShowSkill(Skill skill)
        {
            physicalObject.SetSkillBehaviourAnimParameter(true);
            physicalObject.PlayEffect(Effects.ZombieSkill);

            MaterialHandler.ChangeMaterial(0);

            ShadowObject.SetActive(false);
        }

        public override void FinishSkill(Skill skill)
        {
            physicalObject.SetSkillBehaviourAnimParameter(false);

            MaterialHandler.ResetAll();

            ShadowObject.SetActive(true);
        }
    }
}
