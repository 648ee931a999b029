/*
 * Shows a second head and plays the skill animation while the skill runs; FinishSkill hides the
 * head again and resets all materials.
 */
using Obbenor.Game.Data;
using Obbenor.Game.World;
using UnityEngine;

namespace Obbenor.Game.Unity
{
    public class DoubleSpitSkillEffect : SkillEffectHandler
    {
        public GameObject AnotherHead;
        public MaterialHandler MaterialHandler;

        public override void ShowSkill(Skill skill)
        {
            AnotherHead.SetActive(true);

            physicalObject.PlayAnimation("Skill", 0f);
        }

        public override void FinishSkill(Skill skill)
        {
            AnotherHead.SetActive(false);

            MaterialHandler.ResetAll();
        }
    }
}
