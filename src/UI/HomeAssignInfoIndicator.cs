/*
 * Drives highlight, transparency, slot markers and occupant display on buildings, both during
 * detailed people management at home and in people-view mode in PvP combat. Initialize resolves
 * the structure and its assignment data (from the local user at home, from the defender in
 * combat), subscribes to assignment and banish events at home and caches the building's slot
 * counts at its highest level. UpdateStatus polls manager flags each frame and calls SetHighlight,
 * ShowSlot and SetOccupants, which keep their state in the bool fields so repeated frames do not
 * redo work. highlighted and accentuate come back from the highlighter through the callback hooked
 * in Start, and transparented records the last SetHighlight call. Event handlers only force a slot
 * redraw or flag occupants for refresh, and closing management mode resets the state for the next
 * session.
 */
using UnityEngine;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using Obbenor.Game.World;

namespace Obbenor.Game.UI
{
    public class HomeAssignInfoIndicator : ObjectStatusIndicator
    {
        private Structure structure;
        private PhysicalObject physicalObject;

        /// <summary>
        /// Mirrors the highlighter through OnHighlighted rather than being set directly by
        /// SetHighlight.
        /// </summary>
        private bool highlighted;
        private bool accentuate;
        /// <summary>
        /// Last transparency passed to SetHighlight; ShowSlot uses it to decide between showing and
        /// hiding slots.
        /// </summary>
        private bool transparented;

        private bool showSlot;
        private bool showOccupant;
        /// <summary>
        /// Set by assignment and banish events so the next UpdateStatus redraws occupants even if
        /// they are already shown.
        /// </summary>
        private bool refreshOccupantState;

        private Obbenor.Game.Data.AssignmentUserData assignmentUserData;
        private AccommodationData accommodationData;

        private bool isHomeMode;
        private bool isCombatMode;

        private int maxSlotOfBuilding;
        private int extraSlotOfBuilding;

        private bool isStructure;

        /// <summary>
        /// Ensures InitializeSlot runs once per management session; cleared when the session
        /// closes.
        /// </summary>
        private bool intiailizedManagementMode;

        private static Context context
        {
            get
            {
                return MainContext.Instance;
            }
        }

        private PeopleManagementManager peopleManagementManager
        {
            get
            {
                return context.GetInstance<PeopleManagementManager>();
            }
        }

        private AssignmentManager assignmentManager
        {
            get
            {
                return context.GetInstance<AssignmentManager>();
            }
        }

        private UserDataManager userDataManager
        {
            get
            {
                return context.GetInstance<UserDataManager>();
            }
        }

        private SimulationManager simulationManager
        {
            get
            {
                return context.GetInstance<SimulationManager>();
            }
        }

        private HomeSiteManager homeSiteManager
        {
            get
            {
                return context.GetInstance<HomeSiteManager>();
            }
        }

        private UserRefugeeManager userRefugeeManager
        {
            get
            {
                return context.GetInstance<UserRefugeeManager>();
            }
        }

        private WorldEngine worldEngine
        {
            get
            {
                return context.GetInstance<WorldEngine>();
            }
        }

        private CombatModel combatModel
        {
            get
            {
                return context.GetInstance<CombatModel>();
            }
        }

        private CombatUIManager combatUIManager
        {
            get
            {
                return context.GetInstance<CombatUIManager>();
            }
        }

        private void Start()
        {
            physicalObject = GetComponent<PhysicalObject>();
            // Highlight state reaches this class only through this callback, so without a
            // highlighter highlighted and accentuate stay false.
            BuildingHighlighter highlighter = physicalObject.GetHighlighter();
            if (highlighter != null)
            {
                highlighter.HighlightedCallback += OnHighlighted;
            }
        }
        
