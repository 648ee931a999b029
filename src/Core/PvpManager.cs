/*
 * Drives the client side of a PvP match: it asks the server for either a random opponent or the
 * opponent from a stored battle log. It loads the reply into the shared CombatModel and then hands
 * control back through callbacks. Both requests end in OnOpponentDataFetched, which reads the
 * callbacks that the latest request call stored in fields, so a second call made before the first
 * reply arrives overwrites the first call's callbacks. For a revenge, CommitRevenge puts
 * StartRevenge in as the finished callback, so the reply both fills the combat model and loads the
 * Mission scene.
 */
namespace Obbenor.Game.Core
{
    using Data;
    using Newtonsoft.Json;
    using Network;
    using System;
    using Util;
    using IOC;
    using UI;

    public class PvpManager : ISingleton
    {
        System.Action finishedCallback;
        System.Action errorCallback;
        System.Action revengeSuccessCallback;
        /// <summary>
        /// Battle log set by CommitRevenge and read by StartRevenge, which marks it as revenged and
        /// then clears it.
        /// </summary>
        BattleLogRecord revengeTargetBattleLog;

        private static Context context
        {
            get
            {
                return MainContext.Instance;
            }
        }

        private SceneNavigationManager sceneNavigationManager
        {
            get
            {
                return context.GetInstance<SceneNavigationManager>(true);
            }
        }

        private CombatModel combatModel
        {
            get
            {
                return context.GetInstance<CombatModel>(true);
            }
        }

        private UserDataModel userDataModel
        {
            get
            {
                return context.GetInstance<UserDataManager>(true).GetLocalUserData();
            }
        }

        private ILoggerHandler logger
        {
            get
            {
                return context.GetInstance<ILoggerHandler>(true);
            }
        }

        public void PreviewRandomOpponent(
            System.Action finishedCallback,
            System.Action errorCallback)
		{
            this.finishedCallback = finishedCallback;
            this.errorCallback = errorCallback;
            // Cleared so that a revenge callback left over from an earlier CommitRevenge does not
            // fire for this scouting reply.
            revengeSuccessCallback = null;
            // Online Request to search for random Opponent.
            FetchPvPOpponentCommand command = new FetchPvPOpponentCommand(
                new FetchPvPOpponentCommand.FetchCallback(OnOpponentDataFetched),
                errorCallback
            );
            command.Send();

            TrackingEventListener.Instance.AddScoutCount();
            TrackingEventListener.Instance.PushForContentview(new string[] { "PvP", "Scout" });

            GoogleAnalyticsManager.Instance.AddScoutCount();
            GoogleAnalyticsManager.Instance.PushForContentview(new string[] { "PvP", "Scout" });
        }

        public void OnOpponentDataFetched(
                UserDataModel opponentData,
                int winTrophy,
                int loseTrophy
            )
        {
            // Cleared before the null check, so a failed reply also throws away the revenge
            // callback, and it cannot fire for a later scouting reply.
            System.Action revengeSuccess = revengeSuccessCallback;
            revengeSuccessCallback = null;

            // A null opponent stops here before the revenge callback runs, and the error callback
            // of the request is called.
            if (opponentData == null)
            {
                logger.LogError("Server returned no opponent data");
                if (errorCallback != null)
                {
                    errorCallback();
                }
                return;
            }

            // Do this first to ensure that we can show revenge combat instead of PvP if revenge data is passed in
            if (revengeSuccess != null)
            {
                // The revenge callback is cleared above, so it fires only for its own reply.
                revengeSuccess();
            }

            combatModel.AttackerData = userDataModel;
            combatModel.DefenderData = opponentData;
            // Left false here; on the revenge path StartRevenge, called below as the finished
            // callback, sets it to true.
            combatModel.StartCombat = false;

            combatModel.WinTrophy = winTrophy;
            combatModel.LoseTrophy = loseTrophy;

            combatModel.StartTime = GlobalManager.Instance.GetTime();
            DataUtil.SetDefaultObjective(combatModel);
            // On the revenge path this is StartRevenge; on the scouting path it is the callback
            // the caller passed to PreviewRandomOpponent.
            if (finishedCallback != null)
            {
                finishedCallback();
            }
            else{
                logger.LogWarning("Finished Callback is null.");
            }
        }

        /// <summary>
        /// Sends the start command without waiting for a reply, then reports the combat start using
        /// the combat model that the earlier opponent fetch filled.
        /// </summary>
        public void StartPvpMatch()
		{
            StartPvpCombatCommand command = new StartPvpCombatCommand();

            command.Send();

            TrackingEventListener.Instance.PushForPvPCombatStart(combatModel);
            GoogleAnalyticsManager.Instance.PushForPvPCombatStart(combatModel);
        }

        public void CommitRevenge(BattleLogRecord logRecord, Action onSuccess, Action errorCallback)
        {
            // Replacing the finished callback makes the shared reply handler start the revenge
            // combat itself instead of calling a caller's callback.
            finishedCallback = new Action(StartRevenge);
            revengeSuccessCallback = onSuccess;
            this.errorCallback = errorCallback;
            revengeTargetBattleLog = logRecord;
            // The reply comes back through the same handler as a random opponent, together with
            // the win and lose trophy values it carries.
            CommitRevengeCommand command = new CommitRevengeCommand(logRecord.BattleLogId, new FetchPvPOpponentCommand.FetchCallback(OnOpponentDataFetched), errorCallback);
            command.Send();
        }

        /// <summary>
        /// Runs only as the finished callback, after OnOpponentDataFetched has filled the combat
        /// model, and it reads revengeTargetBattleLog, so CommitRevenge must have set that field.
        /// </summary>
        private void StartRevenge()
        {
            combatModel.StartCombat = true;
            combatModel.AttackIsRevenge = true;
            // Flags the local battle log record as revenged, then drops the reference to it.
            revengeTargetBattleLog.AttackHasBeenRevenged = true;
            revengeTargetBattleLog = null;

            //Pretend the UI went through a loading menu, to safeguard all related systems.
            sceneNavigationManager.LoadScene(Scene.Mission);

            TrackingEventListener.Instance.PushForPvPCombatStart(combatModel);
            GoogleAnalyticsManager.Instance.PushForPvPCombatStart(combatModel);
        }
    }
}
