using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.IOC;

namespace Obbenor.Game.Unity
{
	/// <summary>
	/// Starts Game Center sign-in if needed but never holds up loading, since it reports finished
	/// at once.
	/// </summary>
	public class GameCenterLoadingEvent : ILoadingEvent
    {
        private static Context context
        {
            get { return MainContext.Instance; }
        }

        ///////////////////////////////////////////////////////////////////////////////////////
		// Public
		///////////////////////////////////////////////////////////////////////////////////////
		#region Public

		public void StartEvent ()
		{
            if (!Obbenor.Game.Util.GameCenterManager.Instance.IsAuthenticate()) {
                Obbenor.Game.Util.GameCenterManager.Instance.ConnectStart(null, null);
            }
		}

		/// <summary>
		/// Determines whether the event is finish.
		/// </summary>
		/// <returns><c>true</c> if this instance is event finish; otherwise, <c>false</c>.</returns>
		public bool IsEventFinish()
        {
            // Always true, so loading never waits for Game Center authentication to complete.
            return true;
		}

		#endregion Public
	}
}
