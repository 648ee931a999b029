/*
 * Shows a cargo truck's passenger-assignment state while the home-site people-management view is
 * open. InitializeIndicator caches the truck's user data, static assignment data, current
 * assignment and building slot limits. Update then checks the management mode every frame to set
 * the truck's highlight and slot display. In home mode, Start subscribes to timer, assignment,
 * banish and close events, which refresh the assignment or the slots, and OnDestroy removes those
 * handlers. The BuildingHighlighter is found lazily among the children and reports back through
 * OnHighlighted.
 */
using Obbenor.Game.Util;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;
using Obbenor.Game.Unity;
using UnityEngine;

namespace Obbenor.Game.UI
{
  public class CargoTruckAssignInfoIndicator : MonoBehaviour 
  {
    public CargoTruckSpaceIndicator SpaceIndicator;
    public BuildingAssignmentSlotHandler SlotHandler;
    
    private CargoTruckUserData cargoTruckUserData;
    private AssignmentData cargoTruckAssignmentData;
    private AssignmentUserData assignmentUserData;

    // Highlight information
    private bool highlighted, accentuate, transparented;

    // Hide & show slot
    private bool showSlot;

    /// <summary>
    /// Set once SpawnedCargoTruck has hooked OnHighlighted to a highlighter it found.
    /// </summary>
    private bool intializedHighlight;
    private bool isHomeMode = true;

    private int maxSlotOfBuilding, extraSlotOfBuilding;

    private BuildingHighlighter highlighter;
    /// <summary>
    /// Cleared when people management closes, so SlotHandler.Initialize runs again the next time
    /// detail mode opens.
    /// </summary>
    private bool intiailizedManagementMode;
    
    private static Context context
    {
      get { return MainContext.Instance;}
    }
    
    private PeopleManagementManager peopleManagementManager
    {
      get { return context.GetInstance<PeopleManagementManager>(true); }
    }
    
    private AssignmentManager assignmentManager
    {
      get { return context.GetInstance<AssignmentManager>(true); }
    }
    
    private UserDataManager userDataManager
    {
      get { return context.GetInstance<UserDataManager>(true); }
    }
    
    private UserDataModel userData
    {
      get { return context.GetInstance<UserDataManager>(true).GetLocalUserData(); }
    }
    
    private IStaticDataModel staticData
    {
      get { return context.GetInstance<IStaticDataModel>(true); }
    }
    
    private TimerManager timerManager
    {
      get { return context.GetInstance<TimerManager>(true); }
    }
    
    private SimulationManager simulationManager
    {
      get { return context.GetInstance<SimulationManager>(true); }
    }

    private UserRefugeeManager userRefugeeManager
    {
      get { return context.GetInstance<UserRefugeeManager>(true); }
    }
    
    private HomeSiteManager homeSiteManager
    {
      get { return context.GetInstance<HomeSiteManager>(true);}
    }

    protected void Start()
    {
      // Outside home mode no events are subscribed, and OnDestroy checks the same flag to skip
      // unsubscribing.
      isHomeMode = simulationManager.Mode == SimulationManager.SimMode.Home;
      if(isHomeMode)
      {
        timerManager.OnTimerCompleted += OnTimerEventCompleted;
        peopleManagementManager.CloseCallback += OnClosedPeopleManagementMode;
        
        assignmentManager.OnAssignment += OnAssignChanged;
        assignmentManager.OnAutoAssign += OnAssignChanged;

        userRefugeeManager.OnBanish += OnBanished;
      }
    }

    protected void OnDestroy()
    {
      if(isHomeMode)
      {
        timerManager.OnTimerCompleted -= OnTimerEventCompleted;

        if(peopleManagementManager != null)
        {
          peopleManagementManager.CloseCallback -= OnClosedPeopleManagementMode;
        }

        if(assignmentManager != null)
        {
          assignmentManager.OnAssignment -= OnAssignChanged;
          assignmentManager.OnAutoAssign -= OnAssignChanged;
        }

        if(userRefugeeManager != null)
        {
          userRefugeeManager.OnBanish -= OnBanished;
        }
      }
    }
    public void InitializeIndicator(CargoTruckUserData truckUserData)
    {
      cargoTruckUserData = truckUserData;
      cargoTruckAssignmentData = staticData.GetFirstDataComponent<AssignmentData>(cargoTruckUserData.TruckName, false);

      assignmentUserData = assignmentManager.GetAssignmentForObjectId(userData, cargoTruckUserData.Id);

      assignmentManager.GetSlotInfoOfMaxLevelBuilding(cargoTruckUserData.TruckName, out maxSlotOfBuilding, out extraSlotOfBuilding);
    }

    public void SpawnedCargoTruck()
    {
      // If no highlighter is found yet, the flag stays false and a later call tries again.
      if(!intializedHighlight)
      {
        SetHighlighter();
        if(highlighter != null)
        {
          highlighter.HighlightedCallback += OnHighlighted;
          intializedHighlight = true;
        }
      }
    }

