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
    /// the progress toward it, a star per step reached and, on the local player's own profile, a
    /// reward button while a reached step is not yet rewarded.
    /// </summary>
    public class AchievementListEntry : MonoBehaviour
    {
        public Text TitleText;
        public Text DescriptionText;
        public Text ProgressText;
        public GameObject[] StarObjects;
        public GameObject RewardButtonObject;

        private const string ProgressFormat = "{0:n0}/{1:n0}";

        private UserDataModel userData;
        private BaseAchievementData achievementData;
        private AchievementRecord achievementRecord;

        private static Context context { get { return MainContext.Instance; } }
        private LocalizationManager localizationManager { get { return context.GetInstance<LocalizationManager>(); } }
        private AchievementManager achievementManager { get { return context.GetInstance<AchievementManager>(); } }
        private AudioManager audioManager { get { return context.GetInstance<AudioManager>(); } }
        private UserDataModel localUserData { get { return context.GetInstance<UserDataManager>().GetLocalUserData(); } }

        /// <summary>
        /// Once every step is reached, the last step stays shown.
        /// </summary>
        public void InitializeForProfile(UserDataModel userData, BaseAchievementData achievementData, AchievementRecord achievementRecord)
        {
            this.userData = userData;
            this.achievementData = achievementData;
            this.achievementRecord = achievementRecord;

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

            RewardButtonObject.SetActive(userData.Name == localUserData.Name && achievementRecord.RewardedScore < achievementRecord.AchievedScore);
        }

        /// <summary>
        /// Claims the reward of the next reached step; the button is hidden until the server has
        /// answered and the row is shown again.
        /// </summary>
        public void OnRewardButtonClicked()
        {
            if (achievementRecord.RewardedScore < achievementRecord.AchievedScore)
            {
                audioManager.PlayOneShot(Unity.CustomAudioSource.Type.Effect, AudioDataType.Tap_Icon);
                RewardButtonObject.SetActive(false);
                achievementManager.GetAchievementReward(achievementData.NumberID, OnGotReward);
            }
        }

        private void OnGotReward(bool result, int reward, BaseAchievementData rewardedAchievementData)
        {
            InitializeForProfile(userData, achievementData, achievementRecord);
        }
    }
}
