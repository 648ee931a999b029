/*
 * Drives one stage marker on the campaign world map. Initialize reads the stage's prerequisites
 * and best score to set the lock, stars, flag and selection effect. SelectStage opens the info box
 * with the gas, supply and refugee rewards still available. StartStage looks for a ready truck,
 * fetches the stage's defender data and loads the mission scene. Each service property looks its
 * service up in MainContext on every access. Initialize must run before IsLocked, SelectStage or
 * StartStage, because it fills PreceedingStageNames.
 */
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.Data;
using Obbenor.Game.Core;
using Obbenor.Game.IOC;
using Obbenor.Game.Assets;
using Obbenor.Game.Util;
using System.Collections.Generic;
using Obbenor.Game.Unity;

namespace Obbenor.Game.UI
{
  public class CampaignStageView : MonoBehaviour
  {
    public int StageNumber;
    public string StageName;
    /// <summary>
    /// Names of the stages whose scores unlock this one; null until Initialize copies them from the
    /// stage's data component.
    /// </summary>
    private List<string> PreceedingStageNames;
    public Text StageNameText; 
    public Image LockImage;
    public Image FlagImage;
    public GameObject StarBackground;
    public List<Image> Stars;

    public GameObject StageInfoBox;
    public BackgroundResizer BackgroundResizer;
    public Text StageGasText;
    public Text StageSupplyText;
    public GameObject StageRefugeeIcon;
    public Text StageRefugeeNameText;
    public GameObject StageRefugeeInfoObject;

    public GameObject SelectionHighlight;
    public GameObject SelectionEfx;
    public GameObject AttackButton;
    
    private static Context context
    {
      get { return MainContext.Instance; }
    }
    
    private ILoggerHandler logger
    {
      get { return context.GetInstance<ILoggerHandler>(true); }
    }
    private IStaticDataModel staticData
    {
      get { return context.GetInstance<IStaticDataModel>(true); }
    }
    private UserDataModel userDataModel
    {
      get { return context.GetInstance<UserDataManager>(true).GetLocalUserData(); }
    }
    private CampaignManager campaignManager
    {
      get { return context.GetInstance<CampaignManager>(true); }
    }
    private BootstrapManager bootstrapManager
    {
      get { return context.GetInstance<BootstrapManager>(true); }
    }
    private AssetLoader assetLoader
    {
      get { return context.GetInstance<AssetLoader>(true); }
    }
    private CombatModel combatModel
  	{
  		get { return context.GetInstance<CombatModel>(true);}
  	}
    private SceneNavigationManager sceneNavigationManager
    {
      get { return context.GetInstance<SceneNavigationManager>(true); }
    }
    private WorldMapAudioManager worldMapAudioManager
    {
      get { return context.GetInstance<WorldMapAudioManager>(true); }
    }
    private CurrencyManager currencyManager
    {
      get { return context.GetInstance<CurrencyManager>(true); }
    }
    private GameNotificationManager gameNotificationManager
    {
      get { return context.GetInstance<GameNotificationManager>(true); }
    }
    private LocalizationManager localizationManager
    {
      get { return context.GetInstance<LocalizationManager>(true); }
    }
    private TimerManager timerManager
    {
      get { return context.GetInstance<TimerManager>(true); }
    }
    private UserRefugeeManager userRefugeeManager
    {
      get { return context.GetInstance<UserRefugeeManager>(true); }
    }
    private WorldMapManager worldMapManager
  	{
  		get { return context.GetInstance<WorldMapManager>(true); }
  	}

    public void BroadcastSelecting()
    {
      worldMapManager.WorldMapIndicator.OnStageButtonClicked(this);
    }

    public void SelectStage()
    {
      StageInfoBox.SetActive(true);

      // A locked stage still shows its info box, but without the attack button.
      AttackButton.SetActive(!IsLocked());

      SelectionHighlight.SetActive(true);

      int plunderableGas = 0;
      int plunderableSupply = 0;
      string rewardRefugeeId = campaignManager.GetStageRewardRefugeeId(StageName);
      GetStageRewards(out plunderableGas, out plunderableSupply);

      // The format uses the current culture's group separator and prints at least one digit, so
      // 1234567 shows as 1,234,567 and 0 shows as 0.
      StageGasText.text = string.Format("{0:#,###,##0}", plunderableGas);
      StageSupplyText.text = string.Format("{0:#,###,##0}", plunderableSupply);
      // An empty id marks a stage without a refugee reward; the refugee name and icon are then
      // both hidden.
      bool hasRefugeeReward = rewardRefugeeId.Length > 0;
      
      StageRefugeeNameText.gameObject.SetActive(hasRefugeeReward);
      StageRefugeeIcon.SetActive(hasRefugeeReward);

      if (!hasRefugeeReward)
      {
        BackgroundResizer.SetSize();
        StageRefugeeInfoObject.SetActive(false);
      }
      else
      {
        // Once the refugee has been received, the status text changes and the extra refugee info
        // is hidden.
        bool hasReceivedReward = campaignManager.HasReceivedRefugeeFromStage(userDataModel, StageName);

        BackgroundResizer.SetSize();
        StageRefugeeNameText.text = CampaignManager.GetRewardRefugeeStatusText(!hasReceivedReward);
        StageRefugeeInfoObject.SetActive(!hasReceivedReward);
      }

      // Moving this marker to the end of its sibling list draws it and its info box above the
      // other markers under the same parent.
      transform.SetAsLastSibling();
    }

    public void DeselectStage()
    {
      StageInfoBox.SetActive(false);
      AttackButton.SetActive(false);
      SelectionHighlight.SetActive(false);
    }