    private void Update()
    {
      // Nothing is shown until InitializeIndicator has run and the truck has an assignment record.
      if(cargoTruckUserData == null || assignmentUserData == null)
        return;      
     
      if(isHomeMode && peopleManagementManager.DetailManagementMode)
      {
        bool shouldBeVisible = CheckCategory();

        if(!intiailizedManagementMode)
        {
          SlotHandler.Initialize();
          intiailizedManagementMode = true;
        }
       
        // Check for selection structure mode
        if(peopleManagementManager.SelectStructureMode)
        {
          // In structure-selection mode, every truck in a category that can be highlighted is
          // highlighted transparent without accent; trucks outside that category are turned off.
          if((!highlighted || accentuate || !transparented) && shouldBeVisible)
          {
            SetHighlight(true, false, true);
          }
          else if(highlighted && !shouldBeVisible)
          {
            SetHighlight(false, false, false);
          }
        }
        else if(!peopleManagementManager.SelectStructureMode)
        {
          // Otherwise, unselected trucks become transparent, and the truck held in
          // SelectedCargoTruckData is drawn accented and opaque. Each branch fires only when the
          // transparency must change, so neither repeats every frame.
          if(homeSiteManager.SelectedCargoTruckData != cargoTruckUserData && shouldBeVisible && !transparented)
          {
            SetHighlight(true, false, true);          
          }
          else if(homeSiteManager.SelectedCargoTruckData == cargoTruckUserData && shouldBeVisible && transparented)
          {
            SetHighlight(true, true, false);
          }
        }

        // This runs every frame, but ShowSlot(false) acts only when transparented and showSlot
        // disagree.
        if(assignmentUserData != null)
        {
          ShowSlot(false);
        }
      }
    }
     
    private void OnClosedPeopleManagementMode()
    {        
        if(highlighted)
        {
          SetHighlight(false, false, false);
        }
        SlotHandler.HideSlot(true);
        showSlot = false;
        intiailizedManagementMode = false;
    }
    
    /*
     * Function that takes into account the peopleManagementManager
     * */
    private void OnAssignChanged(UserDataModel userData, string refugeeName, string unassignRefugeeName, AssignmentUserData assignmentUserData)
    {
      if(this.cargoTruckUserData == null)
        return;
    
      // Assignment events are not filtered by truck, so while detail mode is open every indicator
      // forces a slot refresh.
      if(peopleManagementManager.DetailManagementMode) 
      {
        ShowSlot(true); 
      }
    }
    
    private void OnBanished(string refugee)
    {
      if(peopleManagementManager.DetailManagementMode)
      {
        ShowSlot(true); 
      }
    }
    
    private void OnTimerEventCompleted(TimerEvent timerEvent)
    {
      if(timerEvent.Type == TimerEvent.EventType.CargoTruckUpgrade)
      {
        if(cargoTruckUserData != null)
        {
          // The assignment is fetched again after any cargo truck upgrade finishes, not only this
          // truck's. The callback is assigned with = here, which replaces any other handler on it.
          assignmentUserData = assignmentManager.GetAssignmentForObjectId(userData, cargoTruckUserData.Id);
        }
        SetHighlighter();
        if(highlighter != null)
        {
          highlighter.HighlightedCallback = OnHighlighted;
        }
      }
    }

    private void OnHighlighted(bool highlighted, bool accentuate)
    {
      this.highlighted = highlighted;
      this.accentuate = accentuate;
    }

    private void SetHighlight(bool turnOn, bool accentuate, bool transparent)
    {
      SetHighlighter();
      if(highlighter == null)
      {
        return;
      }

      // OnHighlighted is hooked only when no callback is set, so an existing subscription is not
      // added twice.
      if(highlighter.HighlightedCallback == null)
      {
        highlighter.HighlightedCallback = OnHighlighted;
      }
      highlighter.SetTransparent(transparent);
      highlighter.SetHighlighted(turnOn, accentuate);

      // transparented follows this request, whereas highlighted and accentuate change only when
      // the highlighter calls back.
      transparented = transparent;
    }

    /// <summary>
    /// showSlot remembers the current display, so without refresh the slot handler is called only
    /// on a change; refresh forces a new show or hide.
    /// </summary>
    private void ShowSlot(bool refresh)
    {
      if(transparented && (!showSlot || refresh))
      {
        // Capacity is the static slot count plus the paid slots; for example, 4 static and 2 paid
        // give 6.
        SlotHandler.ShowSlot(SpaceIndicator.DummyStructure, assignmentUserData.AssignedPeople, cargoTruckAssignmentData.SlotCount + assignmentUserData.PaidSlotsCount, false);
        showSlot = true;
      }             
      else if(!transparented && (showSlot || refresh))
      {
        // transparented is false in this branch, so the argument is always true.
        SlotHandler.HideSlot(!transparented);
        showSlot = false;
      }
    }
    
    private int GetUnavailableSlotCount()
    {
      int unavailableCount = (assignmentUserData != null ? Mathf.Max(extraSlotOfBuilding - assignmentUserData.PaidSlotsCount, 0) : 0);
      unavailableCount += maxSlotOfBuilding - assignmentManager.GetBaseSlots(cargoTruckUserData.TruckName);

      return unavailableCount;
    }
    
    private int GetAssignedSlotCount()
    {
      return assignmentUserData != null ? assignmentUserData.AssignedPeople.Count : 0; 
    }

    private bool CheckCategory()
    {
      // Visibility depends only on whether the manager allows this truck's assignment category.
      return peopleManagementManager.CanHighlightCategory(cargoTruckAssignmentData.AssignmentCategory);
    }

    private void SetHighlighter()
    {
      if(highlighter == null)
      {
        // The highlighter is cached after the first successful lookup, and a failed lookup is
        // tried again on the next call.
        highlighter = GetComponentInChildren<BuildingHighlighter>();
      }
    }
  }
}
