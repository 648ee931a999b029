/*
 * Fills one battle log row. It decides whether the local user attacked or defended and whether
 * they won, then builds the localized result and elapsed-time texts. It also tints the background
 * and shows a badge when the record is among the user's new entries. Selecting the row opens the
 * record's details.
 */
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;
using Obbenor.Game.Util;

namespace Obbenor.Game.UI
{
    public class LogListEntryView : MonoBehaviour
    {
        private const string AttackText = "battle_log_attack";
        private const string DefenseText = "battle_log_defense";
        private const string WinText = "battle_log_success";
        private const string LossText = "battle_log_fail";
        private const string ResultTextFormat = "{0} {1}";

        private const string TimeAgoFormat = "battle_time_description";

        public Text ResultText;
        public Text TimeText;
        public Image BackgroundImage;
        public Color WinColour;
        public Color LossColour;
        public GameObject NewBadge;

        BattleLogRecord logRecord;

        private Context context { get { return MainContext.Instance; } }
        private UserDataManager userDataManager { get { return context.GetInstance<UserDataManager>(true); } }
        private LocalizationManager localizationManager { get { return context.GetInstance<LocalizationManager>(true); } }

        public void Initialise(BattleLogRecord logRecord)
        {
            this.logRecord = logRecord;
            // The record counts as the user's attack when the opponent is not the attacker.
            bool isAttack = logRecord.OpponentUserName != logRecord.AttackerName;
            // Convoluted logic to tell if this was a win or a loss and state properly.
            bool isWin = isAttack == logRecord.Score > 0;
            // isWin parses as isAttack == (Score > 0). An attack with Score 20 is a win; a defense
            // with Score 20 is shown as a loss, and a defense with Score 0 as a win.
            ResultText.text = string.Format(ResultTextFormat,
                                            isAttack ? localizationManager.GetString(AttackText) : localizationManager.GetString(DefenseText),
                                            isWin ? localizationManager.GetString(WinText) : localizationManager.GetString(LossText));

            // Elapsed time is measured against GlobalManager's clock, formatted, and inserted into
            // the localized time-ago pattern.
            System.TimeSpan dif = GlobalManager.Instance.GetTime() - logRecord.BattleTime;

            string time = UiUtil.GetTimeStringWithStringBuilder(dif, false, false);

            TimeText.text = string.Format(localizationManager.GetString(TimeAgoFormat), time);


            BackgroundImage.color = isWin ? WinColour : LossColour;
            NewBadge.SetActive(userDataManager.GetNewBattleLogEntries().Contains(logRecord));
        }

        public void SelectEntry()
        {
            context.GetInstance<OldBattleLogManager>(true).DisplayBattleDetails(logRecord);
        }
    }
}
