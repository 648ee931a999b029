/*
 * Drives the battle log panel. DisplayUI sorts the local user's battle records newest first, wraps
 * them for the list, marks which ones may offer replays and hands them to BattleLogScrollRect,
 * whose selection callback is DisplayLog. DisplayLog fills the detail pane for the chosen record
 * and keeps displayedLogRecord, which the revenge, replay and info buttons then read. Those
 * buttons start server work through PvpManager or fetch commands and show the global loading
 * indicator until a callback hides it. The list is built once per instance, guarded by loadedList,
 * while OnClose hides the panel, clears new-entry markers and drops the subscription to the home
 * site UI manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    using Core;
    using Data;
    using IOC;
    using Network;
    using Unity;
    using Util;
    
    public class BattleLogManager : UnitySingleton
    {
        public GameObject UIObject;
        public BattleLogScrollRect battleLogScrollController;

        public Text DetailStateText;
        public Text TargetNameText;
        public Text TrophyAmountText;
        public LeagueTrophyUI TrophyIcon;
        public GameObject[] StarArray;
        public Text DestructionValueText;
        public Text PeopleKillValueText;
        public GameObject DoubleRewardLabel;

        public Text SourceOfResourcesText;
        public Text SupplyAmountText;
        public Text GasAmountText;
        public Text ZChemicalAmountText;

        public GameObject ExpendedZombiePrefab;
        public RectTransform ListObjectTransform;
        public ScrollRect ExpendZombieScroll;
        public RectTransform ExpendZpmbieScrollTransform;
        public ScrollRectContentResizer ExpendZombieScrollResizer;
        public GameObject RevengeButtonObject;
        public GameObject ReplayButtonObject;
        public GameObject LogInfoContentObject;

        private const string BattleLogEmptyMessage = "battle_log_empty";
        private const string DefenseFailDescription = "defense_fail_description";
        private const string DefenseSucceedDescription = "defense_success_description";
        private const string AttackFailDescription = "attack_fail_description";
        private const string AttackSucceedDescription = "attack_success_description";
        private const string LostResourcesTitle = "you_lost";
        private const string LootedResourcesTitle = "you_looted";
        private const string RevengeFailMessage = "revenge_fail_message";
        private const string PctValueFormat = "{0:n0}%";
        /// <summary>
        /// Per-side cap: counting from the newest, at most this many defense logs and this many
        /// attack logs get AvailableReplay set.
        /// </summary>
        private const int MaxAvailableReplayCount = 8;

        /// <summary>
        /// Set after the first successful build, so later openings reuse the list and its selection
        /// instead of rebuilding them.
        /// </summary>
        private bool loadedList = false;
        /// <summary>
        /// Record currently shown in the detail pane; it is null until DisplayLog first receives a
        /// record, and OnRevenge, OnReplay and OnInfoButtonClicked read it.
        /// </summary>
        private BattleLogRecordForUI displayedLogRecord;

        /// <summary>
        /// Pool of spent-unit rows, grown on demand and reused by position across records.
        /// </summary>
        private List<ExpendedZombieEntry> expendedZombieList = new List<ExpendedZombieEntry>();
        
        private static Context context { get { return MainContext.Instance; } }
        
        private UserDataModel userDataModel { get { return context.GetInstance<UserDataManager>().GetLocalUserData(); } }
        private BootstrapManager bootstrapManager { get { return context.GetInstance<BootstrapManager>(); } }
        private HomeSiteUiManager homeSiteUiManager { get { return context.GetInstance<HomeSiteUiManager>(); } }
        private PvpManager pvpManager { get { return context.GetInstance<PvpManager>(); } }
        private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(); } }
        private CombatModel combatModel { get { return context.GetInstance<CombatModel>(); } }
        private SceneNavigationManager sceneNavigationManager { get { return context.GetInstance<SceneNavigationManager>(); } }
        private UserDataManager userDataManager { get { return context.GetInstance<UserDataManager>(); } }
        private GameNotificationManager gameNotificationManager { get { return context.GetInstance<GameNotificationManager>(); } }
        private LocalizationManager localizationManager { get { return context.GetInstance<LocalizationManager>(); } }
        private HomeSiteAudioManager homeSiteAudioManager { get { return context.GetInstance<HomeSiteAudioManager>(); } }
        private PlayerInfoUIManager playerInfoUIManager { get { return context.GetInstance<PlayerInfoUIManager>(); } }

        public void DisplayUI()
        {
            homeSiteUiManager.OnOpenUI();

            // Subscribes only when opening from the closed state; any earlier subscription is
            // removed first, which keeps the handler from being added twice.
            if (!UIObject.activeSelf)
            {
                homeSiteUiManager.OnEnterUICallback -= OnClose;
                homeSiteUiManager.OnEnterUICallback += OnClose;
            }

            // An empty log shows a notice instead of opening the panel.
            if (userDataModel.BattleLog.Count == 0)
            {
                gameNotificationManager.ShowMessage(localizationManager.GetString(BattleLogEmptyMessage), GameNotificationManager.InGameMessageType.Notice);
                return;
            }
            
            UIObject.SetActive(true);

            if (!loadedList)
            {
                List<BattleLogRecord> logRecordList = userDataModel.BattleLog;
                // Comparing item2 to item1 puts later battles first; the gap is truncated to whole
                // seconds, so battles less than a second apart compare as equal.
                logRecordList.Sort(delegate(BattleLogRecord item1, BattleLogRecord item2) 
                {
                    return (int)(item2.BattleTime - item1.BattleTime).TotalSeconds;
                });

                List<BattleLogRecordForUI> entryList = logRecordList.ConvertAll((BattleLogRecord item) =>
                {
                    return new BattleLogRecordForUI(item);
                });

                // The counts walk the list newest first, so with 10 defenses and 3 attacks, the
                // first 8 defenses and all 3 attacks get AvailableReplay and the 2 oldest defenses
                // stay false.
                int availableAttackReplayCount = 0, availableDefenseReplayCount = 0;
                for(int index = 0; index < entryList.Count; index ++)
                {
                    var entry = entryList[index];

                    // Same side test as BattleLogEntry: any record whose attacker name differs
                    // from the local user's name is a defense.
                    var isDefenseLog = userDataModel.Name != entry.Record.AttackerName;

                    if (isDefenseLog && availableDefenseReplayCount < MaxAvailableReplayCount)
                    {
                        entry.AvailableReplay = true;
                        availableDefenseReplayCount ++;
                    }
                    else if (!isDefenseLog && availableAttackReplayCount < MaxAvailableReplayCount)
                    {
                        entry.AvailableReplay = true;
                        availableAttackReplayCount ++;
                    }

                    // Stops early once both sides have reached the cap, since no later entry can
                    // be marked.
                    if (availableAttackReplayCount >= MaxAvailableReplayCount && availableDefenseReplayCount >= MaxAvailableReplayCount)
                        break;
                }

                // Initialize must come before SelectCell, because SelectCell reports the chosen
                // record through this callback, which fills the detail pane for the newest entry.
                battleLogScrollController.Initialize(DisplayLog);
                battleLogScrollController.AddDataList(entryList);
                battleLogScrollController.SelectCell(0);
                loadedList = true;
            }
        }

        private void DisplayLog(BattleLogRecordForUI logRecord)
        {
            // A null record, which SelectCell passes for an index outside the data, hides the
            // detail pane and leaves displayedLogRecord unchanged.
            if(logRecord == null)
            {
                LogInfoContentObject.SetActive(false);
                return;
            }

            LogInfoContentObject.SetActive(true);

            displayedLogRecord = logRecord;
            var isAttackLog = userDataModel.Name == logRecord.Record.AttackerName;
            // An attack win needs a score above zero; defense success is judged separately below
            // as a score of zero or less.
            var isAttackWin = isAttackLog && logRecord.Record.Score > 0;

            bool receivedDoubleReward = false;
            
            if (isAttackLog)
            {
                DetailStateText.text = isAttackWin ? localizationManager.GetString(AttackSucceedDescription) : localizationManager.GetString(AttackFailDescription);
                SourceOfResourcesText.text = localizationManager.GetString(LootedResourcesTitle);
                TargetNameText.text = logRecord.Record.OpponentUserName;
                TrophyAmountText.text = logRecord.Record.OpponentUserTrophy.ToString("n0");
                TrophyIcon.DisplayUI(logRecord.Record.OpponentUserLeague);
                // The double reward applies only to attack logs; for defenses receivedDoubleReward
                // stays false and the label is hidden.
                receivedDoubleReward = logRecord.Record.ReceivedDoubleReward;
                DoubleRewardLabel.SetActive(logRecord.Record.ReceivedDoubleReward);
            }
            else
            {
                DetailStateText.text = logRecord.Record.Score <= 0 ? localizationManager.GetString(DefenseSucceedDescription) : localizationManager.GetString(DefenseFailDescription);
                SourceOfResourcesText.text = localizationManager.GetString(LostResourcesTitle);
                TargetNameText.text = logRecord.Record.AttackerName;
                TrophyAmountText.text = logRecord.Record.AttackerTrophy.ToString("n0");
                TrophyIcon.DisplayUI(logRecord.Record.AttackerLeague);
                DoubleRewardLabel.SetActive(false);
            }

            // Turns on the first Score stars and turns off the rest: a score of 2 with three stars
            // shows stars 0 and 1 and hides star 2, and a score of zero or less hides them all.
            var starScore = logRecord.Record.Score;
            for (int index = 0; index < starScore; index ++)
            {
                StarArray[index].SetActive(true);
            }
            for (int index = starScore; index < StarArray.Length; index ++)
            {
                StarArray[index].SetActive(false);
            }

            DestructionValueText.text = string.Format(PctValueFormat, DataUtil.CastFloatToInt(logRecord.Record.BuildingsDestroyedPct));
            PeopleKillValueText.text = string.Format(PctValueFormat, DataUtil.CastFloatToInt(logRecord.Record.PeopleKilledPct));

            // Plundered amounts are doubled for display when the double reward was received, so
            // 1500 supply shows as 3,000.
            float resourceRate = receivedDoubleReward ? 2f : 1f;
            SupplyAmountText.text = (logRecord.Record.SupplyPlundered * resourceRate).ToString("n0");
            GasAmountText.text = (logRecord.Record.GasPlundered * resourceRate).ToString("n0");
            
            var lostZombieCount = 0;

            // Pool rows are matched to DeployedUnits by index: new instances are created only when
            // the record has more units than the pool holds, and otherwise existing rows are
            // reactivated.
            if (logRecord.Record.DeployedUnits != null)
            {
                lostZombieCount = logRecord.Record.DeployedUnits.Count;

                for (int index = 0; index < lostZombieCount; index ++)
                {
                    DeployedUnitRecord record = logRecord.Record.DeployedUnits[index];
                    ExpendedZombieEntry entry = null;

                    if (index >= expendedZombieList.Count)
                    {
                        GameObject inst = UnityEngine.Object.Instantiate(ExpendedZombiePrefab);
                        // Parented under the list and reset to unit scale and zero position, so
                        // the new row sits in the layout like the others.
                        inst.transform.SetParent(ListObjectTransform);
                        inst.transform.localScale = Vector3.one;
                        inst.transform.localPosition = Vector3.zero;
                        entry = inst.GetComponent<ExpendedZombieEntry>();
                        expendedZombieList.Add(entry);
                    }
                    else
                    {
                        entry = expendedZombieList[index];
                        expendedZombieList[index].gameObject.SetActive(true);
                    }

                    entry.DisplayZombieEntry(record.ZombieType, record.Count);
                }   
            }

            // Rows past this record's unit count are hidden, so with 5 pooled rows and 3 units,
            // rows 3 and 4 go inactive; a null DeployedUnits keeps the count at zero and hides
            // every row.
            for (int index = lostZombieCount; index < expendedZombieList.Count; index ++)
            {
                expendedZombieList[index].gameObject.SetActive(false);
            }

            // Revenge is offered only on defense logs whose attack was not itself a revenge and
            // has not already been avenged.
            RevengeButtonObject.SetActive(!isAttackLog && !logRecord.Record.AttackIsRevenge && !logRecord.Record.AttackHasBeenRevenged);
            ReplayButtonObject.SetActive(logRecord.Record.ReplayAvailable);

            // After the content is resized for the unit count, scrolling is turned on only when
            // the content is wider than its viewport.
            ExpendZombieScrollResizer.UpdateSize(lostZombieCount);
            if (ListObjectTransform.sizeDelta.x > ExpendZpmbieScrollTransform.sizeDelta.x)
            {
                ExpendZombieScroll.enabled = true;
            }
            else
            {
                ExpendZombieScroll.enabled = false;
            }

            // The scroll position goes back to the start and a layout rebuild is queued so the new
            // sizes take effect.
            ExpendZombieScrollResizer.ContentRectTransform.localPosition = Vector3.zero;

            LayoutRebuilder.MarkLayoutForRebuild(ExpendZombieScrollResizer.ContentRectTransform);
        }

        public void Update()
        {
            // Pressing Q stops any scrolling momentum of the spent-unit list.
            if (Input.GetKeyDown(KeyCode.Q))
            {
                ExpendZombieScroll.StopMovement();
            }
        }

        private void ReplayFetched(ReplayData replayData)
        {
            // Shows the replay button when replay data arrived and hides it when the result is
            // null.
            if (replayData == null)
            {
                ReplayButtonObject.SetActive(false);
            }
            else
            {
                ReplayButtonObject.SetActive(true);
            }
        }

        public void OnClose()
        {
            // Unsubscribes whether or not the panel was shown, since DisplayUI subscribes even
            // when the log is empty.
            homeSiteUiManager.OnEnterUICallback -= OnClose;
            userDataManager.ClearNewBattleLogEntries();
            homeSiteUiManager.ShowBattleLogButton();
            UIObject.SetActive(false);
        }

        public void OnRevenge()
        {
            bool hasLoot = false;

            // Revenge needs at least one cargo truck carrying passengers; the loop stops at the
            // first one found.
            for (int index = 0; index < userDataModel.CargoTrucks.Count; index++)
            {
                if (userDataModel.CargoTrucks[index].PassengerCount > 0)
                {
                    hasLoot = true;
                    break;
                }
            }

            if (hasLoot)
            {
                if(displayedLogRecord != null)
                {
                    // The loading indicator stays up until CommitRevenge calls one of its two
                    // callbacks, and each of them hides it.
                    GlobalManager.Instance.GetLoadingIndicator().Show();
                    
                    pvpManager.CommitRevenge(displayedLogRecord.Record, OnRevengeSuccess, OnRevengeFail);
                }
                else
                {
                    logger.LogWarning("There is no a displayed Log.");
                }
            }
            else
            {
                // When every truck is empty, the empty-truck view is reported to both tracking
                // services and an alert is shown instead of starting the revenge.
                TrackingEventListener.Instance.PushForContentview(new string[] { "WorldMap", "EmptyTruck" });
                GoogleAnalyticsManager.Instance.PushForContentview(new[] { "WorldMap", "EmptyTruck" });
                gameNotificationManager.ShowMessage(localizationManager.GetString("transporter_empty_warning"), GameNotificationManager.InGameMessageType.Alert);
            }
        }

        private void OnRevengeFail()
        {
            GlobalManager.Instance.GetLoadingIndicator().Hide();

            var failMessage = localizationManager.GetString(RevengeFailMessage);
            // The localized failure text is shown as an alert and also written to the log as a
            // warning.
            gameNotificationManager.ShowMessage(failMessage, GameNotificationManager.InGameMessageType.Alert, 1f);
            logger.LogWarning(failMessage);
        }

        private void OnRevengeSuccess()
        {            
            GlobalManager.Instance.GetLoadingIndicator().Hide();
        }

        public void OnReplay()
        {
            // Reads displayedLogRecord, so a record must have been displayed before this runs.
            LoadingIndicatorUI loadingUI = GlobalManager.Instance.GetLoadingIndicator();
            loadingUI.Show();
            
            FetchReplayDataCommand command = new FetchReplayDataCommand(displayedLogRecord.Record.BattleLogId, (replayData) =>
            {
                // The indicator is hidden first, so it is cleared whether or not replay data came
                // back.
                loadingUI.Hide();

                if (replayData != null)
                {
                    logger.Log(string.Format("Replay data fetched\nGame version: {0}\nStatic data version: {1}\nStatic data hash: {2}", replayData.GameVersion, replayData.StaticDataVersion, replayData.StaticDataFileHash));

                    TrackingEventListener.Instance.PushForContentview(new string[] { "Replay" });
                    TrackingEventListener.Instance.PushForReplay(userDataModel, replayData.AttackerData.Name, true);

                    GoogleAnalyticsManager.Instance.PushForContentview(new string[] { "Replay" });
                    GoogleAnalyticsManager.Instance.PushForReplay(userDataModel, replayData.AttackerData.Name, true);

                    // Loads everything the combat scene needs to rerun the recorded battle: both
                    // sides' data, the recorded inputs, the random seed, the stage name, the start
                    // time and the auto-collect setting.
                    combatModel.IsReplay = true;
                    combatModel.AttackerData = replayData.AttackerData;
                    combatModel.DefenderData = replayData.DefenderData;
                    combatModel.ReplayInputs = replayData.CombatInputs;
                    combatModel.RandomSeed = replayData.RandomSeed;
                    combatModel.PveStageName = replayData.PveStageName;
                    combatModel.StartTime = replayData.StartTime;
                    combatModel.AutoCollectingAtStart = replayData.AutoCollectingAtStart;
                    DataUtil.SetDefaultObjective(combatModel);

                    // The recorded duration becomes the time limit only when it is positive, and
                    // it is assigned after SetDefaultObjective so this value is the one left in
                    // place; a battle from 12:00:00 to 12:02:30 gets 150 seconds.
                    if (replayData.EndTime > replayData.StartTime)
                    {
                        combatModel.Objective.TimeLimit = (float)(replayData.EndTime - replayData.StartTime).TotalSeconds;
                    }

                    // The scene switch comes last, after combatModel is fully set.
                    sceneNavigationManager.LoadScene(Scene.Mission);
                }
                else
                {
                    // With no data the panel stays open, and only a log line records the outcome.
                    logger.Log("No replay found");
                }
            });

            command.Send();
        }
        
        public void OnInfoButtonClicked()
        {
            homeSiteAudioManager.PlayGeneralButtonSound();

            // Asks the server for the opponent of the displayed battle by its log id;
            // OnLoadPlayerData or OnLoadPlayerDataFailed later hides the loading indicator.
            FetchFormerOpponentDataCommand command = new FetchFormerOpponentDataCommand(displayedLogRecord.Record.BattleLogId, OnLoadPlayerData, OnLoadPlayerDataFailed);
            command.Send();

            GlobalManager.Instance.GetLoadingIndicator().Show();
        }
        
        private void OnLoadPlayerData(UserDataModel loadedUserData)
        {
            GlobalManager.Instance.GetLoadingIndicator().Hide();

            // A null result from a successful request only logs a warning, so the player info
            // panel does not open.
            if (loadedUserData != null)
            {
                playerInfoUIManager.DisplayPlayerInfo(loadedUserData, false);
            }
            else
            {
                logger.LogWarning("Failed to load user data.");
            }
        }

        private void OnLoadPlayerDataFailed()
        {
            GlobalManager.Instance.GetLoadingIndicator().Hide();

            // The failure alert uses fixed, unlocalized text, and the same text is logged.
            var failMessage = "Could not get player from server";
            gameNotificationManager.ShowMessage(failMessage, GameNotificationManager.InGameMessageType.Alert, 1f);
            logger.LogWarning(failMessage);
        }
    }
}
