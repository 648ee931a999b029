/*
 * Fills one raid-log row with the attacker's name and a localized sentence saying how long ago the
 * battle happened.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
	public class RaidLogListEntryView : MonoBehaviour
	{
		public Text TimeText;
		public Text OponentNameText;

		private const string TimeAgoFormat = "battle_time_description";

		private IOC.Context context
		{
			get { return IOC.MainContext.Instance; }
		}
		private LocalizationManager localizationManager
		{
			get
			{
				return context.GetInstance<LocalizationManager>();
			}
		}

		public void Initialise(BattleLogRecord logRecord)
		{
			// Elapsed time is the game clock minus the battle time. The localized string for the
			// key is used as a format, with the time text as its single argument.
			System.TimeSpan timePassed = GlobalManager.Instance.GetTime() - logRecord.BattleTime;
			string timeString = UiUtil.GetTimeStringWithStringBuilder(timePassed);
			TimeText.text = string.Format(localizationManager.GetString(TimeAgoFormat), timeString);

			OponentNameText.text = logRecord.AttackerName;
		}
	}
}
