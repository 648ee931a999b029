/*
 * A named list of integers; the name defaults to MyIntList and the list is left unassigned.
 */
namespace Obbenor.Game.Data
{
    using System.Collections.Generic;

    public class IntListData : StaticDataComponent
    {
        private const string DefaultListName = "MyIntList";

        public string ListName = DefaultListName;
        public List<int> Ints;
    }
}
