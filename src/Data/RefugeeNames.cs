/*
 * Holds lists of refugee names, with one entry per gender.
 */
namespace Obbenor.Game.Data
{
    using System;
    using System.Collections.Generic;

    public class RefugeeNames : StaticDataComponent
    {
        public List<RefugeeNamesEntry> NamesByGender;
    }

    [Serializable]
    public class RefugeeNamesEntry
    {
        public GenderEnum Gender;
        public List<string> Names;
    }
}
