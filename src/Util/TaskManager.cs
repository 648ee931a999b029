/*
 * Runs coroutines for code that is not a MonoBehaviour, on a host component obtained lazily
 * through OnRequestTaskManagerComponent, which must be assigned before the first StartCoroutine or
 * StopCoroutine call. Setting up the host also starts a loop that passes the local user data to
 * OnUpdate every frame. When MainContext clears, the host and both delegates are dropped, so the
 * next call needs the request delegate assigned again and builds a new host.
 */
using System;
using System.Collections;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using UnityEngine;

namespace Obbenor.Game.Util
{
    public class TaskManager : ISingleton
    {
        public const string HostObjectName = "TaskManager";
        private TaskManagerComponent hostComponent;
        public Action<UserDataModel> OnUpdate;
        public Func<string, TaskManagerComponent> OnRequestTaskManagerComponent;

        #region Private Method
        
        private void SetUpHostComponent()
        {
            if (hostComponent == null)
            {
                ((MainContext)MainContext.Instance).OnClear += OnClear;
                hostComponent = OnRequestTaskManagerComponent(HostObjectName);
                hostComponent.StartCoroutine(CallUpdateEventEveryFrame());
            }
        }

        #endregion
        #region Public Method
        public Coroutine StartCoroutine(IEnumerator task)
        {
            if (hostComponent == null)
                SetUpHostComponent();
            
            return hostComponent.StartCoroutine(task);
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            if (hostComponent == null)
                SetUpHostComponent();
            
            hostComponent.StopCoroutine(coroutine);
        }
        #endregion
        #region Coroutine
        
        private IEnumerator CallUpdateEventEveryFrame()
        {
            while (true)
            {
                if (OnUpdate != null)
                {
                    // User data is fetched only in frames where OnUpdate has subscribers. An
                    // exception from a handler is logged and the loop keeps running, but the
                    // remaining subscribers for that frame are skipped.
                    var data = MainContext.Instance.GetInstance<UserDataManager>().GetLocalUserData();
                    try
                    {
                        OnUpdate(data);
                    }
                    catch (Exception exception)
                    {
                        MainContext.Instance.GetInstance<ILoggerHandler>().LogError(exception.Message + "\n" +
                                                                                    exception.StackTrace);
                    }
                }

                yield return null;
            }
        }
        #endregion
        #region EventHandler
        
        private void OnClear()
        {
            hostComponent = null;
            OnUpdate = null;
            OnRequestTaskManagerComponent = null;
        }
        #endregion
    }
}
