/*
 * Drives the floating indicator shown over one home-site building: its name and type bubble, an
 * expandable description tooltip, a progress slider with an optional portrait, and a row of action
 * buttons. The owning HomeStatusIndicator calls Initialize first, which stores the structure and
 * timer event and wires each button to one of its own handlers. InitializedCollider then positions
 * the parts. UpdateUIFromState and UpdateStatus are then called repeatedly to decide which
 * buttons, timer and labels are visible. Every service is fetched from MainContext on each use
 * rather than cached, except HomeSiteManager, which is held between PoolObjectEnable and
 * PoolObjectDisable for the tooltip-closing subscription.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Obbenor.Game.Core;
using Obbenor.Game.World;
using Obbenor.Game.Data;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using Obbenor.Game.IOC;
using Obbenor.Game.Assets;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// Pooled view component; the state in structure, busyTimerEvent and isResourceBuilding is
    /// overwritten by Initialize each time the object is reused.
    /// </summary>
    public class BuildingBasicIndicatorUI : MonoBehaviour, IUIPool
    {
        #region Sturct
        public GameObject CanvasObject;
        public Text BuildingNameText;
        public RectTransform BuildingNameTransform;
        public GameObject TopUIObject;
        public GameObject NameTextObject;
        public GameObject ButtonListObject;

        public GameObject SliderPortraitObject;
        public Image SliderPortraitImage;

        public Slider BusyTimeSlider;
        public TimerEventSliderColor BusyTimeSliderColor;
        public Text BusyTimeRemainingText;

        public BuildingButtons BuildingButtons;

        public ButtonImageList CollectButtonImageList;
        public UIColorScaler CollectButtonColorScaler;

        public Animator OpenAnimator;

        public GameObject TooltipFoldedObject;
        public GeneralTooptipUI TooltipText;

        public GameObject TypeBubbleTextObject;
        public ResizingUIByText TypeBubbleText;

        public UIColorScaler RemoveButtonColorScaler;

        public ResizeIndicatorByCameraZoom IndicatorResizing;

        private HomeSiteManager homeSiteManager;

        /// <summary>
        /// Every service property below resolves through this context on every read, so a replaced
        /// registration is picked up without re-initializing the indicator.
        /// </summary>
        private static Context context { get { return MainContext.Instance; } }
        private HomeSiteAudioManager homeSiteAudioManager { get { return context.GetInstance<HomeSiteAudioManager>(); } } 
        private TimerManager timerManager { get { return context.GetInstance<TimerManager>(); } }
        private UserRefugeeManager userRefugeeManager { get { return context.GetInstance<UserRefugeeManager>(); } }
        private UserDataModel userDataModel { get { return context.GetInstance<UserDataManager>().GetLocalUserData(); } }
        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(); } }
        private LocalizationManager localizationManager { get { return context.GetInstance<LocalizationManager>(); } }
        private UserSiteManager userSiteManager { get { return context.GetInstance<UserSiteManager>(); } }
        private UISpriteLoader uiSpriteLoader { get { return context.GetInstance<UISpriteLoader>(); } }
        private BuffEffectManager buffEffectManager { get { return context.GetInstance<BuffEffectManager>(); } }
        private SimulationManager simulationManager { get { return context.GetInstance<SimulationManager>(); } }

        private Structure structure;

        /// <summary>
        /// May be null when the building has no running timer; UpdateStatus and LoadPortraitImage
        /// dereference it, so they must only reach it while a timer is set.
        /// </summary>
        private Data.TimerEvent busyTimerEvent;
        private bool hasTypeBubble = false;
        /// <summary>
        /// Set once in Initialize and read by UpdateUIFromState, UpdateStatus and
        /// SetCollectButtonImage to decide on the collect button.
        /// </summary>
        private bool isResourceBuilding = false;

        /// <summary>
        /// Passed to DataUtil.GetDisplayNameOnBuilding so the name and level parts of the label get
        /// different font sizes.
        /// </summary>
        private const int BuildingNameFontSize = 38;
        private const int BuildingLevelFontSize = 30;
        #endregion

        public bool IsActive()
        {
            // Reports the canvas child's own active flag, so the pool can see the indicator as
            // inactive while this GameObject itself stays enabled.
            return CanvasObject.activeSelf;
        }

        public GameObject GetObject()
        {
            return gameObject;
        }

        public void PoolObjectEnable()
        {
            // The manager is cached here so PoolObjectDisable unsubscribes from the same instance
            // it subscribed to; PoolObjectDisable therefore needs a prior PoolObjectEnable.
            homeSiteManager = context.GetInstance<HomeSiteManager>();
            homeSiteManager.SelectedCallback += OnCloseTooltip;
        }

        public void PoolObjectDisable()
        {
            // Resets the tooltip to its folded state so a reused indicator never starts with
            // another building's tooltip open.
            TooltipText.SetActive(false);
            TooltipFoldedObject.SetActive(true);
            homeSiteManager.SelectedCallback -= OnCloseTooltip;
        }

        public void Initialize(HomeStatusIndicator targetIndicator, Structure structure, Data.TimerEvent timerEvent)
        {
            this.structure = structure;
            // The timer event is stored before the tag branches because LoadPortraitImage reads
            // busyTimerEvent.
            SetBusyTimerEvent(timerEvent);
            // These three handlers are wired for every building; whether the buttons show is
            // decided later in UpdateUIFromState.
            AddClickListener(BuildingButtons.Type.InstantComplete, targetIndicator.OnInstantCompleteButtonClick);
            AddClickListener(BuildingButtons.Type.Cancel, targetIndicator.OnCancelButtonClick);
            AddClickListener(BuildingButtons.Type.Upgrade, targetIndicator.OnUpgradeButtonClick);

            var structureDescriptionData = staticData.GetFirstDataComponent<DescriptionData>(structure.Name, errorOnFail: true);
            UpdateLocalizedTexts(structureDescriptionData);
            // With no description to show, the folded tooltip toggle is hidden so it cannot be
            // opened onto empty text.
            if (structureDescriptionData == null || structureDescriptionData.ShowDescription == false)
            {
                TooltipFoldedObject.SetActive(false);
            }

            // This is an else-if chain, so a structure with several of these tags only gets the
            // buttons of the first match in this order: Armory, Zlab, Nature, Bunker,
            // MissionBuilding, QuarantineStation.
            if (structure.HasTag(StructureTag.Armory))
            {
                BuildingButtons.SetButton(BuildingButtons.Type.Research, true);
                
                AddClickListener(BuildingButtons.Type.Research, targetIndicator.OnWarTruckResearchClick);
                
                // A portrait is only loaded when a timer is already running, since the image shows
                // the target of that timer.
                if (busyTimerEvent != null)
                {
                    LoadPortraitImage();
                }
            }
            else if (structure.HasTag(StructureTag.Zlab))
            {
                BuildingButtons.SetButton(BuildingButtons.Type.Research, true);
                
                AddClickListener(BuildingButtons.Type.Research, targetIndicator.OnZLabResearchClick);

                if (busyTimerEvent != null)
                {
                    LoadPortraitImage();
                }
            }
            else if (structure.HasTag(StructureTag.Nature))
            {
                BuildingButtons.SetButton(BuildingButtons.Type.Remove, true);
                
                AddClickListener(BuildingButtons.Type.Remove, targetIndicator.OnRemoveObstacleClick);
            }
            else if (structure.HasTag(StructureTag.Bunker))
            {
                BuildingButtons.SetButton(BuildingButtons.Type.Banking, true);
                BuildingButtons.SetButton(BuildingButtons.Type.Protect, true);
                
                AddClickListener(BuildingButtons.Type.Banking, targetIndicator.OnBunkerBankingClick);
                AddClickListener(BuildingButtons.Type.Protect, targetIndicator.OnBunkerProtectionClick);
            }
            else if (structure.HasTag(StructureTag.MissionBuilding))
            {
                BuildingButtons.SetButton(BuildingButtons.Type.Mission, true);

                AddClickListener(BuildingButtons.Type.Mission, targetIndicator.OnMissionClick);

                if (busyTimerEvent != null)
                {
                    LoadPortraitImage();
                }
            }
            else if (structure.HasTag(StructureTag.QuarantineStation))
            {
                // Only the listener is attached here; the button's visibility is set after the
                // chain and refined by UpdateStatus.
                AddClickListener(BuildingButtons.Type.Quarantine, targetIndicator.OnQuarantineStationButtonClicked);
            }

            // Checked outside the tag chain, so a resource building also gets its collect button
            // alongside any button added above.
            isResourceBuilding = structure.HasAnyTag(StructureTag.ResourceGeneration);
            if (isResourceBuilding)
            {
                BuildingButtons.SetButton(BuildingButtons.Type.Collect, true);

                AddClickListener(BuildingButtons.Type.Collect, () => targetIndicator.CollectResource());
                
                SetCollectButtonImage();
            }

            // Limits the quarantine button to quarantine stations; UpdateStatus later narrows it
            // to stations that currently hold refugees.
            BuildingButtons.SetButton(BuildingButtons.Type.Quarantine, structure.HasAnyTag(StructureTag.QuarantineStation));
        }

        public void InitializedCollider(BoxCollider buildingCollider)
        {
            if (buildingCollider != null)
            {
                Vector3 pos = TopUIObject.transform.localPosition;
                // Puts the top UI half a unit above the collider height; a collider 3 units tall
                // gives a local y of 3.5.
                pos.y = buildingCollider.size.y + 0.5f;
                TopUIObject.transform.localPosition = pos;

                pos = TypeBubbleTextObject.transform.localPosition;
                pos.y = buildingCollider.size.y + 0.5f;
                TypeBubbleTextObject.transform.localPosition = pos;
            }

            if (structure != null)
            {
                // 아이콘 버튼들을 조금 아래로 이동   
                float limitLocalPositionY = -1.8f;
                Vector3 pos = ButtonListObject.transform.localPosition;
                // The button row drops half a unit per grid row, capped at 4 rows, and the next
                // line keeps it at or below -1.8. GridSizeY 2 gives -1.5, clamped to -1.8;
                // GridSizeY 3 gives -2.0; GridSizeY 6 counts as 4 and gives -2.5.
                pos.y = -0.5f - 0.5f * Mathf.Min(structure.GridSizeY, 4);
                pos.y = Mathf.Min(pos.y, limitLocalPositionY);
                ButtonListObject.transform.localPosition = pos;
            }

            if (IndicatorResizing != null)
            {
                // Re-bases the zoom-driven resizing on the positions just set, so later zoom
                // scaling starts from them.
                IndicatorResizing.ResetPosition();
            }
        }

        public void UpdateUIFromState(HomeStatusIndicator.BuildingUpgradeStates buildingUpgradeState, HomeStatusIndicator.BuildingSpecialFunctionStates buildingSpecialFunctionState,
            bool isWall, bool isWestWall, bool allowedToShowTimer)
        {
            // Any of these states means a timer is running, which enables instant-complete and
            // cancel and hides the idle-only buttons below.
            bool isBusy = buildingUpgradeState == HomeStatusIndicator.BuildingUpgradeStates.Upgrading
                    || buildingSpecialFunctionState == HomeStatusIndicator.BuildingSpecialFunctionStates.ArmoryResearching
                    || buildingSpecialFunctionState == HomeStatusIndicator.BuildingSpecialFunctionStates.ZLabResearching
                    || buildingSpecialFunctionState == HomeStatusIndicator.BuildingSpecialFunctionStates.ObjectRemoving
                    || buildingSpecialFunctionState == HomeStatusIndicator.BuildingSpecialFunctionStates.MissionProcessing;
            
            // 프로그래스 바
            SliderPortraitObject.gameObject.SetActive(buildingSpecialFunctionState == HomeStatusIndicator.BuildingSpecialFunctionStates.ZLabResearching
                || buildingSpecialFunctionState == HomeStatusIndicator.BuildingSpecialFunctionStates.ArmoryResearching
                || buildingSpecialFunctionState == HomeStatusIndicator.BuildingSpecialFunctionStates.MissionProcessing);

            // 공통
            bool isBusyTimerOn = isBusy && allowedToShowTimer;
            BusyTimeSlider.gameObject.SetActive(isBusyTimerOn);
            BusyTimeRemainingText.gameObject.SetActive(isBusyTimerOn);

            BuildingButtons.SetButton(BuildingButtons.Type.InstantComplete, isBusy);
            BuildingButtons.SetButton(BuildingButtons.Type.Cancel, isBusy);

            // 업그레이드
            BuildingButtons.SetButton(BuildingButtons.Type.Research, buildingUpgradeState != HomeStatusIndicator.BuildingUpgradeStates.Upgrading 
                && structure.HasAnyTag(StructureTag.Armory, StructureTag.Zlab));
            // 장애물
            BuildingButtons.SetButton(BuildingButtons.Type.Remove, 
                !isBusy && buildingSpecialFunctionState == HomeStatusIndicator.BuildingSpecialFunctionStates.ObjectRemovable);

            // 약탈 방어 시설
            BuildingButtons.SetButton(BuildingButtons.Type.Banking, 
                !isBusy && buildingSpecialFunctionState == HomeStatusIndicator.BuildingSpecialFunctionStates.BunkerAvailable);
            // Protect is additionally hidden while the anti-looting buff is already active on this
            // specific structure id.
            BuildingButtons.SetButton(BuildingButtons.Type.Protect, 
                !isBusy && buildingSpecialFunctionState == HomeStatusIndicator.BuildingSpecialFunctionStates.BunkerAvailable && !buffEffectManager.HasBuff(userDataModel, "antiLootingActive", structure.Id));

            // Mission 건물
            BuildingButtons.SetButton(BuildingButtons.Type.Mission, buildingUpgradeState != HomeStatusIndicator.BuildingUpgradeStates.Upgrading && 
                (buildingSpecialFunctionState == HomeStatusIndicator.BuildingSpecialFunctionStates.MissionAvailable
                    || buildingSpecialFunctionState == HomeStatusIndicator.BuildingSpecialFunctionStates.MissionProcessing));

            // 자원 건물
            BuildingButtons.SetButton(BuildingButtons.Type.Collect, !isBusy && isResourceBuilding);

            if (isWall == false)
            {
                BuildingButtons.SetButton(BuildingButtons.Type.Upgrade, !isBusy && buildingUpgradeState != HomeStatusIndicator.BuildingUpgradeStates.NotUpgradable);
            }
            else
            {
                // Both wall sides share one timer check, so a wall segment cannot offer upgrade
                // while its side's wall is already upgrading.
                bool isHomeWallUpgrading = timerManager.IsWallUpgrading(userDataModel, isWestWall);
                BuildingButtons.SetButton(BuildingButtons.Type.Upgrade, !isBusy && !isHomeWallUpgrading && buildingUpgradeState != HomeStatusIndicator.BuildingUpgradeStates.NotUpgradable);
            }
        }

        public void UpdateStatus(bool structureBusy, bool activeNameText, bool activeButtonList, bool activeTypeBubble, bool activeTimer)
        {
            // Returns early before Initialize has assigned a structure, so the per-refresh calls
            // are harmless on an uninitialized pooled object.
            if (structure == null)
            {
                return;
            }

            // Each toggle compares activeSelf first, so repeated refreshes only call SetActive
            // when the state actually changes.
            if (NameTextObject.activeSelf != activeNameText)
            {
                NameTextObject.SetActive(activeNameText);
            }

            // The button row stays hidden when no button is active, even if the caller asks for
            // it.
            if (ButtonListObject.activeSelf != (activeButtonList && BuildingButtons.ActivatedButtonCount() > 0))
            {
                ButtonListObject.SetActive(activeButtonList && BuildingButtons.ActivatedButtonCount() > 0);
            }

            if (TypeBubbleTextObject.activeSelf != activeTypeBubble)
            {
                TypeBubbleTextObject.SetActive(activeTypeBubble);
            }

            if (structureBusy)
            {
                // While busy, instant-complete and cancel follow name visibility, overriding the
                // values set in UpdateUIFromState.
                BuildingButtons.SetButton(BuildingButtons.Type.InstantComplete, activeNameText);
                BuildingButtons.SetButton(BuildingButtons.Type.Cancel, activeNameText);

                if (BusyTimeSlider.gameObject.activeSelf != activeTimer)
                {
                    BusyTimeSlider.gameObject.SetActive(activeTimer);
                }

                if (BusyTimeRemainingText.gameObject.activeSelf != activeTimer)
                {
                    BusyTimeRemainingText.gameObject.SetActive(activeTimer);
                }
                    
                if (activeTimer)
                {
                    // Slider max is the full duration and value is elapsed time. Start 10:00,
                    // expiry 10:10, now 10:04 gives max 600, remaining 360 and value 240, with the
                    // text built from the 360 seconds left.
                    TimeSpan timeSpan = busyTimerEvent.ExpirationTime - busyTimerEvent.StartTime;
                    TimeSpan remainingTimeSpan = busyTimerEvent.ExpirationTime - GlobalManager.Instance.GetTime();
                    float fullTimeSecond = (float)timeSpan.TotalSeconds;
                    float dTimeSecond = (float)remainingTimeSpan.TotalSeconds;
                            
                    BusyTimeSlider.maxValue = fullTimeSecond;
                    BusyTimeSlider.value = fullTimeSecond - dTimeSecond;

                    BusyTimeRemainingText.text = UiUtil.GetTimeStringWithStringBuilder(remainingTimeSpan);
                    BusyTimeSliderColor.ChangeColor(busyTimerEvent.Type);
                }
            }
            else
            {
                // 건설 중이 아닌 자원 건물의 경우
                bool resourceOnSite = true;
                if (isResourceBuilding == true)
                {
                    // A collect button counts as having something to collect only when the site's
                    // storable currency amount is above zero.
                    resourceOnSite = simulationManager.GetSiteStorableCollectableCurrency(structure.Id).Amount > 0;
                    
                    // Cases: scaler on with resource present calls ChangeColor(false); no resource
                    // calls ChangeColor(true) whatever the scaler state; scaler off with resource
                    // present changes nothing.
                    if (CollectButtonColorScaler.IsTurnedOn == resourceOnSite)
                    {
                        CollectButtonColorScaler.ChangeColor(resourceOnSite == false);
                    }
                    else if (resourceOnSite == false)
                    {
                        CollectButtonColorScaler.ChangeColor(true);
                    }
                }
            }

            if (structure.HasTag(StructureTag.QuarantineStation))
            {
                // Recomputed on every refresh, so the quarantine button appears and disappears as
                // refugees enter or leave the station.
                bool anyRefugeeQuarantined = RefugeeUtil.GetRefugeesPhysicallyInStation(structure.Id).Count > 0;
                BuildingButtons.SetButton(BuildingButtons.Type.Quarantine, anyRefugeeQuarantined);
            }
        }

        public void PlayOpenAnimation()
        {
            if (OpenAnimator != null)
            {
                // Fires the animator's Open trigger; indicators without an animator skip the
                // animation silently.
                OpenAnimator.SetTrigger("Open");
            }
        }

        public void OnOpenTooltip()
        {
            homeSiteAudioManager.PlayGeneralButtonSound();

            // Swaps the folded toggle for the expanded tooltip and plays its opening animation.
            TooltipFoldedObject.SetActive(false);
            TooltipText.SetActive(true);
            TooltipText.PlayAnimation("Open");
        }

        public void OnCloseTooltip()
        {
            // Also runs from HomeSiteManager.SelectedCallback, so any selection folds this
            // tooltip. The sound plays even when the tooltip is already closed.
            homeSiteAudioManager.PlayGeneralButtonSound();

            if (TooltipText.GetActive())
            {
                TooltipText.SetActive(false);
                TooltipFoldedObject.SetActive(true);
            }
        }

        public void CollectResource()
        {
            // Sets the collect button to the same color UpdateStatus uses for an empty site,
            // without waiting for the next refresh.
            CollectButtonColorScaler.ChangeColor(true);
        }

        public void UpdateLocalizedTexts(DescriptionData descriptionData)
        {
            if (structure != null)
            {
                if (!structure.HasTag(StructureTag.Nature))
                {
                    // Nature objects use the plain display name; other buildings get the
                    // name-and-level form with the two font sizes.
                    BuildingNameText.text = DataUtil.GetDisplayNameOnBuilding(structure.Name, BuildingNameFontSize, BuildingLevelFontSize, true);
                }
                else
                {
                    BuildingNameText.text = DataUtil.GetDisplayName(structure.Name);
                }
                // Matches the rect height to the text's preferred height so names that wrap are
                // not clipped.
                BuildingNameTransform.sizeDelta = new Vector2(BuildingNameTransform.sizeDelta.x, BuildingNameText.preferredHeight);

                var structureTypeNameData = staticData.GetFirstDataComponent<StructureTypeNameData>(structure.Name, errorOnFail: true);
                // When the type name is missing or empty, hasTypeBubble is false and the bubble
                // keeps whatever text it had before.
                hasTypeBubble = structureTypeNameData != null && !string.IsNullOrEmpty(structureTypeNameData.TypeName);
                if (hasTypeBubble)
                {
                    TypeBubbleText.SetText(localizationManager.GetString(structureTypeNameData.TypeName));
                }
            }

            // The tooltip text is only replaced when the description is flagged for display,
            // matching the toggle hidden in Initialize.
            if (descriptionData != null && descriptionData.ShowDescription)
            {
                TooltipText.SetText(localizationManager.GetString(descriptionData.Description), true);
            }
        }

        public void SetBusyTimerEvent(Data.TimerEvent timerEvent)
        {
            // Only stores the event; the portrait is not refreshed, so callers wanting a new image
            // must call LoadPortraitImage afterwards.
            busyTimerEvent = timerEvent;
        }

        public void LoadPortraitImage()
        {
            // Requires busyTimerEvent to be set. Ability and zombie upgrades take the portrait
            // from static data keyed by the event's target.
            if (busyTimerEvent.Type == Data.TimerEvent.EventType.AbilityUpgrade || busyTimerEvent.Type == Data.TimerEvent.EventType.ZombieUpgrade)
            {
                PortraitDataComponent portraitData = staticData.GetFirstDataComponent<PortraitDataComponent>(busyTimerEvent.TargetOfEvent, errorOnFail: true);

                if (portraitData != null && !portraitData.PortraitAsset.IsNull())
                {
                    // The sprite arrives asynchronously; a null result leaves the previous sprite
                    // on the slider.
                    uiSpriteLoader.LoadSpriteAsset(portraitData.PortraitAsset, (loadedSprite) =>
                    {
                        if (loadedSprite != null)
                        {
                            SliderPortraitImage.sprite = loadedSprite;
                        }
                    });
                }
            }
            else if (busyTimerEvent.Type == Data.TimerEvent.EventType.Mission)
            {
                // For missions, the event's BuildingOrTruckId is used as the refugee id whose
                // portrait is shown.
                Data.RefugeeData refugeeData = userRefugeeManager.GetRefugeeData(busyTimerEvent.BuildingOrTruckId);
                AssetLink refugeeAsset = userRefugeeManager.GetRefugeePortrait(refugeeData);

                if (refugeeAsset != null && refugeeAsset.IsNull() == false)
                {
                    uiSpriteLoader.LoadSpriteAsset(refugeeAsset, (loadedSprite) =>
                    {
                        if (loadedSprite != null)
                        {
                            SliderPortraitImage.sprite = loadedSprite;
                        }
                    });
                }
            }
        }

        private void SetCollectButtonImage()
        {
            // Non-resource buildings keep the collect button's default image.
            if (isResourceBuilding == false)
            {
                return;
            }

            // An empty name means no matching image list, and the button image is left unchanged.
            string imageListName = SetButtonImageListName();

            if (string.IsNullOrEmpty(imageListName) == false)
            {
                CollectButtonImageList.ChangeButton(imageListName);
            }
        }

        private string SetButtonImageListName()
        {
            string imageListName = string.Empty;

            // Gas and Supply generators map to their lists and any other resource kind yields an
            // empty name. The quarantine and mission branches only apply to structures without the
            // ResourceGeneration tag.
            if (structure.HasTag(StructureTag.ResourceGeneration))
            {
                var structureProductionData = staticData.GetFirstDataComponent<ResourceGenerationData>(structure.Name, errorOnFail: true);
                if (structureProductionData.ResourceKind == Currency.Gas)
                {
                    imageListName = "Gas";
                }
                else if (structureProductionData.ResourceKind == Currency.Supply)
                {
                    imageListName = "Supply";
                }
            }
            else if (structure.HasTag(StructureTag.QuarantineStation))
            {
                imageListName = "Refugee";
            }
            else if (structure.HasTag(StructureTag.MissionBuilding))
            {
                imageListName = "Mission";
            }

            return imageListName;
        }

        private void AddClickListener(BuildingButtons.Type buttonType, UnityAction action)
        {
            // Clearing first keeps exactly one handler per button even when a pooled indicator is
            // initialized again.
            BuildingButtons.RemoveAllListeners(buttonType);
            BuildingButtons.AddClickListener(buttonType, action);
        }

        public void SetButton(BuildingButtons.Type type, bool active)
        {
            // Lets HomeStatusIndicator toggle a single button directly outside the state-driven
            // refresh.
            BuildingButtons.SetButton(type, active);
        }

        public void Select(bool structureBusy, HomeStatusIndicator.BuildingSpecialFunctionStates buildingSpecialFunctionState)
        {
            PlayOpenAnimation();

            // Only an idle, removable obstacle checks the removal quota; other buildings leave the
            // remove button's color unchanged.
            if (!structureBusy && buildingSpecialFunctionState == HomeStatusIndicator.BuildingSpecialFunctionStates.ObjectRemovable)
            {
                int removedObstaclesCount = userDataModel.GetRemovedObstaclesCount();
                int maxObstaclesRemoval = userSiteManager.GetMaxRemovals();

                // Reaching the quota tints the button; for example 5 removed with a maximum of 5
                // calls ChangeColor(true), and 4 of 5 calls ChangeColor(false).
                if (removedObstaclesCount >= maxObstaclesRemoval)
                {
                    RemoveButtonColorScaler.ChangeColor(true);
                }
                else
                {
                    RemoveButtonColorScaler.ChangeColor(false);
                }
            }
        }
    }
}
