/*
 * A loading step that starts nothing itself. It reports completion as soon as the network
 * manager's AuthorizedSuccess flag is true.
 */
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.Network;
using Obbenor.Game.IOC;

namespace Obbenor.Game.Unity
{
	public class ForceUpdateLoadingEvent : ILoadingEvent
    {
        private static Context context
        {
            // Resolves managers through UnityContext.Instance rather than MainContext, so
            // NetworkManager must be registered in that context.
            get { return UnityContext.Instance; }
        }

        private NetworkManager networkManager
        {
            get { return context.GetInstance<NetworkManager>(true); }
        }

		///////////////////////////////////////////////////////////////////////////////////////
		// Public
		///////////////////////////////////////////////////////////////////////////////////////
		#region Public

		public void StartEvent ()
		{
		}

        /// <summary>
        /// Polled by the loading flow; this returns false until authorization has succeeded
        /// elsewhere.
        /// </summary>
        public bool IsEventFinish()
        {
            return this.networkManager.AuthorizedSuccess;
        }

		#endregion Public
	}
}
