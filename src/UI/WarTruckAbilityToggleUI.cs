/*
 * Drives one weapon ability slot in combat, showing its level, power cost and portrait, and
 * forwarding drags with the ability's data. Initialize must run first: it sets EntityName, which
 * UpdateAbilityCost uses as a key into the truck's abilities, and it loads the ability and weapon
 * data that OnDrag passes on. A nested sub-ability toggle is set up only outside tutorials.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Obbenor.Game.Assets;
using Obbenor.Game.Util;
using Obbenor.Game.Unity;
using Obbenor.Game.World;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;
using Obbenor.Game.Tutorial;

namespace Obbenor.Game.UI
{
  /// <summary>
  /// Weapon UI 토글 스크립트
  /// </summary>
  public class WarTruckAbilityToggleUI : CombatSlotToggle
  {
    /// <summary>
    /// Drag handler signature that carries the ability and weapon data along with the pointer event
    /// and the toggle.
    /// </summary>
    public delegate void OnToggleDrag(PointerEventData eventData, CombatSlotToggle toggle, WarTruckAbilityData abilityData, WeaponData weaponData);

    #pragma warning disable 0649
    public RectTransform RectTransform;
    public Text PowerCostText;
    public Text AbilityLevelText;
    public Image AbilityImage;
    public WarTruckSubAbilityToggleUI SubAbilityUI;
    #pragma warning restore 0649

    WarTruckAbilityData abilityData;
    WeaponData weaponData;

    OnToggleDrag dragCallback;

    #region shortcut

    private static Context context
    {
      get { return MainContext.Instance; }
    }

    private IStaticDataModel staticData
    {
      get { return context.GetInstance<IStaticDataModel>(); }
    }

    private UISpriteLoader uiSpriteLoader
    {
      get { return context.GetInstance<UISpriteLoader>(); }
    }
    
    private LockManager lockManager
    {
      get { return context.GetInstance<LockManager>(); }    
    }

    private CombatUIManager combatUIManager
    {
      get { return context.GetInstance<CombatUIManager>(); }    
    }

    WorldEngine worldEngine
    {
      get { return context.GetInstance<WorldEngine>(); }    
    }

    TutorialManager tutorialManager
    {
      get { return context.GetInstance<TutorialManager>(); }
    }
    #endregion

    #region Initialize    

    /// <summary>
    /// 무기 토글 초기화
    /// </summary>
    public void Initialize(WarTruck warTruck, string abilityName, System.Action<CombatSlotToggle, bool> onClickCallback, System.Action<WarTruckSubAbilityData, bool> onSubAbilityClickCallback = null)
    {
      // Marks the toggle as an ability slot rather than a spawn slot.
      IsSpawnToggle = false;
      EntityName = abilityName;

      int lv = lockManager.GetEntityLevel(EntityName);

      this.onClickCallback = onClickCallback;

      abilityData = staticData.GetFirstDataComponent<WarTruckAbilityData>(abilityName, true);
      weaponData = staticData.GetFirstDataComponent<WeaponData>(abilityData.Weapon, true);
      if (SubAbilityUI != null) 
      {
        // The sub-ability control is hidden when no ability data is found or a tutorial is
        // running.
        if (abilityData != null && !tutorialManager.IsTutorialActive()) 
        {
          SubAbilityUI.SetActive(true);
          SubAbilityUI.Initialize(abilityData.SubAbilityName, onSubAbilityClickCallback);
        }
        else 
        {
          SubAbilityUI.SetActive(false);
        }
      }
      AbilityLevelText.text = lv.ToString();

      UpdateAbilityCost(warTruck);
      LoadPortraitImage(AbilityImage);
    }

    public void UpdateAbilityCost(WarTruck warTruck)
    {
      // Reads the cost from the truck's live ability entry keyed by EntityName, so the ability
      // must be present in warTruck.Abilities.
      int cost = (int)warTruck.Abilities[EntityName].GetCost();
      PowerCostText.text = cost.ToString();
    }

    public void RegisterDragCallback(OnToggleBeginDrag beginDrag, OnToggleEndDrag endDrag, OnToggleDrag drag)
    {
      RegisterDragCallback(beginDrag, endDrag);
      // Appended with +=, so registering twice invokes the drag handler twice per event.
      dragCallback += drag;
    }

    public override void OnDrag(PointerEventData eventData)
    {
      base.OnDrag(eventData);

      // Handlers are notified only when the base class's dragging flag is set after its own OnDrag
      // has run.
      if (!dragging)
        return;

      if (dragCallback != null)
        dragCallback(eventData, this, abilityData, weaponData);
    }
    #endregion
  }
}
