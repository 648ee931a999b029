/*
 * Keeps pools of inactive UI objects keyed by component type, hands them out with GetObject and
 * takes them back with GetObjectBack. Subclasses register one prefab per type in Initialize, which
 * is called from Start, and a type's pool list is created on the first GetObject for it. Each type
 * also gets a PoolListInfo whose timer is reset by every get or return. Once a type sits unused
 * for CleaningTime seconds, Update destroys its inactive instances in batches until a pass finds
 * fewer than CleaningCountPerUpdate of them.
 */
using System.Collections.Generic;
using UnityEngine;
using Obbenor.Game.IOC;

namespace Obbenor.Game.UI
{
    public abstract class UIPoolManager : UnitySingleton<UIPoolManager>
    {        
        /// <summary>
        /// Parent of every instance while it is in the pool; new instances are created under it.
        /// </summary>
        public Transform PoolParent;

        /// <summary>
        /// Idle seconds before cleaning starts; if this or CleaningInterval is zero or below, no
        /// cleaning happens.
        /// </summary>
        public float CleaningTime;

        public float CleaningInterval;
        public int CleaningCountPerUpdate;

        abstract protected void Initialize();        

        /// <summary>
        /// Per-type instance lists; each PoolListInfo holds a reference to the same List, so
        /// removals made by the cleaner show here.
        /// </summary>
        protected Dictionary<System.Type, List<IUIPool>> poolData = new Dictionary<System.Type, List<IUIPool>>();

        protected Dictionary<System.Type, GameObject> prefabData = new Dictionary<System.Type, GameObject>();

        protected List<PoolListInfo> poolInfoList = new List<PoolListInfo>();

        protected void Start()
        {
            Initialize();
        }

        protected void Update()
        {
            for (int i = 0; i < poolInfoList.Count; i++)
            {
                poolInfoList[i].Update(this, Time.deltaTime);
            }
        }

        protected void AddPoolPrefab(System.Type type, GameObject prefab)
        {
            // Dictionary.Add throws on a repeated type, so each type can be registered only once.
            prefabData.Add(type, prefab);
        }

        /// <summary>
        /// Returns null when no prefab is registered for T. The new instance is deactivated and
        /// added to its type's list, which is created on first use, so the caller must activate it.
        /// </summary>
        protected IUIPool CreateObject<T>() where T : MonoBehaviour, IUIPool
        {
            System.Type objectType = typeof(T);

            GameObject prefab = null;
            if (!prefabData.TryGetValue(objectType, out prefab))
            {
                return null;
            }

            GameObject gameObject = Instantiate(prefab, PoolParent);
            T instantiatedObject = gameObject.GetComponent<T>();
            IUIPool poolObject = instantiatedObject;

            List<IUIPool> list = null;
            if (!poolData.TryGetValue(objectType, out list))
            {
                list = new List<IUIPool>();
                poolData.Add(objectType, list);
            }

            instantiatedObject.gameObject.SetActive(false);
            list.Add(poolObject);

            return poolObject;
        }

        public T GetObject<T>(Transform parent
        ) where T : MonoBehaviour, IUIPool
        {
            System.Type objectType = typeof(T);

            IUIPool instantiatedObject = null;
            List<IUIPool> list = null;

            // Scans from the end, dropping destroyed entries and taking the first one whose
            // IsActive is false.
            if (poolData.TryGetValue(objectType, out list))
            {
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    // The == here goes through UnityEngine.Object, so a destroyed Unity object
                    // shows as null.
                    if ((list[i] as UnityEngine.Object) == null)
                    {
                        list.RemoveAt(i);
                    }
                    else if (!list[i].IsActive())
                    {
                        instantiatedObject = list[i];
                        break;
                    }
                }
            }

            if (instantiatedObject == null)
            {
                instantiatedObject = CreateObject<T>();
                if (instantiatedObject == null)
                {
                    return null;
                }

                // Re-reads the list, which CreateObject may just have created, so the PoolListInfo
                // made below refers to it.
                poolData.TryGetValue(objectType, out list);
            }

            // Handing out an object counts as use: it restarts the idle timer and stops any
            // cleaning in progress.
            PoolListInfo info;
            if (TryGetPoolListInfo(objectType, out info))
            {
                info.ResetInfo();
            }
            else
            {
                CreatePoolListInfo(objectType, list);
            }