        public override void Initialize(GameObject visualObject, WorldObject worldObject, bool firstTime)
        {
            structure = worldObject as Structure;
            // Nature, trap and wall structures are excluded; UpdateStatus returns at once for them
            // and no events are hooked for them.
            isStructure = !structure.HasAnyTag(new StructureTag[] {StructureTag.Nature, StructureTag.Trap, StructureTag.Wall});

            GetAssignUserData();

            if (simulationManager.Mode == SimulationManager.SimMode.Home)
            {
                isHomeMode = true;
                if (isStructure)
                {
                    accommodationData = userRefugeeManager.GetAccommodationForStructure(context.GetInstance<UserDataManager>().GetLocalUserData(), worldObject.Id);
                    // Removing before adding keeps a repeated Initialize on the same instance from
                    // subscribing twice, since removing an absent handler does nothing.
                    assignmentManager.OnAssignment -= OnAssignChanged;
                    assignmentManager.OnAutoAssign -= OnAssignChanged;
                    userRefugeeManager.OnBanish -= OnBanished;
                    assignmentManager.OnAssignment += OnAssignChanged;
                    assignmentManager.OnAutoAssign += OnAssignChanged;
                    userRefugeeManager.OnBanish += OnBanished;
                }
            }
            else if (simulationManager.Mode == SimulationManager.SimMode.Combat)
            {
                isCombatMode = true;
            }

            // Only the first initialization hooks the close callback; nature and wall structures
            // are excluded here, trap structures are not.
            if (firstTime && isHomeMode && !structure.HasAnyTag(new StructureTag[] { StructureTag.Nature, StructureTag.Wall }))
            {
                peopleManagementManager.CloseCallback += OnClosedPeopleManagementMode;
            }

            // These highest-level counts, not the current level's, feed GetTotalSlotCount for the
            // PvP check.
            assignmentManager.GetSlotInfoOfMaxLevelBuilding(structure.Name, out maxSlotOfBuilding, out extraSlotOfBuilding);
        }

        protected void OnDestroy()
        {
            // Subscriptions are made only at home, so only that mode unsubscribes; each manager is
            // checked for null first.
            if (isHomeMode)
            {
                if (peopleManagementManager != null)
                {
                    peopleManagementManager.CloseCallback -= OnClosedPeopleManagementMode;
                }

                if (assignmentManager != null)
                {
                    assignmentManager.OnAssignment -= OnAssignChanged;
                    assignmentManager.OnAutoAssign -= OnAssignChanged;
                }

                if (userRefugeeManager != null)
                {
                    userRefugeeManager.OnBanish -= OnBanished;
                }
            }
        }

        public override void UpdateStatus(float deltaSeconds)
        {
            if (!isStructure)
            {
                return;
            }

            if (isHomeMode && peopleManagementManager.DetailManagementMode)
            {
                // Whether the people management manager allows highlighting this structure's
                // category.
                bool check = CheckCategory();

                if (!intiailizedManagementMode)
                {
                    physicalObject.InitializeSlot();
                    intiailizedManagementMode = true;
                }

                if (assignmentUserData != null)
                {
                    //when select structure mode
                    if (peopleManagementManager.SelectStructureMode && !structure.IsNewStructureUnderConstruction())
                    {
                        //if true, show highlight
                        if (!highlighted || accentuate || !transparented)
                        {
                            if (check)
                            {
                                SetHighlight(true, false, true);
                            }
                        }
                        //if false, not show highlight
                        if (highlighted && !check)
                        {
                            SetHighlight(false, false, false);
                        }
                    }
                    //when not select structure mode
                    else if (!peopleManagementManager.SelectStructureMode)
                    { 
                        //if true, show highlight
                        if (check)
                        {
                            //if  this building is not selected building
                            if (homeSiteManager.SelectedStructure != structure && !transparented)
                            {
                                SetHighlight(true, false, true);
                            }
                            //if  this building is selected building
                            else if (homeSiteManager.SelectedStructure == structure && transparented)
                            {
                                SetHighlight(true, true, false);
                            }
                        }
                    }
                }

                if (assignmentUserData != null)
                {
                    // Called every frame, yet it acts only when transparency and showSlot
                    // disagree.
                    ShowSlot(false);
                }

                if (accommodationData != null)
                {
                    // Accommodation occupants redraw on first entry and after any assignment or
                    // banish event.
                    if (!showOccupant || refreshOccupantState)
                    {
                        SetOccupants(true);
                    }
                }
            }
            else if (isCombatMode && combatModel.IsPvp() && GetTotalSlotCount() > 0)
            {
		        if (combatUIManager.PeopleViewMode && !highlighted)
		        {
		            SetHighlight(true, false, true);
		        } 
		        else if (!combatUIManager.PeopleViewMode && highlighted)
		        {
		            SetHighlight(false, false, false);
		        }

		        if (assignmentUserData != null)
		        {
		            ShowSlot(false);
		        }
            }
        }

        private void OnClosedPeopleManagementMode()
        {
            if (highlighted)
            {
                SetHighlight(false, false,false);
            }

            if (showOccupant)
            {
                SetOccupants(false);
            }

            // Closing resets slot state and the init flag so the next session starts with
            // InitializeSlot again.
            physicalObject.HideSlot(true);

            showSlot = false;
            intiailizedManagementMode = false;
        }

