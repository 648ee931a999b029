/*
 * Pairs one battle log record with an AvailableReplay flag for the list; both constructors start
 * the flag false, and the second also stores the record.
 */
using UnityEngine;

namespace Obbenor.Game.Data
{   
    public class BattleLogRecordForUI
    {
        public BattleLogRecord Record;
        
        public bool AvailableReplay;

        public BattleLogRecordForUI()
        {
            this.AvailableReplay = false;
        }
        
        public BattleLogRecordForUI(BattleLogRecord record)
        {
            this.AvailableReplay = false;
            this.Record = record;
        }
    }
}
