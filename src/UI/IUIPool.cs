using UnityEngine;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// An indicator object kept by UIPoolManager; an inactive one is free for reuse.
    /// </summary>
    public interface IUIPool
    {
        bool IsActive();
        GameObject GetObject();
        void PoolObjectEnable();
        void PoolObjectDisable();
    }
}
