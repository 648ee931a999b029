/*
 * Shows a maintenance countdown alert once for each of the 300, 180 and 60 second marks, as the
 * remaining time reaches them. IsDisplayPopup records the newly reached mark in lastShowingTime,
 * and the alert message reads that mark. In home mode the alert opens at once. In combat mode it
 * is stored as a pending action, which MaintenanceNoticePopupDisplayedDelay runs later.
 */
using System.Collections.Generic;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.UI;
using Obbenor.Game.Util;
using Obbenor.Game.World;
using UnityEngine;

namespace Obbenor.Game.Unity
{
    public class UnityMaintenanceHandler : ISingleton, IMaintenanceHandler
    {
        private AlertPopup alertPopup;

        private System.Action delayMaintenanceWarningAction;

        private const string AlertPopupButton = "ok";
        private const string MaintenanceNoticePopupTitle = "maintenance_notice_popup_title";
        private const string MaintenanceNoticePopupMessage = "maintenance_notice_poup_message";

        /// <summary>
        /// The marks are scanned from the last entry. With this descending order, the smallest mark
        /// at or above the remaining time is chosen.
        /// </summary>
        private List<int> showingSecondsData = new List<int>() { 300, 180, 60 };

        /// <summary>
        /// Starts at int.MaxValue so that any mark qualifies on the first call, and it only
        /// decreases, so each mark is shown at most once.
        /// </summary>
        private int lastShowingTime = int.MaxValue;

        private static Context context => MainContext.Instance;

        private GlobalManager globalManager => GlobalManager.Instance;

        private WorldEngine worldEngine => context.GetInstance<WorldEngine>(true);

        private LocalizationManager localizationManager => context.GetInstance<LocalizationManager>(true);

        private ILoggerHandler logger => context.GetInstance<ILoggerHandler>(true);


        public void MaintenanceNoticePopup(int remainingTime)
        {
            // The mark is used up here, before the mode check, so in a mode other than home or
            // combat it is spent without an alert.
            if (worldEngine == null || !IsDisplayPopup(remainingTime))
            {
                return;
            }

            if (worldEngine.Mode == WorldEngine.SimMode.Home)
            {
                CreateMaintenancePopup();
                delayMaintenanceWarningAction = null;
            }
            else if (worldEngine.Mode == WorldEngine.SimMode.Combat)
            {
                delayMaintenanceWarningAction = CreateMaintenancePopup;
            }
        }


        public void MaintenanceNoticePopupDisplayedDelay()
        {
            if (delayMaintenanceWarningAction != null)
            {
                delayMaintenanceWarningAction();
                delayMaintenanceWarningAction = null;
            }
        }

        private void CreateMaintenancePopup()
        {
            // Only one alert is open at a time; the confirm callback clears the field so that a
            // later mark can open a new one.
            if (alertPopup == null)
            {
                alertPopup = globalManager.CreateAlertPopup();
                alertPopup.InitializeConfirm(() => { alertPopup = null; }, localizationManager.GetString(AlertPopupButton), GetPopupMessage(), localizationManager.GetString(MaintenanceNoticePopupTitle), true);
            }
        }

        private string GetPopupMessage()
        {
            var time = System.TimeSpan.FromSeconds(lastShowingTime);
            // Uses the mark, not the exact remaining time, and rounds up: 180 seconds gives 3
            // minutes.
            var remainingMinutes = Mathf.CeilToInt((float)time.TotalMinutes);
            return string.Format(localizationManager.GetString(MaintenanceNoticePopupMessage), remainingMinutes);
        }

        private bool IsDisplayPopup(int remainingTime)
        {
            bool isDisplay = false;
            // The result of FindLast is discarded, and the predicate's side effects do the work.
            // For example, with a last mark of 300 and 170 seconds remaining, 60 fails and 180
            // passes to become the new mark. Calling again with 170 then fails at both 180 and
            // 300.
            showingSecondsData.FindLast(
                data =>
                {
                    if (remainingTime <= data && data < lastShowingTime)
                    {
                        lastShowingTime = data;
                        isDisplay = true;
                    }
                    return isDisplay;
                });

            return isDisplay;
        }
    }
}
