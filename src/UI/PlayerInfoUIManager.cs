/*
 * Fills and shows the player profile panel for the local user or another player, and handles its
 * name change, visit and close actions. DisplayPlayerInfo writes the name, trophy, population,
 * league and HQ level. It hands the war truck and zombie sections to their entry components,
 * rebuilds the achievement list, and then sizes the scroll content from the heights those steps
 * leave. The shown user is kept so the visit button can load that user. Opening and closing raise
 * and lower the world input block counter, guarded by the panel's active state so each open is
 * balanced by one close.
 */
using UnityEngine;
using Obbenor.Game.Data;
using UnityEngine.UI;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using System.Collections.Generic;
using Obbenor.Game.Core;

namespace Obbenor.Game.UI
{
    public class PlayerInfoUIManager : UnitySingleton
    {
        /// <summary>
        /// Pool of achievement entries. Index i is reused for the i-th static achievement on every
        /// display, and entries past the current count are only hidden; this class never destroys
        /// them.
        /// </summary>
        [HideInInspector]
        public List<AchievementListEntry> AchievementEntryList = new List<AchievementListEntry>();

        public GameObject UIObject;
        public GameObject ChangeNameButtonObject;
        public GameObject VisitButtonObject;
        public LeagueTrophyUI TrophyIcon;

        public Text UserNameText;
        public Text UserTrophyText;
        public Text UserPeopleText;
        public Text HQLevelText;
        public Image HQImage;

        public ScrollRect ProfileScroll;
        public RectTransform WarTruckInfoTransform;
        public RectTransform ZombieInfoTransform;
        /// <summary>
        /// Fixed extra height added to the scroll content on top of the sections.
        /// </summary>
        public float OffsetHeight;
        /// <summary>
        /// Gap added after each of the war truck and zombie sections when the scroll content is
        /// sized.
        /// </summary>
        public float Space;
        public PlayerInfoWarTruckEntry WarTruckInfoEntry;
        public PlayerInfoZombieEntry ZombieInfoEntry;

        public RectTransform AchievementListTransform;
        public GridLayoutGroup AchievementListLayoutGroup;


        public GameObject AchievementEntryPrefab;
        public GameObject ChangeNamePrefab;

        private const string LevelFormat = "level_format";

        public System.Action OnChangedNameCallback { get; set; }

        /// <summary>
        /// User last passed to DisplayPlayerInfo; OnVisitButtonClicked stores it as the combat
        /// defender.
        /// </summary>
        private UserDataModel displayedUserData = null;

