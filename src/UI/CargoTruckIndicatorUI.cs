/*
 * Drives the floating indicator shown over a cargo truck, made of a name label, a tooltip, action
 * buttons and a busy-timer slider with a portrait. SetCargoTruck binds one truck's data, its busy
 * timer and the click handlers of a CargoTruckSpaceIndicator, and fills in the text, tooltip and
 * portrait. UpdateButtonState then enables buttons from the upgrade state, and UpdateStatus
 * decides what is visible and advances the slider. The pool hooks subscribe and unsubscribe the
 * tooltip-close handler on the site manager's selection callback. Every service is looked up from
 * MainContext on each access rather than cached.
 */
using Obbenor.Game.Assets;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using Obbenor.Game.World;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using UnityEngine;
using Obbenor.Game.Tutorial;

namespace Obbenor.Game.UI
{
    public class CargoTruckIndicatorUI : MonoBehaviour, IUIPool
    {
        /// <summary>
        /// Root of the visible UI; IsActive reports this object's own active flag, not the
        /// component's GameObject.
        /// </summary>
        public GameObject CanvasObject;

        #region 상단 UI 
        public GameObject TopUIObject;
        public GameObject NameTextObject;
        public GameObject ButtonListObject;
        public GameObject SliderPortraitObject;
        public Image SliderPortraitImage;
        public Slider BusyTimeSlider;
        public TimerEventSliderColor BusyTimeSliderColor;
        public Text CargoNameText;
        public Text BusyTimeRemainingText;
        public RectTransform CargoNameTransform;
        public BuildingButtons BuildingButtons;
        public Animator OpenAnimator;
        public GameObject TooltipFoldedObject;
        public GeneralTooptipUI TooltipText;
        public ResizeIndicatorByCameraZoom IndicatorResizing;
        #endregion

        /// <summary>
        /// Set by SetCargoTruck and left in place afterwards; a null value makes
        /// UpdateLocalizedTexts skip the name and keeps the Reinforce button off.
        /// </summary>
        private CargoTruckUserData truckUserData;

        /// <summary>
        /// Source of the slider's start and expiry times; while null, UpdateStatus treats the truck
        /// as having no time left and hides the slider.
        /// </summary>
        private TimerEvent busyTimerEvent;

        /// <summary>
        /// Passed with CargoLevelFontSize to DataUtil.GetDisplayNameOnBuilding when the name label
        /// text is built.
        /// </summary>
        private const int CargoNameFontSize = 38;
        private const int CargoLevelFontSize = 30;

        /// <summary>
        /// Each service property below resolves through this context on every read, so a service
        /// registered later is still found.
        /// </summary>
        private static Context context
        {
            get { return MainContext.Instance; }
        }

        private IStaticDataModel staticData
        {
            get { return context.GetInstance<IStaticDataModel>(); }
        }

        private UserDataManager userDataManager
        {
            get { return context.GetInstance<UserDataManager>(); }
        }

        private ILoggerHandler logger
        {
            get { return context.GetInstance<ILoggerHandler>(); }
        }

        private AssetLoader assetLoader
        {
            get { return context.GetInstance<AssetLoader>(); }
        }

        private TimerManager timerManager
        {
            get { return context.GetInstance<TimerManager>(); }
        }

        private LockManager lockManager
        {
            get { return context.GetInstance<LockManager>(); }
        }

        private SimulationManager simulationManager
        {
            get { return context.GetInstance<SimulationManager>(); }
        }

        private HomeSiteManager homeSiteManager
        {
            get { return context.GetInstance<HomeSiteManager>(); }
        }

        private VisitSiteManager visitSiteManager
        {
            get { return context.GetInstance<VisitSiteManager>(); }
        }

        private CargoTruckManager cargoTruckManager
        {
            get { return context.GetInstance<CargoTruckManager>(); }
        }

        private AssignmentManager assignmentManager
        {
            get { return context.GetInstance<AssignmentManager>(); }
        }

        private HomeSiteAudioManager homeSiteAudioManager
        {
            get { return context.GetInstance<HomeSiteAudioManager>(); }
        }
        
        private GlobalManager globalManager
        {
            get { return GlobalManager.Instance; }
        }
        private BuildingInfoPopupManager buildingInfoManager
        {
            get { return context.GetInstance<BuildingInfoPopupManager>(); }
        }

