/*
 * Base component for per-skill visuals. Initialize stores the physical object and its world owner.
 * Subclasses use these in ShowSkill and FinishSkill, so Initialize has to come first. The three
 * virtual hooks do nothing by default.
 */
using UnityEngine;
using Obbenor.Game.World;
using Obbenor.Game.IOC;
using Obbenor.Game.Assets;
using Obbenor.Game.Data;

namespace Obbenor.Game.Unity
{
    public class SkillEffectHandler : MonoBehaviour
    {
        public SkillType SkillType;

        protected PhysicalObject physicalObject;
        protected WorldObject owner;
        protected static Context context { get { return MainContext.Instance; } }
        protected Core.AudioManager audioManager { get { return context.GetInstance<Core.AudioManager>(true); } }
        /// <summary>
        /// Each access to these services asks MainContext for the instance again; nothing is
        /// cached.
        /// </summary>
        protected AssetLoader assetLoader { get { return context.GetInstance<AssetLoader>(true); } }

        public void Initialize(PhysicalObject physicalObject, WorldObject worldObject)
        {
            this.physicalObject = physicalObject;
            owner = worldObject;
        }

        public virtual void ShowSkill(Skill skill) { }
        public virtual void FinishSkill(Skill skill) { }
        public virtual void PhatomSpawned(WorldObject phantom) { }
    }
}
