/*
 * Drives the end-of-combat screen. DisplayResult fills the score, plundered resource, bonus reward
 * and expended unit views, and branches on PvP versus PvE. In PvP with a double reward ticket it
 * precomputes extra gas and supply, which PlayDoubleRewardIncreasing later animates. In PvE with a
 * score below 5 it offers Retry instead of Leave. RetryPvE prices a retry in diamonds from the
 * deployed units, asks for confirmation, pays, sends the retry command, then hands off to
 * RestartPvE, which queues scene setup and loads the mission scene. Initialize should precede
 * DisplayResult, and DisplayResult must precede the other calls, since they read battleLog, the
 * bonus amounts and attackerData that it stores.
 */
using System;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Network;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class CombatResultScreenUI : MonoBehaviour
    {
        public GameObject ResultUIObject;
        public CombatResultScore ResultScoreUI;
        public CombatPlunderedResourceUI PlunderedResourceUI;
        public CombatBonusRewardUI BonusRewardUI;
        public CombatExpendedZombieUI ExpendedZombieUI;
        public GameObject LeaveObject;
        public GameObject RetryObject;
        public Image RetryButtonImage;
        public Text DiscountButtonText;
        public GeneralTooptipUI DiscountPctText;
        public Color RetryWithReinforcingButtonColor;
        public Color RetryButtonColor;
        public Animator ResultScreenAnimator;
        public GameObject DoubleRewardLabel;

        /// <summary>
        /// This is set by DisplayResult and read later by the retry, double reward and restart
        /// paths.
        /// </summary>
        private BattleLogRecord battleLog;
        private bool hasDoubleRewardTicket;
        /// <summary>
        /// These hold the extra gas and supply from the double reward ticket. They stay 0 unless a
        /// PvP result with a ticket was displayed.
        /// </summary>
        private int doubleRewardGas;
        private int doubleRewardSupply;
        /// <summary>
        /// This is captured only in the PvE branch of DisplayResult and written back into
        /// combatModel when a retry restarts the stage.
        /// </summary>
        private UserDataModel attackerData;
        private const string GetRewardButNoWatchingAdMessage = "notification_truck_ad_get_reward_without_ad";
        private const string GetAdvertisementRewardMessage = "notification_combat_ad_succeeded";
        private const string FailedWatchingAdvertisementMessage = "notification_ad_failed";
        private const string RetryConfirmationPopupDescription = "retry_confirmation_popup_description";
        private const string RetryWithReinforcingButtonContext = "retry_reinforce_button";
        private const string RetryButtonContext = "retry_button";
        private const string DiscountFormat = "discount_format";

        private static Context context => MainContext.Instance;
        private IStaticDataModel staticDataModel => context.GetInstance<IStaticDataModel>();
        private CombatAudioManager combatAudioManager => context.GetInstance<CombatAudioManager>();
        private SceneNavigationManager sceneNavigationManager => context.GetInstance<SceneNavigationManager>();
        private CombatModel combatModel => context.GetInstance<CombatModel>();
        private AdvertisementManager advertisementManager => context.GetInstance<AdvertisementManager>();
        private LeagueManager leagueManager => context.GetInstance<LeagueManager>();
        private CargoTruckManager cargoTruckManager => context.GetInstance<CargoTruckManager>();
        private CurrencyManager currencyManager => context.GetInstance<CurrencyManager>();
        private LocalizationManager localizationManager => context.GetInstance<LocalizationManager>();
        private CampaignManager campaignManager => context.GetInstance<CampaignManager>();
        private SimulationManager simulationManager => context.GetInstance<SimulationManager>();
        private TimerManager timerManager => context.GetInstance<TimerManager>();

        public void Initialize(bool doubleRewardTicket)
        {
            this.hasDoubleRewardTicket = doubleRewardTicket;
        }

        public void DisplayResult(BattleLogRecord battleLog, int destructionPct, int killPct, int getTrophy)
        {
            ResultUIObject.SetActive(true);

            this.battleLog = battleLog;
            DoubleRewardLabel.SetActive(battleLog.ReceivedDoubleReward);
            ResultScoreUI.DisplayCombatResultScore(battleLog.Score, destructionPct, killPct);
            // The bonus amounts are reset on each display so a previous result cannot carry over
            // into PlayDoubleRewardIncreasing.
            doubleRewardGas = 0;
            doubleRewardSupply = 0;
            var ableRetryPvE = false;
            if(combatModel.IsPvp())
            {
                if(hasDoubleRewardTicket)
                {
                    // The bonus amounts come back through out parameters and are only animated
                    // later. Each tracking event below is pushed twice, the second time with the
                    // extra true argument, to both tracking services.
                    advertisementManager.GetCombatRewardAmount(battleLog.GasPlundered, battleLog.SupplyPlundered, out doubleRewardGas, out doubleRewardSupply);
                    TrackingEventListener.Instance.PushForResourceSpent(combatModel.AttackerData, Currency.Gas, battleLog.GasPlundered, "PvP");
                    TrackingEventListener.Instance.PushForResourceSpent(combatModel.AttackerData, Currency.Gas, battleLog.GasPlundered, "PvP", true);
                    TrackingEventListener.Instance.PushForResourceStatus(combatModel.AttackerData, Currency.Supply, battleLog.SupplyPlundered, "PvP Raid");
                    TrackingEventListener.Instance.PushForResourceStatus(combatModel.AttackerData, Currency.Supply, battleLog.SupplyPlundered, "PvP Raid", true);

                    GoogleAnalyticsManager.Instance.PushForResourceSpent(combatModel.AttackerData, Currency.Gas, battleLog.GasPlundered, "PvP");
                    GoogleAnalyticsManager.Instance.PushForResourceSpent(combatModel.AttackerData, Currency.Gas, battleLog.GasPlundered, "PvP", true);
                    GoogleAnalyticsManager.Instance.PushForResourceStatus(combatModel.AttackerData, Currency.Supply, battleLog.SupplyPlundered, "PvP Raid");
                    GoogleAnalyticsManager.Instance.PushForResourceStatus(combatModel.AttackerData, Currency.Supply, battleLog.SupplyPlundered, "PvP Raid", true);
                }
                
                // The display starts at the base plundered amounts, and PlayDoubleRewardIncreasing
                // raises them afterwards.
                PlunderedResourceUI.DisplayResource(battleLog.GasPlundered, battleLog.SupplyPlundered, 0, getTrophy);
                var trophyPoint = 0;
                var experiencePoint = 0;
                // The league bonus depends only on the score, and its out values are overwritten
                // by the call.
                leagueManager.GetLeagueBonusReward(battleLog.Score, out trophyPoint, out experiencePoint);
                BonusRewardUI.DisplayBonusRewardUI(combatModel.AttackerData, trophyPoint, experiencePoint, 0);
            }
            else
            {
                PlunderedResourceUI.DisplayResourceWithoutTrophyPoint(battleLog.GasPlundered, battleLog.SupplyPlundered, 0);
                BonusRewardUI.HideUI();

                // A score of 5 or more leaves ableRetryPvE false, so only Leave is offered.
                if(battleLog.Score < 5)
                {
                    ableRetryPvE = true;
                    // Having no deployed units means the retry is free, so the discount label and
                    // reinforcing colour apply only when units were deployed. This matches the
                    // paid branch in RetryPvE.
                    var applyDiscount = battleLog.DeployedUnits.Count > 0;
                    DiscountPctText.SetActive(applyDiscount);
                    if(applyDiscount)
                    {
                        float discountPct = 1f;
                        DataUtil.TryGetFloatConstantWithName(staticDataModel, DataUtil.GetPvERetryReinforceCostPctDataName(), out discountPct);
                        RetryButtonImage.color = RetryWithReinforcingButtonColor;
                        // The localized format receives the cost percentage read from static data.
                        DiscountPctText.SetText(string.Format(localizationManager.GetString(DiscountFormat), discountPct));
                        DiscountButtonText.text = localizationManager.GetString(RetryWithReinforcingButtonContext);
                    }
                    else
                    {
                        RetryButtonImage.color = RetryButtonColor;
                        DiscountButtonText.text = localizationManager.GetString(RetryButtonContext);
                    }
                }
                attackerData = combatModel.AttackerData;
            }

            // Exactly one of Leave and Retry is visible, and PvP always shows Leave.
            LeaveObject.SetActive(!ableRetryPvE);
            RetryObject.SetActive(ableRetryPvE);
            ExpendedZombieUI.DisplayExpendedZombie(battleLog.DeployedUnits);

            ResultScreenAnimator.SetTrigger("Open");
        }
        
        public void LeaveMission()
        {
            TrackingEventListener.Instance.TrackUserUsedPVERetryAfterPromotion(false);

            if(combatAudioManager != null)
            {
                combatAudioManager.StopCombatBGM();
            }
            
            sceneNavigationManager.LoadScene(Scene.Home);
        }

        public void PlayScoreAnimation()
        {
            ResultScoreUI.PlayScoreAnimation();
        }

        /// <summary>
        /// The resources are animated from the plundered amounts up to those amounts plus the
        /// ticket bonus, and nothing happens without a ticket.
        /// </summary>
        public void PlayDoubleRewardIncreasing()
        {
            if(hasDoubleRewardTicket)
            {
                PlunderedResourceUI.DisplayResourceWithSmoothAnimation(battleLog.GasPlundered, battleLog.GasPlundered + doubleRewardGas, battleLog.SupplyPlundered, battleLog.SupplyPlundered + doubleRewardSupply, 0, 0);
            }
        }

        public void RetryPvE()
        {
            // Having no deployed units skips pricing and payment and restarts directly.
            if(battleLog.DeployedUnits.Count > 0)
            {
                float discountPct = 1f;
                DataUtil.TryGetFloatConstantWithName(staticDataModel, DataUtil.GetPvERetryReinforceCostPctDataName(), out discountPct);
                var totalCost = new CurrencyAmount(Currency.Diamond, 0);
                var discountCost = new CurrencyAmount(Currency.Diamond, 0);

                for (int i = 0; i < battleLog.DeployedUnits.Count; i++)
                {
                    var deployedRecord = battleLog.DeployedUnits[i];
                    var attackZombieData = staticDataModel.GetFirstDataComponent<AttackZombieData>(deployedRecord.ZombieType);
                    // The training seconds for a unit type are multiplied by the number deployed.
                    // For example, 3 units needing 20 seconds each give 60 seconds, whose
                    // instant-complete cost is added to the diamond total.
                    var zombieSeconds = attackZombieData.RequiredTimeSeconds * deployedRecord.Count;
                    totalCost.Amount += timerManager.GetInstantCompleteCost(zombieSeconds).Amount;
                }
                // The charged amount is the total scaled by discountPct as a percentage, so a
                // total of 37 at 50 gives ceil(18.5) = 19.
                discountCost.Amount = CalculatePvERetryCost(totalCost.Amount, discountPct);

                var message = localizationManager.GetString(RetryConfirmationPopupDescription);
                // The retry is deferred. It is built here and given to the popup. Once payment
                // succeeds, the callback sends the retry command, refills the deployed trucks with
                // the same units and restarts the stage.
                Action retryPvEAction = () =>
                {
                    currencyManager.PayCost(combatModel.AttackerData, discountCost, () =>
                    {
                        var command = new RetryPveCombatCommand(combatModel.PveStageName, battleLog.DeployedUnits);
                        command.Send();
                        cargoTruckManager.RefillDeployedTrucksWithZombies(combatModel.AttackerData, battleLog.DeployedUnits);
                        RestartPvE();
                    });
                };
                // The popup receives both the full and the discounted cost, along with the
                // percentage truncated to an integer.
                GlobalManager.Instance.CreateAlertPopup().InitializeDiscountPayment(retryPvEAction, message, totalCost, discountCost, (int)discountPct);
            }
            else
            {
                RestartPvE();
            }
        }

        /// <summary>
        /// The result is originalCost multiplied by discountPct/100, rounded up, with a floor of 1.
        /// For example, 10 at 25 gives 2.5, which becomes 3. An original cost of 0 gives 0, which
        /// is raised to 1.
        /// </summary>
        public static int CalculatePvERetryCost(int originalCost, float discountPct)
        {
            var discountedFloat = originalCost * (discountPct / 100f);
            var rounded = (int)(Math.Ceiling(discountedFloat));
            if(rounded <= 0) rounded = 1;
            return rounded;
        }

        private void RestartPvE()
        {
            string stageName = combatModel.PveStageName;
            TrackingEventListener.Instance.PushForPVERetry(combatModel.AttackerData, stageName);
            TrackingEventListener.Instance.TrackUserUsedPVERetryAfterPromotion(true);
            GoogleAnalyticsManager.Instance.PushForPVERetry(combatModel.AttackerData, stageName);
            
            // Stage data arrives through a callback, and only then is the entrance action queued
            // and the scene load started.
            campaignManager.GetStageData(stageName, (UserDataModel stageUserData) =>
            {
                // This setup runs as a pre-scene-change step. It fills combatModel for the new
                // fight and ends by reporting the step complete so the navigation manager can
                // continue.
                Action PveEntranceAction = () =>
                {
                    TrackingEventListener.Instance.PushForContentview("PvE");
                    TrackingEventListener.Instance.SetStageIndexData(stageName, gameObject.name);
                    
                    GoogleAnalyticsManager.Instance.PushForContentview("PvE");
                    GoogleAnalyticsManager.Instance.SetStageIndexData(stageName, gameObject.name);

                    combatAudioManager.StopCombatBGM();

                    campaignManager.StartPveCombat(stageName);
                    // These fields are assigned after StartPveCombat is called. AttackerData comes
                    // from the value captured in DisplayResult rather than the current
                    // combatModel.
                    combatModel.AttackerData = attackerData;
                    combatModel.DefenderData = stageUserData;
                    combatModel.PveStageName = stageName;
                    combatModel.StartCombat = true;
                    
                    DataUtil.SetDefaultObjective(combatModel);
                    
                    sceneNavigationManager.NotifyPreSceneChangeStepComplete();
                };
                // The action is enqueued before LoadScene so it is already pending when the scene
                // change processes its pre-change steps.
                sceneNavigationManager.PreSceneChangeActions.Enqueue(PveEntranceAction);
                sceneNavigationManager.LoadScene(Scene.Mission);
            });
        }
    }
}
