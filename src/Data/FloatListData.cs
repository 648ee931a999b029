/*
 * A named list of floats; the name defaults to MyFloatList and the list is left unassigned.
 */
namespace Obbenor.Game.Data
{
    using System.Collections.Generic;

    public class FloatListData : StaticDataComponent
    {
        private const string DefaultListName = "MyFloatList";

        public string ListName = DefaultListName;
        public List<float> Floats;
    }
}
