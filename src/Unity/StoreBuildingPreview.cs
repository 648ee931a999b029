/*
 * Backs the accept and cancel buttons of a store building preview. Each one plays a tap sound,
 * then hands off to HomeSiteManager to confirm the preview or reset focus. Update keeps the accept
 * button in step with whether a placement is possible.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.Unity
{
    public class StoreBuildingPreview : MonoBehaviour
    {
        public Button AcceptButton;
        public UIColorScaler AcceptButtonColorScaler;
        public Button CancelButton;

        private static Context context { get { return MainContext.Instance; } }
        private HomeSiteManager homeSiteManager { get { return context.GetInstance<HomeSiteManager>(true); } }
        private AudioManager audioManager { get { return context.GetInstance<AudioManager>(true); } }

        public void Accept()
        {
            audioManager.PlayOneShot(CustomAudioSource.Type.Effect, AudioDataType.Tap_Icon, 1f);

            homeSiteManager.ConfirmStorePreview();
        }

        public void Cancel()
        {
            audioManager.PlayOneShot(CustomAudioSource.Type.Effect, AudioDataType.Tap_Icon, 1f);

            homeSiteManager.ResetHomeSiteFocus();
        }

        protected void Update()
        {
            // Checked every frame: accept is enabled only when a structure is selected and its
            // preview spot is valid. The color scaler gets the inverse flag, so an invalid spot
            // changes the color.
            bool isValid = homeSiteManager.SelectedStructure != null && homeSiteManager.IsPreviewLocationValid();
            AcceptButton.interactable = isValid;
            AcceptButtonColorScaler.ChangeColor(!isValid);
        }
    }
}
