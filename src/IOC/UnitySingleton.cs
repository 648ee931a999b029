using UnityEngine;

// Place on MonoBehaviours that are singletons to ensure they are discoverable by the context
namespace Obbenor.Game.IOC
{
    /// <summary>
    /// Base for MonoBehaviour singletons: they register themselves with the context when Unity
    /// wakes them and deregister when destroyed.
    /// </summary>
    public abstract class UnitySingleton : MonoBehaviour, ISingleton
    {
        protected UnitySingleton()
        {
        }

        protected virtual Context GetContext()
        {
            return UnityContext.Instance;
        }

        /// <summary>
        /// Overrides should call this base method, or the instance is never registered with the
        /// context.
        /// </summary>
        protected virtual void Awake()
        {
            GetContext().RegisterSingletonInstance(this);
        }

        protected virtual void OnDestroy()
        {
            GetContext().DeregisterSingletonInstance(this);
        }
    }
}
