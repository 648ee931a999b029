using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// One mission row of the guide mission popup: title, description, progress when the mission
    /// shows it, a mark when its reward can be claimed, and the reward button.
    /// </summary>
    public class GuideMissionEntryUI : MonoBehaviour
    {
        public Text TitleText;
        public Text DescriptionText;
        public Text ProgressText;
        public GameObject CompletedObject;

        private const string ProgressFormat = "{0:n0}/{1:n0}";

        private int id;

        private static Context context { get { return MainContext.Instance; } }
        private GuideMissionManager guideMissionManager { get { return context.GetInstance<GuideMissionManager>(); } }
        private LocalizationManager localizationManager { get { return context.GetInstance<LocalizationManager>(); } }
        private HomeSiteAudioManager homeSiteAudioManager { get { return context.GetInstance<HomeSiteAudioManager>(); } }

        public void DisplayUI(int id)
        {
            this.id = id;
            GuideMissionData guideMissionData = guideMissionManager.GetGuideMissionData(id);

            TitleText.text = localizationManager.GetString(guideMissionData.TitleText);
            DescriptionText.text = localizationManager.GetString(guideMissionData.DescriptionText);

            ProgressText.gameObject.SetActive(guideMissionData.ShowProgress);
            if (guideMissionData.ShowProgress)
            {
                int requirement = guideMissionManager.GetGuideMissionRequirement(id);
                int progress = Mathf.Min(guideMissionManager.GetGuideMissionRequirementProgress(id), requirement);
                ProgressText.text = string.Format(ProgressFormat, progress, requirement);
            }

            CompletedObject.SetActive(guideMissionManager.CheckGuideMissionState(id));
        }

        /// <summary>
        /// The manager claims the reward only for a fulfilled mission whose reward is not taken.
        /// </summary>
        public void OnRewardButtonClicked()
        {
            homeSiteAudioManager.PlayGeneralButtonSound();
            guideMissionManager.CompleteGuideMission(id);
        }
    }
}
