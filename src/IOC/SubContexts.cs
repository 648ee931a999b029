/*
 * Scoped containers that attach themselves to the main context and defer to it for any type they
 * do not bind. The combat simulator context binds its own random source, combat model, simulator
 * time source and stub event, world and tracking handlers.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Simulator;
using Obbenor.Game.Util;
using Obbenor.Game.World;

namespace Obbenor.Game.IOC
{
    public abstract class SubContext : Context
    {
        public abstract void Clear();

        /// <summary>
        /// Registration reads MainContext.Instance, creating the main context if needed; the base
        /// constructor has already run both Initialize calls once, so these rebuild the bindings
        /// and singletons.
        /// </summary>
        public SubContext()
        {
            MainContext.Instance.RegisterChildContext(this);
            InitializeBindings();
            InitializeSingletons();
        }

        public override T GetInstanceFromOtherContext<T>()
        {
            // Passes true, so the main context also searches its children, including sibling
            // contexts and this one.
            return MainContext.Instance.GetInstance<T>(true);
        }

        public override void RunBootstrap()
        {
            // Bootstrapping is always handed to the main context.
            MainContext.Instance.RunBootstrap();
        }
    }

    public class CombatSimulatorContext : SubContext
    {
        public CombatSimulatorContext()
        {
        }

        /// <summary>
        /// ApoRandom and CombatModel resolve to themselves; the event handlers and tracking use
        /// stub types and time comes from SimulatorTimeSource.
        /// </summary>
        protected override void InitializeBindings()
        {
            typeBindings = new Dictionary<Type, Type>();

            typeBindings.Add(typeof(ApoRandom), typeof(ApoRandom));
            typeBindings.Add(typeof(CombatModel), typeof(CombatModel));
            typeBindings.Add(typeof(ICombatEventHandler), typeof(StubCombatEventHandler));
            typeBindings.Add(typeof(IWorldEventHandler), typeof(StubWorldEventHandler));
            typeBindings.Add(typeof(ITimeSource), typeof(SimulatorTimeSource));
            typeBindings.Add(typeof(ITrackingReporter), typeof(StubTrackingReporter));
        }

        public override T GetInstanceFromOtherContext<T>()
        {
            // Keeps the SubContext behaviour of deferring to the main context.
            return base.GetInstanceFromOtherContext<T>();
        }

        /// <summary>
        /// Empty, so clearing the main context's children only drops this context from its list.
        /// </summary>
        public override void Clear()
        {
            
        }
    }
}