            T resultObject = instantiatedObject as T;
            // Placed at the parent's origin with unit scale before it is activated and
            // PoolObjectEnable is called.
            resultObject.transform.SetParent(parent);
            resultObject.transform.localPosition = Vector3.zero;
            resultObject.transform.localScale = Vector3.one;
            resultObject.gameObject.SetActive(true);
            resultObject.PoolObjectEnable();

            // The parent now holds at least this child, so it is switched on.
            parent.gameObject.SetActive(parent.childCount > 0);

            return instantiatedObject as T;
        }

        public void GetObjectBack<T>(T poolObject
        ) where T : MonoBehaviour, IUIPool
        {
            if (poolObject.gameObject.activeSelf)
            {
                poolObject.gameObject.SetActive(false);
            }

            Transform exParent = poolObject.transform.parent;

            poolObject.transform.SetParent(PoolParent);
            poolObject.PoolObjectDisable();

            // The former parent is deactivated when no children remain under it.
            exParent.gameObject.SetActive(exParent.childCount > 0);

            PoolListInfo info;
            if (TryGetPoolListInfo(typeof(T), out info))
            {
                info.ResetInfo();
            }
        }

        private PoolListInfo CreatePoolListInfo(System.Type type, List<IUIPool> list)
        {
            PoolListInfo info = new PoolListInfo();
            info.PoolType = type;
            info.PoolList = list;

            this.poolInfoList.Add(info);

            return info;
        }

        private bool TryGetPoolListInfo(System.Type type, out PoolListInfo value)
        {
            value = null;

            for (int i = 0; i < this.poolInfoList.Count; i++)
            {
                if (this.poolInfoList[i].PoolType == type)
                {
                    value = this.poolInfoList[i];
                    return true;
                }
            }

            return false;
        }

        protected List<IUIPool> TryGetPoolList(System.Type type)
        {
            List<IUIPool> list = null;
            this.poolData.TryGetValue(type, out list);

            return list;
        }

        protected class PoolListInfo
        {
            public System.Type PoolType;
            public List<IUIPool> PoolList;

            private float timerFromLastUpdate;
            private bool doCleaning;

            public PoolListInfo()
            {
                this.timerFromLastUpdate = 0;
                this.doCleaning = false;
            }

            /// <summary>
            /// Example with CleaningTime 30, CleaningInterval 2 and CleaningCountPerUpdate 3: after
            /// more than 30 idle seconds cleaning turns on and the timer restarts. From then on,
            /// each time the timer passes 2 seconds, up to 3 inactive instances are destroyed,
            /// until a pass finds fewer than 3 and the 30-second wait begins again. An empty list
            /// does not advance the timer.
            /// </summary>
            public void Update(UIPoolManager uiPoolManager, float deltaTime)
            {
                if (this.PoolList != null && this.PoolList.Count > 0 &&
                    uiPoolManager.CleaningTime > 0 && uiPoolManager.CleaningInterval > 0)
                {
                    this.timerFromLastUpdate += deltaTime;
                    if (!this.doCleaning)
                    {
                        if (this.timerFromLastUpdate > uiPoolManager.CleaningTime)
                        {
                            this.TurnOnCleaning();
                        }
                    }
                    else
                    {
                        if (this.timerFromLastUpdate > uiPoolManager.CleaningInterval)
                        {
                            this.Clean(uiPoolManager.CleaningCountPerUpdate);
                        }
                    }
                }
            }

            public void ResetInfo()
            {
                this.timerFromLastUpdate = 0;
                this.doCleaning = false;
            }

            private void TurnOnCleaning()
            {
                this.doCleaning = true;
                this.timerFromLastUpdate = 0;
            }

            private void Clean(
                int count)
            {
                int cleaningCount = count;

                // Walks from the end; destroyed entries are removed without counting toward the
                // batch, and active ones are kept.
                for (int i = this.PoolList.Count - 1; i >= 0; i--)
                {
                    if ((this.PoolList[i] as UnityEngine.Object) == null)
                    {
                        this.PoolList.RemoveAt(i);
                    }
                    else if (!this.PoolList[i].IsActive())
                    {
                        GameObject gameObject = this.PoolList[i].GetObject();

                        Destroy(gameObject);
                        this.PoolList.RemoveAt(i);

                        cleaningCount -= 1;
                    }

                    if (cleaningCount <= 0)
                    {
                        break;
                    }
                }

                // Fewer inactive instances than the batch size were found, so cleaning is switched
                // off and the idle wait restarts.
                if (cleaningCount > 0)
                {
                    this.ResetInfo();
                }

                this.timerFromLastUpdate = 0;
            }
        }
    }
}
