/*
 * Base of a small dependency container. Subclasses fill typeBindings from requested type to
 * implementation type, and the constructor then creates one instance of each bound implementation
 * that implements ISingleton. GetInstance returns that shared instance, creates a fresh object for
 * other bound types, or defers to other contexts through the abstract GetInstanceFromOtherContext.
 * Singletons can be registered and removed at runtime, and child contexts are kept in a list that
 * can be cleared together.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Util;
using Obbenor.Game.World;

namespace Obbenor.Game.IOC
{
    public abstract class Context
    {
        /// <summary>
        /// Logger usable before any context exists; the main context also binds ILoggerHandler to
        /// its concrete type.
        /// </summary>
        public static ILoggerHandler DefaultLogger = new UnityLogger();

        protected Dictionary<Type, Type> typeBindings;

        /// <summary>
        /// Keyed by implementation type, not requested type, so two keys bound to one
        /// implementation would share its instance.
        /// </summary>
        protected Dictionary<Type,ISingleton> singletonInstances;

        protected List<SubContext> childContexts = new List<SubContext>();

        public abstract T GetInstanceFromOtherContext<T>() where T : class;
        
        /// <summary>
        /// InitializeBindings must set typeBindings before InitializeSingletons reads it; both
        /// calls dispatch to the subclass overrides.
        /// </summary>
        public Context()
        {
            InitializeBindings();
            InitializeSingletons();
        }

        /// <summary>
        /// Looks up the implementation bound to T and returns its registered singleton if there is
        /// one, otherwise a new instance from its parameterless constructor, so a non-singleton
        /// binding gives a new object per call. When T is not bound, searchOtherContexts decides
        /// between asking other contexts and returning null.
        /// </summary>
        public T GetInstance<T>(bool searchOtherContexts = true) where T : class
        {
            if (typeBindings.ContainsKey(typeof(T)))
            {
                var type = typeBindings[typeof(T)];
                if (singletonInstances.ContainsKey(type))
                {
                    return singletonInstances[type] as T;
                }
                // Activator needs a public parameterless constructor, and the cast throws if the
                // bound type is not a T.
                return (T)Activator.CreateInstance(type);
            }
            return searchOtherContexts ? GetInstanceFromOtherContext<T>() : null;
        }

        /// <summary>
        /// Binds the singleton's concrete type to itself and stores it, so any key bound to that
        /// concrete type, including an interface, now resolves to this instance.
        /// </summary>
        public void RegisterSingletonInstance(ISingleton singleton)
        {
            // When the concrete type is already a key, its binding and instance are dropped so the
            // Adds below do not meet an existing key.
            if (typeBindings.ContainsKey(singleton.GetType()))
            {
                typeBindings.Remove(singleton.GetType());
                singletonInstances.Remove(singleton.GetType());
            }

            typeBindings.Add(singleton.GetType(), singleton.GetType());
            singletonInstances.Add(singleton.GetType(), singleton);
        }


        /// <summary>
        /// An interface still bound to this type afterwards gets a new instance on every call. An
        /// instance that a newer one of its type has replaced leaves the newer one registered.
        /// </summary>
        public void DeregisterSingletonInstance(ISingleton singleton)
        {
            ISingleton registered;
            // If no instance is registered for the type, the binding is still removed.
            if (singletonInstances.TryGetValue(singleton.GetType(), out registered) && registered != singleton)
            {
                return;
            }
            typeBindings.Remove(singleton.GetType());
            singletonInstances.Remove(singleton.GetType());
        }

        /// <summary>
        /// Duplicates are ignored, so each child is searched once per lookup.
        /// </summary>
        public void RegisterChildContext(SubContext childContext)
        {
            if (!childContexts.Contains(childContext))
            {
                childContexts.Add(childContext);
            } 
        }

        public void DeregisterChildContext(SubContext childContext)
        {
            childContexts.Remove(childContext);
        }

        /// <summary>
        /// Replaces singletonInstances wholesale, so it must run after InitializeBindings and
        /// discards singletons registered earlier.
        /// </summary>
        protected void InitializeSingletons()
        {
            var typeKeySet = new List<Type>(typeBindings.Keys);

            singletonInstances = new Dictionary<Type, ISingleton>();

            for (int i = 0; i < typeKeySet.Count; i++)
            {
                var implType = typeBindings[typeKeySet[i]];
                // Only implementations of ISingleton are created up front; other bound types are
                // created on each request.
                if (typeof(ISingleton).IsAssignableFrom(implType))
                {
                    var singleton = Activator.CreateInstance(implType) as ISingleton;
                    if (singleton == null)
                    {
                        DefaultLogger.LogError("Type failed to initialize or not a singleton: " + implType);
                    }
                    else
                    {
                        singletonInstances.Add(implType, singleton);
                    }
                }
            }
        }

        protected abstract void InitializeBindings();

        public virtual void RunBootstrap()
        {
            
        }

        /// <summary>
        /// Calls each child's Clear, then empties the list in one step rather than deregistering
        /// children one by one.
        /// </summary>
        public void ClearChildContexts()
        {
            for (int i = 0; i < childContexts.Count; i++)
            {
                childContexts[i].Clear();
            }
            childContexts.Clear();
        }
    }
}
