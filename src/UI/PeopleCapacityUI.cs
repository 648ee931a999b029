/*
 * Shows, for each people ability category and for the total, how many people are assigned against
 * how many slots exist across the local user's assignments, as image fill bars with tooltips.
 * DisplayUI subscribes to assignment and banish events and refreshes every bar; CloseUI removes
 * those subscriptions. After that, each event refreshes only the total bar and the one category it
 * touched. The per-category toggle handlers all feed OnUpdateToggle, which shifts the slot rects
 * sideways around the chosen slot, records SelectedCategory, shows that slot's tooltip and, once
 * initialized, re-filters the people management list through CheckPeopleListCondition.
 */
namespace Obbenor.Game.UI
{
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;
    using Obbenor.Game.Core;
    using Obbenor.Game.Data;
    using Obbenor.Game.IOC;
    using Obbenor.Game.Unity;

    public class PeopleCapacityUI : MonoBehaviour
    {
        /// <summary>
        /// These services are resolved from the context on every access, not cached, so each read
        /// is a fresh lookup.
        /// </summary>
        private static Context context => MainContext.Instance;
        private IStaticDataModel staticData => context.GetInstance<IStaticDataModel>();
        private UserDataManager userDataManager => context.GetInstance<UserDataManager>();
        private AssignmentManager assignmentManager => context.GetInstance<AssignmentManager>();
        /// <summary>
        /// Re-fetches the local user data on each read; UpdateCapacitySlider reads it several times
        /// per loop pass.
        /// </summary>
        private UserDataModel userData => (context.GetInstance<UserDataManager>().GetLocalUserData());
        private LocalizationManager localizationManager => context.GetInstance<LocalizationManager>();
        private PeopleManagementManager peopleManagementManager => context.GetInstance<PeopleManagementManager>();
        private MissionManager missionManager => context.GetInstance<MissionManager>();
        private HomeSiteManager homeSiteManager => context.GetInstance<HomeSiteManager>();
        private UserRefugeeManager userRefugeeManager => context.GetInstance<UserRefugeeManager>();
        /// <summary>
        /// None stands for the total view and means the people list is not filtered by category.
        /// </summary>
        public PeopleAbilityCategory SelectedCategory { get; private set; }

        public GameObject CapacityUIObject;
        public Animator OpenCapacityAnimator;
        public Toggle TotalCapacityToggle;
        /// <summary>
        /// CapacitySlots, CapacitySliders and CapacityTooltips are indexed by CategoryOrder values.
        /// UpdateCapacityInformation reads indices 0 to 7, so the slider and tooltip arrays need at
        /// least eight entries in that order.
        /// </summary>
        public RectTransform[] CapacitySlots;
        public Image[] CapacitySliders;
        public PeopleCapacityTooltip[] CapacityTooltips;
        /// <summary>
        /// These rates only drive the sideways shift: the offset is width * (ToggledScaleRate -
        /// UntoggledScaleRate). With width 100 and the defaults 1.0 and 0.9, the offset is 10.
        /// </summary>
        public float ToggledScaleRate = 1.0f;
        public float UntoggledScaleRate = 0.9f;

        /// <summary>
        /// Each member's numeric value is its slot index: None is 0 (the total slot) and Workshop
        /// is 7.
        /// </summary>
        private enum CategoryOrder { None, Production, Storage, Defence, Attack, Research, Quarantine, Workshop }
        /// <summary>
        /// Index of the slot whose neighbours are currently shifted apart; OnUpdateToggle undoes
        /// the shift at this index before applying a new one.
        /// </summary>
        private int toggledIndex = 0;
        /// <summary>
        /// False while DisplayUI is forcing the total toggle, so that toggle does not redisplay the
        /// people list.
        /// </summary>
        private bool intialized;

