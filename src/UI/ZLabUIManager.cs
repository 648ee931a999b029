/*
 * Drives the zombie research screen of a lab structure. The screen opens on a list with one pooled
 * slot per owned zombie, and a portrait click switches it to a detail view that compares a
 * zombie's current level with its next one. DisplayResearchUI must run first: it blocks world
 * input, hooks CloseUI to the home-site UI callback and stores the structure id later used for the
 * research-time reduction. The detail view stores the next-level name in nextZombieName, which the
 * research and instant-complete buttons pass to TimerManager.RequestZombieUpgrade. Both payment
 * paths share CheckCurrentUpgradeEvent as a pre-check and CloseUI as the success callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbenor.Game.Assets;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using Obbenor.Game.World;
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// Scene singleton whose public fields are wired in the editor. Each service property below
    /// asks MainContext for the instance on every access instead of caching it.
    /// </summary>
    public class ZLabUIManager : UnitySingleton
    {
        /// <summary>
        /// Root of the whole screen. Its active state is the flag that DisplayResearchUI and
        /// CloseUI use to pair the BlockWorldInput increment with the decrement and the callback
        /// subscribe with the unsubscribe.
        /// </summary>
        public GameObject UIObject;

        /// <summary>
        /// List panel. DisplayResearchListUI and DisplayResearchTargetUI each activate their own
        /// panel and deactivate the other, so only one of the two is shown at a time.
        /// </summary>
        public GameObject ResearchListUIObject;

        public GameObject ResearchTargetUIObject;

        /// <summary>
        /// Shared description box. It gets the list description or the target description,
        /// depending on which panel was drawn last.
        /// </summary>
        public ResizingUIByText DescriptionUI;

        [Header("ResearchTarget")]
        public Text ZombieNameText;

        public BackgroundResizer ZombieStatBackground;

        public BackgroundResizer SkillStatBackground;

        public Text HealthText;

        /// <summary>
        /// Shown only when the next level's health is higher, and hidden when the change is zero or
        /// negative. The damage and cost labels below follow the same rule.
        /// </summary>
        public GeneralTooptipUI IncreasingHealthText;

        public Text DamageText;

        public GeneralTooptipUI IncreasingDamageText;

        public Text ReinforceCostText;

        public GeneralTooptipUI IncreasingCostText;

        public GameObject SpecialAbilityObject;

        public Text SpeicialAbilityNameText;

        public Text SpeicialAbilityValueText;

        /// <summary>
        /// Increase label for the special-ability row. Unlike the three stat labels, it is set
        /// whenever that row is shown.
        /// </summary>
        public GeneralTooptipUI IncreasingAbilityText;

        public Text InstantCompleteText;

        public Text ResearchCostText;

        /// <summary>
        /// Shows the research duration, followed by the assignment-bonus reduction when there is
        /// one.
        /// </summary>
        public GeneralTooptipUI ResearchTimeText;

        public GameObject ZombieModelSlotObject;

        public Transform ZombieModelSlot;

        /// <summary>
        /// UI anchor. UpdateZombieTransform moves the 3D ZombieModelSlot to this anchor's world
        /// position.
        /// </summary>
        public RectTransform ZombieModelSlotUI;

        /// <summary>
        /// Shadow that UpdateZombieTransform aligns under the model's basis point in x and y,
        /// keeping its own z.
        /// </summary>
        public RectTransform ZombieShadowTransform;

        [Header("ResearchList")]
        public ScrollRect ZombieListScrollRect;

        /// <summary>
        /// Its column count is set to half the used slots, rounded up, which gives two rows.
        /// </summary>
        public UILayoutGroup SlotLayoutGroup;
        /// <summary>
        /// Pre-made slot pool that is reused on every redraw. Slots beyond the zombie count are
        /// hidden.
        /// </summary>
        public ZombieSlotEntry[] ZombieSlotEntries;
        
        public Text SpecialAbilityText;
        public Text ZombieSkillNameText;
        public Image ZombieSkillImage;
        
        /// <summary>
        /// Skill stat rows, indexed by the Stat enum values. SkillStatTextList runs parallel to it,
        /// with the same index addressing the text of the same row.
        /// </summary>
        public List<GameObject> SkillStatList;
        public List<Text> SkillStatTextList;

        /// <summary>
        /// Increase label format. For example, 12.34 becomes "+12.3" and 5 becomes "+5".
        /// </summary>
        private const string IncreaseDataDescription = "+{0:0.#}";

        private const string ExplosionDamageTitle = "zlab_explosion_damage";

        private const string HelmetHPTitle = "zlab_helmet_hp";

        private const string ResearchListUIDescription = "zlab_select_zombie_to_research";

        private const string ResearchTargetUIDescription = "zlab_upgrade_zombie_description";

        private const string ZombieSkill = "zombieskill_special_ability";

        /// <summary>
        /// A skill name key is this prefix, plus the lower-cased level-less zombie name, plus
        /// ZombieSkillNameFormat. For example, a base name "Brute" gives
        /// "zombieskill_brute_skillname".
        /// </summary>
        private const string ZombieSkillFormat = "zombieskill_";

        private const string ZombieSkillNameFormat = "_skillname";

        private const string ZombieSkillDescriptionFormat = "_description";

        private const string CompleteLastWorkshopTaskTitle = "zlab_complete_last_research_title";

        private const string CompleteLastWorkshopTaskDescription = "zlab_complete_last_research";

        /// <summary>
        /// The list scrolls only when more than this many slots are used. With exactly 10 slots,
        /// scrolling stays off.
        /// </summary>
        private const int MaxSlotCountForFixedView = 10;

        /// <summary>
        /// Its integer values index SkillStatList and SkillStatTextList: Duration is 0, HP is 1,
        /// DPS is 2, Speed is 3, Slower is 4 and Damage is 5. Damage (5) is used as an index, so
        /// both lists need at least six entries.
        /// </summary>
        private enum Stat
        {
            Duration,
            HP,
            DPS,
            Speed,
            Slower,
            Damage
        }

        /// <summary>
        /// Set only by DisplayResearchTargetUI, after its level check passes. Both payment buttons
        /// read it.
        /// </summary>
        private string nextZombieName;

        /// <summary>
        /// The spawned model instance. InstantiateZombie destroys it before loading a replacement.
        /// </summary>
        private GameObject currentZombieModel;

        /// <summary>
        /// Stored by DisplayResearchUI and used by UpdateUpgradeCost to look up the research-time
        /// reduction.
        /// </summary>
        private string structureId;
        
        private static Context context
        {
            get
            {
                return MainContext.Instance;
            }
        }

        private UserDataManager userDataManager
        {
            get
            {
                return context.GetInstance<UserDataManager>(true);
            }
        }

        /// <summary>
        /// Fetched afresh on every access, so callers always see the current local user data.
        /// </summary>
        private UserDataModel userData
        {
            get
            {
                return context.GetInstance<UserDataManager>(true).GetLocalUserData();
            }
        }

        private IStaticDataModel staticData
        {
            get
            {
                return context.GetInstance<IStaticDataModel>(true);
            }
        }

        private LockManager lockManager
        {
            get
            {
                return context.GetInstance<LockManager>(true);
            }
        }

        private TimerManager timerManager
        {
            get
            {
                return context.GetInstance<TimerManager>(true);
            }
        }

        private HomeSiteAudioManager homeSiteAudioManager
        {
            get
            {
                return context.GetInstance<HomeSiteAudioManager>(true);
            }
        }

        private AssetLoader assetLoader
        {
            get
            {
                return context.GetInstance<AssetLoader>(true);
            }
        }

        private ILoggerHandler logger
        {
            get
            {
                return context.GetInstance<ILoggerHandler>(true);
            }
        }

        private HomeSiteManager homeSiteManager
        {
            get
            {
                return context.GetInstance<HomeSiteManager>(true);
            }
        }

        private CurrencyManager currencyManager
        {
            get
            {
                return context.GetInstance<CurrencyManager>(true);
            }
        }

        /// <summary>
        /// Comes from the GlobalManager singleton, not from the context.
        /// </summary>
        private GlobalManager globalManager
        {
            get
            {
                return GlobalManager.Instance;
            }
        }
        
        private AssignmentBonusManager assignmentBonusManager
        {
            get
            {
                return context.GetInstance<AssignmentBonusManager>(true);
            }
        }
        
        private HomeSiteUiManager homeSiteUiManager
        {
            get
            {
                return context.GetInstance<HomeSiteUiManager>(true);
            }
        }
        
        private LocalizationManager localizationManager
        {
            get
            {
                return context.GetInstance<LocalizationManager>(true);
            }
        }

        private ZombieInfoUIManager zombieInfoUiManager
        {
            get
            {
                return context.GetInstance<ZombieInfoUIManager>(true);
            }
        }
        
        /// <summary>
        /// Entry point for opening the screen. The activeSelf check means a call made while the
        /// screen is already open neither increments BlockWorldInput again nor subscribes CloseUI a
        /// second time. The structure id is stored before the list is drawn, because
        /// UpdateUpgradeCost reads it later when a target is shown.
        /// </summary>
        public void DisplayResearchUI(string structureId)
        {
            // Multi-touch stays off while the screen is open. CloseUI turns it back on.
            InputManager.EnableMultiTouch(false);
            
            homeSiteUiManager.OnOpenUI();
            if (!UIObject.activeSelf)
            {
                homeSiteManager.InputManager.BlockWorldInput++;
                homeSiteUiManager.OnEnterUICallback += CloseUI;
            }
        
            UIObject.SetActive(true);
            this.structureId = structureId;
            DisplayResearchListUI();
        }
        
        /// <summary>
        /// Shows the stats of the level just below nextZombieName next to the gains of
        /// nextZombieName itself. A level-1 target has no lower level, so the method falls back to
        /// the list and leaves the stored nextZombieName unchanged. It then fills, in order, the
        /// model, the name, the three stat rows, at most one special ability, the skill deltas and
        /// the costs. The stat background is resized last, after all of its texts are set.
        /// </summary>
        private void DisplayResearchTargetUI(string nextZombieName)
        {
            ResearchListUIObject.SetActive(false);
            ResearchTargetUIObject.SetActive(true);
            
            UpgradableComponent nextUpgradeableComponent = lockManager.GetCachedUpgradableComponent(nextZombieName);
            if (nextUpgradeableComponent.EntityLevel.Level == 1)
            {
                DisplayResearchListUI();
                return;
            }
            this.nextZombieName = nextZombieName;
            
            // Looks up the entity one level down. For example, a target at level 3 yields the
            // level-2 entity's name, whose data serves as the baseline.
            string currentZombieName = lockManager.GetLevelEntityName(
                nextUpgradeableComponent.EntityLevel,
                nextUpgradeableComponent.EntityLevel.Level - 1);
            PawnData currentPawnData = staticData.GetFirstDataComponent<PawnData>(currentZombieName, true);
            PawnData nextPawnData = staticData.GetFirstDataComponent<PawnData>(nextZombieName, true);
            WeaponData currentWeaponData 
                = staticData.GetFirstDataComponent<WeaponData>(currentPawnData.DefaultWeapon, false);
            WeaponData nextWeaponData
                = staticData.GetFirstDataComponent<WeaponData>(nextPawnData.DefaultWeapon, false);
            AttackZombieData attackZombieData 
                = staticData.GetFirstDataComponent<AttackZombieData>(currentZombieName, false);
            AttackZombieData nextAttackZombieData
                = staticData.GetFirstDataComponent<AttackZombieData>(nextZombieName, false);

            // The model loads asynchronously, so it may appear after the rest of the panel is
            // filled.
            InstantiateZombie(nextPawnData);
            // The level part is drawn at two thirds of the font size, using integer division. For
            // example, size 30 gives 20 and size 28 gives 18.
            ZombieNameText.text = DataUtil.GetDisplayNameIncludingLevel(
                nextZombieName, 
                ZombieNameText.fontSize, 
                ZombieNameText.fontSize*2/3);
            
            // Every delta is next minus current. For example, health going from 400 to 450 gives
            // 50, which is shown as "+50".
            float increasingHealth = nextPawnData.Health - currentPawnData.Health;
            // Damage is compared as DPS derived from each level's default weapon, not as raw
            // weapon damage.
            float increasingDamage =
                ZombieManager.GetZombieDps(nextWeaponData) - ZombieManager.GetZombieDps(currentWeaponData);
            float increasingCost = nextAttackZombieData.RecruitmentCost - attackZombieData.RecruitmentCost;
            int increasingDataIndex = 0;
            
            // Health
            HealthText.text = currentPawnData.Health.ToString("n0");
            IncreasingHealthText.SetActive(increasingHealth > 0f);
            if (increasingHealth > 0f)
            {
                IncreasingHealthText.SetText(string.Format(IncreaseDataDescription, increasingHealth));
            }
            increasingDataIndex++;
            
            // Damage
            DamageText.text = ZombieManager.GetZombieDps(currentWeaponData).ToString("0.#");
            IncreasingDamageText.SetActive(increasingDamage > 0f);
            if (increasingDamage > 0f)
            {
                IncreasingDamageText.SetText(string.Format(IncreaseDataDescription, increasingDamage));
            }
            increasingDataIndex++;
            
            // Reinforce Cost
            ReinforceCostText.text = attackZombieData.RecruitmentCost.ToString("n0");
            IncreasingCostText.SetActive(increasingCost > 0f);
            if (increasingCost > 0f)
            {
                IncreasingCostText.SetText(string.Format(IncreaseDataDescription, increasingCost));
            }
            increasingDataIndex++;
            
            // At most one special ability is shown. An on-death weapon takes precedence, and armor
            // is shown only when the current level has no on-death weapon.
            if (!string.IsNullOrEmpty(currentPawnData.WeaponTriggeredOnDeath))
            {
                WeaponData currentExplodingWeaponData
                    = staticData.GetFirstDataComponent<WeaponData>(currentPawnData.WeaponTriggeredOnDeath, false);
                WeaponData nextExplodingWeaponData
                    = staticData.GetFirstDataComponent<WeaponData>(nextPawnData.WeaponTriggeredOnDeath, false);
                
                SpecialAbilityObject.SetActive(true);
                SpeicialAbilityNameText.text = localizationManager.GetString(ExplosionDamageTitle);
                // With this format, 1234.5 is shown as "1,234.5" and 1000 as "1,000".
                SpeicialAbilityValueText.text = currentExplodingWeaponData.Damage.ToString("#,##0.##");
                float increasingExplodingDamage = nextExplodingWeaponData.Damage - currentExplodingWeaponData.Damage;
                // Set for any delta. For example, explosion damage going from 120 to 150 gives
                // "+30".
                IncreasingAbilityText.SetText(string.Format(IncreaseDataDescription, increasingExplodingDamage));
                increasingDataIndex++;
            }
            else if (currentPawnData.Armor > 0)
            {
                SpecialAbilityObject.SetActive(true);
                SpeicialAbilityNameText.text = localizationManager.GetString(HelmetHPTitle);
                // With format "n0", 1500 armor is shown as "1,500".
                SpeicialAbilityValueText.text = currentPawnData.Armor.ToString("n0");
                float increasingArmor = nextPawnData.Armor - currentPawnData.Armor;
                IncreasingAbilityText.SetText(string.Format(IncreaseDataDescription, increasingArmor));
                increasingDataIndex++;
            }
            else
            {
                SpecialAbilityObject.SetActive(false);
            }

            // The skill data of both levels feeds DisplaySkillStatUI, which shows only the fields
            // that change.
            SkillData currentSkillData = staticData.GetFirstDataComponent<SkillData>(currentPawnData.Skill, false);
            SkillData nextSkillData = staticData.GetFirstDataComponent<SkillData>(nextPawnData.Skill, false);

            SpecialAbilityText.text = localizationManager.GetString(ZombieSkill);
            // The level is stripped from the name, so every level of a zombie resolves to the same
            // skill-name key.
            string nameExceptLevel = DataUtil.GetNameExceptLevel(nextZombieName);
            string skillNameKey = ZombieSkillFormat + nameExceptLevel.ToLower() + ZombieSkillNameFormat;
            ZombieSkillNameText.text = localizationManager.GetString(skillNameKey);
            zombieInfoUiManager.LoadSkillPortraitImage(nextZombieName, ZombieSkillImage);

            DisplaySkillStatUI(currentSkillData, nextSkillData);

            // DisplaySkillStatUI has just sized this background. It is sized again here after the
            // skill name and image are set.
            SkillStatBackground.SetSize();

            // The costs shown are those of the next level, the one that research would produce.
            UpdateUpgradeCost(nextZombieName, nextUpgradeableComponent);
            
            DescriptionUI.SetText(localizationManager.GetString(ResearchTargetUIDescription));
            ZombieStatBackground.SetSize();
        }

        /// <summary>
        /// First hides every skill stat row, then shows one row for each skill field whose value
        /// differs between the two levels. Mathf.Approximately keeps float noise from showing up as
        /// a change. Each shown row's right edge, its preferred text width plus its local x, feeds
        /// maxStatWidth, and the background is then widened to that edge plus 30 units of padding.
        /// </summary>
        private void DisplaySkillStatUI(SkillData currentSkillData, SkillData nextSkillData)
        {
            for (int i = 0; i < SkillStatList.Count; ++i)
            {
                SkillStatList[i].gameObject.SetActive(false);
            }

            float maxStatWidth = 0;

            if (!Mathf.Approximately(currentSkillData.Duration - nextSkillData.Duration, 0))
            {
                int index = (int)Stat.Duration;
                float increasingDuration = nextSkillData.Duration - currentSkillData.Duration;
                SkillStatList[index].gameObject.SetActive(true);
                // The duration delta is in seconds and is rendered as a time string by UiUtil.
                SkillStatTextList[index].text = UiUtil.GetTimeStringWithStringBuilder(TimeSpan.FromSeconds(increasingDuration), true, true);
                float width = SkillStatTextList[index].preferredWidth + SkillStatTextList[index].rectTransform.localPosition.x;
                maxStatWidth = Mathf.Max(width, maxStatWidth);
            }

            if (!Mathf.Approximately(currentSkillData.MovementSpeed - nextSkillData.MovementSpeed, 0))
            {
                int index = (int)Stat.Speed;
                float increasingSpeed = nextSkillData.MovementSpeed - currentSkillData.MovementSpeed;
                // The rate is scaled by 100 and the "%" sign is appended as a literal character.
                // A delta of 0.05 therefore ends up as "+5%".
                increasingSpeed *= 100;
                SkillStatList[index].gameObject.SetActive(true);
                // The three sections cover positive, negative and zero values. For example, a
                // delta of -0.025 becomes -2.5 after scaling and is shown as "-2.5%".
                SkillStatTextList[index].text = increasingSpeed.ToString("+#.#'%';-#.#'%';0'%'");
                float width = SkillStatTextList[index].preferredWidth + SkillStatTextList[index].rectTransform.localPosition.x;
                maxStatWidth = Mathf.Max(width, maxStatWidth);
            }

            if (!Mathf.Approximately(currentSkillData.PhantomHpRate - nextSkillData.PhantomHpRate, 0))
            {
                int index = (int) Stat.HP;
                float increasingHp = nextSkillData.PhantomHpRate - currentSkillData.PhantomHpRate;
                // Scaled by 100 like speed. A phantom HP rate delta of 0.1 is shown as "+10%".
                increasingHp *= 100;
                SkillStatList[index].gameObject.SetActive(true);
                SkillStatTextList[index].text = increasingHp.ToString("+#.#'%';-#.#'%';0'%'");
                float width = SkillStatTextList[index].preferredWidth + SkillStatTextList[index].rectTransform.localPosition.x;
                maxStatWidth = Mathf.Max(width, maxStatWidth);
            }

            if (!Mathf.Approximately(currentSkillData.DamageResistance - nextSkillData.DamageResistance, 0))
            {
                int index = (int) Stat.Damage;
                float increasingDamage = nextSkillData.DamageResistance - currentSkillData.DamageResistance;
                // Damage resistance goes in the Damage row. A delta of 0.15 is shown as "+15%".
                increasingDamage *= 100;
                SkillStatList[index].gameObject.SetActive(true);
                SkillStatTextList[index].text = increasingDamage.ToString("+#.#'%';-#.#'%';0'%'");
                float width = SkillStatTextList[index].preferredWidth + SkillStatTextList[index].rectTransform.localPosition.x;
                maxStatWidth = Mathf.Max(width, maxStatWidth);
            }

            if (!Mathf.Approximately(
                currentSkillData.RecoverConstantHpPerAttack - nextSkillData.RecoverConstantHpPerAttack, 0))
            {
                // Shares the HP row with PhantomHpRate. When both fields change, this value is the
                // text left in that row.
                int index = (int)Stat.HP;
                float increasingHp = nextSkillData.RecoverConstantHpPerAttack - currentSkillData.RecoverConstantHpPerAttack;
                SkillStatList[index].gameObject.SetActive(true);
                // Not scaled and not shown as a percentage. A per-attack recovery delta of 3 is
                // shown as "+3".
                SkillStatTextList[index].text = increasingHp.ToString("+#.#;-#.#;0");
                float width = SkillStatTextList[index].preferredWidth + SkillStatTextList[index].rectTransform.localPosition.x;
                maxStatWidth = Mathf.Max(width, maxStatWidth);
            }
            
            // Only the width is changed; the background keeps its current height.
            Vector2 newSize = SkillStatBackground.ImageRectTransform.sizeDelta;
            // For example, if the widest row ends at 120, the background becomes 150 wide. When no
            // row is shown, the width is 30.
            newSize.x = maxStatWidth + 30;
            SkillStatBackground.ImageRectTransform.sizeDelta = newSize;
            SkillStatBackground.SetSize();
        }
        
        /// <summary>
        /// Rebuilds the list panel. Each zombie the user owns is mapped to its IntConstantData, the
        /// list is sorted in ascending order of that value, and each entry fills the next pooled
        /// slot in one of four states. Leftover slots are then hidden and the layout is refreshed.
        /// </summary>
        private void DisplayResearchListUI()
        {
            ResearchListUIObject.SetActive(true);
            ResearchTargetUIObject.SetActive(false);
            ZombieModelSlotObject.SetActive(false);

            int currentUsedSlot = 0;
            // ConvertAll keeps the order and count of userData.Zombies, giving one entry per owned
            // zombie name.
            List<IntConstantData> zombieLevelList = 
                userData.Zombies.ConvertAll(
                    zombieName =>
                        staticData.GetFirstDataComponent<IntConstantData>(zombieName, false));
            
            // Fetched once, so every slot is compared against the same running upgrade.
            TimerEvent zombieUpgradeEvent = timerManager.GetZombieUpgradeTimer(userData);
            // Sort the list by the research level
            zombieLevelList.Sort((item1, item2) =>
                {
                    // A subtraction comparator gives ascending order. For example, values 3 and 1
                    // return 2, which places the entry with value 1 first.
                    return item1.Value - item2.Value;
                });
            
            for (int i = 0, lenList = zombieLevelList.Count; i < lenList; ++i)
            {
                // The slot pool size is fixed in the editor. This reports a zombie list longer
                // than the pool.
                if (currentUsedSlot >= ZombieSlotEntries.Length)
                {
                    logger.LogError("ZombieSlotEntry number is not enough. " +
                        "Please create the ZombieSlotEntry manually");
                }
                string currentZombieName = zombieLevelList[i].EntityName;
                // An empty result means the zombie is already at its maximum level.
                string upgradeZombieName = lockManager.GetNextLevelEntityName(currentZombieName);
                ZombieSlotEntries[currentUsedSlot].gameObject.SetActive(true);
                
                // The checks run in order: max level, then research in progress, then locked, then
                // researchable. Each branch advances currentUsedSlot once, so currentUsedSlot
                // always equals i + 1 after a pass.
                if (string.IsNullOrEmpty(upgradeZombieName))
                {
                    ZombieSlotEntries[currentUsedSlot++].DisplayMaxLevelContent(currentZombieName);
                }
                else if (zombieUpgradeEvent != null && zombieUpgradeEvent.TargetOfEvent == upgradeZombieName)
                {
                    // The upgrade timer targets the next-level name. A match therefore means this
                    // zombie's research is already running.
                    ZombieSlotEntries[currentUsedSlot++].DisplayProducingContent(null, currentZombieName, false);
                }
                else if (!lockManager.CanExecuteUserActionForEntity(userData, upgradeZombieName,
                    typeof(UpgradableComponent), false))
                {
                    // A lacking slot is shown when the lock manager refuses the upgrade action for
                    // the next level.
                    ZombieSlotEntries[currentUsedSlot++].DisplayLackingContent(currentZombieName);
                }
                else
                {
                    // Only researchable slots receive OnPortraitClick, so only they can open the
                    // target view.
                    ZombieSlotEntries[currentUsedSlot++].DisplayResearchContent(currentZombieName, OnPortraitClick);
                }
            }
            
            // Starts at the list count, which matches the number of used slots, and hides the rest
            // of the pool.
            for (int i = zombieLevelList.Count; i < ZombieSlotEntries.Length; ++i)
            {
                ZombieSlotEntries[i].gameObject.SetActive(false);
            }
            
            ZombieListScrollRect.enabled = currentUsedSlot > MaxSlotCountForFixedView;
            // The column count is the slot count divided by two, rounded up. For example, 7 slots
            // give 3 + 1 = 4 columns.
            SlotLayoutGroup.MaxColumnNumber = currentUsedSlot / 2 + currentUsedSlot % 2;
            SlotLayoutGroup.UpdateObjectPosition();
            
            DescriptionUI.SetText(localizationManager.GetString(ResearchListUIDescription));
        }

        /// <summary>
        /// From the list panel, this closes the whole screen. From the target panel, it returns to
        /// the list.
        /// </summary>
        public void OnCloseButtonClick()
        {
            if (ResearchListUIObject.activeSelf)
            {
                CloseUI();
            }
            else if (ResearchTargetUIObject.activeSelf)
            {
                DisplayResearchListUI();
            }
        }

        /// <summary>
        /// Undoes DisplayResearchUI only while the screen is open. A second call, such as from
        /// OnEnterUICallback after a payment success callback has already closed the screen,
        /// therefore does not decrement BlockWorldInput twice. Multi-touch is re-enabled in either
        /// case.
        /// </summary>
        private void CloseUI()
        {
            InputManager.EnableMultiTouch(true);
            if (UIObject.activeSelf)
            {
                homeSiteManager.InputManager.BlockWorldInput--;
                homeSiteUiManager.OnEnterUICallback -= CloseUI;
                UIObject.SetActive(false);
                // The previous structure is reselected only when no other UI still blocks world
                // input. For example, a count going from 1 to 0 reselects it, while 2 going to 1
                // does not.
                if (homeSiteManager.InputManager.BlockWorldInput <= 0)
                {
                    homeSiteManager.SelectPreviousStructure();
                }
            }
        }

        /// <summary>
        /// Receives the current zombie name from a slot and converts it to the next level before
        /// showing the target view.
        /// </summary>
        private void OnPortraitClick(string zombieName)
        {
            if (string.IsNullOrEmpty(zombieName))
            {
                logger.Log("Try to click the portrait with Null zombie name");
                return;
            }

            homeSiteAudioManager.PlayGeneralButtonSound();
            string upgradeZombieName = lockManager.GetNextLevelEntityName(zombieName);
            DisplayResearchTargetUI(upgradeZombieName);
        }

        /// <summary>
        /// Opens a payment popup for finishing the displayed research at once. The action handed to
        /// the popup pushes the diamond spend to both trackers and then requests the upgrade. That
        /// request differs from OnResearchZombieButtonClick's only in its fourth argument, which is
        /// true here.
        /// </summary>
        public void OnInstantCompleteButtonClick()
        {
            // Guards against a press before any target view has set nextZombieName.
            if (string.IsNullOrEmpty(this.nextZombieName))
            {
                logger.Log("Try to complete instantly with Null zombie name");
                return;
            }

            // The instant cost is recomputed here rather than taken from the displayed text. The
            // time reduction comes from the first building tagged Zlab, the lab that
            // TimerManager.RequestZombieUpgrade charges for; the static data allows one lab only.
            UpgradableComponent nextUpgradableComponent = lockManager.GetCachedUpgradableComponent(nextZombieName);
            CostData nextCostData = staticData.GetFirstDataComponent<CostData>(nextZombieName, false);
            CurrencyAmount nextCost = new CurrencyAmount(nextCostData);
            
            StructureUserData zlabData
                = userData.Buildings.Find(building => building.HasTag(StructureTag.Zlab));
            int reduceResearchTime = assignmentBonusManager.GetResearchTimeReductionSec(userData, zlabData.Id);
            CurrencyAmount instantCost
                = currencyManager.GetInstantCompleteAmountWithResource(nextCost, nextUpgradableComponent, reduceResearchTime);
            PaymentContent paymentContent = new PaymentContent(userData,
                instantCost,
                null,
                null,
                null);
            // A successful payment closes the whole screen. OnCheckProcess lets a running upgrade
            // be dealt with first.
            paymentContent.OnSucessCallback = CloseUI;
            paymentContent.OnCheckProcess = CheckCurrentUpgradeEvent;
            globalManager.CreateAlertPopup()
                .InitializePayment(
                    () =>
                    {
                        // The two strings match the two placeholders of the label format.
                        TrackingEventListener.Instance.PushForDiamondSpent(
                            userData,
                            instantCost.Amount,
                            "Z Lab - {0} ({1})",
                            new[]
                            {
                                "Instant",
                                "Time And Resource"
                            });
                        GoogleAnalyticsManager.Instance.PushForDiamondSpent(
                            userData,
                            instantCost.Amount,
                            "Z Lab - {0} ({1})",
                            new[]
                            {
                                "Instant",
                                "Time And Resource"
                            });
                        timerManager.RequestZombieUpgrade(
                            userData,
                            nextZombieName, 
                            true, 
                            true, 
                            paymentContent);
                    },
                    localizationManager.GetString("instant_complete_button_title"),
                    localizationManager.GetString("instant_complete"),
                    instantCost);
        }

        /// <summary>
        /// Requests research of the displayed target without an upfront popup. The payment content
        /// also carries the exchange tracking, so any diamonds spent buying missing resources are
        /// recorded.
        /// </summary>
        public void OnResearchZombieButtonClick()
        {
            PaymentContent paymentContent = new PaymentContent();
            paymentContent.OnSucessCallback = CloseUI;
            paymentContent.OnCheckProcess = CheckCurrentUpgradeEvent;
            paymentContent.OnDiamondExchangeTracking = TrackingForExchangeResource;
            timerManager.RequestZombieUpgrade(
                userData,
                nextZombieName,
                true,
                false,
                paymentContent);
        }
        
        /// <summary>
        /// Returns true when no zombie upgrade timer is running, which lets the payment go ahead.
        /// Otherwise it returns false and offers a popup to finish the running upgrade at its
        /// instant-complete cost. That popup's callback clears OnCheckProcess before handing the
        /// same payment content to InstantComplete, so InstantComplete receives it without this
        /// check attached.
        /// </summary>
        private bool CheckCurrentUpgradeEvent(PaymentContent paymentContent)
        {
            TimerEvent upgradeZombie = timerManager.GetZombieUpgradeTimer(userData);
            if (upgradeZombie != null)
            {
                // The cost is captured when the popup opens, and that same amount is tracked if
                // the player accepts.
                CurrencyAmount instantCompleteCost = timerManager.GetInstantCompleteCost(upgradeZombie);
                Action callback = () =>
                {
                    paymentContent.OnCheckProcess = null;
                    TrackingForAnotherTaskComplete(instantCompleteCost);
                    timerManager.InstantComplete(userData, upgradeZombie, false, paymentContent);
                };
                globalManager.CreateAlertPopup()
                    .InitializePayment(callback,
                        localizationManager.GetString(CompleteLastWorkshopTaskTitle),
                        localizationManager.GetString(CompleteLastWorkshopTaskDescription),
                        instantCompleteCost);
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Payment callback for diamonds exchanged for a currency. The name of the exchange target
        /// fills the second label placeholder.
        /// </summary>
        private void TrackingForExchangeResource(CurrencyAmount diamondAmount, Currency exchangeTarget)
        {
            TrackingEventListener.Instance.PushForDiamondSpent(
                             userData,
                             diamondAmount.Amount,
                             "Z Lab - {0} ({1})",
                             new[]
                             {
                                        "Resource Buying",
                                        exchangeTarget.ToString()
                             });
                GoogleAnalyticsManager.Instance.PushForDiamondSpent(
                            userData,
                            diamondAmount.Amount,
                            "Z Lab - {0} ({1})",
                            new[]
                            {
                                        "Resource Buying",
                                        exchangeTarget.ToString()
                            });
        }
        
        /// <summary>
        /// Records diamonds spent finishing another running upgrade. The label format has a single
        /// placeholder, matched by the one string.
        /// </summary>
        private void TrackingForAnotherTaskComplete(CurrencyAmount diamondAmount)
        {
            TrackingEventListener.Instance.PushForDiamondSpent(
                userData,
                diamondAmount.Amount,
                "Z Lab - {0}",
                new[]
                {
                    "Instant Finish when finishing another upgrade"
                });
            GoogleAnalyticsManager.Instance.PushForDiamondSpent(
                userData,
                diamondAmount.Amount,
                "Z Lab - {0}",
                new[]
                {
                    "Instant Finish when finishing another upgrade"
                });
        }

        /// <summary>
        /// Replaces the shown model. The old instance is destroyed and the slot hidden, then the
        /// prefab loads asynchronously. Once it arrives, the prefab is instantiated under
        /// ZombieModelSlot, positioned through UpdateZombieTransform and moved to the
        /// "UI_EnableModel" layer. A null zombieData leaves the previous model in place.
        /// </summary>
        private void InstantiateZombie(PawnData zombieData)
        {
            if (zombieData == null)
            {
                return;
            }

            if (currentZombieModel != null)
            {
                Destroy(currentZombieModel);
            }
            
            // The slot stays hidden until a model arrives. If the load fails, it remains hidden.
            ZombieModelSlotObject.SetActive(false);

            assetLoader.Load(zombieData.HighPolyPrefab, loadedObject =>
                {
                    GameObject model;
                    if (loadedObject == null)
                    {
                        logger.LogError("Prefab could not be loaded");
                        model = null;
                    }
                    else
                    {
                        model = (GameObject)loadedObject;
                    }

                    if (model != null)
                    {
                        ZombieModelSlotObject.SetActive(true);
                        // The loaded prefab is cloned, and only the clone is stored and placed.
                        GameObject modelInstance = Instantiate(model);
                        currentZombieModel = modelInstance;
                        modelInstance.transform.SetParent(ZombieModelSlot);
                        UpdateZombieTransform();

                        MonobehaviourUtil.TranslateLayer(modelInstance.transform, "UI_EnableModel", true);
                    }
                });
        }
        
        /// <summary>
        /// Moves the 3D slot onto the UI anchor and applies the model's own on-UI transform. It
        /// then aligns the shadow's x and y with the model's basis point. A model without
        /// ModelTransformOnUI is left where it is.
        /// </summary>
        public void UpdateZombieTransform()
        {
            if (currentZombieModel != null)
            {
                ModelTransformOnUI modelTransformOnUI = currentZombieModel.GetComponent<ModelTransformOnUI>();
                if (modelTransformOnUI != null)
                {
                    ZombieModelSlot.position = ZombieModelSlotUI.position;
                    modelTransformOnUI.SetTransformOnUI(true, false, true);
                    // Zeroed after SetTransformOnUI, so the model sits on the slot origin.
                    currentZombieModel.transform.localPosition = Vector3.zero;
                    
                    Vector3 shadowTransform = modelTransformOnUI.ModelBasisTransform.position;
                    shadowTransform.z = ZombieShadowTransform.position.z;
                    ZombieShadowTransform.position = shadowTransform;
                }
            }
        }

        /// <summary>
        /// Shows the research cost, colored by whether the user can afford it. It also shows the
        /// instant-complete price after the structure's assignment-bonus time reduction, and the
        /// research duration with that reduction appended.
        /// </summary>
        private void UpdateUpgradeCost(string zombieName,
            UpgradableComponent nextUpgradableComponent)
        {
            CostData costData = staticData.GetFirstDataComponent<CostData>(zombieName, false);
            CurrencyAmount cost = new CurrencyAmount(costData);
            ResearchCostText.text = costData.Amount.ToString("n0");
            ResearchCostText.color = currencyManager.CanAfford(userData, cost) ?
                UiUtil.SufficientResourceTextColor : UiUtil.InsufficientResourceTextColor;

            int reducedResearchTimeSec = assignmentBonusManager.GetResearchTimeReductionSec(userData, structureId);
            CurrencyAmount amount = currencyManager.GetInstantCompleteAmountWithResource(
                cost, 
                nextUpgradableComponent, 
                reducedResearchTimeSec);
            InstantCompleteText.text = amount.Amount.ToString("n0");

            // The duration is built from seconds only, and TimeSpan normalizes it. For example,
            // 5400 becomes 1 hour 30 minutes.
            TimeSpan durationTimeSpan = new TimeSpan(0, 0, 0, nextUpgradableComponent.RequiredTimeSeconds);
            string durationTimeString = UiUtil.GetTimeStringWithStringBuilder(durationTimeSpan, false, false);
            
            if (reducedResearchTimeSec == 0)
            {
                ResearchTimeText.SetText(durationTimeString);
            }
            else
            {
                TimeSpan reducedTimeSpan = new TimeSpan(0, 0, 0, reducedResearchTimeSec);
                string reducedTimeString = UiUtil.GetTimeStringWithStringBuilder(reducedTimeSpan, false, false);
                // The full duration comes first, then the reduction with a minus sign in a
                // rich-text color tag. The reduced total is not computed here.
                ResearchTimeText.SetText(string.Format("{0}<color=#c99477>-{1}</color>", durationTimeString, reducedTimeString));
            }
        }

        /// <summary>
        /// A public query that passes the user's zombies and the running upgrade timer to the lock
        /// manager. checkResource is forwarded unchanged.
        /// </summary>
        public bool CheckUpgradableContent(bool checkResource)
        {
            TimerEvent zombieUpgradeEvent 
                = timerManager.GetZombieUpgradeTimer(userData);
            return lockManager.CheckUpgradableContent(userData, userData.Zombies, zombieUpgradeEvent, checkResource);
        }
    }
}
