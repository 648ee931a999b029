/*
 * Serializable per-stage result: best score, records of plundered storage and whether a refugee
 * was received.
 */
using System;
using System.Collections.Generic;

namespace Obbenor.Game.Data
{
    [Serializable]
    public class CompletionRecord
    {
        public string StageName;
        public int HighestScore;

        public List<StoragePlunderedRecord> StoragePlunderedRecords;
        public bool HasReceivedRefugee;

        /// <summary>
        /// The plunder list starts empty.
        /// </summary>
        public CompletionRecord()
        {
            this.StoragePlunderedRecords = new List<StoragePlunderedRecord>();
        }
    }
}