        /// <summary>
        /// n0 gives group separators and no decimals under the current culture; for example 1234
        /// and 2000 become "1,234/2,000" in an English culture.
        /// </summary>
        private const string CapacityTextFormat = "{0:n0}/{1:n0}";
        /// <summary>
        /// Localization keys passed to LocalizationManager.GetString.
        /// </summary>
        private const string TotalCapacityTooltip = "peoplemanagement_capacity_tooltip_total";
        private const string AttackCapacityTooltip = "peoplemanagement_capacity_tooltip_attack";
        private const string DefenceCapacityTooltip = "peoplemanagement_capacity_tooltip_defense";
        private const string ProductionCapacityTooltip = "peoplemanagement_capacity_tooltip_product";
        private const string QuarantineCapacityTooltip = "peoplemanagement_capacity_tooltip_quarantine";
        private const string ResearchCapacityTooltip = "peoplemanagement_capacity_tooltip_research";
        private const string StorageCapacityTooltip = "peoplemanagement_capacity_tooltip_storage";
        private const string WorkshopCapacityTooltip = "peoplemanagement_capacity_tooltip_worker";

        public void DisplayUI()
        {
            CapacityUIObject.SetActive(true);
            OpenCapacityAnimator.enabled = true;
            // Each DisplayUI call adds one handler and each CloseUI call removes one, so the two
            // calls have to be paired to avoid double handling.
            assignmentManager.OnAssignment += OnAssigned;
            userRefugeeManager.OnBanish += OnPopulationChanged;

            // Setting the value to false and then true makes it change, so listeners on the
            // toggle's value change run with true even if it was already on.
            TotalCapacityToggle.isOn = false;
            TotalCapacityToggle.isOn = true;
            toggledIndex = 0;
            SelectedCategory = PeopleAbilityCategory.None;

            OpenCapacityAnimator.SetTrigger("Open");
            UpdateCapacityInformation();
            // Set last, after the toggle and the refresh, so the people management screen is not
            // redisplayed while the panel is opening.
            intialized = true;
        }

        /// <summary>
        /// Leaves the slot positions and toggledIndex as they are; the next DisplayUI re-toggles
        /// the total slot.
        /// </summary>
        public void CloseUI()
        {
            assignmentManager.OnAssignment -= OnAssigned;
            userRefugeeManager.OnBanish -= OnPopulationChanged;
            SelectedCategory = PeopleAbilityCategory.None;
            CapacityUIObject.SetActive(false);
            intialized = false;
        }

        /// <summary>
        /// Each call below makes its own pass over all assignments, so a full refresh makes eight
        /// passes.
        /// </summary>
        public void UpdateCapacityInformation()
        {
            UpdateCapacitySlider(PeopleAbilityCategory.None, (int)CategoryOrder.None, TotalCapacityTooltip);
            UpdateCapacitySlider(PeopleAbilityCategory.Attack, (int)CategoryOrder.Attack, AttackCapacityTooltip);
            UpdateCapacitySlider(PeopleAbilityCategory.Defence, (int)CategoryOrder.Defence, DefenceCapacityTooltip);
            UpdateCapacitySlider(PeopleAbilityCategory.Production, (int)CategoryOrder.Production, ProductionCapacityTooltip);
            UpdateCapacitySlider(PeopleAbilityCategory.Quarantine, (int)CategoryOrder.Quarantine, QuarantineCapacityTooltip);
            UpdateCapacitySlider(PeopleAbilityCategory.Research, (int)CategoryOrder.Research, ResearchCapacityTooltip);
            UpdateCapacitySlider(PeopleAbilityCategory.Storage, (int)CategoryOrder.Storage, StorageCapacityTooltip);
            UpdateCapacitySlider(PeopleAbilityCategory.Workshop, (int)CategoryOrder.Workshop, WorkshopCapacityTooltip);
        }

        /// <summary>
        /// Runs on banish and refreshes only the total bar and the bar for the refugee's own
        /// ability category.
        /// </summary>
        private void OnPopulationChanged(string refugeeName)
        {
            RefugeeData refugeeData = userRefugeeManager.GetRefugeeData(refugeeName);
            UpdateCapacitySlider(PeopleAbilityCategory.None, (int)GetIndex(PeopleAbilityCategory.None), GetTooltip(PeopleAbilityCategory.None));
            UpdateCapacitySlider(refugeeData.AbilityCategory, (int)GetIndex(refugeeData.AbilityCategory), GetTooltip(refugeeData.AbilityCategory));
        }

