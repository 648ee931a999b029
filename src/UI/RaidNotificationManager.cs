/*
 * Fills a scrollable list with one entry view per battle log, newest first, and shows the summed
 * trophy reward. Initialize sorts the caller's list in place, instantiates a prefab per record
 * under the container, lets each entry's view set itself up, and adds the record's reward to
 * scoreTrophies. That field is not reset between calls, so the total keeps its value across calls.
 * Close destroys the whole object.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.Unity;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// This class creates multiple battle log list entries for each battle log and also calculates cumulated trophys
    /// </summary>
	public class RaidNotificationManager : MonoBehaviour
	{
        public GameObject RaidLogListEntryPrefab;
        public RectTransform RaidLogListContainer;
        public ScrollRectContentResizer RaidLogRectContentResizer;
        public Text TotalTrophies;

        private int scoreTrophies;
        
		private const string PlusValueFormat = "+{0}";
		private const string MinusValueFormat = "{0}";

        private static Context context { get { return MainContext.Instance; } }
        private AudioManager audioManager { get { return context.GetInstance<AudioManager>(); } }

        // take the result of battles and create a list for all of them
        public void Initialize(List<BattleLogRecord> raidLogs)
        {
			raidLogs.Sort((x,y) => (int)(y.BattleTime - x.BattleTime).TotalSeconds);
            for(int i =0; i < raidLogs.Count; i++)
			{
				InstatiateAndInitialise(raidLogs[i]);
			}

			// Only a positive total gets an explicit plus sign: 12 shows as "+12", 0 as "0", and
			// -5 as "-5" because the number formats its own minus.
			string maskFormat = scoreTrophies > 0 ? PlusValueFormat : MinusValueFormat;
			TotalTrophies.text = string.Format(maskFormat, scoreTrophies);

			RaidLogRectContentResizer.UpdateSize(-1); // update the scroll rect contents size to adjust
		}

        private void InstatiateAndInitialise(BattleLogRecord logRecord)
        {
            var raidLogEntry = Instantiate(RaidLogListEntryPrefab);
            // SetParent keeps the world transform by default, which can change the local scale
            // under a scaled container, so the scale is reset to one afterwards.
            raidLogEntry.transform.SetParent(RaidLogListContainer);
            raidLogEntry.transform.localScale = Vector3.one;
            RaidLogListEntryView entryView = raidLogEntry.GetComponentInChildren<RaidLogListEntryView>();
            entryView.Initialise(logRecord);
            scoreTrophies += logRecord.TrophyReward;
        }
        
        public void Close()
        {
            Destroy(this.gameObject);
        }

        public void OnPlayButtonSound()
        {
            if (audioManager != null)
                audioManager.PlayOneShot(CustomAudioSource.Type.Effect, AudioDataType.Tap_Icon, 1f);
        }
	}
}
