/*
 * Runs the battle log screen: it lists every battle record of the local user and shows one record
 * in detail, with result text, stars, plunder figures and deployed units. Population waits for
 * bootstrap, either running at Start or on the bootstrap-complete event. Selecting a list entry
 * calls DisplayBattleDetails, which stores the record that CommitRevenge later uses. Closing
 * clears the "new entries" state and brings the home-screen battle log button back.
 */
using Obbenor.Game.Data;
using Obbenor.Game.Unity;
using System.Collections.Generic;
using Obbenor.Game.IOC;
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.Util;

namespace Obbenor.Game.UI
{
    public class OldBattleLogManager : UnitySingleton
    {
        #region Dependencies

        private static Context context { get { return MainContext.Instance; }}

        /// <summary>
        /// Re-fetched on every access, so each read of BattleLog goes through the user data
        /// manager.
        /// </summary>
        private UserDataModel userDataModel { get { return context.GetInstance<Core.UserDataManager>(true).GetLocalUserData(); } }

        private Core.BootstrapManager bootstrapManager { get { return context.GetInstance<Core.BootstrapManager>(true); }}
        
        private HomeSiteUiManager homeUiManager { get { return context.GetInstance<HomeSiteUiManager>(true); }}

        private Core.PvpManager pvpManager { get { return context.GetInstance<Core.PvpManager>(true); }}
        
