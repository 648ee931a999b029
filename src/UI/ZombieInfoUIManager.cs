namespace Obbenor.Game.UI
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using AI;
    using Assets;
    using Core;
    using Data;
    using IOC;
    using UnityEngine;
    using UnityEngine.UI;
    using Util;
    using World;

    /// @ingroup UI
    /// @brief Overview info about zombie name/class/level/health/dps
    public class ZombieInfoUIManager : UnitySingleton 
    {
        #region Public Fields
        public Text ZombieNameText;
        public Text RangeText;
        public Text ZombieRunSpeedText;
        public Text AttackTypeText;
        public Text SpecialAttributeNameText;
        public Text SpecialAttributeText;
        public Text SeatSizeText;
        public Text ReinforceTimeText;
        public Text ReinforceCostText;
        public Text HealthText;
        public Text DPSText;
        public Text SkillNameText;
        public Text SkillHPAddText;
        public Text SkillDPSAddText;
        public Text SkillExplanationText;
        public Image SkillImage;
        public UIOpenAnimation SkillAnimation;

        public GameObject ZombieInfoUIObject;
        public GameObject SpecialAttributeObject;
        public Transform ZombieModelSlot;
        public RectTransform ZombieModelSlotUI;

        public GameObject TooltipFoldedObject;
        public GeneralTooptipUI TooltipText;
        public float Spacing;
        public RectTransform[] TextListOfAttribute;
        #endregion

        #region Constants
        private const string ExplosionDamageTitle = "zlab_explosion_damage";
        private const string ExplosionDamageValueFormat = "zombie_explosion_damage_value";
        private const string HelmetHPTitle = "zombie_info_title_helmet";

        private const string SingleAttackTargetFormat = "attack_type_single";
        private const string SplashAttackTargetFormatStart = "attack_type_splash_start";
        private const string SplashAttackTargetFormatEnd = "attack_type_splash_end";

        private const string MeleeRangeFormat = "zombie_range_melee";
        private const string TilesFormat = "normal_tile_unit";

        private const string VeryFastWalkSpeedFormat = "zombie_walk_speed_very_fast";
        private const string FastWalkSpeedFormat = "zombie_walk_speed_fast";
        private const string MediumWalkSpeedFormat = "zombie_walk_speed_medium";
        private const string SlowWalkSpeedFormat = "zombie_walk_speed_slow";
        private const string VerySlowWalkSpeedFormat = "zombie_walk_speed_very_slow";
        private const string NoWalkSpeedFormat = "zombie_no_walk_speed";

        private const string PrimaryTargetTitle = "primary_target_title";
        private const string PrimaryTargetDefensiveBuildingFormat = "primary_target_defensive_building";
        private const string PrimaryTargetResourceBuildingFormat = "primary_target_resource_building";

        private const string FastWalkSpeedCriteriaDataName = "FastWalkSpeed";
        private const string VeryFastWalkSpeedCriteriaDataName = "VeryFastWalkSpeed";
        private const string MediumWalkSpeedCriteriaDataName = "MediumWalkSpeed";
        private const string SlowWalkSpeedCriteriaDataName = "SlowWalkSpeed";
        private const string VerySlowWalkSpeedCriteriaDataName = "VerySlowWalkSpeed";
        private const string MeleeRangeLimitDataName = "MeleeRangeLimit";

        private const string ValueFormat = "{0:#,##0.#}";
        private const string ValueWithBonusValueFormat = "{0:#,##0.#} <color=#c99477>+{1:#,##0.#}</color>";
        private const string BonusWalkspeedFormat = "<color=#c99477>{0}</color>";
        private const string ZombieSkillFormat = "zombieskill_";
        private const string SkillNameFormat = "_skillname";
        private const string PlusFormat = "+";
        #endregion

        #region Private Fields
        private UnityEngine.GameObject currentZombieModel;
        private float veryFastWalkSpeedData = -1;
        private float fastWalkSpeedData = -1;
        private float mediumWalkSpeedData = -1;
        private float slowWalkSpeedData = -1;
        private float verySlowWalkSpeedData = -1;
        private float meleeRangeData = -1;
        #endregion

        #region Private Properties
        private static IOC.Context context
        {
            get
            {
                return IOC.MainContext.Instance;
            }
        }

        private IStaticDataModel staticData
        {
            get
            {
                return context.GetInstance<IStaticDataModel>();
            }
        }

        private UserDataManager userDataManage
        {
            get
            {
                return context.GetInstance<UserDataManager>();
            }
        }

        private UserDataModel userData
        {
            get
            {
                return context.GetInstance<UserDataManager>().GetLocalUserData();
            }
        }

        private CargoTruckManager cargoTruckManager
        {
            get
            {
                return context.GetInstance<CargoTruckManager>();
            }
        }

        private TimerManager timerManager
        {
            get
            {
                return context.GetInstance<TimerManager>();
            }
        }

        private AssetLoader assetLoader
        {
            get
            {
                return context.GetInstance<AssetLoader>();
            }
        }

        private Util.ILoggerHandler logger
        {
            get
            {
                return context.GetInstance<Util.ILoggerHandler>();
            }
        }

        private Unity.HomeSiteManager homeSiteManager
        {
            get
            {
                return context.GetInstance<Unity.HomeSiteManager>();
            }
        }

        private LocalizationManager localizationManager
        {
            get
            {
                return context.GetInstance<LocalizationManager>();
            }
        }

        private LockManager lockManager
        {
            get
            {
                return context.GetInstance<LockManager>();
            }
        }

        private AssignmentBonusManager bonusManager
        {
            get
            {
                return context.GetInstance<AssignmentBonusManager>();
            }
        }

        private Unity.SimulationManager simManager
        {
            get
            {
                return context.GetInstance<Unity.SimulationManager>();
            }
        }

        private UISpriteLoader uiSpriteLoader
        {
            get
            {
                return context.GetInstance<UISpriteLoader>();
            }
        }
        #endregion

        #region Public Methods
        public void DisplayZombieInfo(string zombieName, string truckId)
        {
            if (!ZombieInfoUIObject.activeSelf)
            {
                homeSiteManager.InputManager.BlockWorldInput++;
            }

            this.ZombieInfoUIObject.SetActive(true);
            PawnData pawnData = staticData.GetFirstDataComponent<PawnData>(zombieName);
            PawnControllerData pawnControllerData = staticData.GetFirstDataComponent<PawnControllerData>(zombieName);
            AttackZombieData attackZombieData = staticData.GetFirstDataComponent<AttackZombieData>(zombieName, false);
            WeaponData attackWeaponData = staticData.GetFirstDataComponent<WeaponData>(pawnData.DefaultWeapon, false);
            string baseEntityName = lockManager.GetBaseEntityName(zombieName);
            bool assignmentPawn = !string.IsNullOrEmpty(truckId);

            this.ZombieNameText.text = DataUtil.GetDisplayNameIncludingLevel(zombieName, this.ZombieNameText.fontSize, this.ZombieNameText.fontSize * 2 / 3);
            TimeSpan reinforcementTime = timerManager.GetUserActionTime(zombieName, typeof(AttackZombieData));
            var price = new CurrencyAmount { Currency = Core.Currency.Supply, Amount = attackZombieData.RecruitmentCost };
            this.ReinforceCostText.text = price.Amount.ToString("n0");
            this.ReinforceTimeText.text = UiUtil.GetTimeStringWithStringBuilder(reinforcementTime);

            float bonus = 0f;
            float value = pawnData.Health;
            if (assignmentPawn && baseEntityName == "BitersLv1")
            {
                    bonus = bonusManager.GetBiterHPIncrease(userData, truckId);
            }
            else if (assignmentPawn && baseEntityName == "GiantZombieLv1")
            {
                    bonus = bonusManager.GetGiantHPIncrease(userData, truckId);
            }

            this.HealthText.text = bonus > 0 ? 
                string.Format(ValueWithBonusValueFormat, value, bonus) 
                : string.Format(ValueFormat, value);

            bonus = 0;
            float zombieDps = ZombieManager.GetZombieDps(attackWeaponData);
            if (assignmentPawn && baseEntityName == "BonniesZombieLv1")
            {
                    bonus = bonusManager.GetBonyDamageIncrease(userData, truckId);
            }
            else if (assignmentPawn && baseEntityName == "SpitterZombieLv1")
            {
                    bonus = bonusManager.GetSpitterDamageIncrease(userData, truckId);
            }

            this.DPSText.text = bonus > 0 ?
                string.Format(ValueWithBonusValueFormat, zombieDps, zombieDps * bonus) 
                : string.Format(ValueFormat, zombieDps);
            this.SeatSizeText.text = attackZombieData.RequiredSeats.ToString();

            if (meleeRangeData < 0)
            {
                DataUtil.TryGetFloatConstantWithName(staticData, MeleeRangeLimitDataName, out meleeRangeData, 1.1f);
            }
            if (attackWeaponData.MaxRange < meleeRangeData)
            {
                this.RangeText.text = localizationManager.GetString(MeleeRangeFormat);
            }
            else
            {
                this.RangeText.text = string.Format(localizationManager.GetString(TilesFormat), attackWeaponData.MaxRange);
            }

            bonus = 0;
            value = pawnData.WalkSpeed;
            if (assignmentPawn && baseEntityName == "StalkerZombieLv1")
            {
                    bonus = bonusManager.GetCrawlerSpeedIncrease(userData, truckId);
            }

            InitializeSpeedData();
            string speedTierDescription;
            float speed = value + bonus;
            if (speed >= veryFastWalkSpeedData)
            {
                speedTierDescription = localizationManager.GetString(VeryFastWalkSpeedFormat);
            }
            else if (speed >= fastWalkSpeedData)
            {
                speedTierDescription = localizationManager.GetString(FastWalkSpeedFormat);
            }
            else if (speed >= mediumWalkSpeedData)
            {
                speedTierDescription = localizationManager.GetString(MediumWalkSpeedFormat);
            }
            else if (speed >= slowWalkSpeedData)
            {
                speedTierDescription = localizationManager.GetString(SlowWalkSpeedFormat);
            }
            else if (speed >= verySlowWalkSpeedData)
            {
                speedTierDescription = localizationManager.GetString(VerySlowWalkSpeedFormat);
            }
            else
            {
                speedTierDescription = localizationManager.GetString(NoWalkSpeedFormat);
            }
            this.ZombieRunSpeedText.text = bonus > 0 ? string.Format(BonusWalkspeedFormat, speedTierDescription) : speedTierDescription;

            if (attackWeaponData.AreaDamageRadius > 0)
            {
                this.AttackTypeText.text = string.Format(string.Format("{0} {1}", localizationManager.GetString(SplashAttackTargetFormatStart), localizationManager.GetString(SplashAttackTargetFormatEnd)), attackWeaponData.AreaDamageRadius);
            }
            else
            {
                this.AttackTypeText.text = localizationManager.GetString(SingleAttackTargetFormat);
            }

            if (!string.IsNullOrEmpty(pawnData.WeaponTriggeredOnDeath))
            {
                WeaponData dyingShotData = staticData.GetFirstDataComponent<WeaponData>(pawnData.WeaponTriggeredOnDeath, false);
                bonus = 0.0f;
                value = dyingShotData.Damage;
                if (assignmentPawn)
                {
                       bonus = (bonusManager.GetExploderDamageIncreaseRatio(userData, truckId) - 1) * value;
                }

                string damageText = bonus > 0 ? 
                    string.Format(ValueWithBonusValueFormat, value, bonus) 
                    : string.Format(ValueFormat, value);
                this.SpecialAttributeObject.SetActive(true);
                this.SpecialAttributeNameText.text = localizationManager.GetString(ExplosionDamageTitle);
                this.SpecialAttributeText.text = string.Format(localizationManager.GetString(ExplosionDamageValueFormat), damageText, dyingShotData.AreaDamageRadius);
            }
            else if (pawnData.Armor > 0)
            {
                this.SpecialAttributeObject.SetActive(true);
                bonus = 0;
                value = pawnData.Armor;
                if (assignmentPawn)
                {
                       bonus = bonusManager.GetAirborneHelmetHPIncrease(userData, truckId);
                }

                string hpText = bonus > 0 ? 
                    string.Format(ValueWithBonusValueFormat, value, bonus) 
                    : string.Format(ValueFormat, value);
                this.SpecialAttributeNameText.text = localizationManager.GetString(HelmetHPTitle);
                this.SpecialAttributeText.text = hpText;
            }
            else if (pawnControllerData.PreferredTarget == PawnBehaviour.PreferredTargetType.EnemyDefensiveBuilding)
            {
                this.SpecialAttributeObject.SetActive(true);
                this.SpecialAttributeNameText.text = localizationManager.GetString(PrimaryTargetTitle);
                this.SpecialAttributeText.text = localizationManager.GetString(PrimaryTargetDefensiveBuildingFormat);
            }
            else if (pawnControllerData.PreferredTarget == PawnBehaviour.PreferredTargetType.ResourceBuilding)
            {
                this.SpecialAttributeObject.SetActive(true);
                bonus = 0;
                value = DataUtil.GetDamageModification(pawnData.DefaultWeapon);
                if (assignmentPawn)
                {
                       bonus = bonusManager.GetScavengerResourceDamageIncreasePct(userData, truckId) / 100;
                }

                string damageModificationText = bonus > 0 ? 
                    string.Format(ValueWithBonusValueFormat, value, bonus) 
                    : string.Format(ValueFormat, value); 
                this.SpecialAttributeNameText.text = localizationManager.GetString(PrimaryTargetTitle);
                this.SpecialAttributeText.text = string.Format(localizationManager.GetString(PrimaryTargetResourceBuildingFormat), damageModificationText);
            }
            else
            {
                this.SpecialAttributeObject.SetActive(false);
            }

            DescriptionData descriptionData = staticData.GetFirstDataComponent<DescriptionData>(zombieName, false);

            OnCloseTooltip();
            if (descriptionData != null && descriptionData.ShowDescription)
            {
                TooltipText.SetText(localizationManager.GetString(descriptionData.Description),true);
            }

            InstantiateZombie(pawnData);
            UpdateAttributeTextPosition();
            InitializeZombieSkillUI(zombieName);
            LoadSkillPortraitImage(zombieName, this.SkillImage);
        }

        public void LoadSkillPortraitImage(string EntityName, Image skillImage)
        {
            List<PortraitDataComponent> portraits = staticData.GetDataComponents<PortraitDataComponent>(EntityName);
            PortraitDataComponent skillPortrait = null;
            for (int i = 0; i < portraits.Count; ++i)
            {
                if (portraits[i].ConstantName == "Skill")
                {
                    skillPortrait = portraits[i];
                }
            }

            if (skillPortrait != null && !skillPortrait.PortraitAsset.IsNull())
            {
                uiSpriteLoader.LoadSpriteAsset(
                    skillPortrait.PortraitAsset,
                    (loadedSprite) =>
                    {
                        if (loadedSprite != null)
                        {
                            skillImage.sprite = loadedSprite;
                        }
                    }, true);
            }
        }

        public void OnCloseButtonClick()
        {
            if (ZombieInfoUIObject.activeSelf)
            {
                homeSiteManager.InputManager.BlockWorldInput--;
            }

            this.ZombieInfoUIObject.SetActive(false);
            this.SkillHPAddText.text = string.Empty;
            this.SkillDPSAddText.text = string.Empty;
        }
        #endregion

        #region Private Methods
        private void InitializeZombieSkillUI(string zombieName)
        {
            string zombieNameExceptLevel = DataUtil.GetNameExceptLevel(zombieName);
            string skillName = ZombieSkillFormat + zombieNameExceptLevel.ToLower() + SkillNameFormat;

            SkillNameText.text = localizationManager.GetString(skillName);

            InitializeZombieDescription(zombieName);
        }

        private void InitializeZombieDescription(string zombieName)
        {
            PawnData pawnData = staticData.GetFirstDataComponent<PawnData>(zombieName, false);
            SkillData skillData = staticData.GetFirstDataComponent<SkillData>(pawnData.Skill, false);

            float movementSpeedBonus = skillData.MovementSpeed * 100;
            float attackSpeedBonus = skillData.AttackSpeed * 100;
            float hpRate = skillData.PhantomHpRate * 100;
            float damageRate = skillData.PhantomDamageRate * 100;
            float damageResistance = skillData.DamageResistance * 100;

            switch (skillData.SkillType)
            {
                case SkillType.Frenzy:
                    SkillExplanationText.text = string.Format(
                        localizationManager.GetString(skillData.SkillID),
                        skillData.Duration,
                        movementSpeedBonus,
                        attackSpeedBonus);
                    break;
                case SkillType.SummonPhantom:
                    SkillExplanationText.text = string.Format(
                        localizationManager.GetString(skillData.SkillID),
                        skillData.Duration,
                        hpRate,
                        damageRate);
                    break;
                case SkillType.Cloaking:
                    SkillExplanationText.text = string.Format(
                        localizationManager.GetString(skillData.SkillID),
                        skillData.Duration);
                    break;
                case SkillType.DamageResistance:
                    SkillExplanationText.text = string.Format(
                        localizationManager.GetString(skillData.SkillID),
                        damageResistance,
                        movementSpeedBonus,
                        skillData.Duration);
                    break;
                case SkillType.DoubleAttack:
                    SkillExplanationText.text = string.Format(
                        localizationManager.GetString(skillData.SkillID),
                        skillData.Duration);
                    break;
                case SkillType.LifeSteal:
                    SkillExplanationText.text = string.Format(
                        localizationManager.GetString(skillData.SkillID),
                        skillData.RecoverConstantHpPerAttack,
                        skillData.Duration);
                    break;
                case SkillType.Invincibility:
                    SkillExplanationText.text = string.Format(
                        localizationManager.GetString(skillData.SkillID),
                        skillData.Duration);
                    break;
                case SkillType.FrenzyToTarget:
                    SkillExplanationText.text = string.Format(
                        localizationManager.GetString(skillData.SkillID),
                        skillData.Duration,
                        movementSpeedBonus);
                    break;
            }
        }

        private void InstantiateZombie(PawnData zombieData)
        {
            if(zombieData == null)
            {
                return;
            }

            if (currentZombieModel != null)
            {
                GameObject.Destroy(currentZombieModel);
            }

            if (zombieData.HighPolyPrefab != null && !zombieData.HighPolyPrefab.IsNull())
            {
                assetLoader.Load(
                    zombieData.HighPolyPrefab,
                    delegate(UnityEngine.Object loadedObject)
                    {
                        GameObject loadedPrefab = (GameObject)loadedObject;
                        if (loadedPrefab == null)
                        {
                            logger.LogError("Prefab could not be loaded");
                            loadedPrefab = null;
                        }

                        if (loadedPrefab != null)
                        {
                            if (currentZombieModel != null)
                            {
                                GameObject.Destroy(currentZombieModel);
                            }

                            GameObject playerObject = GameObject.Instantiate(loadedPrefab);
                            currentZombieModel = playerObject;
                            playerObject.transform.SetParent(this.ZombieModelSlot);

                            SetZombieTransform(playerObject);

                            MonobehaviourUtil.TranslateLayer(playerObject.transform, "UI_EnableModel", true);

                            StartCoroutine(SetZombieSlotPosition());
                        }
                    },
                    true);
            }

        }

        private void SetZombieTransform(GameObject zombieObject)
        {
            ModelTransformOnUI modelTransformOnUI = zombieObject.GetComponent<ModelTransformOnUI>();
            if(modelTransformOnUI != null)
            {
                modelTransformOnUI.SetTransformOnUI(true);
            }
        }

        private IEnumerator SetZombieSlotPosition()
        {
            yield return null;

            ZombieModelSlot.position = ZombieModelSlotUI.position ;
        }

        public void OnOpenTooltip()
        {
            TooltipFoldedObject.SetActive(false);
            TooltipText.SetActive(true);
            TooltipText.PlayAnimation("Open");
           
        }

        public void OnCloseTooltip()
        {
            if (TooltipText.GetActive())
            {
                TooltipText.SetActive(false);
                TooltipFoldedObject.SetActive(true);
            }
        }

        private void UpdateAttributeTextPosition()
        {
            float currentPosition = 0.0f;
            for (int index = 0; index < TextListOfAttribute.Length; ++index)
            {
                if (index == 0)
                {
                    currentPosition -= Spacing;
                }
                else if (TextListOfAttribute[index] != null && TextListOfAttribute[index].gameObject.activeSelf)
                {
                    currentPosition -= TextListOfAttribute[index].sizeDelta.y;
                    Vector3 anchoredPosition = TextListOfAttribute[index].anchoredPosition;
                    anchoredPosition.y = currentPosition;
                    TextListOfAttribute[index].anchoredPosition = anchoredPosition;

                    currentPosition -= Spacing;
                }
            }
        }

        private void InitializeSpeedData()
        {
            if (veryFastWalkSpeedData < 0)
            {
                DataUtil.TryGetFloatConstantWithName(staticData, VeryFastWalkSpeedCriteriaDataName, out veryFastWalkSpeedData, 1.7f);
            }

            if (fastWalkSpeedData < 0)
            {
                DataUtil.TryGetFloatConstantWithName(staticData, FastWalkSpeedCriteriaDataName, out fastWalkSpeedData, 1.3f);
            }

            if (mediumWalkSpeedData < 0)
            {
                DataUtil.TryGetFloatConstantWithName(staticData, MediumWalkSpeedCriteriaDataName, out mediumWalkSpeedData, 0.9f);
            }

            if (slowWalkSpeedData < 0)
            {
                DataUtil.TryGetFloatConstantWithName(staticData, SlowWalkSpeedCriteriaDataName, out slowWalkSpeedData, 0.5f);
            }

            if (verySlowWalkSpeedData < 0)
            {
                DataUtil.TryGetFloatConstantWithName(staticData, VerySlowWalkSpeedCriteriaDataName, out verySlowWalkSpeedData, 0.1f);
            }
        }

        // Update is called once per frame
        public void Update()
        {
#if UNITY_EDITOR || UNITY_ANDROID
            if(Input.GetKeyDown(KeyCode.Q))
            {
                OnCloseButtonClick();
            }
#endif

        }
        #endregion
    }
}
