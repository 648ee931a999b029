/*
 * Static data holding a plain list of strings.
 */
using System.Collections.Generic;

namespace Obbenor.Game.Data
{
    public class StringListData : StaticDataComponent
    {
        public List<string> Strings;
    }
}
