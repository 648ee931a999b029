/*
 * Fills the war truck section of the player profile with the level and portrait of the user's
 * first Armory-tagged building, followed by one entry per ability. DisplayEntry takes the ability
 * data returned by LockManager.GetNonUpgradeItems and orders it by each ability's IntConstantData
 * value. For each ability it checks whether the user owns one with the same base entity name.
 * Owned abilities show under the user's own entity name and are enabled; the rest show the base
 * entity and are disabled. The portrait is loaded through UISpriteLoader and shown from a
 * callback, with a fixed sprite when there is no Armory building.
 */
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using System.Collections.Generic;
using Obbenor.Game.Core;

namespace Obbenor.Game.UI
{
    public class PlayerInfoWarTruckEntry : MonoBehaviour
    {
        public Text WarTruckLevelText;
        public Image WarTruckImage;
        public Sprite BasicWarTruckImage;

        public WarTruckAbilityInfoEntry[] AbilityEntries;

        private static Context context { get { return MainContext.Instance; } }
        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(); } }
        private LockManager lockManager { get { return context.GetInstance<LockManager>(); } }
        private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(); } }
        private UISpriteLoader uiSpriteLoader { get { return context.GetInstance<UISpriteLoader>(); } }

        private const string LevelFormat = "level_format";
        private LocalizationManager localizationManager { get { return context.GetInstance<LocalizationManager>(); } }

        public void DisplayEntry(UserDataModel userData)
        {
            // Level 1 and a null name are kept when no building has the Armory tag; the null name
            // makes LoadWarTruckIcon show the basic sprite.
            int warTruckLevel = 1;
            string structureName = null;
            StructureData structureData = null;
            for (int i = 0; i < userData.Buildings.Count; ++i)
            {
                structureData = staticData.GetFirstDataComponent<StructureData>(userData.Buildings[i].ObjectName);
                if (structureData.HasTag(StructureTag.Armory))
                {
                    structureName = userData.Buildings[i].ObjectName;
                    warTruckLevel = lockManager.GetEntityLevel(structureName);

                    break;
                }
            }

            WarTruckLevelText.text = string.Format(localizationManager.GetString(LevelFormat), warTruckLevel);
            LoadWarTruckIcon(userData, structureName);

            List<WarTruckAbilityData> allAbilityDataList = staticData.GetAllDataComponents<WarTruckAbilityData>();

            List<WarTruckAbilityData> noUpgradeAbilityDataList = lockManager.GetNonUpgradeItems<WarTruckAbilityData>(allAbilityDataList);

            List<IntConstantData> warTruckIntConstantDataList = new List<IntConstantData>();
            // Owned ability names are resolved to cached components once, for the base-name
            // comparison below.
            List<UpgradableComponent> userDataAbilities = userData.Abilities.ConvertAll(abilityName => lockManager.GetCachedUpgradableComponent(abilityName));
            for (int i = 0; i < noUpgradeAbilityDataList.Count; i++)
            {
                // Abilities with an empty EntityName are left out of the display.
                if (false == string.IsNullOrEmpty(noUpgradeAbilityDataList[i].EntityName))
                {
                    IntConstantData intConstantData = staticData.GetFirstDataComponent<IntConstantData>(noUpgradeAbilityDataList[i].EntityName, true);
                    warTruckIntConstantDataList.Add(intConstantData);
                }
            }

            // Sorted in ascending order of Value; for example, values 30, 10, 20 are shown as 10,
            // 20, 30.
            warTruckIntConstantDataList.Sort(delegate (IntConstantData item1, IntConstantData item2)
            {
                return item1.Value - item2.Value;
            });

            for (int i = 0; i < warTruckIntConstantDataList.Count; i++)
            {
                bool hasLogiAbility = false;
                UpgradableComponent baseComponent = lockManager.GetCachedUpgradableComponent(warTruckIntConstantDataList[i].EntityName);
                string referenceEntityName = baseComponent.EntityName;

                // Matching is by BaseEntityName, so any owned level of an ability counts, and the
                // first match supplies the name shown.
                for (int j = 0; j < userDataAbilities.Count; j++)
                {
                    if (baseComponent.EntityLevel.BaseEntityName == userDataAbilities[j].EntityLevel.BaseEntityName)
                    {
                        hasLogiAbility = true;
                        referenceEntityName = userDataAbilities[j].EntityName;
                        break;
                    }
                }

                // Abilities past the number of AbilityEntries are skipped without notice.
                if (i < AbilityEntries.Length)
                {
                    AbilityEntries[i].DisplayAbilityEntry(referenceEntityName);
                    AbilityEntries[i].EnableEntry(hasLogiAbility);
                }
            }
        }

        private void LoadWarTruckIcon(UserDataModel userData, string warTruckName)
        {
            // With no Armory building, the fixed BasicWarTruckImage is shown straight away.
            if (string.IsNullOrEmpty(warTruckName))
            {
                WarTruckImage.enabled = true;
                WarTruckImage.sprite = BasicWarTruckImage;

                return;
            }

            List<PortraitDataComponent> portraitDataList = staticData.GetDataComponents<PortraitDataComponent>(warTruckName);

            PortraitDataComponent portraitAssetData = null;
            // There is no break, so the last portrait with the war truck portrait name is used.
            for (int i = 0; i < portraitDataList.Count; ++i)
            {
                if (portraitDataList[i].ConstantName == DataUtil.GetWarTruckPortraitName())
                {
                    portraitAssetData = portraitDataList[i];
                }
            }

            // The image stays hidden unless OnLoadedPortraitCallback gets a sprite.
            WarTruckImage.enabled = false;
            if (portraitAssetData != null && (false == portraitAssetData.PortraitAsset.IsNull()))
            {
                uiSpriteLoader.LoadSpriteAsset(portraitAssetData.PortraitAsset, OnLoadedPortraitCallback, true);
            }
        }

        private void OnLoadedPortraitCallback(Sprite loadedSprite)
        {
            if (loadedSprite != null)
            {
                WarTruckImage.enabled = true;
                WarTruckImage.sprite = loadedSprite;
            }
        }
    }
}