        private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(true); } }
        
        private Core.CombatModel combatModel { get { return context.GetInstance<Core.CombatModel>(true); } }

        private SceneNavigationManager sceneNavigationManager { get { return context.GetInstance<SceneNavigationManager>(true); } }
        
        private Core.UserDataManager userDataManager { get { return context.GetInstance<Core.UserDataManager>(true); } }
        
        private Core.LocalizationManager localizationManager { get { return context.GetInstance<Core.LocalizationManager>(true); }}

        #endregion

        /// <summary>
        /// Localization keys; both defence keys hold the same value, so a defence intro reads the
        /// same whatever the outcome.
        /// </summary>
        private const string AttackWinText = "battle_log_you_attacked_won";
        private const string AttackLossText = "battle_log_you_attacked_lost";
        private const string DefenceWinText = "battle_log_you_were_attacked_by";
        private const string DefenceLossText = "battle_log_you_were_attacked_by";

        /// <summary>
        /// Format keys, each filled by string.Format with values from the record.
        /// </summary>
        private const string PeopleKilledFormat = "people_killed";
        private const string BuildingsDestroyedFormat = "buildings_destroyed";
        private const string TrophyTakenFormat = "trophy_taken";
        private const string GasTakenFormat = "gas_taken";
        private const string SupplyTakenFormat = "supply_taken";
        private const string DeployedUnitFormat = "deployed_destroyed";

        public GameObject LogListEntryPrefab;
        public GameObject LogListContainer;
        public GameObject DetailPanel;
        public Text IntroText;
        public Text OpponentNameText;
        public List<Image> StarImages;
        public Text BuildingsDestroyedText;
        public Text PeopleKilledText;
        public Text TrophyRewardText;
        public Text GasTakenText;
        public Text SupplyTakenText;
        public GameObject ZombieDeployedContainer;
        public GameObject ZombieDeployedEntryPrefab;
        public GameObject RevengeButton;

        /// <summary>
        /// The record shown in the detail panel, which revenge attacks use as their target.
        /// </summary>
        private BattleLogRecord displayedLogRecord;

        /// <summary>
        /// When bootstrap has not finished, population is deferred to the bootstrap-complete event.
        /// </summary>
        public void Start()
        {
            if (bootstrapManager.IsBootstrapComplete())
            {
                PopulateBattleLog();
            }
            else
            {
                bootstrapManager.OnBootstrapComplete += PopulateBattleLogDelayed;
            }
        }

        private void PopulateBattleLogDelayed()
        {
            // Unsubscribes first so the list is built only once even if the event fires again.
            bootstrapManager.OnBootstrapComplete -= PopulateBattleLogDelayed;
            PopulateBattleLog();
        }

        /// <summary>
        /// Adds one list entry per battle record; the first record is shown in detail, and an empty
        /// log hides the detail panel.
        /// </summary>
        private void PopulateBattleLog()
        {
            for (int i = 0; i < userDataModel.BattleLog.Count; i++)
            {
                GameObject entry = Instantiate(LogListEntryPrefab);
                entry.transform.SetParent(LogListContainer.transform);
                entry.transform.localScale = Vector3.one;

                LogListEntryView entryView = entry.GetComponent<LogListEntryView>();
                entryView.Initialise(userDataModel.BattleLog[i]);
            }

            if (userDataModel.BattleLog.Count > 0)
            {
                DisplayBattleDetails(userDataModel.BattleLog[0]);
            }
            else
            {
                DetailPanel.SetActive(false);
            }

            // The content view is reported to both tracking services even when the log is empty.
            Util.TrackingEventListener.Instance.PushForContentview("BattleLog");
            Util.GoogleAnalyticsManager.Instance.PushForContentview("BattleLog");

        }

        public void DisplayBattleDetails(BattleLogRecord logRecord)
        {
            DetailPanel.SetActive(true);
            displayedLogRecord = logRecord;

            // The local player was the attacker when the opponent named in the record is not the
            // attacker.
            bool attackedPlayer = logRecord.OpponentUserName != logRecord.AttackerName;

            // Parsed as attackedPlayer == (Score > 0): an attack counts as won with a score above
            // zero, and a defence counts as won with a score of zero, so a defence with Score 1
            // reads as lost.
            bool win = attackedPlayer == logRecord.Score > 0;

            if (attackedPlayer)
            {
                IntroText.text = win ? localizationManager.GetString(AttackWinText) : localizationManager.GetString(AttackLossText);
            }
            else
            {
                IntroText.text = win ? localizationManager.GetString(DefenceWinText) : localizationManager.GetString(DefenceLossText);
            }

            OpponentNameText.text = logRecord.OpponentUserName;


            // Shows the first Score stars; for example, Score 2 with three images activates
            // indices 0 and 1.
            for (int i = 0; i < StarImages.Count; i++)
            {
                StarImages[i].gameObject.SetActive(i < logRecord.Score);
            }

            // Each figure is inserted into its localized format string as argument {0}.
            TrophyRewardText.text = string.Format(localizationManager.GetString(TrophyTakenFormat), logRecord.TrophyReward);
            GasTakenText.text = string.Format(localizationManager.GetString(GasTakenFormat), logRecord.GasPlundered);
            SupplyTakenText.text = string.Format(localizationManager.GetString(SupplyTakenFormat), logRecord.SupplyPlundered);
            PeopleKilledText.text = string.Format(localizationManager.GetString(PeopleKilledFormat), logRecord.PeopleKilledPct);
            BuildingsDestroyedText.text = string.Format(localizationManager.GetString(BuildingsDestroyedFormat), logRecord.BuildingsDestroyedPct);

            // Clears the units of the previously shown record, iterating backwards over the
            // container's children.
            for (int i = ZombieDeployedContainer.transform.childCount - 1; i >= 0; i--)
            {
                Transform child = ZombieDeployedContainer.transform.GetChild(i);

                Destroy(child.gameObject);
            }

            // The unit type, count and destroyed count fill arguments {0}, {1} and {2} of the
            // format.
            for (int i = 0; i < logRecord.DeployedUnits.Count; i++)
            {
                DeployedUnitRecord unit = logRecord.DeployedUnits[i];
                GameObject gameObject = Instantiate(ZombieDeployedEntryPrefab);
                Text zombieText = gameObject.GetComponentInChildren<Text>();
                zombieText.text = string.Format(localizationManager.GetString(DeployedUnitFormat), unit.ZombieType, unit.Count, unit.DestroyedCount);
                zombieText.transform.SetParent(ZombieDeployedContainer.transform);
                zombieText.transform.localScale = Vector3.one;
            }

            // Player is allowed to have a revenge
            bool winner = !attackedPlayer;

            // Revenge is offered only for battles where the local player defended.
            RevengeButton.SetActive(winner);
        }

        /// <summary>
        /// Clears the new-entry state and shows the home battle log button again before this screen
        /// is destroyed.
        /// </summary>
        public void Close()
        {
            userDataManager.ClearNewBattleLogEntries();

            homeUiManager.ShowBattleLogButton();

            Destroy(gameObject);
        }

        /// <summary>
        /// Uses the record stored by DisplayBattleDetails; no success callback is passed, and a
        /// failure only logs a warning.
        /// </summary>
        public void CommitRevenge()
        {
            pvpManager.CommitRevenge(displayedLogRecord, null, OnRevengeFail);
        }

        private void OnRevengeFail()
        {
            logger.LogWarning("Could not attack. Opponent may have shield.");
        }

        public void ViewReplay()
        {
        }
    }
}