        public DummyStructure DummyStructure { get; private set; }

        private ReinforceZombieUIManager reinforceZombieUIManager
        {
            get { return context.GetInstance<ReinforceZombieUIManager>(); }
        }

        private TutorialManager tutorialManager
        {
            get { return context.GetInstance<TutorialManager>(); }
        }

        private UISpriteLoader uiSpriteLoader
        {
            get { return context.GetInstance<UISpriteLoader>(); }
        }

        private UserDataModel userData
        {
            get { return userDataManager.GetLocalUserData(); }
        }

        private WorldEngine worldEngine
        {
            get { return context.GetInstance<WorldEngine>(); }
        }

        private LocalizationManager localizationManager
        {
            get
            {
                return context.GetInstance<LocalizationManager>();
            }
        }

        private CurrencyManager currencyManager 
        {
            get
            {
                return context.GetInstance<CurrencyManager>();
            }
        }

        private PeopleManagementManager peopleManagementManager
        {
            get
            {
                return context.GetInstance<PeopleManagementManager>();
            }
        }

        #region 상단 UI

        public bool IsActive()
        {
            return CanvasObject.activeSelf;
        }

        public GameObject GetObject()
        {
            return gameObject;
        }

        /// <summary>
        /// Subscribes to only one site manager, preferring the home site and falling back to the
        /// visit site only when the home manager resolves to null.
        /// </summary>
        public void PoolObjectEnable()
        {
            if (homeSiteManager != null)
            {
                homeSiteManager.SelectedCallback += OnCloseTooltip;
            }
            else if (visitSiteManager != null)
            {
                visitSiteManager.SelectedCallback += OnCloseTooltip;
            }
        }

        /// <summary>
        /// Folds the tooltip so a reused pooled object starts collapsed, and unsubscribes from both
        /// managers because the enable call may have used either one.
        /// </summary>
        public void PoolObjectDisable()
        {
            TooltipText.SetActive(false);
            TooltipFoldedObject.SetActive(true);

            if (homeSiteManager != null)
            {
                homeSiteManager.SelectedCallback -= OnCloseTooltip;
            }
            if (visitSiteManager != null)
            {
                visitSiteManager.SelectedCallback -= OnCloseTooltip;
            }
        }

        /// <summary>
        /// 화물트럭 대리 이름, 가능, 업그레이드 버튼을 보이게 처리.
        /// </summary>
        public void SetCargoTruck(CargoTruckSpaceIndicator indicator, CargoTruckUserData truckUserData, TimerEvent busyTimerEvent)
        {
            // The truck data must be stored before UpdateLocalizedTexts, which reads it to build
            // the name.
            this.truckUserData = truckUserData;
            SetTimerEvent(busyTimerEvent);

            var descriptionData = staticData.GetFirstDataComponent<DescriptionData>(truckUserData.TruckName);
            // The tooltip text is set only when the description exists, is flagged to show, and
            // the simulation is not in Visit mode; otherwise the folded tooltip icon is hidden so
            // it cannot be opened.
            if (descriptionData != null && descriptionData.ShowDescription && simulationManager.Mode != SimulationManager.SimMode.Visit)
            {
                TooltipText.SetText(localizationManager.GetString(descriptionData.Description));
            }
            else
            {
                TooltipFoldedObject.SetActive(false);
            }

            UpdateLocalizedTexts();

            // Runs after the name text is set so preferredHeight matches the new text; the rect
            // keeps its width and takes only the new height.
            CargoNameTransform.sizeDelta = new Vector2(CargoNameTransform.sizeDelta.x, CargoNameText.preferredHeight);
            CanvasObject.SetActive(true);

            // Each listener replaces the button's earlier handlers, so rebinding a pooled
            // indicator to another truck does not fire the previous truck's actions.
            AddClickListener(BuildingButtons.Type.Upgrade, indicator.OnUpgradeButtonClick);
            AddClickListener(BuildingButtons.Type.InstantComplete, indicator.OnInstantCompleteButtonClick);
            AddClickListener(BuildingButtons.Type.Cancel, indicator.OnCancelButtonClick);
            AddClickListener(BuildingButtons.Type.Reinforce, indicator.ShowReinforcePopup);

            LoadPortraitImage(busyTimerEvent);
        }

