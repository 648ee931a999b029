/*
 * Unity component that exposes the bootstrap manager, static data model, logger and shared
 * LocaleUtil through private properties; its Start method does nothing.
 */
using UnityEngine;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;
using Obbenor.Game.Data;

namespace Obbenor.Game.Util
{
    public class IOSLocaleUtil : MonoBehaviour
    {
        private static Context context
        {
            get
            {
                return MainContext.Instance;
            }
        }

        /// <summary>
        /// Each context-backed property looks its service up again on every read from
        /// MainContext.Instance, so nothing is cached and a service replaced in the context is seen
        /// on the next read.
        /// </summary>
        private BootstrapManager bootStrapManager
        {
            get
            {
                return context.GetInstance<BootstrapManager>(true);
            }
        }

        private IStaticDataModel staticData
        {
            get
            {
                return context.GetInstance<IStaticDataModel>(true);
            }
        }

        private LocaleUtil localUtil
        {
            get
            {
                return LocaleUtil.Instance;
            }
        }

        private ILoggerHandler logger
        {
            get
            {
                return context.GetInstance<ILoggerHandler>(true);
            }
        }

        // Use this for initialization
        void Start()
        {

        }
    }
}
