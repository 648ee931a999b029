/*
 * Drives a structure's AI from a list of evaluation delegates that a StructureBehaviour builds
 * from the static data for the structure's name. ThoughtUpdate calls them in data order and stops
 * at the first that returns true, while Update only counts down ActionTimer before handing over to
 * the base class.
 */
namespace Obbenor.Game.AI
{
    using System.Collections.Generic;
    using Data;
    using IOC;
    using World;
    using Core;

    public class StructureController : AiController
    {
        private Structure structure;
        private StructureBehaviour aiBehaviour;
        /// <summary>
        /// Each delegate is called with the structure and returns whether it acted.
        /// </summary>
        private List<StructureBehaviour.EvaluateAction> priorities;

        public StructureController(WorldEngine worldEngine, Structure structure, string structureName)
            : base(worldEngine, structure)
        {
            this.structure = structure;
            aiBehaviour = new StructureBehaviour(worldEngine);
            priorities = new List<StructureBehaviour.EvaluateAction>();

            // Without data the priority list stays empty, so ThoughtUpdate does nothing, and the
            // trigger, release and detonation values stay at zero.
            StructureControllerData data = this.staticData.GetFirstDataComponent<StructureControllerData>(structureName, false);

            if (data != null)
            {
                for (int i = 0; i < data.Priorities.Count; i++)
                {
                    priorities.Add(aiBehaviour.GetAiAction(data.Priorities[i]));
                }

                TriggerRadius = data.TriggerRadius;
                ReleaseRange = data.ReleaseRange;
                DetonationTimer = data.AutomaticDetonationIn;
            }
        }

        private Context context { get { return this.worldEngine.Context; } }
        private Util.ILoggerHandler logger { get { return this.context.GetInstance<Util.ILoggerHandler>(); } }
        private Data.IStaticDataModel staticData { get { return this.context.GetInstance<Data.IStaticDataModel>(); } }

        public float DetonationTimer { get; private set; }
        public float TriggerRadius { get; private set; }
        public float ReleaseRange { get; private set; }

        public override void Update(float deltaSeconds)
        {
            ActionTimer -= deltaSeconds;

            base.Update(deltaSeconds);
        }

        protected override void ThoughtUpdate()
        {
            for (int i = 0; i < priorities.Count; i++)
            {
                if (priorities[i](structure))
                {
                    break;
                }
            }
        }
    }
}