        /// <summary>
        /// 건물 업그레이드 버튼 UI 갱신함.
        /// </summary>
        public void UpdateButtonState(CargoTruckSpaceIndicator.CargoTruckUpgradableStates upgradeState)
        {
            // Upgrade is shown only in the Upgradable state. Reinforce needs bound truck data and
            // is hidden only while Upgrading. InstantComplete and Cancel both appear only while
            // Upgrading or Reinforcing.
            BuildingButtons.SetButton(BuildingButtons.Type.Upgrade, upgradeState == CargoTruckSpaceIndicator.CargoTruckUpgradableStates.Upgradable);
            BuildingButtons.SetButton(BuildingButtons.Type.Reinforce, truckUserData != null && upgradeState != CargoTruckSpaceIndicator.CargoTruckUpgradableStates.Upgrading);
            BuildingButtons.SetButton(BuildingButtons.Type.InstantComplete,
                                        upgradeState == CargoTruckSpaceIndicator.CargoTruckUpgradableStates.Upgrading
                                        || upgradeState == CargoTruckSpaceIndicator.CargoTruckUpgradableStates.Reinforcing);
            BuildingButtons.SetButton(BuildingButtons.Type.Cancel,
                                        upgradeState == CargoTruckSpaceIndicator.CargoTruckUpgradableStates.Upgrading
                                        || upgradeState == CargoTruckSpaceIndicator.CargoTruckUpgradableStates.Reinforcing);
        }

        /// <summary>
        /// Replaces the timer UpdateStatus reads without touching the portrait; LoadPortraitImage
        /// must be called separately to match it.
        /// </summary>
        public void SetTimerEvent(TimerEvent busyTimerEvent)
        {
            this.busyTimerEvent = busyTimerEvent;
        }

        public void LoadPortraitImage(TimerEvent timerEvent)
        {
            if (timerEvent != null)
            {
                // The portrait is looked up from the timer's TargetOfEvent. When the timer is
                // null, no data is found, or the asset is null, the current sprite is left
                // unchanged.
                var portraitData = staticData.GetFirstDataComponent<PortraitDataComponent>(timerEvent.TargetOfEvent);
                if (portraitData != null && !portraitData.PortraitAsset.IsNull())
                {
                    uiSpriteLoader.LoadSpriteAsset(portraitData.PortraitAsset,
                                                (loadedSprite) =>
                                                {
                                                    // A failed load also keeps the previous sprite
                                                    // instead of clearing it.
                                                    if (loadedSprite != null)
                                                    {
                                                        SliderPortraitImage.sprite = loadedSprite;
                                                    }
                                                }, true);
                }
            }
        }

        /// <summary>
        /// 각 UI text의 텍스트 갱신.
        /// </summary>
        public void UpdateLocalizedTexts()
        {
            if (truckUserData != null)
            {
                CargoNameText.text = DataUtil.GetDisplayNameOnBuilding(truckUserData.TruckName, CargoNameFontSize, CargoLevelFontSize);
            }
        }

