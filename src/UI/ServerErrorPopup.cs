/*
 * Holds the error text and reset button of a server error popup. It reaches scene navigation and
 * audio through the main context, looking them up again on every access.
 */
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.Core;
using Obbenor.Game.IOC;

namespace Obbenor.Game.UI
{
    public class ServerErrorPopup : MonoBehaviour
    {
        #region UI Contents
        public Text ErrorText;
        public Button ResetUserDataButton;
        #endregion

        #region Provides
        private static Context context => MainContext.Instance;
        private SceneNavigationManager sceneNavigationManager => context.GetInstance<SceneNavigationManager>();
        private AudioManager audioManager => context.GetInstance<AudioManager>();
        #endregion
    }
}
