/*
 * The process-wide root container, created lazily by the static Instance property and bound to the
 * logger, the static data model and the game managers. Sub-contexts register themselves with it,
 * and it resolves types it does not bind by asking each child in turn without letting the child
 * search back. Clear runs OnClear, clears all children and drops the instance so the next access
 * builds a fresh one.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Util;
using Obbenor.Game.World;

namespace Obbenor.Game.IOC
{
    public class MainContext : Context
    {
        private static Context instance = null;

        /// <summary>
        /// Invoked by Clear before child contexts are cleared.
        /// </summary>
        public Action OnClear = null;
        /// <summary>
        /// Guards against reading Instance while the constructor runs, as when a singleton created
        /// there reads Instance in its own constructor.
        /// </summary>
        private static bool creatingContext = false;

        public MainContext()
        {
        }

        public static Context Instance
        {
            get
            {
                if (instance == null)
                {
                    // During construction instance is still null, so a reentrant read logs and
                    // returns null instead of recursing into a second construction.
                    if (creatingContext)
                    {
                        DefaultLogger.LogError("MainContext referenced during context creation");
                        return null;
                    }

                    // Stays true after construction; Clear resets it together with instance so a
                    // new context can be built.
                    creatingContext = true;
                    instance = new MainContext();
                }
                return instance;
            }
            private set
            {
                instance = value;
            }
        }

        /// <summary>
        /// With no instance it only resets the static fields.
        /// </summary>
        public static void Clear()
        {
            if (instance != null)
            {
                if ((instance as MainContext).OnClear != null) 
                {
                    (instance as MainContext).OnClear();
                }

                instance.ClearChildContexts();
            }
            instance = null;
            creatingContext = false;
        }

        public override T GetInstanceFromOtherContext<T>()
        {
            for (int i = 0; i < childContexts.Count; i++)
            {
                // Passes false so a child lacking T does not ask the main context again, which
                // would loop back here; the first child in registration order that resolves T
                // wins.
                var instance = childContexts[i].GetInstance<T>(false);
                if (instance != null)
                {
                    return instance;
                }
            }
            return null;
        }

        protected override void InitializeBindings()
        {
            typeBindings = new Dictionary<Type, Type>();

            // Binds ILoggerHandler to DefaultLogger's concrete type; the managers bind to
            // themselves, and any implementing ISingleton become shared instances.
            typeBindings.Add(typeof(ILoggerHandler), DefaultLogger.GetType());
            typeBindings.Add(typeof(IStaticDataModel), typeof(GameStaticDataModel));
            typeBindings.Add(typeof(UserDataManager), typeof(UserDataManager));
            typeBindings.Add(typeof(TimerManager), typeof(TimerManager));
            typeBindings.Add(typeof(CurrencyManager), typeof(CurrencyManager));
            typeBindings.Add(typeof(LockManager), typeof(LockManager));
            typeBindings.Add(typeof(UserRefugeeManager), typeof(UserRefugeeManager));
            typeBindings.Add(typeof(AssignmentManager), typeof(AssignmentManager));
            typeBindings.Add(typeof(AssignmentBonusManager), typeof(AssignmentBonusManager));
            typeBindings.Add(typeof(CargoTruckManager), typeof(CargoTruckManager));
            typeBindings.Add(typeof(BuffEffectManager), typeof(BuffEffectManager));
            typeBindings.Add(typeof(UserSiteManager), typeof(UserSiteManager));
            typeBindings.Add(typeof(MissionManager), typeof(MissionManager));
        }
    }
}
