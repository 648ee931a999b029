/*
 * Fills one entry of the unlock display with an entity's portrait and a short label. The basic
 * portrait is found among the entity's portrait components and loaded asynchronously, and the
 * image stays hidden until a sprite arrives. The label shows the localized "new" text, the
 * entity's level, or a count, in that order of priority.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Obbenor.Game.Assets;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using Obbenor.Game.Core;

namespace Obbenor.Game.UI
{
  /// <summary>
  /// Unlock 했을 때 나오는 UI에 붙이는 script
  /// </summary>

  public class UnlockContentUI : MonoBehaviour
  {
    #pragma warning disable 0649
    public Image UnlockPortrait;
    public ResizingUIByText UnlockCountText;
    #pragma warning restore 0649

    private const string New = "new";
    private static Context context
    {
      get { return MainContext.Instance; }
    }

    private IStaticDataModel staticData
    {
      get { return context.GetInstance<IStaticDataModel>(); }
    }

    private AssetLoader assetLoader
    {
      get { return context.GetInstance<AssetLoader>(); }
    }

    private UISpriteLoader uiSpriteLoader
    {
      get { return context.GetInstance<UISpriteLoader>(); }
    }

    private LockManager lockManager
    {
      get { return context.GetInstance<LockManager>(); }
    }

    private LocalizationManager localizationManager
    {
      get { return context.GetInstance<LocalizationManager>(); }
    }

    public void DisplayUI(string entityName, int count, bool isNew, bool levelUnlock)
    {
      // portrait 가져오기
      List<PortraitDataComponent> potraitList = staticData.GetDataComponents<PortraitDataComponent>(entityName);
      PortraitDataComponent data = null;

      // The loop does not break, so if several components carry the basic portrait name, the last
      // one is used.
      for (int i = 0; i < potraitList.Count; i++)
      {
        if (potraitList[i].ConstantName == DataUtil.GetBasicPortraitName())
          data = potraitList[i];
      }

      // image loading
      UnlockPortrait.enabled = false;
      // The image stays hidden when no basic portrait exists or its asset link is empty.
      if (data != null && !data.PortraitAsset.IsNull())
      {
        uiSpriteLoader.LoadSpriteAsset(data.PortraitAsset, OnLoadedPortraitCallback);
      }

      // isNew takes priority over levelUnlock; the count is shown only when both are false.
      if (isNew)
      {
        // display new text
        UnlockCountText.SetText(localizationManager.GetString(New));
      }
      else if (levelUnlock)
      {
        int entityLevel = lockManager.GetEntityLevel(entityName);
        UnlockCountText.SetText(string.Format("Lv{0}", entityLevel));
      }
      else
      {
        // For example, a count of 3 is shown as "x 3".
        UnlockCountText.SetText(string.Format("x {0}", count));
      }
    }

    /// <summary>
    /// A null sprite leaves the image disabled.
    /// </summary>
    private void OnLoadedPortraitCallback(Sprite loadedSprite)
    {
      if (loadedSprite != null)
      {
        UnlockPortrait.enabled = true;
        UnlockPortrait.sprite = loadedSprite;
      }
    }
  }
}