    public void StartStage()
  	{
      // The button sound plays before the lock check, so it is heard even on a locked stage.
      worldMapAudioManager.PlayGeneralButtonSound();

  		if (IsLocked())
  		{
  			return;
  		}

  		// Combat needs a truck that has at least one passenger and is not upgrading; the loop
  		// stops at the first such truck.
  		bool atLeastOneTruckIsRedyToBattle = false;
  		for(int i = 0; i < userDataModel.CargoTrucks.Count; i++)
  		{
  			bool hasPassengers = userDataModel.CargoTrucks[i].PassengerCount > 0;
  			bool isUpgrading = timerManager.IsCargoTruckUpgrading(userDataModel, userDataModel.CargoTrucks[i].Id);
  			if(hasPassengers && !isUpgrading)
  			{
  				atLeastOneTruckIsRedyToBattle = true;
  				break;
  			}
  		}

  		if(atLeastOneTruckIsRedyToBattle)
  		{

        Obbenor.Game.Util.TrackingEventListener.Instance.TrackUserEnterPVEAfterPromotion(true);

        // The stage data arrives through a callback. The combat model is filled and the mission
        // scene is loaded only inside that callback, so nothing changes until it is invoked.
        campaignManager.GetStageData(StageName, (UserDataModel stageUserData) => {
  					
            // Google Analytics 4
            TrackingEventListener.Instance.PushForContentview( new string[]{"PvE"} );
            TrackingEventListener.Instance.SetStageIndexData(StageName, this.gameObject.name);
            GoogleAnalyticsManager.Instance.PushForContentview( new string[]{"PvE"});
            GoogleAnalyticsManager.Instance.SetStageIndexData(StageName, this.gameObject.name);

            worldMapAudioManager.StopWorldMapBGM();
            campaignManager.StartPveCombat(StageName);
            // The local player is the attacker and the fetched stage data is the defender.
            // StartCombat and the default objective are set before LoadScene is called.
            combatModel.AttackerData = userDataModel;
            combatModel.DefenderData = stageUserData;
            combatModel.PveStageNumber = this.StageNumber;
            combatModel.PveStageName = this.StageName;
            combatModel.StartCombat = true;
            DataUtil.SetDefaultObjective(combatModel);

            sceneNavigationManager.LoadScene(Scene.Mission);
        } );

  		}
  		else
  		{
        // Google Analytics 4
        TrackingEventListener.Instance.PushForContentview( new string[]{"WorldMap", "EmptyTruck"});
        GoogleAnalyticsManager.Instance.PushForContentview( new string[]{"WorldMap", "EmptyTruck"});
        // With no ready truck, an alert is shown instead of starting combat.
        gameNotificationManager.ShowMessage(localizationManager.GetString("transporter_empty_warning"), GameNotificationManager.InGameMessageType.Alert, 0f);
  		}
  	}

    public bool IsLocked()
    {
      // Only a named stage with no predecessors starts unlocked. A stage with predecessors starts
      // locked, and the loop below decides.
      bool locked = string.IsNullOrEmpty(StageName) || PreceedingStageNames.Count != 0;

      // The stage stays locked while none of the preceding stages has a score
      for(int i = 0; i < PreceedingStageNames.Count; i++)
      {
        // Worked example: predecessor scores of 0 and 3 give true, then true, then false, so
        // clearing any one predecessor unlocks the stage.
        locked &= campaignManager.GetHighestScoreForStage(userDataModel, PreceedingStageNames[i]) == 0;
      }

      return locked;
    }

    public void Initialize()
    {
      gameObject.SetActive(true);
      DeselectStage();

      StageDataComponent stageData = campaignManager.GetStageDataComponent(StageName);
      // This must be set before IsLocked below, which iterates this list.
      PreceedingStageNames = stageData.PreceedingStageNames;
      bool isLocked = IsLocked();

      // Localize text values
      UpdateLocalizedTexts();

      LockImage.gameObject.SetActive(isLocked);
      
      int score = campaignManager.GetHighestScoreForStage(userDataModel, StageName);

      StarBackground.SetActive(score > 0);
      // Stars needs at least five entries. A score of 3, for example, shows stars 0 to 2.
      for(int starIndex = 0; starIndex < 5; ++starIndex)
      {
        Stars[starIndex].gameObject.SetActive(starIndex < score);
      }

      FlagImage.gameObject.SetActive(score > 0);
      // The selection effect marks stages that are open but not yet scored.
      SelectionEfx.SetActive(!isLocked && score == 0);
    }

    public void GetStageRewards(out int plunderableGas, out int plunderableSupply)
    {
      // The remaining loot is the stage's total minus what this user has already taken, floored at
      // zero. For example, 5000 gas with 1200 taken leaves 3800, and with 6200 taken leaves 0.
      plunderableGas = campaignManager.GetStageResource(StageName, true);
      plunderableGas = plunderableGas - campaignManager.GetGasTakenForStage(userDataModel, StageName, false, false);
      plunderableGas = Mathf.Max(plunderableGas, 0);

      plunderableSupply = campaignManager.GetStageResource(StageName, false);
      plunderableSupply = plunderableSupply - campaignManager.GetSupplyTakenForStage(userDataModel, StageName, false, false);
      plunderableSupply = Mathf.Max(plunderableSupply, 0);
    }

    private void UpdateLocalizedTexts()
    {
      StageDataComponent stageData = campaignManager.GetStageDataComponent(StageName);
      // A stage without a display-name key falls back to its internal name with underscores turned
      // into spaces, so North_Gate shows as North Gate.
      if(!string.IsNullOrEmpty(stageData.DisplayName))
      {
        StageNameText.text = localizationManager.GetString(stageData.DisplayName);
      }
      else
      {
        StageNameText.text = StageName.Replace('_',' ');
      }
    }
  }
}
