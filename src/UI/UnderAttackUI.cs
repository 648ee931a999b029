/*
 * Shows a full-screen notice while the player's base is being attacked or scouted, then restarts
 * the game once the battle ends. DisplayUnderAttackUI, also reached through StartEvent when run as
 * a loading event, reads the attack state held by UserDataManager and fills in localized title and
 * body text. It then starts a coroutine that resizes the message box and refreshes a countdown
 * every frame until BattleEndTime passes. A network callback can store the attacked flag and next
 * polling time on that same shared state object.
 */
using UnityEngine;
using System;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using UnityEngine.UI;
using Obbenor.Game.Util;
using Obbenor.Game.Network;
using System.Collections;
using Obbenor.Game.Core;
using Obbenor.Game.Unity;

namespace Obbenor.Game.UI
{
  public class UnderAttackUI : MonoBehaviour, ILoadingEvent
  {
#pragma warning disable 0649
    public GameObject UIObject;
    public RectTransform MessageBackground;
    public Text MessageTitleText;
    public Text MessageContentText;
    public float OffsetHeight;

    public Text LeftTimeText;

    public GameObject ZombieSlotTransform;
#pragma warning restore 0649

    #region TextId
    /// <summary>
    /// Localization keys passed to LocalizationManager.GetString; the scouting pair replaces the
    /// attack pair when the state says the visit is only scouting.
    /// </summary>
    const string UnderAttackTitle = "under_attack_title";
    const string UnderAttackMessage = "under_attack_message";

    const string ScoutingTitle = "under_attack_scouting_title";
    const string ScoutingMessage = "under_attack_scouting_message";
    #endregion

    /// <summary>
    /// Text size handed to the time formatter for the unit labels in the countdown.
    /// </summary>
    const int TimeUnitTextSize = 30;

    #region shortCut
    private static Context context
    {
      get { return MainContext.Instance; }
    }

    NetworkManager networkManager
    {
      get { return context.GetInstance<NetworkManager>(); }
    }

    ILoggerHandler logger
    {
      get { return context.GetInstance<ILoggerHandler>(); }
    }

    UserDataManager userDataManager
    {
      get { return context.GetInstance<UserDataManager>(); }
    }

    LocalizationManager localizationManager
    {
      get { return context.GetInstance<LocalizationManager>(); }
    }
    #endregion

    /// <summary>
    ///  이거 하기 전에 under attack state 먼저 받아놔야 한다!!!
    /// </summary>
    public void DisplayUnderAttackUI()
    {
      // A null attack state counts as a finished event, so nothing is shown.
      if (IsEventFinish())
        return;

      UIObject.SetActive(true);

      UnderAttackData attackData = userDataManager.UnderAttackState;
      if (attackData.IsScouting)
      {
        MessageTitleText.text = localizationManager.GetString(ScoutingTitle);
        MessageContentText.text = localizationManager.GetString(ScoutingMessage);
      }
      else
      {
        MessageTitleText.text = localizationManager.GetString(UnderAttackTitle);
        MessageContentText.text = localizationManager.GetString(UnderAttackMessage);
      }

      // Assigning null drops every handler currently attached to the task manager's update hook,
      // not just one.
      MainContext.Instance.GetInstance<TaskManager>().OnUpdate = null;
      StartCoroutine(UpdateUnderAttackState());
    }


    /// <summary>
    /// Runs once per frame until TimeOut is true, then restarts the game and hides the panel.
    /// </summary>
    IEnumerator UpdateUnderAttackState()
    {
      // Runs after DisplayUnderAttackUI has set both texts, because the preferred heights it reads
      // depend on the text content.
      UpdateMessageSize();

      UnderAttackData underAttackState = userDataManager.UnderAttackState;

      while (!TimeOut())
      {
        // Remaining time is computed against GlobalManager's clock rather than the device clock.
        TimeSpan leftTime = underAttackState.BattleEndTime - GlobalManager.Instance.GetTime();
        UpdateLeftTime(leftTime);

        yield return null;
      }

      GlobalManager.Instance.RestartGame();
      UIObject.SetActive(false);
    }

    /// <summary>
    /// Background height is OffsetHeight plus the preferred heights of both texts, e.g. 40 + 60 +
    /// 120 = 220; the width is kept.
    /// </summary>
    void UpdateMessageSize()
    {
      float sizeY = OffsetHeight;
      sizeY += MessageTitleText.preferredHeight;
      sizeY += MessageContentText.preferredHeight;

      Vector2 backgroundSize = MessageBackground.sizeDelta;
      backgroundSize.y = sizeY;

      MessageBackground.sizeDelta = backgroundSize;
    }

    void UpdateLeftTime(TimeSpan leftTime)
    {
      LeftTimeText.text = UiUtil.GetTimeStringWithStringBuilderAndTextSize(leftTime, TimeUnitTextSize);
    }


    #region Network
    void RequestUnderAttackState()
    {
      var sendCommand = new RequestUnderAttackStateCommand(OnRequestUnderAttackStateCallback);
      sendCommand.Send();
    }

    /// <summary>
    /// Writes both values onto the shared attack state, so it needs that state to be non-null.
    /// </summary>
    public void OnRequestUnderAttackStateCallback(bool isUnderAttack, DateTime nextPollingTime)
    {
      var userDataManager = MainContext.Instance.GetInstance<UserDataManager>();
      userDataManager.UnderAttackState.IsUnderAttacked = isUnderAttack;
      userDataManager.UnderAttackState.NextPollingTime = nextPollingTime;
    }
    #endregion


    #region ILoadingEvent
    public void StartEvent()
    {
      DisplayUnderAttackUI();
    }

    bool TimeOut()
    {
      // Strictly less-than: at the exact end time the battle is not yet timed out.
      return userDataManager.UnderAttackState.BattleEndTime < GlobalManager.Instance.GetTime();
    }

    public bool IsEventFinish()
    {
      return userDataManager.UnderAttackState == null;
    }
    #endregion
  }
}
