/*
 * Describes a selectable language: its name, display name and file.
 */
using System;

namespace Obbenor.Game.Data
{
    [Serializable]
    public class LanguageData
    {
        public string Name;
        public string DisplayName;
        public string File;
    }
}
