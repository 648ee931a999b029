/*
 * Shows one mission row. DisplayMissionEntry loads the mission's static data and portrait.
 * RefreshUI then picks a locked or unlocked layout by comparing the mission building level with
 * the mission's required level. The unlocked layout shows the reduced duration, cost, reward
 * category and obtainable grades. When this is the user's active mission, the row stores its timer
 * so Update keeps the progress slider and remaining-time text moving each frame until the mission
 * manager reports completion. Clicking the row opens the mission screen.
 */
using UnityEngine;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using System;
using Obbenor.Game.Core;
using Obbenor.Game.Assets;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class MissionEntryUI : MonoBehaviour
    {
        private const string DisableStateDescription = "unlocked_at";
        private const string CompleteDescription = "mission_completed";

        public Text MissionNameText;
        public Image MissionImage;
        public Button MissionEntryButton;
        //Disable State (Locked)
        public GameObject DisableStateObject;
        public Text LockText;
        public UIColorScaler LockedColorScaler;
        //Enable State (Unlocked)
        public GameObject EnableStateObject;
        public Slider ProgressSlider;
        public Text SliderText;
        public Text RequireTimeText;
        public Text RequireCostText;
        public UISpriteList RequireCostIconList;
        public Text RefugeeAbilityText;
        public UISpriteList RefugeeAbilityIconList;
        public GameObject[] GettableGradeIconList;

        /// <summary>
        /// Entity name used to look up static data, cost and action time, and to match the user's
        /// active mission.
        /// </summary>
        string missionName;
        MissionDataComponent missionData;
        /// <summary>
        /// Non-null only while this row shows an active, unfinished mission; Update does nothing
        /// otherwise.
        /// </summary>
        TimerEvent missionEvent = null;
        string missionBuildingName;

        private Context context { get { return MainContext.Instance; } }
        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(true); } }
        private UserDataManager userDataManager { get { return context.GetInstance<UserDataManager>(true); } }
        private UserDataModel userData { get { return context.GetInstance<UserDataManager>(true).GetLocalUserData(); } }
        private MissionManager missionManager { get { return context.GetInstance<MissionManager>(true); } }
        private TimerManager timerManager { get { return context.GetInstance<TimerManager>(true); } }
        private AssetLoader assetLoader { get { return context.GetInstance<AssetLoader>(true); } }
        private MissionUIManager missionUIManager { get { return context.GetInstance<MissionUIManager>(true); } }
        private HomeSiteAudioManager homeSiteAudioManager { get { return context.GetInstance<HomeSiteAudioManager>(true); } }
        private UISpriteLoader uiSpriteLoader { get { return context.GetInstance<UISpriteLoader>(true); } }
        private LockManager lockManager { get { return context.GetInstance<LockManager>(true); } }
        private LocalizationManager localizationManager { get { return context.GetInstance<LocalizationManager>(true); } }

        private void Update()
        {
            if(missionEvent != null)
            {
                // The slider runs in seconds since the timer started, against the total duration
                // set as maxValue in DisplayEnableState.
                ProgressSlider.value = (float)(GlobalManager.Instance.GetTime() - missionEvent.StartTime).TotalSeconds;

                // Once complete, the slider is pinned full on a 0 to 1 range and the text switches
                // to the completed string.
                if (missionManager.CheckMissionEvent())
                {
                    ProgressSlider.maxValue = 1.0f;
                    ProgressSlider.value = 1.0f;
                    SliderText.text = localizationManager.GetString(CompleteDescription);
                }
                else
                {
                    SliderText.text = UiUtil.GetTimeStringWithStringBuilder(missionEvent.ExpirationTime - GlobalManager.Instance.GetTime(), false, false);
                }
            }
        }

        public void DisplayMissionEntry(string buildingName, string missionName)
        {
            this.missionName = missionName;

            // RefreshUI and OnMissionEntryClicked read missionData, so DisplayMissionEntry must
            // run before them.
            missionData = staticData.GetFirstDataComponent<MissionDataComponent>(missionName);
            missionBuildingName = buildingName;
            //Basic Information, Mission Banner, Mission Name
            MissionNameText.text = localizationManager.GetString(missionData.MissionName);

            //AbilityIcon
            LoadAbilityImage();

            InitData();
            RefreshUI();
        }

        public void RefreshUI()
        {
            //Setting UI State
            InitData();
            // Unlocks once the mission building reaches the required level; e.g. building level 3
            // against a requirement of 3 unlocks the row.
            if (missionManager.GetMissionBuildingLevel() >= missionData.MissionBuildingLevel)
            {
                DisplayEnableState();
            }
            else
            {
                DisplayDisableState();
            }
        }

        private void DisplayDisableState()
        {
            DisableStateObject.SetActive(true);

            // Locked rows are recolored through the color scaler and made unclickable.
            LockedColorScaler.ChangeColor(true);
            MissionEntryButton.interactable = false;


            //For displaying locked text
            UpgradableComponent upgradableData = lockManager.GetCachedUpgradableComponent(missionBuildingName);
            // The lock text names the level entity derived from the cached upgradable data and the
            // required level, inserted into the localized unlock pattern.
            string levelEntityName = lockManager.GetLevelEntityName(upgradableData.EntityLevel, missionData.MissionBuildingLevel);
            LockText.text = string.Format(localizationManager.GetString(DisableStateDescription), DataUtil.GetEntireDisplayName(levelEntityName));
        }

        private void DisplayEnableState()
        {
            EnableStateObject.SetActive(true);

            LockedColorScaler.ChangeColor(false);
            MissionEntryButton.interactable = true;

            //Is Current Mission??
            if(userData.ActiveMission != null && userData.ActiveMission.MissionEntity == missionName)
            {
                // An already finished active mission shows a full slider without storing the
                // timer, so Update leaves it alone.
                if (missionManager.CheckMissionEvent())
                {
                    ProgressSlider.maxValue = 1.0f;
                    ProgressSlider.value = 1.0f;
                    SliderText.text = localizationManager.GetString(CompleteDescription);
                }
                else
                {
                    // The timer is stored only here; Update then advances the slider from it each
                    // frame.
                    missionEvent = timerManager.GetMissionTimer(userData);

                    
                    // For example, a timer started 600 seconds ago with an 1800-second span gives
                    // maxValue 1800 and value 600.
                    ProgressSlider.maxValue = (float)((missionEvent.ExpirationTime - missionEvent.StartTime).TotalSeconds);
                    ProgressSlider.value = (float)(GlobalManager.Instance.GetTime() - missionEvent.StartTime).TotalSeconds;
                    SliderText.text = UiUtil.GetTimeStringWithStringBuilder(missionEvent.ExpirationTime - GlobalManager.Instance.GetTime(), false, false);
                }

                ProgressSlider.gameObject.SetActive(true);
            }

            
            //Setting the data
            CostData requireCostData = staticData.GetFirstDataComponent<CostData>(missionName, false);

            // The reduction is a fraction taken off the base action time. A 3600-second mission
            // with a 0.25 reduction shows 2700 seconds.
            float reducedTimeValue = 1.0f - missionManager.GetReduceMissionTimeValue();
            TimeSpan requireMissionTime = TimeSpan.FromSeconds(timerManager.GetUserActionTime(missionName).TotalSeconds * reducedTimeValue);

            RequireTimeText.text = UiUtil.GetTimeStringWithStringBuilder(requireMissionTime, false, false);
            RequireCostText.text = requireCostData.Amount.ToString("n0");
            // The cost type value selects the icon index directly. The reward category is shifted
            // down by one, so category value 1 uses icon 0.
            RequireCostIconList.ChangeImage((int)requireCostData.CostType);
            RefugeeAbilityText.text = missionData.RewardCategory.ToString();
            RefugeeAbilityIconList.ChangeImage((int)missionData.RewardCategory - 1);

            // All grade icons are hidden first. Then only the mission's gettable grades, used
            // directly as indices into GettableGradeIconList, are shown.
            for(int i = 0; i < GettableGradeIconList.Length; i++)
            {
                GettableGradeIconList[i].gameObject.SetActive(false);
            }

            for(int i = 0; i < missionData.GettableGrades.Length; i++)
            {
                int arrayIndex = (int)missionData.GettableGrades[i];
                
                GettableGradeIconList[arrayIndex].SetActive(true);
            }
        }

        /// <summary>
        /// Resets the row to a neutral state: both layouts and the slider are hidden and the stored
        /// timer is cleared, so a state switch leaves nothing from the previous one.
        /// </summary>
        private void InitData()
        {
            DisableStateObject.SetActive(false);
            EnableStateObject.SetActive(false);
            ProgressSlider.gameObject.SetActive(false);

            missionEvent = null;
        }

        public void OnMissionEntryClicked()
        {
            homeSiteAudioManager.PlayGeneralButtonSound();
            missionUIManager.OpenMissionScreen(missionData.EntityName);
        }
        
        private void LoadAbilityImage()
        {
            // The portrait loads asynchronously; the image keeps its current sprite if the loader
            // returns null.
            if(missionData != null && !missionData.MissionPortrait.IsNull())
            {
                uiSpriteLoader.LoadSpriteAsset(missionData.MissionPortrait
                              , (Sprite loadedSprite) =>
                              {
                                  if (loadedSprite != null)
                                  {
                                      MissionImage.sprite = loadedSprite;
                                  }
                              });
            }
        }
    }
}