        private void OnAssignChanged(Obbenor.Game.Data.UserDataModel userData, string refugeeName, string unassignRefugeeName, Obbenor.Game.Data.AssignmentUserData assignmentUserData)
        {
            if (peopleManagementManager.DetailManagementMode)
            {
                // show all
                ShowSlot(true, false);
                refreshOccupantState = true;
            }
        }

        private void OnBanished(string refugee)
        {
            if (peopleManagementManager.DetailManagementMode)
            {
                ShowSlot(true);
                refreshOccupantState = true;
            }
        }

        private void OnHighlighted(bool highlighted, bool accentuate)
        {
            this.highlighted = highlighted;
            this.accentuate = accentuate;
        }

        private void SetHighlight(bool turnOn, bool accentuate, bool transparent)
        {
            // Quarantine stations in combat keep their highlighter untouched, yet transparented is
            // still recorded, so slot logic runs as if the call took effect.
            bool unhighLight = simulationManager.Mode == SimulationManager.SimMode.Combat && structure.HasTag(StructureTag.QuarantineStation);

            BuildingHighlighter highlighter = physicalObject.GetHighlighter();
            if (highlighter != null && !unhighLight)
            {
                highlighter.SetTransparent(transparent);
                highlighter.SetHighlighted(turnOn, accentuate);
            }
            transparented = transparent;
        }

        private void ShowSlot(bool refresh, bool justInactiveOccupant = true)
        {
            // if transparented is true, it means that this structure is highlighted, so showing it's slot is allowed.
            if (transparented)
            {
                // refresh bypasses the showSlot check so an assignment change redraws slots that
                // are already shown.
                if (!showSlot || refresh)
                {
                    // Show all slots of this structure.
                    int totalSlot = assignmentManager.GetTotalSlotCount(isCombatMode ? combatModel.DefenderData : userDataManager.GetLocalUserData(), structure.Id);
                    // Slot total includes paid extra slots from the owner's data.
                    physicalObject.ShowSlot(assignmentUserData.AssignedPeople, totalSlot, false);
                    showSlot = true;
                }
            }
            // if transparented is false, it means that this structure is not selected, so we have to disable it's slot. 
            else
            {
                if (showSlot || refresh)
                {
                    physicalObject.HideSlot(!justInactiveOccupant);
                    showSlot = false;
                }
            }
        }

        private void SetOccupants(bool turnOn)
        {
            showOccupant = turnOn;
            // Clearing the flag here means a refresh is consumed by one redraw.
            refreshOccupantState = false;

            if (turnOn)
            {
                physicalObject.HideOccupants(accommodationData.Occupants);
            }
            else
            {
                physicalObject.ShowOccupants(accommodationData.Occupants);
            }
        }

        private void GetAssignUserData()
        {
            if (simulationManager.Mode == SimulationManager.SimMode.Home)
            {
                GetAssignUserData(context.GetInstance<UserDataManager>().GetLocalUserData());
            }
            else if (simulationManager.Mode == SimulationManager.SimMode.Combat)
            {
                GetAssignUserData(combatModel.DefenderData);
            }
        }

        private void GetAssignUserData(UserDataModel userData)
        {
            // Resolved at most once per instance; accommodations without the headquarters tag keep
            // it null, which skips the highlight and slot logic in UpdateStatus.
            if (assignmentUserData == null)
            {
                if (structure.HasTag(StructureTag.Headquarters) || !structure.HasTag(StructureTag.Accommodation))
                {
                    assignmentUserData = assignmentManager.GetAssignmentForObjectId(userData, structure.Id);
                }
            }
        }

        private int GetAssignedSlotCount()
        {
            // It means assignment
            if (assignmentUserData != null)
            {
                // Counts assigned people plus paid slots, or 0 when the structure has no
                // assignment data.
                return assignmentUserData.AssignedPeople.Count + assignmentUserData.PaidSlotsCount;
            }
            else
            {
                // No people (accommodation)
                return 0;
            }
        }

        private bool CheckCategory()
        {
            return peopleManagementManager.CanHighlightCategory(structure.Category);
        }

        /// <summary>
        /// Highest-level base slots plus extra slots, as filled in by Initialize.
        /// </summary>
        private int GetTotalSlotCount()
        {
            return maxSlotOfBuilding + extraSlotOfBuilding;
        }
    }
}