        /// <summary>
        /// Uses the category of the assignment entity, not of the refugee, to choose the second bar
        /// to refresh.
        /// </summary>
        private void OnAssigned(UserDataModel userDataModel, string refugeeName, string unassignRefugeeName, AssignmentUserData assignmentUserData)
        {
            var assignmentData = staticData.GetFirstDataComponent<AssignmentData>(assignmentUserData.AssignmentEntity);
            UpdateCapacitySlider(PeopleAbilityCategory.None, (int)GetIndex(PeopleAbilityCategory.None), GetTooltip(PeopleAbilityCategory.None));
            UpdateCapacitySlider(assignmentData.AssignmentCategory, (int)GetIndex(assignmentData.AssignmentCategory), GetTooltip(assignmentData.AssignmentCategory));
        }

        /// <summary>
        /// Example: assignment A is Attack with 3 base slots, 1 paid slot and 2 people, and B is
        /// Storage with 2 base slots, 0 paid and 2 people. For None this gives 4/6 and a fill of
        /// about 0.67; for Attack it gives 2/4 and 0.5.
        /// </summary>
        private void UpdateCapacitySlider(PeopleAbilityCategory category, int index, string descriptionId)
        {
            var capacitySlider = CapacitySliders[index];
            var capacity = 0;
            var maxCapacity = 0;

            for (var i = 0; i < userData.Assignments.Count; i++)
            {
                var assignmentData = staticData.GetFirstDataComponent<AssignmentData>(userData.Assignments[i].AssignmentEntity);
                // Assignments whose entity has no AssignmentData add nothing to any bar, including
                // the total.
                if (assignmentData == null)
                    continue;

                if (category == PeopleAbilityCategory.None || category == assignmentData.AssignmentCategory)
                {
                    maxCapacity += assignmentManager.GetBaseSlots(userData.Assignments[i]) + userData.Assignments[i].PaidSlotsCount;
                    capacity += userData.Assignments[i].AssignedPeople.Count;
                }
            }

            // Max(1, ...) avoids division by zero, so a category with no slots shows 0/0 with an
            // empty bar. Image.fillAmount is clamped to the range 0 to 1, so a bar with more
            // people than slots shows full.
            capacitySlider.fillAmount = ((float)capacity / Mathf.Max(1, maxCapacity));
            var description = localizationManager.GetString(descriptionId);
            var capacityText = string.Format(CapacityTextFormat, capacity, maxCapacity);
            CapacityTooltips[index].UpdateTooltip(description, capacityText);
        }

        /// <summary>
        /// A toggle being switched off is ignored; only the toggle that turns on moves the layout.
        /// </summary>
        public void OnTotalCapacityToggle(bool toggled)
        {
            if (toggled)
            {
                OnUpdateToggle((int)CategoryOrder.None);
            }
        }

        public void OnAttackCapacityToggle(bool toggled)
        {
            if (toggled)
            {
                OnUpdateToggle((int)CategoryOrder.Attack);
            }
        }

        public void OnDefenceCapacityToggle(bool toggled)
        {
            if (toggled)
            {
                OnUpdateToggle((int)CategoryOrder.Defence);
            }
        }

        public void OnProductionCapacityToggle(bool toggled)
        {
            if (toggled)
            {
                OnUpdateToggle((int)CategoryOrder.Production);
            }
        }

        /// <summary>
        /// This toggle maps to the Quarantine slot.
        /// </summary>
        public void OnQSCapacityToggle(bool toggled)
        {
            if (toggled)
            {
                OnUpdateToggle((int)CategoryOrder.Quarantine);
            }
        }

