/*
 * Abstract base for every static data component; EntityName is the key GameStaticDataModel groups
 * entities by.
 */
using System;

namespace Obbenor.Game.Data
{
    public abstract class StaticDataComponent
    {
        public string EntityName { get; set; }
        public string Path { get; set; }

        /// <summary>
        /// A marker attribute with no members, placed on the fields it tags.
        /// </summary>
        public class PreventExportCSV : Attribute
        {
            public PreventExportCSV() { }
        }
    }
}
