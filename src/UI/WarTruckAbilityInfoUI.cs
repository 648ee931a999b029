/*
 * Fills an ability information panel from static game data when DisplayWarTruckAbilityInfo is
 * called with an ability name. That method shows the panel, looks up the ability's data component,
 * builds a UI data object from it and stores it in a field, then sets the name and localized
 * description. LoadAbilityImage and UpdateAbilityData both read that stored field, so they must
 * run after it is assigned. Each stat row is shown with its text, or hidden when its string is
 * null or empty, and the icon is loaded through the sprite loader's callback.
 */
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.IOC;
using Obbenor.Game.Data;
using Obbenor.Game.Assets;
using Obbenor.Game.Util;
using Obbenor.Game.Core;

namespace Obbenor.Game.UI
{
  public class WarTruckAbilityInfoUI : MonoBehaviour
  {
    #pragma warning disable 0649
    public GameObject AbilityInfoUIObject;
    public GameObject UpgradableAbilityObject;
    public GameObject CapacityAbilityObject;
    public GameObject RadiusAbilityObject;
    public GameObject AttackTypeObject;
    public GameObject WalkSpeedAbilityObject;
    public GameObject DPSAbilityObject;
    public GameObject AutoCollectingAbilityObject;

    public Text AbilityNameText;
    public Text DescriptionText;

    public Text UpgradableAbilityNameText;
    public Text UpgradableAbilityText;
    public Text CapacityAbilityText;
    public Text RadiusAbilityText;
    public Text AttackTypeAbilityText;
    public Text WalkSpeedAbilityText;
    public Text DPSAbilityText;
    public Text AutoMovementSpeedText;

    public Image AbilityImage;
    #pragma warning restore 0649

    /// <summary>
    /// Assigned by DisplayWarTruckAbilityInfo for each ability it finds and kept until the next
    /// found one; LoadAbilityImage and UpdateAbilityData dereference it without a null check, so
    /// they rely on that assignment having happened.
    /// </summary>
    WarTruckAbilityUIData warTruckAbilityUIData;

    #region shortcut
    /// <summary>
    /// Services are resolved from the shared main context on every property access rather than
    /// cached in fields.
    /// </summary>
    private static Context context
    {
      get { return MainContext.Instance; }
    }

    IStaticDataModel staticData
    {
      get { return context.GetInstance<IStaticDataModel>(); }
    }

    UserDataManager userDataManage
    {
      get { return context.GetInstance<UserDataManager>(); }
    }

    UserDataModel userData
    {
      get { return context.GetInstance<UserDataManager>().GetLocalUserData(); }
    }

    AssetLoader assetLoader
    {
      get { return context.GetInstance<AssetLoader>(); }
    }

    ILoggerHandler logger
    {
      get { return context.GetInstance<ILoggerHandler>(); }
    }

    UISpriteLoader uiSpriteLoader
    {
      get { return context.GetInstance<UISpriteLoader>(); }    
    }

    LocalizationManager localizationManager
    {
      get { return context.GetInstance<LocalizationManager>(); }
    }
    #endregion

    #region staticUI
    
    public void DisplayWarTruckAbilityInfo(string abilityName)
    {
      // Shown before the data check, so an unknown ability leaves the panel open with the previous
      // contents.
      AbilityInfoUIObject.SetActive(true);
        
      WarTruckAbilityData warTruckAbilityData = staticData.GetFirstDataComponent<WarTruckAbilityData>(abilityName, true);
      
      if (warTruckAbilityData == null)
      {
        return;
      }
      warTruckAbilityUIData = UiUtil.CreateWarTruckAbilityUIData(warTruckAbilityData);

      // The level part is drawn at two thirds of the name's font size, for example 30 becomes 20
      // in integer math.
      AbilityNameText.text = DataUtil.GetDisplayNameIncludingLevel(abilityName, AbilityNameText.fontSize, AbilityNameText.fontSize * 2/3, false);

      DescriptionData description = staticData.GetFirstDataComponent<DescriptionData>(abilityName, false);
      // An ability without a description shows an empty text.
      DescriptionText.text = description != null ? localizationManager.GetString(description.Description) : string.Empty;

      LoadAbilityImage();
      UpdateAbilityData();
    }

    void UpdateAbilityData()
    {
      // A null or empty string from any of these getters hides the matching row below.
      string updateizable = warTruckAbilityUIData.GetUpdatableDataToString();

      // The name label changes only when a value exists; otherwise the whole row is hidden.
      if (TryToShowDataText(UpgradableAbilityObject, UpgradableAbilityText, updateizable))
      {
        // The row label is looked up as a localization key, so it follows the active language like
        // the description.
        UpgradableAbilityNameText.text = localizationManager.GetString(warTruckAbilityUIData.GetUpdatableDataName());
      }
      
      string capacity = warTruckAbilityUIData.GetCapacityDataToString();
      TryToShowDataText(CapacityAbilityObject, CapacityAbilityText, capacity);
      
      string radius = warTruckAbilityUIData.GetRadiusDataToString();
      TryToShowDataText(RadiusAbilityObject, RadiusAbilityText, radius);

      string attackType = warTruckAbilityUIData.GetAttackTypeDataToString();
      TryToShowDataText(AttackTypeObject, AttackTypeAbilityText, attackType);
      
      // The first and second special values fill the rows named walk speed and DPS, whatever they
      // actually hold.
      string walkSpeed = warTruckAbilityUIData.GetFirstSpecialAbilityDataToString();
      string dps = warTruckAbilityUIData.GetSecondSpecialAbilityDataToString();
      TryToShowDataText(WalkSpeedAbilityObject, WalkSpeedAbilityText, walkSpeed);
      TryToShowDataText(DPSAbilityObject, DPSAbilityText, dps);

      // The sub-ability string goes into the text field named for auto movement speed inside the
      // auto-collecting row.
      string autoCollecting = warTruckAbilityUIData.GetSubAbilityDataToString();
      TryToShowDataText(AutoCollectingAbilityObject, AutoMovementSpeedText, autoCollecting);
    }

    /// <returns> have a value </returns>
    private bool TryToShowDataText(GameObject textObject, Text text, string context)
    {
      // The text is written only in the shown case, so a hidden row keeps whatever text it had
      // before; for example null or "" deactivates the object and returns false, while "12" writes
      // the text, activates the object and returns true.
      bool isShowed = false;

      if (!string.IsNullOrEmpty(context))
      {
        text.text = context;
        textObject.SetActive(true);
        isShowed = true;
      }
      else
      {
        textObject.SetActive(false);
      }

      return isShowed;
    }

    void LoadAbilityImage()
    {
      // Disabled first so a failed or slow load never shows the previous ability's image.
      AbilityImage.enabled = false;

      // The image is requested only when the data has a non-null image reference; otherwise it
      // stays disabled from the step above.
      if (warTruckAbilityUIData.Data != null && !warTruckAbilityUIData.Data.AbilityImage.IsNull())
      {
        uiSpriteLoader.LoadSpriteAsset(warTruckAbilityUIData.Data.AbilityImage, delegate (Sprite loadedSprite)
        {
          // A null sprite from the loader leaves the image disabled, as set at the start of this
          // method.
          if (loadedSprite != null)
          {
            AbilityImage.enabled = true;
            AbilityImage.sprite = loadedSprite;
          }
        });
      }
    }
    #endregion
  }
}
