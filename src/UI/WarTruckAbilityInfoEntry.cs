/*
 * Shows one ability's level and portrait in a list entry, and greys it in or out. The level comes
 * from LockManager and the portrait is loaded asynchronously. The entry object is switched on only
 * after a sprite has loaded.
 */
using UnityEngine;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using UnityEngine.UI;
using Obbenor.Game.Assets;
using Obbenor.Game.Core;

namespace Obbenor.Game.UI
{
  public class WarTruckAbilityInfoEntry : MonoBehaviour
  {
    #pragma warning disable 0649
    public GameObject EntryObject;
    public Text LevelText;
    public Image PortraitImage;
    public UIColorScaler EntryColorScaler;
    #pragma warning restore 0649

    #region shortcut
    private static Context context
    {
      get { return MainContext.Instance; }
    }

    private IStaticDataModel staticData
    {
      get { return context.GetInstance<IStaticDataModel>(); }
    }

    private LockManager lockManager
    {
      get { return context.GetInstance<LockManager>(); }
    }

    private AssetLoader assetLoader
    {
      get { return context.GetInstance<AssetLoader>(); }
    }

    #endregion

    public void DisplayAbilityEntry(string abilityName)
    {
      // The component is dereferenced without a check, so the ability must have a portrait
      // component.
      PortraitDataComponent abilityPortrait = staticData.GetFirstDataComponent<PortraitDataComponent>(abilityName, false);
      int lv = lockManager.GetEntityLevel(abilityName);
      LevelText.text = lv.ToString();
      LoadSpriteAsset(abilityPortrait.PortraitAsset);
    }

    public void EnableEntry(bool enable)
    {
      // The flag is inverted before it is passed, so enabling the entry calls ChangeColor(false).
      EntryColorScaler.ChangeColor(!enable);
    }

    #region painter
    /// <summary>
    /// ui에 sprite 갱신
    /// </summary>
    void LoadSpriteAsset(AssetLink assetLink)
    {
      // An empty link loads nothing and leaves the entry object in its current active state.
      if (assetLink.IsNull())
        return;

      assetLoader.Load(assetLink, delegate (UnityEngine.Object loadedAsset)
      {
        if (loadedAsset != null)
        {
          PortraitImage.sprite = loadedAsset as UnityEngine.Sprite;
          EntryObject.SetActive(true);
        }
      });
    }
    #endregion
  }
}
