using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// One mission row of the guide mission popup: title, description, progress when the mission
    /// shows it, and a mark when its reward can be claimed.
    /// </summary>
    public class GuideMissionEntryUI : MonoBehaviour
    {
        public Text TitleText;
        public Text DescriptionText;
        public Text ProgressText;
        public GameObject CompletedObject;

        private const string ProgressFormat = "{0:n0}/{1:n0}";

        private static Context context { get { return MainContext.Instance; } }
        private GuideMissionManager guideMissionManager { get { return context.GetInstance<GuideMissionManager>(); } }
        private LocalizationManager localizationManager { get { return context.GetInstance<LocalizationManager>(); } }

        public void DisplayUI(int id)
        {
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
    }
}