        public void OnResearchCapacityToggle(bool toggled)
        {
            if (toggled)
            {
                OnUpdateToggle((int)CategoryOrder.Research);
            }
        }

        public void OnStorageCapacityToggle(bool toggled)
        {
            if (toggled)
            {
                OnUpdateToggle((int)CategoryOrder.Storage);
            }
        }

        public void OnWorkerCapacityToggle(bool toggled)
        {
            if (toggled)
            {
                OnUpdateToggle((int)CategoryOrder.Workshop);
            }
        }

        private void OnUpdateToggle(int index)
        {
            // An out-of-range index returns before any layout or selection change.
            if (index < 0 || index >= CapacitySlots.Length)
                return;

            if (homeSiteManager.SelectedGameObject != null)
                homeSiteManager.DeselectStructure();

            // Reset the slot position
            if (toggledIndex >= 0 && toggledIndex < CapacitySlots.Length)
            {
                // Undoes the previous selection: slots left of toggledIndex move back right by
                // half the offset, and slots right of it move back left.
                var scaleOffset = CapacitySlots[toggledIndex].sizeDelta.x * ToggledScaleRate - CapacitySlots[toggledIndex].sizeDelta.x * UntoggledScaleRate;
                for (var i = toggledIndex - 1; i >= 0; i--)
                {
                    var position = CapacitySlots[i].localPosition;
                    position.x += (scaleOffset * 0.5f);
                    CapacitySlots[i].localPosition = position;
                }
                for (var i = toggledIndex + 1; i < CapacitySlots.Length; i++)
                {
                    var position = CapacitySlots[i].localPosition;
                    position.x -= (scaleOffset * 0.5f);
                    CapacitySlots[i].localPosition = position;
                }
            }

            // Update the slot position
            {
                // Opens space around the new slot: slots to its left move left by half the offset
                // and slots to its right move right. With width 100 and the default rates, each
                // neighbour moves 5. If index equals toggledIndex, the two passes cancel out.
                // Positions are shifted relative to where they are, so sizeDelta.x must not change
                // between a shift and its undo.
                var scaleOffset = CapacitySlots[index].sizeDelta.x * ToggledScaleRate - CapacitySlots[index].sizeDelta.x * UntoggledScaleRate;
                for (var i = index - 1; i >= 0; i--)
                {
                    var position = CapacitySlots[i].localPosition;
                    position.x -= (scaleOffset * 0.5f);
                    CapacitySlots[i].localPosition = position;
                }
                for (var i = index + 1; i < CapacitySlots.Length; i++)
                {
                    var position = CapacitySlots[i].localPosition;
                    position.x += (scaleOffset * 0.5f);
                    CapacitySlots[i].localPosition = position;
                }
            }

            toggledIndex = index;
            // Converts the slot index back to a category; this is the inverse of GetIndex.
            SelectedCategory = GetSelectedCategory((CategoryOrder)toggledIndex);

            // Closes every tooltip first, so only the selected slot's tooltip stays open.
            for (var i = 0; i < CapacityTooltips.Length; i++)
            {
                CapacityTooltips[i].CloseTooltip();
            }

            CapacityTooltips[index].DisplayUI();

            // Redisplays only when the management screen is already open and DisplayUI has
            // finished.
            if (peopleManagementManager.IsOpened() && intialized)
            {
                if(SelectedCategory == PeopleAbilityCategory.None)
                {
                    // The total view clears the stored filter and lists everyone.
                    peopleManagementManager.PeopleConditionInDetailMode = null;
                    peopleManagementManager.DisplayPeopleManagementManager(enableAutoAssignButton: true);
                }
                else
                {
                    // The delegate reads SelectedCategory each time it is called, so the stored
                    // filter follows later selections.
                    peopleManagementManager.PeopleConditionInDetailMode = this.CheckPeopleListCondition;
                    peopleManagementManager.DisplayPeopleManagementManager(this.CheckPeopleListCondition, enableAutoAssignButton: true);
                }
            }
        }

