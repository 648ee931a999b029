/*
 * Runs the heads-up display while visiting another player's site: the town name, population slider
 * and trophy count, plus a player-info button and a dimmed backdrop. Initialize sets the slider
 * format and fills the display from the visited site's user data, then hides the info button.
 * Opening player info first fires OnEnterUICallback. Showing the backdrop hides the info button
 * and stacks click handlers, and hiding it clears every handler and shows the button again.
 */
using System;
using Obbenor.Game.Assets;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.UI;
using Obbenor.Game.Util;
using Obbenor.Game.World;
using UnityEngine.UI;
using UnityEngine;

namespace Obbenor.Game.Unity
{
  public class VisitUIManager : UnitySingleton
  {
    #region const value

    /// <summary>
    /// Slider text format with thousands grouping, for example "1,200/5,000" in an English culture.
    /// </summary>
    private const string PeopleDisplayFormat = "{0:n0}/{1:n0}";

    #endregion

    public Text NameDisplayText;
    public PopulationSlider SitePopulationSlider;
    public Text TrophiesDisplayText;
    public LeagueTrophyUI TrophyIcon;

    public GameObject PlayerInfoButton;
    public GameObject ShadowBackgroundObject;
    public GameObject NameDisplay;

    private Action onShadowBackgroundClick;

    #region shortcut

    private static Context context
    {
      get { return MainContext.Instance; }
    }

    ILoggerHandler logger
    {
      get { return context.GetInstance<ILoggerHandler>(); }
    }

    UserDataManager userDataManager
    {
      get { return context.GetInstance<UserDataManager>(); }
    }

    WorldEngine worldEngine
    {
      get { return context.GetInstance<WorldEngine>(); }
    }

    HomeSiteAudioManager homeSiteAudioManager
    {
      get { return context.GetInstance<HomeSiteAudioManager>(); }
    }

    PlayerInfoUIManager playerInfoUIManager
    {
      get { return context.GetInstance<PlayerInfoUIManager>(); }
    }

    UserRefugeeManager refugeeManager
    {
      get { return context.GetInstance<UserRefugeeManager>(); }
    }

    SceneNavigationManager sceneNavigationManager
    {
      get { return context.GetInstance<SceneNavigationManager>(); }
    }

    #endregion

    #region callback

    public Action OnEnterUICallback
    {
      get; set;
    }

    #endregion

    #region Initialize
    
    public void Initialize()
    {
      SitePopulationSlider.amountTextFormat = PeopleDisplayFormat;

      UnhideTownName();

      RefreshDisplay(worldEngine.SiteUserData);

      // The info button starts hidden; HideShadowBackground is the code here that shows it again.
      PlayerInfoButton.SetActive(false);
    }

    #endregion

    #region 플레이어 정보창 관련

    public void OnOpenPlayerInfo()
    {
      // The sound plays and OnEnterUICallback runs before the info panel opens; the false flag is
      // passed as is.
      homeSiteAudioManager.PlayGeneralButtonSound();
      OnOpenUI();
      playerInfoUIManager.DisplayPlayerInfo(worldEngine.SiteUserData, false);
    }

    #endregion

    #region 음영 배경 관련

    public void DisplayShadowBackground(Action onClick = null)
    {
      ShadowBackgroundObject.SetActive(true);
      PlayerInfoButton.SetActive(false);

      // Handlers accumulate across calls until HideShadowBackground; a null onClick adds nothing.
      onShadowBackgroundClick += onClick;
    }

    public void HideShadowBackground()
    {
      ShadowBackgroundObject.SetActive(false);
      PlayerInfoButton.SetActive(true);

      // Clears all accumulated handlers at once, so later clicks do nothing until a new handler is
      // added.
      onShadowBackgroundClick = null;
    }

    public void OnShadowBackgroundClick()
    {
      if (onShadowBackgroundClick != null)
        onShadowBackgroundClick();
    }

    #endregion

    private void UnhideTownName()
    {
      NameDisplay.SetActive(true);
    }

    #region 외부 ui 호출
  
    public void OnOpenUI()
    {
      if (OnEnterUICallback != null)
        OnEnterUICallback();
    }
    
    #endregion

    #region display

    public void RefreshDisplay(UserDataModel userData)
    {
      UserDataModel newPlayerData = DataUtil.GetNewPlayerData();  
      // A name equal to the default new-player name is treated as unset and shown blank.
      if (userData.Name != newPlayerData.Name)
      {
        NameDisplayText.text = userData.Name;
      }
      else
      {
        NameDisplayText.text = string.Empty;
      }
      
      SitePopulationSlider.MaxAmount = refugeeManager.GetRefugeeMax(userData);
      SitePopulationSlider.Amount = refugeeManager.GetRefugeeCount(userData);

      // "n0" adds group separators without decimals, e.g. 12345 becomes "12,345" in an English
      // culture.
      TrophiesDisplayText.text = userData.Trophy.ToString("n0");
      TrophyIcon.DisplayUI(userData);
    }

    #endregion

    public void ReturnHome()
    {
      sceneNavigationManager.LoadScene(Scene.Home);
    }
  }
}
