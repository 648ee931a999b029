/*
 * Plays the skill animation and ZombieSkill effect on a newly spawned phantom. The work runs as a
 * coroutine started through TaskManager, so the phantom's physical object is looked up one frame
 * after the spawn call.
 */
using Obbenor.Game.Util;
using Obbenor.Game.World;
using System.Collections;

namespace Obbenor.Game.Unity
{
    public class SummonPhantomSkillEffect : SkillEffectHandler
    {
        TaskManager taskManager { get { return context.GetInstance<TaskManager>(true); } }
        SimulationManager simManager { get { return context.GetInstance<SimulationManager>(true); } }

        public override void PhatomSpawned(WorldObject phantom)
        {
            taskManager.StartCoroutine(OnPhantomSpawned(phantom));
        }

        IEnumerator OnPhantomSpawned(WorldObject phantom)
        {
            // Waits one frame before the lookup; if the phantom still has no physical object then,
            // nothing is played.
            yield return null;
            PhysicalObject physObj = simManager.GetPhysicalObjectForWorldObject(phantom);

            if (physObj == null)
            {
                yield break;
            }

            physObj.PlayAnimation("Skill", 0f);
            physObj.PlayEffect(Effects.ZombieSkill);
        }
    }
}
