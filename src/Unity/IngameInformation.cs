/*
 * Holds in-game UI state: the people sorting record, league change flags, raid and news popup
 * flags, and a news popup container. The constructor starts with a fresh sorting record.
 */
using Obbenor.Game.Util;
using Obbenor.Game.UI;
using Obbenor.Game.Data;
using Obbenor.Game.Core;

namespace Obbenor.Game.Unity
{
    public class IngameInformation
    {
        public PeopleManagementManager.PeopleSortingRecord SortingRecord;
        public bool LeagueChanged;
        public bool LeaguePromoted;

        public bool SawRaidNotification;
        public bool DisplayedNewsPopup;

        public NewsPopupContainer NewsPopupContainer;

        /// <summary>
        /// Only the sorting record is allocated here. The flags would already be false and the
        /// container stays null.
        /// </summary>
        public IngameInformation()
        {
            this.SortingRecord = new PeopleManagementManager.PeopleSortingRecord();
            this.LeagueChanged = false;
            this.DisplayedNewsPopup = false;
        }
    }
}
