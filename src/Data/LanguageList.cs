namespace Obbenor.Game.Data
{
    using System.Collections.Generic;
    using UnityEngine;

    // Needed to serialize the languages list for csv export/import functions
    public class LanguageList
    {
        /// <summary>
        /// Wrapper class so the language list can be serialized for CSV export and import.
        /// </summary>
        public List<LanguageData> Languages;
    }
}
