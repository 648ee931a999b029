/*
 * Drives the building or truck info popup and keeps its info, assignment and upgrade panels in
 * step. DisplayBuildingInfo stores the user data, id, name and truck flag; RefreshUI, the upgrade
 * methods and the timer callbacks reuse these values, so a display call has to come before them.
 * Start subscribes to TimerManager's started and completed events and OnDestroy removes the same
 * handlers. A started timer for the shown object closes the upgrade panel, and other completed
 * timers refresh the open popup. BuildingId is public so the drag handler can read which building
 * the popup shows.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using Obbenor.Game.World;
using UnityEngine;

namespace Obbenor.Game.UI
{
    public class BuildingInfoPopupManager : UnitySingleton
    {
        public GameObject PopupUIObject;
        public BuildingInfoContent BuildingInfoPopupContent;
        public BuildingAssignmentContent BuildingAssignmentContent;
        public BuildingUpgradingContent BuildingUpgradingContent;
        /// <summary>
        /// Optional; the open animation is triggered only when this is assigned.
        /// </summary>
        public Animator OpenAnimator;

        /// <summary>
        /// Cached from the last display or refresh call; DisplayUpgradingUI uses it to look up the
        /// next level.
        /// </summary>
        private string buildingName;
        private UserDataModel userData;
        /// <summary>
        /// Chooses in CloseUpgradeUI whether the selected truck's id or the selected structure's id
        /// is highlighted.
        /// </summary>
        private bool isTruck;

        #region Properties
        static Context context
        {
            get { return MainContext.Instance; }
        }

        IStaticDataModel staticData
        {
            get { return context.GetInstance<IStaticDataModel>(true); }
        }

        UserDataManager userDataManager
        {
            get { return context.GetInstance<UserDataManager>(true); }
        }

        HomeSiteManager homeSiteManager
        {
            get { return context.GetInstance<HomeSiteManager>(true); }
        }

        TimerManager timerManager
        {
            get { return context.GetInstance<TimerManager>(true); }
        }

        LockManager lockManager
        {
            get { return context.GetInstance<LockManager>(true); }
        }

        SimulationManager simulationManager
        {
            get { return context.GetInstance<SimulationManager>(true); }
        }

        WorldEngine worldEngine
        {
            get { return context.GetInstance<WorldEngine>(true); }
        }

        PeopleManagementManager peopleManagementManager
        {
            get { return context.GetInstance<PeopleManagementManager>(true); }
        }

        UserRefugeeManager userRefugeeManager
        {
            get { return context.GetInstance<UserRefugeeManager>(true); }
        }

        GameNotificationManager gameNotificationManager
        {
            get { return context.GetInstance<GameNotificationManager>(true); }
        }

        GlobalManager globalManager
        {
            get { return GlobalManager.Instance; }
        }

        LocalizationManager localizationManager
        {
            get { return context.GetInstance<LocalizationManager>(true); }
        }
        
        public string BuildingId { get; private set; }
        #endregion

        void Start()
        {
            timerManager.OnTimerStarted += OnUpgradingEventStart;
            timerManager.OnTimerCompleted += OnTimerEventCompleted;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            timerManager.OnTimerStarted -= OnUpgradingEventStart;
            timerManager.OnTimerCompleted -= OnTimerEventCompleted;
        }

        public void DisplayBuildingInfo(UserDataModel userData, string buildingId, bool isTruck, bool playOpenAnimation = false)
        {
            // Resolves the display name from the id and forwards to the overload that takes an
            // explicit name.
            string name = userDataManager.GetBuildingNameFromId(buildingId,true,userData);
            DisplayBuildingInfo(userData, buildingId, name, isTruck, playOpenAnimation);
        }

        public void DisplayBuildingInfo(UserDataModel userData, string buildingId, string buildingName, bool isTruck, bool playOpenAnimation = false)
        {
            // The popup object is activated before its panels are filled, and IsOpened reports its
            // active state.
            PopupUIObject.SetActive(true);

            this.userData = userData;
            this.BuildingId = buildingId;
            this.buildingName = buildingName;
            this.isTruck = isTruck;

            BuildingInfoPopupContent.DisplayBuildingInfo(userData, buildingId, buildingName);
            BuildingAssignmentContent.DisplayAssignmentSlots(userData, buildingId, buildingName);

            // The "Open" trigger fires only when an animator is assigned and the caller asked for
            // the animation.
            if (OpenAnimator != null && playOpenAnimation)
            {
                OpenAnimator.SetTrigger("Open");
            }
        }

        public void RefreshUI()
        {
            // The name is looked up again on every refresh instead of reusing the cached one; an
            // empty result is treated as a truck and resolved through the truck lookup.
            string currentBuildingName = userDataManager.GetBuildingNameFromId(BuildingId,false,userData);

            if (string.IsNullOrEmpty(currentBuildingName))
            {
                currentBuildingName = userDataManager.GetTruckNameFromId(BuildingId, true);
            }

            buildingName = currentBuildingName;
            BuildingInfoPopupContent.DisplayBuildingInfo(userData, BuildingId, buildingName);
            BuildingAssignmentContent.DisplayAssignmentSlots(userData, BuildingId, buildingName);
            // Range indicators are refreshed together with the panels, so any assignment change is
            // reflected in the world view.
            homeSiteManager.UpdateRangeIndicators();
        }

        public void CloseBuildingPopup()
        {
            // The upgrade panel is closed first so its highlight handling runs before the popup is
            // hidden.
            if (this.BuildingUpgradingContent != null && this.BuildingUpgradingContent.IsOpened())
            {
                CloseUpgradeUI();
            }

            PopupUIObject.SetActive(false);
        }

        public bool IsOpened()
        {
            var activeValue = true;
            // Compares activeSelf with true, so the result is the object's own active flag and
            // ignores whether its parents are active.
            return PopupUIObject.activeSelf == activeValue;
        }

        public void DisplayUpgradingUI(string buildingId, bool isTruck)
        {
            this.BuildingUpgradingContent.DisplayUpgradingUI(buildingId, isTruck);

            // The next level is found from the cached building name, not from the id argument; its
            // level and id feed the assignment and info previews.
            string nextLevelId = lockManager.GetNextLevelEntityName(buildingName);
            this.BuildingAssignmentContent.DisplayUpgradeUI(lockManager.GetEntityLevel(nextLevelId));
            this.BuildingInfoPopupContent.DisplayUpgradeUI(nextLevelId);
            homeSiteManager.SetHighlight(buildingId, isTruck, true, true);
        }

        public void CloseUpgradeUI(bool enableBuildingHighlight = false)
        {
            this.BuildingUpgradingContent.OnCloseUpgradingUI();
            this.BuildingAssignmentContent.HideUpgradeUI();
            this.BuildingInfoPopupContent.HideUpgradeUI();

            // With neither a structure nor a truck selected, the panels are hidden but no
            // highlight is changed.
            if (homeSiteManager.SelectedStructure == null && homeSiteManager.SelectedCargoTruckData == null)
                return;

            // The cached truck flag chooses whose id is highlighted; with the default argument the
            // highlight is switched off.
            homeSiteManager.SetHighlight(
                        !isTruck ? homeSiteManager.SelectedStructure.Id : homeSiteManager.SelectedCargoTruckData.Id,
                        isTruck,
                        enableBuildingHighlight, enableBuildingHighlight);
        }

        public bool IsUpgradingUIOpened()
        {
            return this.BuildingUpgradingContent.gameObject.activeSelf;
        }

        void OnUpgradingEventStart(TimerEvent timerEvent)
        {
            // Ignored while the popup is closed, and only a timer for the building or truck on
            // display closes the upgrade panel.
            if (!IsOpened())
                return;

            if (timerEvent.BuildingOrTruckId == BuildingId)
            {
                // The highlight is kept on for a timed upgrade and switched off for an instant
                // one.
                CloseUpgradeUI(!timerEvent.IsInstant);
            }
        }

        void OnTimerEventCompleted(TimerEvent timerEvent)
        {
            // Removal timers never trigger a refresh; any other completed timer refreshes the open
            // popup, whatever object it belongs to.
            if (timerEvent.Type == TimerEvent.EventType.ObjectRemoval)
            {
                return;
            }

            if (IsOpened())
            {
                RefreshUI();
            }
        }
    }
}