        /// <summary>
        /// True only when the person matches SelectedCategory (any person matches under None) and
        /// is not on a mission in progress.
        /// </summary>
        private bool CheckPeopleListCondition(string peopleName)
        {
            var isMeetCondition = true;
            var refugeeData = userRefugeeManager.GetRefugeeData(peopleName);

            // Not same category
            if (SelectedCategory != PeopleAbilityCategory.None && refugeeData.AbilityCategory != SelectedCategory)
                isMeetCondition = false;

            // In mission
            if (missionManager.IsPersonProgressingMission(userData, peopleName))
                isMeetCondition = false;

            return isMeetCondition;
        }

        /// <summary>
        /// Disables the animator that DisplayUI enabled.
        /// </summary>
        private void OnOpenAnimationFinished()
        {
            OpenCapacityAnimator.enabled = false;
        }

        /// <summary>
        /// Categories not listed fall back to None, which is the total slot.
        /// </summary>
        private CategoryOrder GetIndex(PeopleAbilityCategory category)
        {
            var index = CategoryOrder.None;

            if (category == PeopleAbilityCategory.None)
                index = CategoryOrder.None;
            else if (category == PeopleAbilityCategory.Storage)
                index = CategoryOrder.Storage;
            else if (category == PeopleAbilityCategory.Defence)
                index = CategoryOrder.Defence;
            else if (category == PeopleAbilityCategory.Attack)
                index = CategoryOrder.Attack;
            else if (category == PeopleAbilityCategory.Research)
                index = CategoryOrder.Research;
            else if (category == PeopleAbilityCategory.Production)
                index = CategoryOrder.Production;
            else if (category == PeopleAbilityCategory.Quarantine)
                index = CategoryOrder.Quarantine;
            else if (category == PeopleAbilityCategory.Workshop)
                index = CategoryOrder.Workshop;

            return index;
        }

        /// <summary>
        /// Indices not listed fall back to PeopleAbilityCategory.None.
        /// </summary>
        private PeopleAbilityCategory GetSelectedCategory(CategoryOrder index)
        {
            var category = PeopleAbilityCategory.None;

            if (index == CategoryOrder.None)
                category = PeopleAbilityCategory.None;
            else if (index == CategoryOrder.Storage)
                category = PeopleAbilityCategory.Storage;
            else if (index == CategoryOrder.Defence)
                category = PeopleAbilityCategory.Defence;
            else if (index == CategoryOrder.Attack)
                category = PeopleAbilityCategory.Attack;
            else if (index == CategoryOrder.Research)
                category = PeopleAbilityCategory.Research;
            else if (index == CategoryOrder.Production)
                category = PeopleAbilityCategory.Production;
            else if (index == CategoryOrder.Quarantine)
                category = PeopleAbilityCategory.Quarantine;
            else if (index == CategoryOrder.Workshop)
                category = PeopleAbilityCategory.Workshop;

            return category;
        }

        /// <summary>
        /// Categories not listed get string.Empty as the key.
        /// </summary>
        private string GetTooltip(PeopleAbilityCategory category)
        {
            var tooltip = string.Empty;
            if (category == PeopleAbilityCategory.None)
                tooltip = TotalCapacityTooltip;
            else if (category == PeopleAbilityCategory.Storage)
                tooltip = StorageCapacityTooltip;
            else if (category == PeopleAbilityCategory.Defence)
                tooltip = DefenceCapacityTooltip;
            else if (category == PeopleAbilityCategory.Attack)
                tooltip = AttackCapacityTooltip;
            else if (category == PeopleAbilityCategory.Research)
                tooltip = ResearchCapacityTooltip;
            else if (category == PeopleAbilityCategory.Production)
                tooltip = ProductionCapacityTooltip;
            else if (category == PeopleAbilityCategory.Quarantine)
                tooltip = QuarantineCapacityTooltip;
            else if (category == PeopleAbilityCategory.Workshop)
                tooltip = WorkshopCapacityTooltip;

            return tooltip;
        }
    }
}
