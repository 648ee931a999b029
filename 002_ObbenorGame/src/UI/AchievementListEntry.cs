using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// One achievement row of a player profile: its title, the goal of the step being worked on,
    /// the progress toward it and a star per step reached.
    /// </summary>
    public class AchievementListEntry : MonoBehaviour
    {
        public Text TitleText;
        public Text DescriptionText;
        public Text ProgressText;
        public GameObject[] StarObjects;

        private const string ProgressFormat = "{0:n0}/{1:n0}";

        private static Context context { get { return MainContext.Instance; } }
        private LocalizationManager localizationManager { get { return context.GetInstance<LocalizationManager>(); } }

        /// <summary>
        /// Once every step is reached, the last step stays shown.
        /// </summary>
        public void InitializeForProfile(UserDataModel userData, BaseAchievementData achievementData, AchievementRecord achievementRecord)
        {
            int maxStep = AchievementUtil.GetMaxAchievementStep();
            int step = Mathf.Min(achievementRecord.AchievedScore, maxStep - 1);
            int goal = achievementData.GetData(step);

            TitleText.text = localizationManager.GetString(achievementData.Title);
            DescriptionText.text = string.Format(localizationManager.GetString(achievementData.Description), goal);
            ProgressText.text = string.Format(ProgressFormat, Mathf.Min(achievementRecord.AmountData, goal), goal);

            for (int i = 0; i < StarObjects.Length; i++)
            {
                StarObjects[i].SetActive(i < achievementRecord.AchievedScore);
            }
        }
    }
}