        /// <summary>
        /// 화물트럭 인디게이터의 상태 갱신함.
        /// </summary>
        /// <param name="isSelected">화물트럭이 선택되었는가.</param>
        /// <param name="showButton">각 버튼을 보여주는 옵션.</param>
        public void UpdateStatus(bool isSelected, bool truckBusy, bool showButton, bool showTimer, bool reinforcing)
        {
            #region 이름 갱신
            // Each visibility change below first compares activeSelf, so SetActive is called only
            // when the state actually flips.
            if (NameTextObject.activeSelf != isSelected)
            {
                NameTextObject.SetActive(isSelected);
            }
            #endregion

            #region 버튼 리스트 갱신

            //SimMode.Home이고, showButton == true, 그리고 인디게이터에서 보일만한 버튼이 하나라도 있을 때만 버튼 리스트를 보이게 함.
            if (simulationManager.Mode == SimulationManager.SimMode.Home)
            {
                // ActivatedButtonCount reflects whatever UpdateButtonState last set, so that call
                // should come first. With showButton true but no enabled buttons, the list stays
                // hidden instead of showing an empty bar.
                if (ButtonListObject.activeSelf != (showButton && BuildingButtons.ActivatedButtonCount() > 0))
                {
                    ButtonListObject.SetActive(showButton && BuildingButtons.ActivatedButtonCount() > 0);
                }
            }
            else
            {
                // Outside Home mode the list is forced off without the activeSelf check.
                ButtonListObject.SetActive(false);
            }

            #endregion

            #region 타이머 슬라이더 갱신
            bool leftTime = false;
            if (truckBusy && busyTimerEvent != null)
            {
                // Example: a start at 10:00:00, expiry at 10:01:40 and current time 10:01:00 give
                // a total of 100 s and 40 s remaining. The slider gets max 100 and value 60, and
                // the label shows the 40 s remaining.
                var totalTime = busyTimerEvent.ExpirationTime - busyTimerEvent.StartTime;
                var remainingTime = busyTimerEvent.ExpirationTime - globalManager.GetTime();
                var totalSeconds = (float)totalTime.TotalSeconds;
                var remainingSeconds = (float)remainingTime.TotalSeconds;

                BusyTimeSlider.maxValue = totalSeconds;
                BusyTimeSlider.value = totalSeconds - remainingSeconds;
                BusyTimeRemainingText.text = UiUtil.GetTimeStringWithStringBuilder(remainingTime);

                BusyTimeSliderColor.ChangeColor(busyTimerEvent.Type);

                // The portrait is updated only inside this busy branch, so while the truck is idle
                // it keeps its last visibility.
                if (SliderPortraitObject.activeSelf != reinforcing)
                {
                    SliderPortraitObject.SetActive(reinforcing);
                }

                // An expired timer, where remaining is zero or negative, leaves leftTime false, so
                // the slider hides even while truckBusy is still true.
                if (remainingSeconds > 0)
                {
                    leftTime = true;
                }
            }

            // The slider needs both the caller's showTimer option and real time left.
            if (BusyTimeSlider.gameObject.activeSelf != (showTimer && leftTime))
            {
                BusyTimeSlider.gameObject.SetActive(showTimer && leftTime);
            }
            #endregion
        }

        #endregion
        public void SetUIPosition(GameObject physicalTruck)
        {
            // Renderer.bounds is world-space, so the height is the tallest single renderer's
            // vertical extent and not the combined bounds of all parts.
            Renderer[] renderers = physicalTruck.GetComponentsInChildren<Renderer>();
            float truckHeight = 0;

            for (int i = 0; i < renderers.Length; i++)
            {
                truckHeight = Math.Max(renderers[i].bounds.size.y, truckHeight);
            }
            
            // Example: a tallest renderer 3 units high gives 3 × 0.6 + 1.7 = 3.5 as the UI's local
            // y. A truck with no renderers leaves the height at 0, so y becomes 1.7.
            float offsetByTruckSize = 0.6f;
            truckHeight *= offsetByTruckSize;
            
            // Only y is replaced; the existing local x and z of the top UI are kept.
            Vector3 newPosition = TopUIObject.transform.localPosition;
            newPosition.y = truckHeight + 1.7f;
            TopUIObject.transform.localPosition = newPosition;
        }
        public void PlayOpenAnimation()
        {
            // The open animation is skipped when no animator is assigned.
            if(OpenAnimator != null)
                OpenAnimator.SetTrigger("Open");
        }
        public void OnOpenTooltip()
        {
            // Hides the folded icon before showing the expanded tooltip, so only one of the two is
            // visible at a time.
            TooltipFoldedObject.SetActive(false);
            TooltipText.SetActive(true);
            TooltipText.PlayAnimation("Open");
        }
        public void OnCloseTooltip()
        {
            // Acts only when the tooltip is expanded; since this runs on every site selection, a
            // folded tooltip is left as it is and the folded icon is not re-shown when
            // SetCargoTruck had hidden it.
            if (TooltipText.GetActive())
            {
                TooltipText.SetActive(false);
                TooltipFoldedObject.SetActive(true);
            }
        }
        private void AddClickListener(BuildingButtons.Type buttonType, UnityAction action)
        {
            // Clearing first makes this a replace, not an append, so each button keeps at most one
            // handler added here.
            BuildingButtons.RemoveAllListeners(buttonType);
            BuildingButtons.AddClickListener(buttonType, action);
        }
        /// <summary>
        /// Lets callers toggle a single button outside UpdateButtonState; the next
        /// UpdateButtonState call overrides these four button types.
        /// </summary>
        public void SetButton(BuildingButtons.Type type, bool active)
        {
            BuildingButtons.SetButton(type, active);
        }
    }
}