        #region Injection
        private static Context context { get { return MainContext.Instance; } }
        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(); } }
        private UserDataModel localUserData { get { return context.GetInstance<Core.UserDataManager>().GetLocalUserData(); } }
        private Core.LockManager lockManager { get { return context.GetInstance<Core.LockManager>(); } }
        private Core.AudioManager audioManager { get { return context.GetInstance<Core.AudioManager>(); } }
        private Core.CombatModel combatModel { get { return context.GetInstance<Core.CombatModel>(); } }
        private UISpriteLoader uiSpriteLoader { get { return context.GetInstance<UISpriteLoader>(); } }
        private Core.UserDataManager userDataManager { get { return context.GetInstance<Core.UserDataManager>(); } }
        private Core.AchievementManager achievementManager { get { return context.GetInstance<Core.AchievementManager>(); } }
        private SceneNavigationManager sceneNavigationManager { get { return context.GetInstance<SceneNavigationManager>(); } }
        private Core.LocalizationManager localizationManager { get { return context.GetInstance<Core.LocalizationManager>(); } }
        private Unity.HomeSiteManager homeSiteManager { get { return context.GetInstance<Unity.HomeSiteManager>(); } }
        private Unity.HomeSiteUiManager homeSiteUiManager { get { return context.GetInstance<Unity.HomeSiteUiManager>(); } }
        #endregion

        public void DisplayPlayerInfo(UserDataModel userData, bool isCombatSite)
        {
            homeSiteUiManager.OnOpenUI();
            // Only the change from closed to open blocks world input and subscribes OnClose, so
            // calling DisplayPlayerInfo again while the panel is open does not stack increments or
            // handlers.
            if (UIObject.activeSelf == false)
            {
                homeSiteManager.InputManager.BlockWorldInput++;
                homeSiteUiManager.OnEnterUICallback += OnClose;
            }
            UIObject.SetActive(true);

            displayedUserData = userData;

            // Whether the user is local is decided by name equality alone.
            bool isLocalUser = userData.Name == localUserData.Name;

            UserNameText.text = userData.Name;
            // The n0 format adds group separators and no decimals; for example, 12345 shows as
            // 12,345 under en-US rules, and the separators follow the current culture.
            UserTrophyText.text = userData.Trophy.ToString("n0");
            UserPeopleText.text = userData.Refugees.Count.ToString();
            TrophyIcon.DisplayUI(userData.LeagueData.LeagueId);

            ChangeNameButtonObject.SetActive(isLocalUser && (!isCombatSite));
            // The visit button is hidden for the local user and, on a combat site, for the
            // defender being fought.
            if (isLocalUser || (isCombatSite && combatModel.DefenderData.Name == userData.Name))
            {
                VisitButtonObject.SetActive(false);
            }
            else
            {
                VisitButtonObject.SetActive(true);
            }

            LoadHQIcon(userData);

            // The first building tagged Headquarters supplies the level. If none is found,
            // HQLevelText keeps whatever it showed before.
            for (int i = 0; i < userData.Buildings.Count; ++i)
            {
                if (userData.Buildings[i].HasTag(StructureTag.Headquarters))
                {
                    int buildingLevelLocal = lockManager.GetEntityLevel(userData.Buildings[i].ObjectName);
                    HQLevelText.text = string.Format(localizationManager.GetString(LevelFormat), buildingLevelLocal);

                    break;
                }
            }

            WarTruckInfoEntry.DisplayEntry(userData);
            ZombieInfoEntry.DisplayEntry(userData);
            DisplayAchievementList(userData);

            // This must run after DisplayAchievementList, which sets the AchievementListTransform
            // height read here. Example: OffsetHeight 20, war truck 200, zombie 300, Space 10 and
            // achievements 540 give 20 + 210 + 310 + 540 = 1080.
            float height = OffsetHeight;
            height += WarTruckInfoTransform.rect.size.y + Space;
            height += ZombieInfoTransform.rect.size.y + Space;
            height += AchievementListTransform.rect.size.y;

            ProfileScroll.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }

        /// <summary>
        /// Shows every static achievement, using the user's record or a newly created one when the
        /// user has none. It reuses pooled entries by index, creates new ones past the end of the
        /// pool, hides the surplus, and sets the list height to fit.
        /// </summary>
        private void DisplayAchievementList(UserDataModel userData)
        {
            List<BaseAchievementData> allAchievementList = staticData.GetAllDataComponents<BaseAchievementData>();
            int activeCount = 0;
            for (int i = 0; i < allAchievementList.Count; ++i)
            {
                AchievementListEntry achievementListEntry = null;

                AchievementRecord achRecord = achievementManager.GetAchievementUserData(userData, allAchievementList[i].NumberID);
                if (achRecord == null)
                {
                    achRecord = achievementManager.CreateAchievementUserData(allAchievementList[i]);
                }

                if (i < AchievementEntryList.Count)
                {
                    achievementListEntry = AchievementEntryList[i];
                    achievementListEntry.gameObject.SetActive(true);
                }
                else
                {
                    achievementListEntry = CreateAchievementEntry();
                }

                achievementListEntry.InitializeForProfile(userData, allAchievementList[i], achRecord);

                // Incremented for every achievement, so it ends equal to allAchievementList.Count.
                activeCount++;
            }

            // Entries left over from a longer earlier list are hidden rather than removed.
            for (int i = activeCount; i < AchievementEntryList.Count; ++i)
            {
                AchievementEntryList[i].gameObject.SetActive(false);
            }

            Vector2 cellSize = AchievementListLayoutGroup.cellSize;
            Vector2 spacing = AchievementListLayoutGroup.spacing;
            float height = AchievementListTransform.rect.size.y;
            // Rows stack vertically; for example, 5 entries with cell height 100 and spacing 10
            // give 5*100 + 4*10 = 540.
            height = cellSize.y * activeCount + spacing.y * (activeCount - 1);

            AchievementListTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }

        private AchievementListEntry CreateAchievementEntry()
        {
            GameObject instance = Instantiate(AchievementEntryPrefab);
            // Parented under the list so the grid layout places it; the scale is reset to one
            // because reparenting can change the local scale.
            instance.transform.SetParent(AchievementListTransform);
            instance.transform.localScale = Vector3.one;

            AchievementListEntry achievementListEntry = instance.GetComponent<AchievementListEntry>();

            AchievementEntryList.Add(achievementListEntry);

            return achievementListEntry;
        }

        public void OnClose()
        {
            // Decrements and unsubscribes only while the panel is open, matching the guard in
            // DisplayPlayerInfo, so repeated closes do not lower the counter again.
            if (UIObject.activeSelf == true)
            {
                homeSiteManager.InputManager.BlockWorldInput--;
                homeSiteUiManager.OnEnterUICallback -= OnClose;
            }
            UIObject.SetActive(false);
        }

        public void OnPlayButtonSound()
        {
            // Unlike the button handlers below, this one tolerates a missing audio manager.
            if (audioManager != null)
            {
                audioManager.PlayOneShot(Unity.CustomAudioSource.Type.Effect, AudioDataType.Tap_Icon);
            }
        }

        public void OnChangeNameButtonClicked()
        {
            audioManager.PlayOneShot(Unity.CustomAudioSource.Type.Effect, AudioDataType.Tap_Icon);
            GameObject instance = Instantiate(ChangeNamePrefab);
            // The popup reports completion through OnChangedName.
            instance.GetComponent<ChangeNamePopup>().Initialize(false, OnChangedName);
        }

        private void OnChangedName()
        {
            if (OnChangedNameCallback != null)
            {
                OnChangedNameCallback();
            }
            // The text is reread from the local user's data, not from displayedUserData.
            UserNameText.text = localUserData.Name;
        }

        public void OnVisitButtonClicked()
        {
            audioManager.PlayOneShot(Unity.CustomAudioSource.Type.Effect, AudioDataType.Tap_Icon);
            // The displayed user is stored as DefenderData before the Visit scene is loaded.
            combatModel.DefenderData = displayedUserData;
            sceneNavigationManager.LoadScene(Scene.Visit);
        }

        private void LoadHQIcon(UserDataModel userData)
        {
            // With no HQ name, the image is hidden and nothing is loaded.
            string hqName = DataUtil.GetHqName(userData);
            if (string.IsNullOrEmpty(hqName))
            {
                HQImage.enabled = false;
                return;
            }

            List<PortraitDataComponent> portraitDataList = staticData.GetDataComponents<PortraitDataComponent>(hqName);

            PortraitDataComponent portraitAssetData = null;
            // There is no break, so if several portraits carry the basic portrait name, the last
            // one wins.
            for (int i = 0; i < portraitDataList.Count; ++i)
            {
                if (portraitDataList[i].ConstantName == DataUtil.GetBasicPortraitName())
                {
                    portraitAssetData = portraitDataList[i];
                }
            }

            // The image stays hidden until OnLoadedPortraitCallback receives a sprite; a null
            // sprite or a missing asset leaves it hidden.
            HQImage.enabled = false;
            if (portraitAssetData != null && (false == portraitAssetData.PortraitAsset.IsNull()))
            {
                uiSpriteLoader.LoadSpriteAsset(portraitAssetData.PortraitAsset, OnLoadedPortraitCallback, true);
            }
        }

        private void OnLoadedPortraitCallback(Sprite loadedSprite)
        {
            if (loadedSprite != null)
            {
                HQImage.enabled = true;
                HQImage.sprite = loadedSprite;
            }
        }
    }
}
